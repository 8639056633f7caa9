/*
 * Wraps an AMQP library connection together with the address it was opened to and the factory that
 * made it. Its close operations refuse to run once the wrapper is disposed. Disposing or
 * finalizing closes the underlying connection if it is still open, but only the Dispose path marks
 * the wrapper as disposed. IsClosed reports true when no connection is held.
 */
using System;
using System.Threading.Tasks;
using Amqp;
using Amqp.Framing;
using Microsoft.Extensions.Logging;

namespace MqConnector.Amqp;

public class AmqpConnection : IConnection
{
  private readonly ILogger<AmqpConnection> _logger;
  // Flag: Has Dispose already been called?
  private bool _disposed = false;

  public global::Amqp.Connection Connection { get; }

  /// <summary>
  /// Checks only the logger factory. Connection, Address and Factory stay null when this
  /// constructor is used alone, so IsClosed then reports true.
  /// </summary>
  internal AmqpConnection(ILoggerFactory loggerFactory)
  {
    _logger = loggerFactory?.CreateLogger<AmqpConnection>()
              ?? throw new ArgumentNullException(nameof(loggerFactory));
  }
  internal AmqpConnection(global::Amqp.Connection connection, Address address, IConnectionFactory connectionFactory, ILoggerFactory loggerFactory)
    : this(loggerFactory)
  {
    Address = address ?? throw new ArgumentNullException(nameof(address));
    Connection = connection ?? throw new ArgumentNullException(nameof(connection));
    Factory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
    _logger.LogDebug($"Connection opened by constructor.");
  }

  /// <summary>
  /// Reads and writes a static setting on the library's Connection type, so a change affects every
  /// connection in the process, not just this one.
  /// </summary>
  public virtual bool DisableServerCertValidation { get => global::Amqp.Connection.DisableServerCertValidation; set => global::Amqp.Connection.DisableServerCertValidation = value; }
  internal Address Address { get; }
  public virtual bool IsClosed => Connection?.IsClosed ?? true;
  public virtual IConnectionFactory Factory { get; }
  /// <summary>
  /// The timeout is in milliseconds; the default of 60000 waits up to one minute for the close to
  /// finish.
  /// </summary>
  public virtual void Close(int waitUntilEnded = 60000, Error error = null)
  {
    ThrowIfDisposed();
    Connection.Close(TimeSpan.FromMilliseconds(waitUntilEnded), error);
  }
  public virtual Task CloseAsync(int timeout = 60000)
  {
    ThrowIfDisposed();
    return Connection.CloseAsync(TimeSpan.FromMilliseconds(timeout));
  }

  #region IAutoClosable
  ~AmqpConnection()
  {
    ReleaseUnmanagedResources();
  }
  private void ReleaseUnmanagedResources()
  {
    // Calls the public Close with its default one-minute wait. In the finalizer path _disposed is
    // still false, so ThrowIfDisposed does not block this call.
    if (Connection != null && !Connection.IsClosed) Close();
  }

  protected virtual void Dispose(bool disposing)
  {
    // Closing comes before the disposed flag is set because Close would throw
    // ObjectDisposedException afterwards.
    ReleaseUnmanagedResources();
    if (disposing && !_disposed)
    {
      // there are no managed
      _disposed = true;
    }
  }
  public void Dispose()
  {
    // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
    Dispose(true);
    GC.SuppressFinalize(this);
  }
  protected virtual void ThrowIfDisposed()
  {
    if (_disposed)
    {
      throw new ObjectDisposedException(GetType().Name);
    }
  }
  #endregion
}
