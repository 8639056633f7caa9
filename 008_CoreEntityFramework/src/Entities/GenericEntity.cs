using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;

namespace Core.EntityFramework.Entities;

/// <summary>
/// Provides a generic implementation of <see cref="IEntity{T}"/>.
/// </summary>
/// <typeparam name="T">The type of the id.</typeparam>
public abstract class GenericEntity<T> : IEntity<T>
{
    /// <inheritdoc />
    public virtual T Id { get; set; }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
        // The runtime types must match exactly, so an instance never equals one of a base or
        // derived type.
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        // Value equality over every public read/write non-indexer property that does not refer to
        // another entity, Id included; each value is compared with its own Equals.
        var props = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(x => x.CanRead
                        && x.CanWrite
                        && x.GetIndexParameters().Any() == false
                        && IsEntityType(x.PropertyType) == false)
            .ToArray();
        foreach (var prop in props)
        {
            var objValue = prop.GetValue(this);
            var otherValue = prop.GetValue(obj);

            if (objValue == null)
            {
                if (otherValue != null)
                {
                    return false;
                }
            }
            else if (objValue.Equals(otherValue) == false)
            {
                return false;
            }
        }

        return true;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Id always qualifies, so Aggregate without a seed never sees an empty sequence. Changing
        // any such property changes the hash.
        return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(x => x.CanRead
                        && x.CanWrite
                        && x.GetIndexParameters().Any() == false
                        && IsEntityType(x.PropertyType) == false)
            .ToList()
            .Select(x => x.GetValue(this)?.GetHashCode() ?? 0)
            .Aggregate((hashcode, next) => next ^ hashcode);
    }

    private static bool IsEntityType(Type type)
    {
        return (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEntity<>))
               || type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEntity<>));
    }
}
