/*
 * Holds client input for creating or editing a demand. Data annotations require the name, the
 * growth rate and all four period fields, and they limit months to 1 through 12. Validate adds a
 * month-order check for periods within one year.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Core.Attributes;

namespace Predictor.Api.ViewModels.Calendar;

public class EditDemandViewModel : IValidatableObject
{
    #region Properties

    [Required]
    public string Name { get; set; }
    public string Service { get; set; }
    public string Description { get; set; }

    [Required]
    public decimal? GrowthRate { get; set; }
    public Models.Calendar.GrowthType GrowthType { get; set; }
    
    [Required]
    [Core.Attributes.Range(1, 12)]
    public int? StartMonth { get; set; }

    [Required]
    public int? StartYear { get; set; }

    [Required]
    [Core.Attributes.Range(1, 12)]
    public int? EndMonth { get; set; }

    [Required]
    [GreaterThanEqualTo("StartYear")]
    public int? EndYear { get; set; }

    #endregion

    #region ValidatableObject

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // The check runs only when both years are set and equal and both months are set. For
        // example, start 5 and end 3 in the same year fails on EndMonth, while start 3 and end 5
        // passes.
        if (StartYear != null && StartYear == EndYear && StartMonth != null && EndMonth != null && StartMonth > EndMonth)
        {
            yield return new ValidationResult($@"End month {EndMonth} must be greater than or equal to start month {StartMonth} when start year and end year match.", new[] { nameof(EndMonth) });
        }
    }

    #endregion
}
