/*
 * Calibration limits, each paired with a Use flag. By default the wall-clock limit of 2 and the
 * active resource utilization of 1.0 are on, the iteration cap of 10 is off, and AutoTerminate is
 * on.
 */
namespace Predictor.Models.Settings
{
    public class CalibrationSettings
    {
        public bool UseMaxNumberOfIterations { get; set; }

        public int WallClockTime { get; set; } = 2;

        public bool UseWallClockTime { get; set; } = true;

        public decimal ActiveResourceUtil { get; set; } = 1.0M;

        public bool UseActiveResourceUtil { get; set; } = true;

        public int MaxNumberOfIterations { get; set; } = 10;

        public bool AutoTerminate { get; set; } = true;
    }
}
