/*
 * A group together with its metrics; the list starts empty, so it is not null unless reassigned.
 */
using System.Collections.Generic;
using Hal;

namespace Shared.Api.ViewModels.Metrics
{
    public class GroupDetailsViewModel : GroupViewModel
    {
        public ICollection<MetricViewModel> Metrics { get; set; } = new List<MetricViewModel>();
    }
}
