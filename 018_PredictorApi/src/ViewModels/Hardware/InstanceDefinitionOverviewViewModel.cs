/*
 * Summary of a hardware instance sent to clients. The mapper profile fills it from
 * InstanceDefinition, turning IsUserDefined into UserDefined.
 */
namespace Predictor.Api.ViewModels.Hardware;

public class InstanceDefinitionOverviewViewModel : HardwareDefinitionViewModel
{
    public int VCpus { get; set; }

    public int ThreadsPerCore { get; set; }

    public decimal TransferRate { get; set; }

    public decimal RelativePerformance { get; set; }

    public bool IsCurrent { get; set; }

    public decimal Memory { get; set; }
}
