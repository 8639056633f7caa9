namespace Predictor.Models
{
    /// <summary>
    /// The kind of a stored plan event, carried in its Id. The numbers are what saved plans hold and
    /// what the API's event converter reads, so they must not change; 0 stays unused and reads as a
    /// plain event.
    /// </summary>
    public enum PlanEventType
    {
        GrowthOverTimeEvent = 1,
        ImmediateGrowthEvent,
        MoveVm = 5,
        MoveWorkload,
        RemoveWorkloadsEvent,
        SplitWorkload,
        AddSystem = 12,
        AddVm,
        ChangeController,
        ChangeCpu,
        ChangeDisk,
        RemoveController = 19,
        RemoveDisk,
        RemoveSystem,
        CopySystem,
        CopyVirtualMachine,
        ChangeVmSettings,
        RemoveVirtualMachine
    }
}
