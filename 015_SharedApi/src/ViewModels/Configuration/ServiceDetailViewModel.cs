/*
 * Abstract layer over ServiceViewModel with no members; AnalyticServiceViewModel derives from it
 * to add hosts.
 */
using Core.Serialization;
using Newtonsoft.Json;

namespace Shared.Api.ViewModels.Configuration
{
    public abstract class ServiceDetailViewModel : ServiceViewModel
    {
    }
}
