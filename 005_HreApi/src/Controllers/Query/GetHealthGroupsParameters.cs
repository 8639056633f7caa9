/*
 * Binds the query for the group health listing. TypeFilter is a collection of health types marked
 * CommaSeparated, while paging keeps the 1..1000 limits and a default page of 1.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Hre.Models;
using Shared.Api.Controllers.Query;
using Core.Attributes;

namespace Hre.Api.Controllers.Query
{
  public class GetHealthGroupsParameters : IPagedParameters {
    [Core.Attributes.Range(1, 1000)]
    public int? PageSize { get; set; }

    public string SearchQuery { get; set; }

    [CommaSeparated()]
    public ICollection<HealthType> TypeFilter { get; set; }

    [Core.Attributes.Range(1, 1000)]
    public int Page { get; set; } = 1;
  }
}
