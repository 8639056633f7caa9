/*
 * Exposes the service collection that connector registration code adds services to.
 */
using Microsoft.Extensions.DependencyInjection;

namespace MqConnector.Configuration.DependencyInjection
{
    public interface IMqConnectorBuilder
    {
        IServiceCollection Services { get; }
    }
}
