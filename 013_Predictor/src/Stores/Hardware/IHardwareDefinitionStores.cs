/*
 * Declares one definition store per hardware kind: CPU, disk, controller and instance. Each store
 * pairs a definition model with its discovered counterpart through IDefinitionStore.
 */
using Predictor.Models.Hardware;
using Predictor.Models.Profile;

namespace Predictor.Stores.Hardware
{
    public interface ICpuDefinitionStore : IDefinitionStore<CpuDefinition, DiscoveredCpu>
    {
    }

    public interface IDiskDefinitionStore : IDefinitionStore<DiskDefinition, DiscoveredDisk>
    {
    }

    public interface IControllerDefinitionStore : IDefinitionStore<ControllerDefinition, DiscoveredController>
    {
    }

    public interface IInstanceDefinitionStore : IDefinitionStore<InstanceDefinition, DiscoveredInstance>
    {
    }
}
