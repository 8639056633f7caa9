/*
 * Disk definition view whose Rotational flag is fixed to true. It adds cache hit rate and RPM.
 */
namespace Predictor.Api.ViewModels.Hardware;

public class RotationalDiskDefinitionViewModel : DiskDefinitionViewModel
{
    public override bool Rotational => true;

    public decimal CacheHitRate { get; set; }

    public decimal Rpm { get; set; }
}
