/*
 * Full instance view, which adds the SpeedupFactors collection to the overview fields.
 */
using System.Collections.Generic;

namespace Predictor.Api.ViewModels.Hardware;

public class InstanceDefinitionViewModel : InstanceDefinitionOverviewViewModel
{
    public ICollection<decimal> SpeedupFactors { get; set; }
}
