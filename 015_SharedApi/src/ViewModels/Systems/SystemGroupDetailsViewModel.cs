/*
 * Extends the group overview with the group's systems, which are marked as embedded and start as
 * an empty list.
 */
using Hal.Attributes;
using System.Collections.Generic;

namespace Shared.Api.ViewModels.Systems
{
    public class SystemGroupDetailsViewModel : SystemGroupOverviewViewModel
    {
        [Embedded]
        public ICollection<SystemViewModel> Systems { get; set; } = new List<SystemViewModel>();
    }
}
