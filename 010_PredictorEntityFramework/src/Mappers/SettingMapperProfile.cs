/*
 * Converts calibration settings and definition file versions to and from lists of Setting
 * entities, so each settings object is stored as rows. Saving uses the generic
 * SaveSettingsConverter for both types. Loading calibration settings uses the generic
 * LoadSettingsConverter, but loading a definition file version goes through its own
 * LoadDefinitionFileVersionConverter.
 */
using AutoMapper;

using Predictor.EntityFramework.Mappers.Converters;
using Predictor.Models.Hardware;
using Predictor.Models.Settings;

using Shared.EntityFramework.Entities;
using Shared.EntityFramework.Mappers.Converters;

using System.Collections.Generic;

namespace Predictor.EntityFramework.Mappers;

public class SettingMapperProfile : Profile
{
    public SettingMapperProfile()
    {
        CreateMap<CalibrationSettings, System.Collections.Generic.IList<Setting>>()
            .ConvertUsing<SaveSettingsConverter<CalibrationSettings>>();

        CreateMap<IList<Setting>, CalibrationSettings>()
            .ConvertUsing<LoadSettingsConverter<CalibrationSettings>>();

        CreateMap<DefinitionFileVersion, System.Collections.Generic.IList<Setting>>()
            .ConvertUsing<SaveSettingsConverter<DefinitionFileVersion>>();

        CreateMap<System.Collections.Generic.IList<Setting>, DefinitionFileVersion>()
            .ConvertUsing<LoadDefinitionFileVersionConverter>();
    }
}
