/*
 * Stores calibration settings and the hardware definition file version as rows of Setting
 * entities, with each group kept apart by its SettingType. Each save method loads the stored rows
 * of its type and maps the model into a list of Setting values. It updates a stored row whose Name
 * matches, adds any value with no match, saves, and then maps the loaded rows back onto the
 * caller's object. Each get method loads the rows of one type and maps them into a model.
 */
using AutoMapper;
using Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Predictor.Models.Hardware;
using Predictor.Models.Settings;
using Predictor.Stores;
using Shared.EntityFramework;
using Shared.EntityFramework.Entities;
using Shared.EntityFramework.Stores;

namespace Predictor.EntityFramework.Stores
{
    /// <summary>
    /// Adds the two predictor setting groups to the shared settings store, whose Context, Mapper,
    /// Logger, ThrowIfDisposed and AutoSaveChangesAsync this class uses.
    /// </summary>
    public class SettingsStore : Shared.EntityFramework.Stores.SettingsStore, ISettingsStore
    {
        public SettingsStore(PredictorContext context, IMapper mapper, ILoggerFactory loggerFactory) : base(context, mapper, loggerFactory) {}

        public async Task<Result> SaveCalibrationSettingsAsync(CalibrationSettings settings, CancellationToken cancellationToken = default)
        {
            // Cancellation is checked first, then disposal, and only then the argument; a null
            // model throws rather than coming back as a failed Result.
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();
            
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            // attempt to find existing calibration settings
            List<Setting> entities = await Context.Settings.Where(x => x.Type == SettingType.Calibration).ToListAsync(cancellationToken);
            // Matching below uses only Name, so the mapped values must carry the same names as the
            // stored calibration rows to update them instead of adding new ones.
            IList<Setting> values = Mapper.Map<IList<Setting>>(settings);
            
            // determine if we need to add or update the settings entities
            foreach (Setting value in values)
            {
                // For example, a stored row and a mapped value both named "A" mean the stored row
                // takes the new Value; if there is no stored "A", the mapped value is staged as a
                // new row.
                Setting? entity = entities.FirstOrDefault(x => x.Name == value.Name);
                if (entity != null)
                {
                    entity.Value = value.Value;
                }
                else
                {
                    await Context.Settings.AddAsync(value, cancellationToken);
                }
            }
            
            // attempt to save changes
            try
            {
                // Any exception from saving, including one raised by cancellation at this point,
                // is logged and returned as a failed Result instead of being thrown.
                await AutoSaveChangesAsync(cancellationToken);
            }
            catch (Exception e)
            {
                Logger.LogError("Unable to update calibration settings.", e);
                return Result.Failure(e);
            }
            
            // The loaded rows now hold the new values and are copied back onto the caller's
            // settings object.
            Mapper.Map(entities, settings);
            
            return Result.Success;
        }
        
        public async Task<CalibrationSettings> GetCalibrationSettingsAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();
            
            List<Setting> entities = await Context.Settings.Where(x => x.Type == SettingType.Calibration).ToListAsync(cancellationToken);
            
            return Mapper.Map<CalibrationSettings>(entities);
        }
        
        public async Task<Result> SaveHardwareDefinitionVersionAsync(DefinitionFileVersion version, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();

            if (version == null)
            {
                throw new ArgumentNullException(nameof(version));
            }

            // attempt to find existing hardware definition version settings
            List<Setting> entities = await Context.Settings.Where(x => x.Type == SettingType.HardwareRevision).ToListAsync(cancellationToken);
            // Same flow as the calibration save, but limited to HardwareRevision rows.
            IList<Setting> values = Mapper.Map<IList<Setting>>(version);
            
            // determine if we need to add or update the settings entities
            foreach (Setting value in values)
            {
                Setting? entity = entities.FirstOrDefault(x => x.Name == value.Name);
                if (entity != null)
                {
                    entity.Value = value.Value;
                }
                else
                {
                    await Context.Settings.AddAsync(value, cancellationToken);
                }
            }
            
            // attempt to save changes
            try
            {
                await AutoSaveChangesAsync(cancellationToken);
            }
            catch (Exception e)
            {
                Logger.LogError("Unable to update hardware definition version settings.", e);
                return Result.Failure(e);
            }
            
            // Copies the loaded HardwareRevision rows back onto the caller's version object.
            Mapper.Map(entities, version);
            
            return Result.Success;
        }
        
        public async Task<DefinitionFileVersion> GetHardwareDefinitionVersionAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();
            
            List<Setting> entities = await Context.Settings.Where(x => x.Type == SettingType.HardwareRevision).ToListAsync(cancellationToken);
            
            // The model is built only from rows of type HardwareRevision, so calibration rows
            // never leak into it.
            return Mapper.Map<DefinitionFileVersion>(entities);
        }
    }
}
