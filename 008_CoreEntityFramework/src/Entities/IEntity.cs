namespace Core.EntityFramework.Entities;

/// <summary>
/// Represents an Entity.
/// </summary>
/// <typeparam name="T">The type of the id.</typeparam>
public interface IEntity<T>
{
    /// <summary>
    /// Key that the stores use to look entities up.
    /// </summary>
    T Id { get; set; }
}
