/*
 * Hands out AMQP connections per address, reusing a cached open connection when there is one and
 * otherwise opening a new one through the library's ConnectionFactory. The lookup is
 * double-checked: first a check with no lock, then a recheck under a static semaphore, so only one
 * connection is opened at a time across all instances. The library factory is built lazily, or
 * eagerly when transport providers are passed, and the default creation installs the injected
 * certificate validation callback on it. SSL and SASL expose that library factory's settings, so
 * changes made to them apply to the connections it opens afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Amqp;
using Amqp.Framing;
using Microsoft.Extensions.Logging;

using Core.Extensions.Certificates;
// ReSharper disable ParameterHidesMember

namespace MqConnector.Amqp;

public class AmqpConnectionFactory : IConnectionFactory
{
  private readonly IConnectionCache _connectionCache;
  private readonly ILoggerFactory _loggerFactory;
  private readonly ILogger<AmqpConnectionFactory> _logger;
  private readonly ICertificateValidation _certificateValidation;
  private ConnectionFactory _connectionFactory;

  /// <summary>
  /// Built on first access without transport providers, unless the providers constructor has
  /// already set the field.
  /// </summary>
  internal virtual ConnectionFactory ConnectionFactory => _connectionFactory ?? (_connectionFactory = InvokeCreateConnectionFactory());

  public AmqpConnectionFactory(IConnectionCache cache, ILoggerFactory loggerFactory, ICertificateValidation certificateValidation)
  {
    _connectionCache = cache ?? throw new ArgumentNullException(nameof(cache));
    _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
    _certificateValidation = certificateValidation ?? throw new ArgumentNullException(nameof(certificateValidation));
    _logger = _loggerFactory.CreateLogger<AmqpConnectionFactory>();
  }

  public AmqpConnectionFactory(IEnumerable<TransportProvider> providers, IConnectionCache cache, ILoggerFactory loggerFactory, ICertificateValidation certificateValidation)
    : this(cache, loggerFactory,certificateValidation)
  {
    if (providers == null) throw new ArgumentNullException(nameof(providers));

    // Creating the factory here means the lazy property never replaces it with a factory that has
    // no providers.
    _connectionFactory = InvokeCreateConnectionFactory(providers);
  }


  public virtual Task<IConnection> CreateAsync(Address address)
  {
    return GetConnectionAsync(address);
  }
  public virtual Task<IConnection> CreateAsync(Address address, Open open, OnOpened onOpened)
  {
    return GetConnectionAsync(address, open, onOpened);
  }
  private async Task<IConnection> GetConnectionAsync(Address address, Open open = null, OnOpened onOpened = null)
  {
    // Fast path with no lock: a cached connection that is still open is returned directly.
    if (!_connectionCache.TryGetValue(address, out IConnection result) || result.IsClosed)
    {
      await ConnectionLock.WaitAsync();
      try
      {
        // Rechecks inside the lock because another caller may have opened and cached a connection
        // for this address while this one was waiting.
        if (!_connectionCache.TryGetValue(address, out result) || result.IsClosed)
        {
          // A closed cached entry is disposed before it is replaced; the null-conditional covers
          // the case where nothing was cached.
          result?.Dispose();
          global::Amqp.Connection connection;
          // The open frame and callback are used only when both are supplied; if only one is
          // given, both are ignored.
          if (open != null && onOpened != null)
          {
            connection = await ConnectionFactory.CreateAsync(address, open, onOpened);
            result = new AmqpConnection(connection, address, this, _loggerFactory);
          }
          else
          {
            connection = await ConnectionFactory.CreateAsync(address);
            result = new AmqpConnection(connection, address, this, _loggerFactory);
          }
          // The callback only logs. It does not remove the cache entry, so a closed connection is
          // replaced on the next request for that address.
          result.Connection.AddClosedCallback((sender, error) =>
          {
            if (result?.Connection.Error != null)
            {
              _logger.LogDebug($"Connection to '{address.Scheme}://{address.Host}:{address.Port}{address.Path}' was closed due to '{result.Connection.Error}'.");
            }
            else _logger.LogDebug($"Connection closed to '{address.Scheme}://{address.Host}:{address.Port}{address.Path}.'");
          });
          _logger.LogDebug($"Connection opened to '{address.Scheme}://{address.Host}:{address.Port}{address.Path}'.");
          // Overwrites any stale entry for the same address; the cache decides which keys count as
          // equal.
          _connectionCache[address] = result;
        }
      }
      finally
      {
        ConnectionLock.Release();
      }
    }
    return result;
  }



  public virtual ConnectionFactory.SslSettings SSL => ConnectionFactory.SSL;
  public virtual ConnectionFactory.SaslSettings SASL => ConnectionFactory.SASL;


  protected virtual ConnectionFactory InvokeCreateConnectionFactory(IEnumerable<TransportProvider> providers = null)
  {
    var factory = providers == null
      ? new ConnectionFactory()
      : new ConnectionFactory(providers);

    factory.SSL.RemoteCertificateValidationCallback = _certificateValidation.DefaultCertificateValidation;

    return factory;
  }

  /// <summary>
  /// Static, so all factory instances in the process share this lock; the counts of 1 and 1 allow
  /// one holder at a time.
  /// </summary>
  private static readonly SemaphoreSlim ConnectionLock = new SemaphoreSlim(1, 1);
}
