/*
 * Registers connector options under a named options instance or the default name, either bound
 * from a configuration section or set by a delegate. Both paths register through ConfigureSecure
 * instead of the plain Configure. Each overload returns the same builder so that calls can be
 * chained.
 */
using System;
using Amqp;
using MqConnector.Configuration.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Extensions.Cryptography.Extensions;

namespace MqConnector.Configuration.DependencyInjection
{
  public static class MqConnectorBuilderExtensions
  {
    public static IMqConnectorBuilder AddConnector(this IMqConnectorBuilder builder, IConfiguration configuration)
    {
      // The default name is the instance that IOptions<MqOptions>.Value returns, which is what the
      // connection registration reads; other names must be read through IOptionsMonitor or
      // IOptionsSnapshot.
      return AddConnector(builder, Options.DefaultName, configuration);
    }
    public static IMqConnectorBuilder AddConnector(this IMqConnectorBuilder builder, string name, IConfiguration configuration)
    {
      if (builder == null) throw new ArgumentNullException(nameof(builder));
      if (name == null) throw new ArgumentNullException(nameof(name));
      if (configuration == null) throw new ArgumentNullException(nameof(configuration));

      // AddOptions may be called repeatedly because it only adds the options services when they
      // are absent.
      builder.Services.AddOptions();
      builder.Services.ConfigureSecure<MqOptions>(name, configuration);

      return builder;
    }
    public static IMqConnectorBuilder AddConnector(this IMqConnectorBuilder builder, Action<MqOptions> optionsConfig)
    {
      return AddConnector(builder, Options.DefaultName, optionsConfig);
    }
    public static IMqConnectorBuilder AddConnector(this IMqConnectorBuilder builder, string name, Action<MqOptions> optionsConfig)
    {
      if (builder == null) throw new ArgumentNullException(nameof(builder));
      if (name == null) throw new ArgumentNullException(nameof(name));
      if (optionsConfig == null) throw new ArgumentNullException(nameof(optionsConfig));

      builder.Services.AddOptions();
      builder.Services.ConfigureSecure(name, optionsConfig);

      return builder;
    }
  }
}
