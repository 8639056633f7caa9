/*
 * Carries calibration settings as a HAL resource. Three limits are each paired with a Use flag,
 * and range attributes bound their values; for example, MaxNumberOfIterations must be 1 to 5000.
 */
using System.ComponentModel.DataAnnotations;
using Hal;

namespace Predictor.Api.ViewModels.Configuration;

public class CalibrationSettingsViewModel : Resource
{
    [Required]
    [Range(1, 60)]
    public int WallClockTime { get; set; }

    [Required]
    public bool UseWallClockTime { get; set; }

    [Required]
    [Range(0, 10)]
    public decimal ActiveResourceUtil { get; set; }

    [Required]
    public bool UseActiveResourceUtil { get; set; }

    [Required]
    [Range(1, 5000)]
    public int MaxNumberOfIterations { get; set; }

    [Required]
    public bool UseMaxNumberOfIterations { get; set; }

    [Required]
    public bool AutoTerminate { get; set; }
}
