/*
 * Holds an AMQP session on top of an IConnection. Before opening, it makes sure the connection is
 * usable: a closed AmqpConnection is replaced by a new one from its factory at the same address.
 * Each Open variant creates a fresh library session and stores it in Session. Disposing closes an
 * open session and also disposes the connection, so this object owns the connection it was given.
 */
using System;
using System.Threading.Tasks;
using Amqp;
using Amqp.Framing;
using Core.Extensions;
using Microsoft.Extensions.Logging;

namespace MqConnector.Amqp
{
    public class AmqpSession : ISession
    {
        private readonly ILogger<AmqpSession> _logger;
        private bool _disposed;

        public Session Session { get; private set; }

        public AmqpSession(IConnection connection, ILogger<AmqpSession> logger)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public virtual void Open()
        {
            ThrowIfDisposed();
            CheckIfConnectionClosedAsync().GetAwaiter().GetResult();
            _logger.LogTrace($"Opening session to {Connection.Connection}.");
            // A new session is created on every call and replaces whatever Session held before.
            Session = new Session(Connection.Connection);
            _logger.LogDebug("Session opened");
        }

        public virtual async Task OpenAsync()
        {
            ThrowIfDisposed();
            await CheckIfConnectionClosedAsync();
            _logger.LogTrace($"Opening session to {Connection.Connection}.");
            Session = new Session(Connection.Connection);
            _logger.LogDebug("Session opened");
        }

        protected virtual void Open(Begin begin, OnBegin onBegin)
        {
            ThrowIfDisposed();
            CheckIfConnectionClosedAsync().GetAwaiter().GetResult();
            if (begin == null)
                throw new ArgumentNullException(nameof(begin));
            if (onBegin == null)
                throw new ArgumentNullException(nameof(onBegin));

            Session = new Session(Connection.Connection, begin, onBegin);
            _logger.LogDebug("Session opened");
        }

        /// <summary>
        /// Runs the synchronous Open and wraps its outcome in a task, so argument or connection
        /// failures surface when the task is awaited, while a disposed instance still throws at
        /// once.
        /// </summary>
        public virtual Task OpenAsync(Begin begin, OnBegin onBegin)
        {
            ThrowIfDisposed();
            var tcs = new TaskCompletionSource<object>();
            try
            {
                Open(begin, onBegin);
                tcs.SetResult(null);
            }
            catch (Exception ex)
            {
                _logger.LogError("Unable to open session.", ex);
                tcs.SetException(ex);
            }

            return tcs.Task;
        }

        public virtual IConnection Connection { get; private set; }

        public async Task CloseAsync(int timeout = 60000)
        {
            ThrowIfDisposed();

            await Session.CloseAsync(TimeSpan.FromMilliseconds(timeout));
            _logger.LogDebug("Session closed.");
        }

        /// <summary>
        /// True before any Open, because Session is still null then.
        /// </summary>
        public bool IsClosed => Session?.IsClosed ?? true;

        private void ReleaseUnmanagedResources()
        {
            if (Session != null && !Session.IsClosed)
                Session.Close();
        }

        protected virtual void Dispose(bool disposing)
        {
            // Runs on both the Dispose and finalizer paths; the connection is disposed only on the
            // Dispose path, and only once.
            ReleaseUnmanagedResources();

            if (disposing)
            {
                if (!_disposed)
                {
                    Connection?.Dispose();
                    _disposed = true;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~AmqpSession()
        {
            Dispose(false);
        }

        protected virtual void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        /// <summary>
        /// Throws when there is no connection. A closed connection is rebuilt only when it is an
        /// AmqpConnection, using its factory and address, and the result replaces Connection; any
        /// other closed connection is left as it is.
        /// </summary>
        protected virtual async Task CheckIfConnectionClosedAsync()
        {
            if (Connection == null)
                throw new InvalidOperationException("Connection must be open to open Session.");

            if (Connection.IsClosed)
                if (Connection is AmqpConnection amqpConnection)
                {
                    Connection = await Connection.Factory.CreateAsync(amqpConnection.Address);
                }
        }
    }
}
