/*
 * Holds the service collection so that further metrics registration can continue from the builder
 * that AddMetrics returns.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Metrics.Configuration.DependencyInjection;

public interface IMetricsBuilder
{
  IServiceCollection Services { get; }
}

public class MetricsBuilder : IMetricsBuilder
{
  public MetricsBuilder(IServiceCollection services)
  {
    // A null collection is rejected here, so Services is never null.
    Services = services ?? throw new ArgumentNullException(nameof(services));
  }

  public IServiceCollection Services { get; }
}
