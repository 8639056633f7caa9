using System.Collections.Generic;

namespace Hal
{
    /// <summary>
    ///     Represents a HAL+JSON resource.
    /// </summary>
    public abstract class Resource : IResource
    {
        /// <summary>
        ///     The list of links.
        /// </summary>
        public ICollection<Link> Links { get; set; } = new List<Link>();
    }
}
