/*
 * Builds a definition file version from a list of settings by reading the VersionNumber and
 * Created entries of HardwareRevision type. A missing entry returns null with a debug log, and an
 * unparsable value returns null with an error log. A version is created only when both values
 * parse. The destination argument is not used.
 */
namespace Predictor.EntityFramework.Mappers.Converters;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AutoMapper;
using Microsoft.Extensions.Logging;
using Models.Hardware;
using Shared.EntityFramework.Entities;

using SettingType = Shared.EntityFramework.Entities.SettingType;
using ITypeConverter = AutoMapper.ITypeConverter<
    System.Collections.Generic.IList<Shared.EntityFramework.Entities.Setting>,
    Models.Hardware.DefinitionFileVersion>;

public class LoadDefinitionFileVersionConverter : ITypeConverter {
    private readonly ILogger<LoadDefinitionFileVersionConverter> _logger;

    public LoadDefinitionFileVersionConverter(ILoggerFactory loggerFactory) {
        if (loggerFactory is null)
            throw new ArgumentNullException(nameof(loggerFactory));

        _logger = loggerFactory.CreateLogger<LoadDefinitionFileVersionConverter>();
    }

    public DefinitionFileVersion Convert(IList<Setting> source, DefinitionFileVersion destination, ResolutionContext context) {
        // If no setting has the HardwareRevision type, null is returned without logging anything.
        if (source is null || source.All(x => x.Type != SettingType.HardwareRevision))
            return null;

        // If a name occurs more than once, the first matching setting wins.
        var versionNumber = source.FirstOrDefault(x => x.Type == SettingType.HardwareRevision && x.Name == "VersionNumber");
        var createDate = source.FirstOrDefault(x => x.Type == SettingType.HardwareRevision && x.Name == "Created");
        if (versionNumber?.Value is null || createDate?.Value is null) {
            _logger.LogDebug("Could not find 'VersionNumber' or 'Created' setting.");
            return null;
        }

        // The number is parsed with the invariant culture. For example, "42" gives 42, while "4.2"
        // fails and is logged.
        if (!int.TryParse(versionNumber.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number)) {
            _logger.LogError($"Unable to parse version number '{versionNumber.Value}'.");
            return null;
        }

        // The invariant culture keeps parsing of the stored date text independent of the server's
        // culture settings.
        if (!DateTime.TryParse(createDate.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var created)) {
            _logger.LogError($"Unable to parse created date '{createDate.Value}'.");
            return null;
        }

        return new DefinitionFileVersion(number, created);
    }
}
