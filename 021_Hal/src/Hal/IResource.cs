using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Hal
{
    /// <summary>
    ///     Represents a HAL+JSON resource.
    /// </summary>
    public interface IResource
    {
        /// <summary>
        ///     The list of links.
        /// </summary>
        [IgnoreDataMember]
        ICollection<Link> Links { get; set; }
    }
}
