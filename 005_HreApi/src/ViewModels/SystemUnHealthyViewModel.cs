/*
 * Unhealthy health view with a count, a component and values. Values starts as an empty list, so
 * it stays non-null unless replaced.
 */
using System.Collections.Generic;
using Hre.Models;

namespace Hre.Api.ViewModels
{
    public class SystemUnHealthyViewModel : SystemHealthViewModel
    {
        public override HealthType Type => HealthType.Unhealthy;
        public long Count { get; set; }
        public HealthComponent Component { get; set; }
        public ICollection<UnHealthyValueViewModel> Values { get; set; } = new List<UnHealthyValueViewModel>();
    }
}
