namespace Predictor.Models
{
    /// <summary>
    /// The kind of a stored plan event, carried in its Id. The numbers are what saved plans hold,
    /// so they must not change; 0 stays unused and reads as a plain event.
    /// </summary>
    public enum PlanEventType
    {
        GrowthOverTimeEvent = 1,
        ImmediateGrowthEvent,
        MoveVm,
        MoveWorkload,
        RemoveWorkloadsEvent,
        SplitWorkload,
        AddSystem,
        AddVm,
        ChangeController,
        ChangeCpu,
        ChangeDisk,
        RemoveController,
        RemoveDisk,
        RemoveSystem,
        CopySystem,
        CopyVirtualMachine,
        ChangeVmSettings,
        RemoveVirtualMachine
    }
}
