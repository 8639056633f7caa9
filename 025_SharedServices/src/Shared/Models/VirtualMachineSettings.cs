namespace Shared.Models;

/// <summary>
/// The CPU settings of a virtual machine.
/// </summary>
public class VirtualMachineSettings
{
    public int CpuCount { get; set; }
    public int CpuLimit { get; set; }
    public int CpuReservation { get; set; }
    public int CpuShares { get; set; }
}
