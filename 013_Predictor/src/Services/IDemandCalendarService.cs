/*
 * Asynchronous store of demands. It can list all demands, search with optional filtering and
 * sorting, fetch one by integer id, and create, update or delete demands. Writes report their
 * outcome through a Result rather than returning the demand.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Core;
using Predictor.Models.Calendar;
using Core.Filtering;
using Core.Sorting;

namespace Predictor.Services {
    public interface IDemandCalendarService {
        Task<IList<Demand>> GetAllDemandsAsync();
        Task<IList<Demand>> FindAsync(FilteringConstraints<Demand> filtering = null,
            SortingConstraints sorting = null);
        Task<Demand> FindDemandByIdAsync(int id);
        Task<Result> CreateDemandAsync(Demand demand);
        Task<Result> DeleteDemandByIdAsync(int id);
        Task<Result> UpdateDemandAsync(Demand demand);
    }
}
