/*
 * Wraps one AMQP receiver link on a shared session. It opens the session when needed, attaches the
 * link, and then forwards receive, settlement and credit calls to it. Open or OpenAsync must run
 * first: message operations throw InvalidOperationException until a link is attached and whenever
 * it is closed, and throw ObjectDisposedException after Dispose. Timeouts and credit that the
 * caller does not pass come from the receiver options. The address the broker reports in its
 * attach is stored in QueueName.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amqp;
using Amqp.Framing;
using Microsoft.Extensions.Logging;
using MqConnector.Configuration;

namespace MqConnector.Amqp
{
  public class AmqpReceiverLink : IReceiverLink
  {
    private readonly ISession _session;
    private readonly MqReceiverOptions _options;
    private ReceiverLink _receiver;
    private readonly ILogger<AmqpReceiverLink> _logger;
    private bool _disposed;

    public AmqpReceiverLink(ISession session, MqReceiverOptions options, ILoggerFactory loggerFactory)
    {
      if (session == null) throw new ArgumentNullException(nameof(session));
      if (options == null) throw new ArgumentNullException(nameof(options));
      if (loggerFactory == null) throw new ArgumentNullException(nameof(loggerFactory));

      _session = session;
      _options = options;
      _logger = loggerFactory.CreateLogger<AmqpReceiverLink>();
    }

    /// <summary>
    /// Blocks the calling thread on a wait handle until the broker's attach arrives or
    /// waitUntilEnded milliseconds pass, and throws TimeoutException in the second case. Only the
    /// session check is awaited.
    /// </summary>
    protected virtual async Task<ReceiverLink> CreateReceiverLinkAsync(int waitUntilEnded)
    {
      await CheckSessionAsync();

      var receiverAttached = new ManualResetEvent(false);

      // With no configured address the source is dynamic, asking the broker to create the node;
      // its real address is then read back from the attach.
      var ss = string.IsNullOrEmpty(_options.Address)
        ? new Source { Dynamic = true }
        : new Source { Address = _options.Address };

      var receiver = new ReceiverLink(
        _session.Session,
        _options.Name,
        ss,
        (link, attach) =>
        {
          _logger.LogDebug($"Receiver '{_receiver?.Name}' attached.");
          // Casts the attach's source to Source and takes its Address, which for a dynamic source
          // is the name the broker assigned.
          QueueName = ((Source)attach.Source).Address;
          receiverAttached.Set();
        });
      receiver.AddClosedCallback((receiverObj, error) =>
      {
        if (error != null)
        {
          _logger.LogDebug($"Receiver '{_options.Name}' to '{_options.Address}' was closed due to '{error}'.");
        }
        else _logger.LogDebug($"Receiver '{_options.Name}' closed to '{_options.Address}'.");
      });

      // WaitOne returns false once waitUntilEnded milliseconds pass without the attach, and Open
      // then receives the TimeoutException while _receiver keeps its earlier value.
      if (receiverAttached.WaitOne(waitUntilEnded))
      {
        return receiver;
      }

      var message = $"Unable to attach receiver '{_receiver?.Name}' within {waitUntilEnded} milliseconds.";
      _logger.LogError(message);
      throw new TimeoutException(message);
    }


    public void Accept(Message message)
    {
      ThrowIfDisposed();
      ThrowIfClosed();

      _receiver.Accept(message);
    }
    public Message Receive(int? timeout = null)
    {
      ThrowIfDisposed();
      ThrowIfClosed();

      // The timeout is in milliseconds; null falls back to MessageTimeout, 60000 by default, so an
      // idle link waits up to a minute.
      return _receiver.Receive(TimeSpan.FromMilliseconds(timeout ?? _options.MessageTimeout));
    }
    public Task<Message> ReceiveAsync(int? timeout = null)
    {
      ThrowIfDisposed();
      ThrowIfClosed();

      return _receiver.ReceiveAsync(TimeSpan.FromMilliseconds(timeout ?? _options.MessageTimeout));
    }
    public void Start(int? credit = null, MessageCallback onMessage = null)
    {
      ThrowIfDisposed();
      ThrowIfClosed();

      // Credit falls back to the Credit option, 200 by default; onMessage is passed straight to
      // the library's Start.
      _receiver.Start(credit ?? _options.Credit, onMessage);
    }

    public void SetCredit(int credit, bool autoRestore = true)
    {
      ThrowIfDisposed();
      ThrowIfClosed();

      _receiver.SetCredit(credit, autoRestore);
    }
    public void Release(Message message)
    {
      ThrowIfDisposed();
      ThrowIfClosed();

      _receiver.Release(message);
    }
    public void Reject(Message message, Error error = null)
    {
      ThrowIfDisposed();
      ThrowIfClosed();

      _receiver.Reject(message, error);
    }

    public void Open(int? waitUntilEnded = null)
    {
      ThrowIfDisposed();

      // Blocks on the async attach until it completes or times out.
      _receiver = CreateReceiverLinkAsync(waitUntilEnded ?? _options.OpenTimeout).GetAwaiter().GetResult();
    }
    public async Task OpenAsync(int? waitUntilEnded = null)
    {
      ThrowIfDisposed();

      _receiver = await CreateReceiverLinkAsync(waitUntilEnded ?? _options.OpenTimeout);
    }


    /// <summary>
    /// Requires a prior Open so that _receiver is set. There is no closed check here, so calling it
    /// on an already closed link goes straight to the library.
    /// </summary>
    public void Close(int? waitUntilEnded = null, Error error = null)
    {
      ThrowIfDisposed();

      _receiver.Close(TimeSpan.FromMilliseconds(waitUntilEnded ?? _options.CloseTimeout), error);
      _logger.LogDebug($"Receiver '{_receiver?.Name}' successfully closed.");
    }
    public Task CloseAsync(int? timeout = null)
    {
      ThrowIfDisposed();

      return _receiver.CloseAsync(TimeSpan.FromMilliseconds(timeout ?? _options.CloseTimeout));
    }

    public uint Handle => _receiver?.Handle ?? 0;
    public string Name => _receiver?.Name;
    public bool IsClosed => _receiver?.IsClosed ?? true;
    public string QueueName { get; protected set; }

    private void ReleaseUnmanagedResources()
    {
      // Closes with the option timeouts when the link is still open. Dispose runs this before
      // setting _disposed, because Close would throw afterwards.
      if (_receiver != null && !_receiver.IsClosed) Close();
    }

    public void Dispose()
    {
      ReleaseUnmanagedResources();

      GC.SuppressFinalize(this);

      _disposed = true;
    }

    ~AmqpReceiverLink()
    {
      ReleaseUnmanagedResources();
    }

    protected virtual Task CheckSessionAsync()
    {
      // Opens the shared session only when it reports closed; otherwise it returns an already
      // completed task.
      return _session.IsClosed ? _session?.OpenAsync() : Task.FromResult(0);
    }

    protected virtual void ThrowIfClosed()
    {
      if (_receiver == null || _receiver.IsClosed)
      {
        var message = $"Receiver '{_receiver?.Name}' is closed.";
        _logger.LogError($"Invalid Operation: {message}");
        throw new InvalidOperationException(message);
      }
    }
    protected virtual void ThrowIfDisposed()
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }
    }
  }
}
