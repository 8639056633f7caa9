/*
 * Registers AutoMapper maps from service configuration and synchronization status models to API
 * view models. Each service map renames Name to ServiceName and skips Links. Analytic services
 * carry a Hosts list built from their synchronization status, with each status object feeding both
 * a host entry and the sync status nested inside it.
 */
using AutoMapper;
using Shared.Models;
using Shared.Models.Status;

namespace Shared.Api.ViewModels.Configuration
{
    /// <summary>
    /// View model mapper profiles for external service configuration and status.
    /// </summary>
    public class ServiceMapperProfile : Profile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceMapperProfile"/> class.
        /// </summary>
        public ServiceMapperProfile()
        {
            // The Include call below makes mapping an AnalyticService through this base map
            // produce an AnalyticServiceViewModel rather than a plain ServiceDetailViewModel.
            CreateMap<Service, ServiceDetailViewModel>()
                .ForMember(x => x.ServiceName,
                    opt =>
                    {
                        opt.MapFrom(src => src.Name);
                    })
                .ForMember(x => x.Links,
                    opt =>
                    {
                        // Links gets no value from the source here, so the result keeps the view
                        // model's default Links.
                        opt.Ignore();
                    })
                .Include<AnalyticService, AnalyticServiceViewModel>();

            CreateMap<AnalyticService, AnalyticServiceViewModel>()
                .ForMember(x => x.ServiceName,
                    opt =>
                    {
                        opt.MapFrom(src => src.Name);
                    })
                .ForMember(x => x.Links,
                    opt =>
                    {
                        opt.Ignore();
                    })
                .ForMember(x => x.Hosts,
                    opt =>
                    {
                        // Hosts is filled from SynchronizationStatus, which AutoMapper resolves
                        // through the AnalyticSyncStatus-to-AnalyticServiceHostViewModel map
                        // declared below.
                        opt.MapFrom(src => src.SynchronizationStatus);
                    });

            CreateMap<AnalyticSyncStatus, AnalyticServiceHostViewModel>()
                .ForMember(x => x.SyncStatus,
                    opt =>
                    {
                        // The whole source object is passed, not one of its members, so SyncStatus
                        // is built by the AnalyticSyncStatus-to-AnalyticServiceSyncStatusViewModel
                        // map declared next.
                        opt.MapFrom(src => src);
                    })
                .ForMember(x => x.Host,
                    opt =>
                    {
                        opt.MapFrom(src => src.Host);
                    })
                .ForMember(x => x.IsPrimary,
                    opt =>
                    {
                        opt.MapFrom(src => src.IsPrimary);
                    });

            // Only the three date members are renamed; any other members rely on AutoMapper
            // matching same-named properties.
            CreateMap<AnalyticSyncStatus, AnalyticServiceSyncStatusViewModel>()
                .ForMember(x => x.CreatedTime,
                    opt =>
                    {
                        opt.MapFrom(src => src.DateCreated);
                    })
                .ForMember(x => x.UpdateTime,
                    opt =>
                    {
                        opt.MapFrom(src => src.DateLastUpdated);
                    })
                .ForMember(x => x.LastHeartBeatTime,
                    opt =>
                    {
                        opt.MapFrom(src => src.DateLastHeartBeat);
                    });

            // ServiceName set here is written to JSON as "Name" by ServiceViewModel's JsonProperty
            // attribute.
            CreateMap<ServiceOverview, ServiceViewModel>()
                .ForMember(x => x.ServiceName,
                    opt =>
                    {
                        opt.MapFrom(src => src.Name);
                    })
                .ForMember(x => x.Links,
                    opt =>
                    {
                        opt.Ignore();
                    });
        }
    }
}
