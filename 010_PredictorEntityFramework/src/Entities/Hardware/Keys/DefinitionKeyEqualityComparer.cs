/*
 * Compares definition keys by value rather than by database id. Two keys are equal only when their
 * runtime types match and every public, readable and writable, non-indexed property except Id has
 * equal values, found by reflection. The hash XORs the hashes of those same properties and counts
 * null as 0. So two rows with different Ids but the same values compare equal.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Predictor.EntityFramework.Entities.Hardware.Keys
{
    public class DefinitionKeyEqualityComparer<T> : IDefinitionKeyEqualityComparer<T>
        where T : IDefinitionKey
    {
        public bool Equals(T x, T y)
        {
            if (x == null) return y == null;
            if (y == null) return false;
            // A CPU key and a disk key never match, even when their Name and Platform are equal.
            if (x.GetType() != y.GetType()) return false;

            var properties = x.GetType().GetTypeInfo().GetProperties(BindingFlags.Public |  BindingFlags.Instance).Where(p => p.Name != "Id" && p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0).ToArray();
            
            foreach (var p in properties)
            {
               
                var xProp = p.GetValue(x);
                var yProp = p.GetValue(y);
                // A null on both sides counts as equal; a null on only one side does not.
                if (xProp == null)
                {
                    if (yProp != null) return false;
                } else
                if (!xProp.Equals(yProp)) return false;
            }

            return true;
        }
        public int GetHashCode(T obj)
        {
            if (obj == null) return 0;
            return
                obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(x => x.Name != "Id" && x.CanRead && x.CanWrite && x.GetIndexParameters().Length == 0).ToList().Select(x => x.GetValue(obj) != null ?x.GetValue(obj).GetHashCode():0)
                    .Aggregate((hashcode, next) => next ^ hashcode);
        }
    }
}
