using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Core;
using Core.EntityFramework.Stores;
using Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Shared.EntityFramework.Entities;
using Shared.Stores;

namespace Shared.EntityFramework.Stores
{
    /// <summary>
    /// Represents a new instance of a persistence store for the specified setting type.
    /// </summary>
    public class SettingsStore
        : BaseEntityStore<SharedContext>,
            ISettingsStore
    {
        /// <summary>
        ///     A constructor that takes an instance of <see cref="SharedContext" />and a <see cref="IMapper" />.
        /// </summary>
        /// <param name="context">An database context.</param>
        /// <param name="mapper">A mapper to map entities.</param>
        /// <param name="loggerFactory">A logger factory.</param>
        public SettingsStore(SharedContext context, IMapper mapper, ILoggerFactory loggerFactory)
            : base(context, mapper, loggerFactory?.CreateLogger<SettingsStore>())
        {
        }

        #region "Public methods"

        /// <summary>
        /// Save a new timestamp for when the job ran.
        /// </summary>
        /// <param name="jobName">The job configuration name/id.</param>
        /// <param name="runTime">The job run timestamp.</param>
        /// <param name="token">The cancellation token.</param>
        /// <returns></returns>
        public async Task<Result> SaveJobRuntimeAsync(string jobName, DateTimeOffset runTime, CancellationToken token = default)
        {
            // Cancellation and disposal are checked before the job name is validated. An empty
            // name throws just like a null one.
            token.ThrowIfCancellationRequested();
            ThrowIfDisposed();
            if (string.IsNullOrEmpty(jobName)) { throw new ArgumentNullException(nameof(jobName)); }
            // Type and Name together form the primary key, so at most one timestamp row exists per
            // job.
            var setting = await Context.Settings.FirstOrDefaultAsync(x => x.Type == SettingType.Timestamp && x.Name == jobName, token);
            // The first run adds a row and later runs overwrite it. The value is stored as Unix
            // milliseconds, e.g. one second after the epoch becomes "1000".
            if (setting == null)
            {
                /* Add new job runtime setting... */
                await Context.Settings.AddAsync(new Setting
                {
                    Name = jobName,
                    Type = SettingType.Timestamp,
                    Value = runTime.ToUnixTimeMilliseconds().ToString()
                }, token);
            }
            else
            {
                /* Update job runtime setting... */
                setting.Value = runTime.ToUnixTimeMilliseconds().ToString();
            }
            // Only failures while saving come back as Result.Failure. Exceptions from the lookup
            // above still propagate to the caller.
            try
            {
                await AutoSaveChangesAsync(token);
            }
            catch (Exception exception)
            {
                Logger.LogError($"Unable to update job '{jobName}' run time.", exception);
                return Result.Failure(exception);
            }
            return Result.Success;
        }

        /// <summary>
        /// Get the timestamp for when the job last ran.
        /// </summary>
        /// <param name="jobName">The job configuration name/id.</param>
        /// <param name="token">The cancellation token.</param>
        /// <returns></returns>
        public async Task<DateTimeOffset?> GetJobRuntimeAsync(string jobName, CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            ThrowIfDisposed();
            if (string.IsNullOrEmpty(jobName)) { throw new ArgumentNullException(nameof(jobName)); }
            var setting = await Context.Settings.FirstOrDefaultAsync(x => x.Type == SettingType.Timestamp && x.Name == jobName, token);
            // Returns null when no row exists, because TryParse on a null value fails, and also
            // when the stored text is not an integer. Parsing uses the invariant culture.
            if (long.TryParse(setting?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var runtime))
            {
                return runtime.ToDateTimeOffset();
            }
            return null;
        }

        #endregion
    }
}
