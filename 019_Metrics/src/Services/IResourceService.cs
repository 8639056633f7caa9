/*
 * Defines resource queries that list resources and fetch one resource's metric data, each driven
 * by a constraints object.
 */
using Shared.Models;
using Shared.Models.Metrics;
using Shared.Services.Constraints;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Metrics.Services;

public interface IResourceService
{
  Task<IList<Resource>> GetAllResourcesAsync(GetResourcesConstraints constraints);
  Task<IMetricData> GetResourceDataAsync(GetResourceDataConstraints constraints);
}
