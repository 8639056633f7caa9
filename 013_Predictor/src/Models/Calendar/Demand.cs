using Core.Models;

namespace Predictor.Models.Calendar;

/// <summary>
/// Demand entity.
/// </summary>
public class Demand : IModel<int>
{
    /// <summary>
    /// The unique identifier.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The demand name.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// The service name.
    /// </summary>
    public string? Service { get; set; }

    /// <summary>
    /// The demand description.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// The demand growth rate.
    /// </summary>
    public decimal GrowthRate { get; set; }

    /// <summary>
    /// The demand growth type.
    /// </summary>
    public GrowthType GrowthType { get; set; }

    /// <summary>
    /// The demand start month.
    /// </summary>
    public int StartMonth { get; set; }

    /// <summary>
    /// The demand start year.
    /// </summary>
    public int StartYear { get; set; }

    /// <summary>
    /// The demand end month.
    /// </summary>
    public int EndMonth { get; set; }

    /// <summary>
    /// The demand end year.
    /// </summary>
    public int EndYear { get; set; }
}
