/*
 * Converts add-system events in both directions between the model and entity hierarchies, choosing
 * the concrete subtype from the runtime type of the source. A cloud source maps to the cloud
 * subtype, and any other source maps to the physical subtype. When the caller passes a destination
 * of the matching subtype, the injected mapper fills it in place; otherwise it builds a new
 * object. The two Convert methods mirror each other, so a change to one usually needs the same
 * change in the other.
 */
namespace Predictor.EntityFramework.Mappers.Converters;

using System;
using AutoMapper;
using ITypeConverter = AutoMapper.ITypeConverter<
    Models.Events.AddSystemEvent,
    Entities.Events.AddSystemEvent>;
using ITypeConverterInverted = AutoMapper.ITypeConverter<
    Entities.Events.AddSystemEvent,
    Models.Events.AddSystemEvent>;

public class AddSystemEventConverter : ITypeConverter, ITypeConverterInverted {
    private readonly IMapper _mapper;

    public AddSystemEventConverter(IMapper mapper) {
        _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    public Entities.Events.AddSystemEvent Convert(Models.Events.AddSystemEvent source, Entities.Events.AddSystemEvent destination, ResolutionContext context) {
        // A null source yields null, so a missing event stays missing on the other side.
        if (source is null)
            return null;

        switch (source) {
            case Models.Events.AddCloudSystemEvent cloudSystemEvent: {
                // A cloud destination is reused in place. A null or physical destination is not
                // reused, and a new cloud entity is returned instead.
                return destination is Entities.Events.AddCloudSystemEvent createdCloudSystemEvent
                    ? _mapper.Map(cloudSystemEvent, createdCloudSystemEvent)
                    : _mapper.Map<Entities.Events.AddCloudSystemEvent>(cloudSystemEvent);
            }
            default: {
                // A null or cloud destination cannot receive physical data, so a new physical
                // entity is built. Any other destination is cast to the physical subtype, so it
                // must already be one.
                return destination is null or Entities.Events.AddCloudSystemEvent
                    ? _mapper.Map<Entities.Events.AddPhysicalSystemEvent>(source)
                    : _mapper.Map(source, (Entities.Events.AddPhysicalSystemEvent)destination);
            }
        }
    }

    public Models.Events.AddSystemEvent Convert(Entities.Events.AddSystemEvent source, Models.Events.AddSystemEvent destination, ResolutionContext context) {
        if (source is null)
            return null;

        switch (source) {
            case Entities.Events.AddCloudSystemEvent cloudSystemEvent: {
                return destination is Models.Events.AddCloudSystemEvent createdCloudSystemEvent
                    ? _mapper.Map(cloudSystemEvent, createdCloudSystemEvent)
                    : _mapper.Map<Models.Events.AddCloudSystemEvent>(cloudSystemEvent);
            }
            default: {
                return destination is null or Models.Events.AddCloudSystemEvent
                    ? _mapper.Map<Models.Events.AddPhysicalSystemEvent>(source)
                    : _mapper.Map(source, (Models.Events.AddPhysicalSystemEvent)destination);
            }
        }
    }
}
