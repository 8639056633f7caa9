/*
 * Categories that group settings; Global is the default value.
 */
namespace Shared.EntityFramework.Entities
{
    public enum SettingType
    {
        Global,
        Calibration,
        HardwareRevision,
        Timestamp
    }
}
