using Hal;
using Core.Attributes;
using Hal.Attributes;

namespace Shared.Api.ViewModels.Configuration
{
    /// <summary>
    /// Describes DataSourceViewModel
    /// </summary>
    public class DataSourceViewModel : Resource
    {
        /// <summary>
        /// The display name of the Data Source
        /// </summary>
        [SanitizeAttribute]
        public string Name { get; set; }
        
        /// <summary>
        /// The Module of the Data Source
        /// </summary>
        public string Module { get; set; }

        /// <summary>
        /// The number of Data Source Objects associated with the Data Source
        /// </summary>
        public int ObjectsCount { get; set; }

        /// <summary>
        /// Status of the Data Source
        /// </summary>
        [Embedded(true)]
        public DataSourceStatusViewModel Status { get; set; }
    }
}
