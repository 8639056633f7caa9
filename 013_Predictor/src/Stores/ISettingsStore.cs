/*
 * Extends the shared settings store with saving and reading calibration settings and the hardware
 * definition file version.
 */
using Core;
using Core.Stores;
using Predictor.Models.Hardware;
using Predictor.Models.Settings;
using System.Threading;
using System.Threading.Tasks;

namespace Predictor.Stores
{
    /// <summary>
    /// The base is fully qualified because it has the same simple name as this interface.
    /// </summary>
    public interface ISettingsStore : Shared.Stores.ISettingsStore
    {
        Task<Result> SaveCalibrationSettingsAsync(CalibrationSettings settings, CancellationToken token = default(CancellationToken));
        Task<CalibrationSettings> GetCalibrationSettingsAsync(CancellationToken token = default(CancellationToken));
        Task<Result> SaveHardwareDefinitionVersionAsync(DefinitionFileVersion version, CancellationToken token = default);
        Task<DefinitionFileVersion> GetHardwareDefinitionVersionAsync(CancellationToken token = default);
    }
}
