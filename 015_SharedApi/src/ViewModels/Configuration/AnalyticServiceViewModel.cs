using System.Collections.Generic;

namespace Shared.Api.ViewModels.Configuration
{
    /// <summary>
    /// Describes Analytic Service.
    /// </summary>
    public class AnalyticServiceViewModel : ServiceDetailViewModel
    {
        /// <summary>
        /// Service host states.
        /// </summary>
        public ICollection<AnalyticServiceHostViewModel> Hosts { get; set; }
    }
}
