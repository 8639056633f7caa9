/*
 * Read view of a demand, returned as a HAL resource. DemandModelFactory fills it through
 * AutoMapper and then adds its self link.
 */
using Hal;

namespace Predictor.Api.ViewModels.Calendar;

public class DemandViewModel : Resource
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Service { get; set; }
    public string Description { get; set; }
    public decimal GrowthRate { get; set; }
    public Models.Calendar.GrowthType GrowthType { get; set; }
    public int StartMonth { get; set; }
    public int StartYear { get; set; }
    public int EndMonth { get; set; }
    public int EndYear { get; set; }
}
