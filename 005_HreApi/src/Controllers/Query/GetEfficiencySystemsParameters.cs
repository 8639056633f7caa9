/*
 * Binds the query for a group's system efficiency listing: page and size are limited to 1..1000,
 * search text is optional, and the optional mode must be OnDemand or Reserved.
 */
using System.ComponentModel.DataAnnotations;
using Hre.Models;
using Shared.Api.Controllers.Query;
using Core.Attributes;

namespace Hre.Api.Controllers.Query
{
  public class GetEfficiencySystemsParameters : IPagedParameters{
    [Core.Attributes.Range(1, 1000)]
    public int? PageSize { get; set; }

    public string SearchQuery { get; set; }

    [ValidValues(new [] {nameof(EfficiencyMode.OnDemand), nameof(EfficiencyMode.Reserved)}, ErrorMessage = "Invalid value.  Valid values are [OnDemand, Reserved].")]
    public EfficiencyMode? TypeFilter { get; set; }

    /// <summary>
    /// Defaults to 1 when the query omits it.
    /// </summary>
    [Core.Attributes.Range(1, 1000)]
    public int Page { get; set; } = 1;
  }
}
