/*
 * Holds a controller's hardware definition, adding overhead and transfer-rate figures to the
 * shared fields.
 */
namespace Predictor.Models.Hardware
{
    public class ControllerDefinition : HardwareDefinition
    {
        public decimal Overhead { get; set; }

        public decimal TransferRate { get; set; }
    }
}
