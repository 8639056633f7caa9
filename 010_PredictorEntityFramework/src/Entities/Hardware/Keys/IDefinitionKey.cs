namespace Predictor.EntityFramework.Entities.Hardware.Keys
{
    /// <summary>
    /// The row that identifies a hardware definition; definitions point at it through KeyId.
    /// </summary>
    public interface IDefinitionKey
    {
        long Id { get; set; }
        string Name { get; set; }
        Predictor.Models.Hardware.PlatformType Platform { get; set; }
    }

    /// <summary>
    /// Compares definition keys by their identifying fields.
    /// </summary>
    public interface IDefinitionKeyEqualityComparer<in T> : System.Collections.Generic.IEqualityComparer<T>
        where T : IDefinitionKey
    {
    }
}
