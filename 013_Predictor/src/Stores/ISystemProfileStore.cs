/*
 * Declares asynchronous persistence for system profiles keyed by a string system id. A whole
 * profile can be found, listed, counted, updated or deleted. Its CPU, instance, controller and
 * disk parts can be read and deleted separately, and controllers and disks are addressed by system
 * id plus name. Every member takes an optional cancellation token.
 */
using Core;
using Core.Stores;
using Predictor.Models.Profile;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Predictor.Stores
{
    public interface ISystemProfileStore : IBaseStore
    {
        /// <summary>
        /// The optional query is an IQueryable-to-IQueryable expression, so callers can compose
        /// filters, ordering or paging.
        /// </summary>
        Task<IList<SystemProfile>> FindAsync(Expression<Func<IQueryable<SystemProfile>, IQueryable<SystemProfile>>> query = null, CancellationToken cancellationToken = default);
        Task<IList<SystemProfile>> GetAllAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// Deletion comes as two overloads, one with the profile instance and one by system id.
        /// </summary>
        Task<Result> DeleteAsync(SystemProfile model, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// The optional filter is a predicate expression, and the count is a long.
        /// </summary>
        Task<long> CountAsync(Expression<Func<SystemProfile, bool>> filter = null, CancellationToken cancellationToken = default);
        Task<SystemProfile> FindBySystemIdAsync(string systemId, CancellationToken cancellationToken = default(CancellationToken));
        Task<Result> DeleteAsync(string systemId, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Part-level deletes remove one piece of a profile. CPU and instance parts take only the
        /// system id, while controllers and disks also take a name.
        /// </summary>
        Task<Result> DeleteCpuProfileAsync(string systemId, CancellationToken cancellationToken = default(CancellationToken));
        Task<Result> DeleteControllerProfileAsync(string systemId, string name, CancellationToken cancellationToken = default(CancellationToken));
        Task<Result> DeleteDiskProfileAsync(string systemId, string name, CancellationToken cancellationToken = default);
        /// <summary>
        /// Updates take a whole SystemProfile. There is no member here for updating a single part.
        /// </summary>
        Task<Result> UpdateAsync(SystemProfile model, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Per-part reads return a single CPU or instance profile, and controller and disk profiles
        /// as lists per system.
        /// </summary>
        Task<CpuProfile> FindCpuProfileBySystemIdAsync(string systemId, CancellationToken cancellationToken = default(CancellationToken));
        Task<IList<ControllerProfile>> FindControllerProfilesBySystemIdAsync(string systemId, CancellationToken cancellationToken = default(CancellationToken));
        Task<IList<DiskProfile>> FindDiskProfilesBySystemIdAsync(string systemId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Single controller and disk reads need both the system id and the name.
        /// </summary>
        Task<ControllerProfile> FindControllerProfileBySystemIdAndNameAsync(string systemId, string name, CancellationToken cancellationToken = default(CancellationToken));
        Task<DiskProfile> FindDiskProfileBySystemIdAndNameAsync(string systemId, string name, CancellationToken cancellationToken = default(CancellationToken));
        Task<InstanceProfile> FindInstanceProfileBySystemIdAsync(string systemId, CancellationToken cancellationToken = default);
        Task<Result> DeleteInstanceProfileAsync(string systemId, CancellationToken cancellationToken = default(CancellationToken));
    }
}
