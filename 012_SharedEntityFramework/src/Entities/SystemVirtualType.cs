using Core.EntityFramework.Entities;

namespace Shared.EntityFramework.Entities
{
    /// <summary>
    /// SystemConverter creates a new join row per virtual type string instead of reusing existing
    /// rows.
    /// </summary>
    public class SystemVirtualType : GenericEntity<long>
    {
        public string SystemId { get; set; }
        /// <summary>
        /// VirtualType is assigned by the monitor and can NOT be changed by admin interface.
        /// </summary>
        public string VirtualType { get; set; }
    }
}
