/*
 * Describes an at-risk system: a system health view model whose Type is fixed to AtRisk. It adds a
 * count, a component, a peak time, an optional growth rate and a value list.
 */
using System.Collections.Generic;
using Hre.Models;

namespace Hre.Api.ViewModels
{
    public class SystemAtRiskViewModel : SystemHealthViewModel
    {
        public override HealthType Type => HealthType.AtRisk;

        public long Count { get; set; }

        public HealthComponent Component { get; set; }

        public long TimePeakDailyMax { get; set; }

        public decimal? GrowthRate { get; set; }

        /// <summary>
        /// Values starts as an empty list, so it is not null unless a caller sets it to null.
        /// </summary>
        public ICollection<AtRiskValueViewModel> Values { get; set; } = new List<AtRiskValueViewModel>();
    }
}
