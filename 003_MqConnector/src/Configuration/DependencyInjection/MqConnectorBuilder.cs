/*
 * Holds the service collection so connector extension methods can keep adding registrations to the
 * same container after AddMqConnector returns.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace MqConnector.Configuration.DependencyInjection
{
  public class MqConnectorBuilder : IMqConnectorBuilder
  {
    public MqConnectorBuilder(IServiceCollection services)
    {
      Services = services ?? throw new ArgumentNullException(nameof(services));
    }

    public IServiceCollection Services { get; }
  }
}
