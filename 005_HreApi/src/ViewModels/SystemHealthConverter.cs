/*
 * AutoMapper converter that picks the concrete health view model from the health type in Data.
 * Unhealthy and at-risk entries get a subtype filled in two passes, and every other type becomes
 * an Ok view model.
 */
using System;
using AutoMapper;
using Hre.Models;

namespace Hre.Api.ViewModels
{
    public class SystemHealthConverter : ITypeConverter<SystemHealth, SystemHealthViewModel>
    {
        private readonly IMapper _mapper;

        public SystemHealthConverter(IMapper mapper)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public SystemHealthViewModel Convert(SystemHealth source, SystemHealthViewModel destination, ResolutionContext context)
        {
            // A null source or missing Data maps to null rather than to an Ok model.
            if (source?.Data == null)
                return null;

            if (source.Data.Type == HealthType.Unhealthy)
            {
                // The first pass copies the SystemHealth fields, and the second copies the
                // type-specific Data fields onto the same instance.
                var model = _mapper.Map<SystemUnHealthyViewModel>(source);
                _mapper.Map(source.Data as UnHealthyData, model);
                return model;
            }
            else if (source.Data.Type == HealthType.AtRisk)
            {
                var model = _mapper.Map<SystemAtRiskViewModel>(source);
                _mapper.Map(source.Data as AtRiskData, model);
                return model;
            }

            return _mapper.Map<SystemOkViewModel>(source);
        }
    }
}
