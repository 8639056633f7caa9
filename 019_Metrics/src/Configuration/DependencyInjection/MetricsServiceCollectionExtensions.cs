/*
 * Registers the metrics services in a dependency-injection container and returns a builder over
 * the same collection for further configuration.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Metrics.Services;
using MqConnector.Configuration.DependencyInjection;
using Shared.Configuration.DependencyInjection;
using System;

namespace Metrics.Configuration.DependencyInjection;

public static class MetricsServiceCollectionExtensions
{
  public static IMetricsBuilder AddMetrics(this IServiceCollection services)
  {
    if (services == null)
    {
      throw new ArgumentNullException(nameof(services));
    }

    // Shared and message-queue connector registrations are added before the metrics services.
    services.AddShared();
    services.AddMqConnector();

    // TryAddScoped skips any interface that is already registered, so an earlier custom
    // implementation is kept rather than replaced.
    services.TryAddScoped<IAnalyticService, AnalyticService>();
    services.TryAddScoped<IMetricService, MetricService>();
    services.TryAddScoped<IResourceService, ResourceService>();

    return new MetricsBuilder(services);
  }
}
