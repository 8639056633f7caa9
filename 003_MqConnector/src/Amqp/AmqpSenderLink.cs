/*
 * Wraps an AMQP sender link on a shared ISession so callers can open it, send messages and close
 * it, with millisecond timeouts that default to values from MqSenderOptions. Open or OpenAsync
 * must run first, because each Send checks that the link exists and is still open. Each Send then
 * reopens the session if it has closed before handing the message to the underlying link.
 * Disposing closes a still-open link and then blocks further use.
 */
using System;
using System.Threading.Tasks;
using Amqp;
using Amqp.Framing;
using Microsoft.Extensions.Logging;
using MqConnector.Configuration;

namespace MqConnector.Amqp
{
    public class AmqpSenderLink : ISenderLink
    {
        /// <summary>
        /// Shared session that the link is created on; it is reopened on demand here but never
        /// disposed by this class.
        /// </summary>
        private readonly ISession _session;
        private readonly MqSenderOptions _options;
        private readonly ILogger<AmqpSenderLink> _logger;

        /// <summary>
        /// Stays null until Open or OpenAsync succeeds, so until then Send throws and Handle, Name
        /// and IsClosed report 0, null and true.
        /// </summary>
        private SenderLink _sender;

        /// <summary>
        /// Set only by Dispose; once true, every method that calls ThrowIfDisposed throws
        /// ObjectDisposedException.
        /// </summary>
        private bool _disposed;

        public AmqpSenderLink(ISession session, MqSenderOptions options, ILoggerFactory loggerFactory)
        {
            _session = session ?? throw new ArgumentNullException(nameof(session));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            if (loggerFactory == null)
                throw new ArgumentNullException(nameof(loggerFactory));

            _logger = loggerFactory.CreateLogger<AmqpSenderLink>();
        }

        public void Send(Message message, OutcomeCallback callback, object state)
        {
            ThrowIfDisposed();
            ThrowIfClosed();

            // Blocks on the session check so that a session closed since Open is reopened before
            // the link is used.
            CheckSessionAsync().GetAwaiter().GetResult();

            _sender.Send(message, callback, state);
        }

        public void Send(Message message, int? millisecondsTimeout = null)
        {
            ThrowIfDisposed();
            ThrowIfClosed();

            CheckSessionAsync().GetAwaiter().GetResult();

            // A null timeout falls back to MessageTimeout, so with MessageTimeout 30000 the call
            // waits up to 30 seconds.
            _sender.Send(message, TimeSpan.FromMilliseconds(millisecondsTimeout ?? _options.MessageTimeout));
        }

        public async Task SendAsync(Message message)
        {
            ThrowIfDisposed();
            ThrowIfClosed();

            await CheckSessionAsync();

            await _sender.SendAsync(message);
        }

        public void Close(int? waitUntilEnded = null, Error error = null)
        {
            ThrowIfDisposed();

            // With no wait given, CloseTimeout is used; the optional error is passed along with
            // the detach.
            _sender.Close(TimeSpan.FromMilliseconds(waitUntilEnded ?? _options.CloseTimeout), error);
        }

        public Task CloseAsync(int? timeout = null)
        {
            ThrowIfDisposed();

            return _sender.CloseAsync(TimeSpan.FromMilliseconds(timeout ?? _options.CloseTimeout), null);
        }

        public uint Handle => _sender?.Handle ?? 0;

        public string Name => _sender?.Name;

        public bool IsClosed => _sender?.IsClosed ?? true;

        public void Open(int? waitUntilEnded = null)
        {
            ThrowIfDisposed();

            // The new link overwrites _sender; if attaching times out, the exception propagates
            // and _sender keeps its previous value.
            _sender = CreateSenderLinkAsync(waitUntilEnded ?? _options.OpenTimeout).GetAwaiter().GetResult();
        }

        public async Task OpenAsync(int? timeout = null)
        {
            ThrowIfDisposed();

            _sender = await CreateSenderLinkAsync(timeout ?? _options.OpenTimeout);
        }

        /// <summary>
        /// Attaches a new sender to the configured target address and blocks the calling thread
        /// until the peer's attach arrives or waitUntilEnded milliseconds pass; with 5000 and no
        /// attach in five seconds, it logs and throws TimeoutException.
        /// </summary>
        protected virtual async Task<SenderLink> CreateSenderLinkAsync(int waitUntilEnded)
        {
            await CheckSessionAsync();

            // Set by the attach callback passed to the link; WaitOne below blocks on it.
            var attached = new System.Threading.ManualResetEvent(false);

            var senderLink = new SenderLink(_session.Session, _options.Name,
                new Target {Address = _options.Address},
                (link, attach) => attached.Set());

            // Logs at debug level why the link ended, with or without an error.
            senderLink.AddClosedCallback((senderObj, error) =>
            {
                if (error != null)
                    _logger.LogDebug($"Sender '{_options.Name}' to '{_options.Address}' was closed due to '{error}'.");
                else
                    _logger.LogDebug($"Sender '{_options.Name}' closed to '{_options.Address}'.");
            });

            if (attached.WaitOne(waitUntilEnded))
                return senderLink;

            _logger.LogError($"Sender timed out after {waitUntilEnded} milliseconds waiting to attach.");

            throw new TimeoutException($"Unable to attach sender within {waitUntilEnded} milliseconds.");
        }

        /// <summary>
        /// Reopens a closed session through ISession.Open and returns an already completed task, so
        /// blocking on it in the synchronous methods returns at once.
        /// </summary>
        protected virtual Task CheckSessionAsync()
        {
            if (_session.IsClosed)
                _session?.Open();

            return Task.FromResult(0);
        }

        protected virtual void ThrowIfClosed()
        {
            // A link that was never opened also counts as closed, which is how Send enforces
            // calling Open first.
            if (_sender == null || _sender.IsClosed)
            {
                var errorMessage = $"Sender '{_sender?.Name}' is closed.";
                _logger.LogError("Invalid Operation: " + errorMessage);
                throw new InvalidOperationException(errorMessage);
            }
        }

        protected virtual void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        private void ReleaseUnmanagedResources()
        {
            // Only an existing, still-open link is closed, so Dispose after Close or before Open
            // does nothing here.
            if (_sender != null && !_sender.IsClosed)
                Close();
        }


        public void Dispose()
        {
            ReleaseUnmanagedResources();
            GC.SuppressFinalize(this);
            // Set only after closing, since Close calls ThrowIfDisposed and would throw if the
            // flag were already true.
            _disposed = true;
        }

        ~AmqpSenderLink()
        {
            ReleaseUnmanagedResources();
        }
    }
}
