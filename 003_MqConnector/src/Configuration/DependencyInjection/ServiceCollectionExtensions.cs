/*
 * Registers the connector's core services as singletons with TryAdd, so registrations the
 * application made earlier take precedence. The connection singleton is built the first time it is
 * resolved: it applies the SSL options to the shared connection factory, builds an address from
 * MqOptions, and blocks until the factory returns a connection. The returned builder is used to
 * chain option registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amqp;
using MqConnector.Amqp;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Core.Extensions.Certificates;
using Extensions.Cryptography.Extensions;

namespace MqConnector.Configuration.DependencyInjection
{
  public static class ServiceCollectionExtensions
  {
    public static IMqConnectorBuilder AddMqConnector(this IServiceCollection services)
    {
      if (services == null) throw new ArgumentNullException(nameof(services));

      // core
      services.TryAddSingleton<IConnectionFactory, AmqpConnectionFactory>();
      services.TryAddSingleton<IEqualityComparer<Address>, AddressEqualityComparer>();
      services.TryAddSingleton<IConnectionCache, ConnectionCache>();
      services.TryAddSingleton<IConnection>(provider =>
      {
        var factory = provider.GetRequiredService<IConnectionFactory>();
        var opt = provider.GetRequiredService<IOptions<MqOptions>>().Value;
        // Client certificates are appended to the factory's collection only when some were loaded.
        var certificates = opt.Ssl.LoadCertificates(provider).ToArray();
        if (certificates.Any()) factory.SSL.ClientCertificates.AddRange(certificates);
        factory.SSL.Protocols = opt.Ssl.Protocols;
        factory.SSL.CheckCertificateRevocation = opt.Ssl.CheckCertificateRevocation;
        // UseSecure selects the AMQPS scheme, but the Port option is used as given (5672 by
        // default) whichever scheme is chosen.
        var address = new Address(host: opt.Host, port: opt.Port, user: opt.UserName, password: opt.Password, path: opt.Path, scheme: opt.UseSecure ? "AMQPS" : "AMQP");
        // Blocks the resolving thread until the connection opens, so a failure here surfaces as an
        // exception from service resolution.
        return factory.CreateAsync(address).GetAwaiter().GetResult();
      });
      services.TryAddSingleton<ISession, AmqpSession>();
      services.TryAddSingleton<IMqService, AmqpService>();

      // certificates dependencies
      services.AddCertificateExtension();

      return new MqConnectorBuilder(services);
    }
  }
}
