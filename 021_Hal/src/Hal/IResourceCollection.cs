namespace Hal
{
    /// <summary>
    ///     Interface used for determining whether an arbitrary class is an instance of <see cref="ResourceCollection{T}" />
    ///     .
    /// </summary>
    public interface IResourceCollection : IResource
    {
        /// <summary>
        ///     The name of the collection.
        /// </summary>
        string Name { get; }

        /// <summary>
        ///     The number of element in the collection.
        /// </summary>
        int Count { get; }
    }
}
