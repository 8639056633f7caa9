/*
 * Declares asynchronous reads of metrics and metric groups, either across everything or scoped to
 * one system id, plus a fetch of metric data.
 */
using Predictor.Models;
using Shared.Models.Metrics;
using Shared.Services.Constraints;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Predictor.Services
{
    public interface IMetricService
    {
        Task<IList<Metric>> GetAllAsync();
        Task<IList<Group>> GetAllGroupsAsync(string systemId);
        Task<IList<Metric>> GetAllForGroupAsync(string systemId, string groupName);
        /// <summary>
        /// Unlike the other members, this takes a single constraints object rather than separate id
        /// arguments.
        /// </summary>
        Task<IMetricData> GetMetricDataAsync(GetMetricDataConstraints constraints);
        Task<Group> FindGroupByNameAsync(string systemId, string groupName);
    }
}
