/*
 * Serves hardware definitions of four kinds (cpu, controller, disk and cloud instance), each held
 * in its own store. Most methods write a trace log and then pass the call to the matching store.
 * Paged searches for all four kinds share one generic helper. It runs the filter through the
 * constraint modifier, counts the matches, lets the paging validator fit the requested page to
 * that count, and then fetches that page. Import parses a definitions file, checks its version
 * against the one in the settings store, replaces each store's contents kind by kind, and saves
 * the new version only when nothing failed.
 */
using Core;
using Core.Extensions;
using Core.Filtering;
using Core.Models;
using Core.Paging;
using Core.Sorting;
using Extensions;
using Microsoft.Extensions.Logging;
using Predictor.Models.Hardware;
using Predictor.Models.Profile;
using Predictor.Services.Constraints;
using Predictor.Services.Parsers;
using Predictor.Stores;
using Predictor.Stores.Hardware;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Predictor.Services
{
    /// <summary>
    /// A thin layer over the four definition stores. It adds argument checks, logging, paged
    /// searching and file import. It caches nothing, so each call goes straight to a store.
    /// </summary>
    public class HardwareDefinitionService : IHardwareDefinitionService
    {
        #region Fields

        /// <summary>
        /// One store per definition kind. The paging and filtering helpers, the parser and the
        /// settings store are shared by the search and import paths.
        /// </summary>
        private readonly IControllerDefinitionStore _controllerStore;
        private readonly ICpuDefinitionStore _cpuStore;
        private readonly IDiskDefinitionStore _diskStore;
        private readonly IInstanceDefinitionStore _instanceStore;
        private readonly IHardwareDefinitionParser _parser;
        private readonly Core.Paging.IPagingValidator _pagingValidator;
        private readonly IHardwareDefinitionConstraintModifier _modifier;
        private readonly ISettingsStore _settingsStore;
        private readonly ILogger<HardwareDefinitionService> _logger;

        #endregion

        #region Constructors

        public HardwareDefinitionService(IControllerDefinitionStore controllerStore, ICpuDefinitionStore cpuStore, IDiskDefinitionStore diskStore, IInstanceDefinitionStore instanceStore, IHardwareDefinitionParser parser, Core.Paging.IPagingValidator pagingValidator, IHardwareDefinitionConstraintModifier modifier, ISettingsStore settingsStore, ILoggerFactory loggerFactory)
        {
            // The logger factory is checked first because it is only used to build the logger, not
            // stored. Every other dependency is required too, so a constructed instance never
            // holds a null collaborator.
            if (loggerFactory == null)
                throw new ArgumentNullException("loggerFactory");
            _controllerStore = controllerStore ?? throw new ArgumentNullException("controllerStore");
            _cpuStore = cpuStore ?? throw new ArgumentNullException("cpuStore");
            _diskStore = diskStore ?? throw new ArgumentNullException("diskStore");
            _instanceStore = instanceStore ?? throw new ArgumentNullException("instanceStore");
            _parser = parser ?? throw new ArgumentNullException("parser");
            _pagingValidator = pagingValidator ?? throw new ArgumentNullException("pagingValidator");
            _modifier = modifier ?? throw new ArgumentNullException("modifier");
            _settingsStore = settingsStore ?? throw new ArgumentNullException("settingsStore");
            _logger = loggerFactory.CreateLogger<HardwareDefinitionService>();
        }

        #endregion

        #region Cpu Definitions

        public Task<IList<CpuDefinition>> GetAllCpuDefinitionsAsync()
        {
            _logger.LogTrace("Getting all cpu definitions.");
            return _cpuStore.GetAllAsync();
        }

        public Task<long> CountCpuDefinitionsAsync()
        {
            _logger.LogTrace("Getting count of all cpu definitions.");
            return _cpuStore.CountAsync();
        }

        public Task<CpuDefinition> FindCpuDefinitionByIdAsync(long id)
        {
            _logger.LogTrace($"Finding cpu definition '{id}'.");
            return _cpuStore.FindByIdAsync(id);
        }

        /// <summary>
        /// This method is not async, so a null argument throws at the call itself instead of coming
        /// back as a faulted task. The same holds for the other null checks in this class.
        /// </summary>
        public Task<CpuDefinition> FindCpuDefinitionByDiscoveredTypeAsync(DiscoveredCpu discovered, PlatformType platform)
        {
            _logger.LogTrace("Finding cpu definition by discovered type.");
            // The trace log above runs before this check, so even a rejected call leaves a log
            // entry.
            if (discovered == null)
                throw new ArgumentNullException("discovered");
            return _cpuStore.FindByDiscoveredTypeAsync(discovered, platform);
        }

        #endregion

        #region Controller Definitions

        public Task<IList<ControllerDefinition>> GetAllControllerDefinitionsAsync()
        {
            _logger.LogTrace("Getting all controller definitions");
            return _controllerStore.GetAllAsync();
        }

        public Task<long> CountControllerDefinitionsAsync()
        {
            _logger.LogTrace("Getting count of all controller definitions.");
            return _controllerStore.CountAsync();
        }

        public Task<ControllerDefinition> FindControllerDefinitionByIdAsync(long id)
        {
            _logger.LogTrace($"Finding controller definition '{id}'.");
            return _controllerStore.FindByIdAsync(id);
        }

        public Task<ControllerDefinition> FindControllerDefinitionByDiscoveredTypeAsync(DiscoveredController discovered, PlatformType platform)
        {
            _logger.LogTrace("Finding controller definition by discovered type.");
            if (discovered == null)
                throw new ArgumentNullException("discovered");
            return _controllerStore.FindByDiscoveredTypeAsync(discovered, platform);
        }

        #endregion

        #region Disk Definitions

        public Task<IList<DiskDefinition>> GetAllDiskDefinitionsAsync()
        {
            _logger.LogTrace("Getting all disk definitions");
            return _diskStore.GetAllAsync();
        }

        public Task<long> CountDiskDefinitionsAsync()
        {
            _logger.LogTrace("Getting count of all disk definitions.");
            return _diskStore.CountAsync();
        }

        public Task<DiskDefinition> FindDiskDefinitionByIdAsync(long id)
        {
            _logger.LogTrace($"Finding disk definition '{id}'.");
            return _diskStore.FindByIdAsync(id);
        }

        public Task<DiskDefinition> FindDiskDefinitionByDiscoveredTypeAsync(DiscoveredDisk discovered, PlatformType platform)
        {
            _logger.LogTrace("Finding disk definition by discovered type.");
            if (discovered == null)
                throw new ArgumentNullException("discovered");
            return _diskStore.FindByDiscoveredTypeAsync(discovered, platform);
        }

        #endregion

        #region Instance Definitions

        public Task<IList<InstanceDefinition>> GetAllInstanceDefinitionsAsync()
        {
            _logger.LogTrace("Getting all cloud instance definitions.");
            return _instanceStore.GetAllAsync();
        }

        public Task<long> CountInstanceDefinitionsAsync()
        {
            _logger.LogTrace("Getting count of all cloud instance definitions.");
            return _instanceStore.CountAsync();
        }

        public Task<InstanceDefinition> FindInstanceDefinitionByIdAsync(long id)
        {
            _logger.LogTrace($"Finding cloud instance definition '{id}'.");
            return _instanceStore.FindByIdAsync(id);
        }

        public Task<InstanceDefinition> FindInstanceDefinitionByDiscoveredTypeAsync(DiscoveredInstance discovered, PlatformType platform)
        {
            _logger.LogTrace("Finding cloud instance definition by discovered type.");
            if (discovered == null)
                throw new ArgumentNullException("discovered");
            return _instanceStore.FindByDiscoveredTypeAsync(discovered, platform);
        }

        #endregion

        #region Parser

        /// <summary>
        /// This and the next three overloads only choose which store the shared paged search helper
        /// runs against. Any argument left out defaults to null.
        /// </summary>
        public Task<IPagedList<CpuDefinition>> FindCpuDefinitionsAsync(PagingConstraints paging = null, FilteringConstraints<CpuDefinition> filtering = null, SortingConstraints sorting = null)
            => FindDefinitionsAsync(_cpuStore, paging, filtering, sorting);

        public Task<IPagedList<ControllerDefinition>> FindControllerDefinitionsAsync(PagingConstraints paging = null, FilteringConstraints<ControllerDefinition> filtering = null, SortingConstraints sorting = null)
            => FindDefinitionsAsync(_controllerStore, paging, filtering, sorting);

        public Task<IPagedList<DiskDefinition>> FindDiskDefinitionsAsync(PagingConstraints paging = null, FilteringConstraints<DiskDefinition> filtering = null, SortingConstraints sorting = null)
            => FindDefinitionsAsync(_diskStore, paging, filtering, sorting);

        public Task<IPagedList<InstanceDefinition>> FindInstanceDefinitionsAsync(PagingConstraints paging = null, FilteringConstraints<InstanceDefinition> filtering = null, SortingConstraints sorting = null)
            => FindDefinitionsAsync(_instanceStore, paging, filtering, sorting);

        /// <summary>
        /// Unlike the paged overload above, this takes a raw expression filter. The filter skips
        /// the constraint modifier and the paging validator, and the whole matching, sorted set is
        /// returned.
        /// </summary>
        public Task<IList<InstanceDefinition>> FindInstanceDefinitionsAsync(Expression<Func<InstanceDefinition, bool>> filter, SortingConstraints sorting = null)
            => _instanceStore.FindAsync(q => q.Where(filter).OrderBy(sorting));

        /// <summary>
        /// The count runs with the same constraints as the page query, so the total reported with
        /// the page matches the filtered set, not the whole store. The page is validated against
        /// that total before any items are fetched.
        /// </summary>
        private async Task<IPagedList<T>> FindDefinitionsAsync<T, TDiscovered>(IDefinitionStore<T, TDiscovered> store, PagingConstraints paging, FilteringConstraints<T> filtering, SortingConstraints sorting)
            where T : class, IModel<long>
        {
            // The filtering constraints are passed through the modifier before use. When no filter
            // is given, the constraints stay null.
            var constraints = filtering == null ? null : _modifier.Modify(filtering);
            var total = await store.CountAsync(constraints.AsExpression());
            // The validator gets the total as well as the request. The page number and size used
            // below are the validated ones, which may differ from what was asked for.
            paging = _pagingValidator.Validate(total, paging);
            // Page numbers are one-based: page 3 with a page size of 20 skips (3 - 1) * 20 = 40
            // rows and takes the next 20. Sorting is applied before Skip and Take, so paging
            // follows the requested order.
            var items = await store.FindAsync(q => q.Where(constraints).OrderBy(sorting).Skip((paging.PageNumber - 1) * paging.PageSize).Take(paging.PageSize));
            // The result carries the validated paging and the filtered total along with the page's
            // items.
            return new PagedList<T>(items, total, paging);
        }

        /// <summary>
        /// Returns a failed Result instead of throwing for most problems. The exception is an empty
        /// or whitespace-only string, which is rejected before the try block and so reaches the
        /// caller as an ArgumentNullException.
        /// </summary>
        public async Task<Result> ImportDefinitionsAsync(string contents)
        {
            _logger.LogTrace("Importing all non user hardware definitions from file.");

            if (string.IsNullOrWhiteSpace(contents))
                throw new ArgumentNullException("contents");

            try
            {
                // The current version is read once, before parsing, and the parser's version
                // callback captures it.
                var currentVersion = await _settingsStore.GetHardwareDefinitionVersionAsync();

                // The callback lets the parser hand over the file's version so it can be checked.
                // It rejects the file by throwing, which the catch blocks below turn into a failed
                // Result.
                var definitionFile = await _parser.ParseAsync(contents, (importVersion) =>
                {
                    // Files below revision 12 are refused. That InvalidOperationException is not
                    // an InvalidVersionException, so it lands in the general catch and is logged
                    // there as an error.
                    if (importVersion.VersionNumber < 12)
                    {
                        _logger.LogError("File cannot be older than Revision Number '12'.");
                        throw new InvalidOperationException("File cannot be older than Revision Number '12'.");
                    }

                    // Once any version has been saved, a file must compare strictly greater than
                    // it. Re-importing the same revision, or an older one, fails. When no version
                    // has been stored yet, only the revision-12 floor applies.
                    if (currentVersion != null && importVersion <= currentVersion)
                    {
                        var message = $"File must be newer than current version.";
                        _logger.LogDebug($"{message}{Environment.NewLine}Current Version: Revision {currentVersion.VersionNumber}, Created {currentVersion.Created.ToString(CultureInfo.InvariantCulture)}{Environment.NewLine}Import Version: Revision {importVersion.VersionNumber}, Created {importVersion.Created.ToString(CultureInfo.InvariantCulture)}");
                        throw new InvalidVersionException(message, currentVersion, importVersion);
                    }
                });

                // A file that parses but yields no definitions fails here, before any store is
                // touched, so existing definitions stay in place.
                if (!definitionFile.Definitions.Any())
                {
                    _logger.LogError("Unable to parse any valid definitions.");
                    return Result.Failure(new FormatException("Unable to parse any valid definitions."));
                }

                // The result variable is reused for each store call below. Errors are gathered in
                // the failures list, so one store failing does not stop the later stores from
                // being replaced.
                var result = Result.Success;
                var failures = new List<Exception>();

                // Definitions are split by type with OfType. An import with no definitions of some
                // kind still calls ReplaceAsync with an empty list for that store.
                var controllerDefinitions = definitionFile.Definitions.OfType<ControllerDefinition>().ToList();
                _logger.LogDebug($"Importing {controllerDefinitions.Count} controller definitions.");
                // Stores are replaced in this fixed order: controller, cpu, disk, instance. If a
                // later store fails, the earlier ones keep their new contents; nothing here rolls
                // them back.
                result = await _controllerStore.ReplaceAsync(controllerDefinitions);
                if (!result.Succeeded)
                    failures.AddRange(result.Errors);

                var cpuDefinitions = definitionFile.Definitions.OfType<CpuDefinition>().ToList();
                _logger.LogDebug($"Importing {cpuDefinitions.Count} cpu definitions.");
                result = await _cpuStore.ReplaceAsync(cpuDefinitions);
                if (!result.Succeeded)
                    failures.AddRange(result.Errors);

                var diskDefinitions = definitionFile.Definitions.OfType<DiskDefinition>().ToList();
                _logger.LogDebug($"Importing {diskDefinitions.Count} disk definitions.");
                result = await _diskStore.ReplaceAsync(diskDefinitions);
                if (!result.Succeeded)
                    failures.AddRange(result.Errors);

                var instanceDefinitions = definitionFile.Definitions.OfType<InstanceDefinition>().ToList();
                _logger.LogDebug($"Importing {instanceDefinitions.Count} cloud instance definitions.");
                result = await _instanceStore.ReplaceAsync(instanceDefinitions);
                if (!result.Succeeded)
                    failures.AddRange(result.Errors);

                // The version is saved only when all of the replacements above succeeded, so a
                // retry of the same file is still accepted by the newer-than check.
                if (!failures.Any())
                {
                    // A failure to save the version is added to the same list. The definitions are
                    // already replaced, yet the call still reports failure.
                    result = await _settingsStore.SaveHardwareDefinitionVersionAsync(definitionFile.Version);
                    if (!result.Succeeded)
                        failures.AddRange(result.Errors);
                }

                // All failures are returned together, so the caller sees every failed store and
                // not just the first.
                if (failures.Any())
                {
                    _logger.LogError("Error(s) occurred importing hardware definitions.", failures.Exception());
                    return Result.Failure(failures.ToArray());
                }

                return Result.Success;
            }
            catch (InvalidVersionException invalidVersion)
            {
                return Result.Failure(invalidVersion);
            }
            catch (Exception e)
            {
                _logger.LogError("Error occurred importing hardware definitions.", e);
                return Result.Failure(e);
            }
        }

        #endregion

        #region Delete

        /// <summary>
        /// Delegates to the store's user-defined delete. Which rows may be removed is decided by
        /// the store, not here.
        /// </summary>
        public Task<Result> DeleteCpuDefinitionAsync(long id)
        {
            _logger.LogTrace($"Deleting user defined cpu definition '{id}'.");
            return _cpuStore.DeleteUserDefinedAsync(id);
        }

        public Task<Result> DeleteInstanceDefinitionAsync(long id)
        {
            _logger.LogTrace($"Deleting user defined cloud instance definition '{id}'.");
            return _instanceStore.DeleteUserDefinedAsync(id);
        }

        public Task<Result> DeleteControllerDefinitionAsync(long id)
        {
            _logger.LogTrace($"Deleting user defined controller definition '{id}'.");
            return _controllerStore.DeleteUserDefinedAsync(id);
        }

        public Task<Result> DeleteDiskDefinitionAsync(long id)
        {
            _logger.LogTrace($"Deleting user defined disk definition '{id}'.");
            return _diskStore.DeleteUserDefinedAsync(id);
        }

        #endregion

        #region Creation

        /// <summary>
        /// The null check comes after the trace log. Any other checks on the definition are left to
        /// the store's create call.
        /// </summary>
        public Task<Result> CreateCpuDefinitionAsync(CpuDefinition definition)
        {
            _logger.LogTrace($"Creating user defined cpu definition.");
            if (definition == null)
                throw new ArgumentNullException("definition");
            return _cpuStore.CreateAsync(definition);
        }

        public Task<Result> CreateInstanceDefinitionAsync(InstanceDefinition definition)
        {
            _logger.LogTrace($"Creating user defined cloud instance definition.");
            if (definition == null)
                throw new ArgumentNullException("definition");
            return _instanceStore.CreateAsync(definition);
        }

        public Task<Result> CreateControllerDefinitionAsync(ControllerDefinition definition)
        {
            _logger.LogTrace($"Creating user defined controller definition.");
            if (definition == null)
                throw new ArgumentNullException("definition");
            return _controllerStore.CreateAsync(definition);
        }

        public Task<Result> CreateDiskDefinitionAsync(DiskDefinition definition)
        {
            _logger.LogTrace($"Creating user defined disk definition.");
            if (definition == null)
                throw new ArgumentNullException("definition");
            return _diskStore.CreateAsync(definition);
        }

        #endregion

        #region Updating

        public Task<Result> UpdateCpuDefinitionAsync(CpuDefinition definition)
        {
            // The null-conditional in the log message lets the trace log run before the null check
            // without itself throwing.
            _logger.LogTrace($"Updating user defined cpu definition '{definition?.Id}'.");
            if (definition == null)
                throw new ArgumentNullException("definition");
            return _cpuStore.UpdateAsync(definition);
        }

        public Task<Result> UpdateInstanceDefinitionAsync(InstanceDefinition definition)
        {
            _logger.LogTrace($"Updating user defined cloud instance definition '{definition?.Id}'.");
            if (definition == null)
                throw new ArgumentNullException("definition");
            return _instanceStore.UpdateAsync(definition);
        }

        public Task<Result> UpdateControllerDefinitionAsync(ControllerDefinition definition)
        {
            _logger.LogTrace($"Updating user defined controller definition '{definition?.Id}'.");
            if (definition == null)
                throw new ArgumentNullException("definition");
            return _controllerStore.UpdateAsync(definition);
        }

        public Task<Result> UpdateDiskDefinitionAsync(DiskDefinition definition)
        {
            _logger.LogTrace($"Updating user defined disk definition '{definition?.Id}'.");
            if (definition == null)
                throw new ArgumentNullException("definition");
            return _diskStore.UpdateAsync(definition);
        }

        #endregion
    }
}
