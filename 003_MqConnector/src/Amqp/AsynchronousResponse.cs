/*
 * Collects the reply messages for one request and lets a caller await them. AddMessage appends
 * under the Messages lock and sets a ManualResetEvent once NumberOfMessages have arrived.
 * WaitAsync resets that event, re-checks the replies that already arrived, and awaits the event
 * with a timeout. Dispose, under the same lock, frees the event and every collected message, after
 * which AddMessage and WaitAsync throw ObjectDisposedException.
 */
using Amqp;
using Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MqConnector.Amqp
{
    public class AsynchronousResponse : IAsynchronousResponse
    {
        /// <summary>
        /// Sentinel value for NumberOfMessages: with -1, neither AddMessage nor ResetForWait in
        /// this class ever signals, so a wait lasts until its timeout and collects every reply
        /// meanwhile.
        /// </summary>
        public const int Infinite = -1;

        protected readonly ManualResetEvent Trigger;

        private bool _waited;
        private bool _disposed;
        private readonly ILogger<AsynchronousResponse> _logger;

        public AsynchronousResponse(ILoggerFactory loggerFactory)
        {
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }
            Messages = new List<Message>();
            Trigger = new ManualResetEvent(false);
            // Defaults to waiting for a single reply.
            NumberOfMessages = 1;
            _logger = loggerFactory.CreateLogger<AsynchronousResponse>();
        }

        public ICollection<Message> Messages { get; }

        public async Task<bool> WaitAsync(TimeSpan timeSpan)
        {
            ThrowIfDisposed();
            // If the awaited task is cancelled, the wait is logged as timed out and reports false
            // instead of throwing.
            try
            {
                ResetForWait();
                return await Trigger.AsTask(timeSpan);
            }
            catch (TaskCanceledException)
            {
                _logger.LogDebug($"Timed out ({timeSpan.TotalMilliseconds} ms) waiting for {NumberOfMessages} messages.");
                return false;
            }
        }

        public async Task<bool> WaitAsync(int millisecondsTimeout)
        {
            ThrowIfDisposed();
            try
            {
                ResetForWait();
                return await Trigger.AsTask(TimeSpan.FromMilliseconds(millisecondsTimeout));
            }
            catch (TaskCanceledException)
            {
                _logger.LogDebug($"Timed out ({millisecondsTimeout} ms) waiting for {NumberOfMessages} messages.");
                return false;
            }
        }
        public int NumberOfMessages { get; set; }

        /// <summary>
        /// True only after a wait has begun and either the count is Infinite or fewer replies than
        /// expected are present; e.g. expecting 2 with 1 collected gives true.
        /// </summary>
        public bool HasTimedOut => _waited && (NumberOfMessages == Infinite || NumberOfMessages > Messages.Count);

        /// <summary>
        /// Replies arrive on the connection's thread while the waiting caller reads or disposes
        /// them, so the messages are touched only under their own lock.
        /// </summary>
        public virtual void AddMessage(Message message)
        {
            lock (Messages)
            {
                ThrowIfDisposed();
                Messages.Add(message);
                // Signals once the count is reached: expecting 2, the first add leaves 1 below 2,
                // and the second makes 2 <= 2 and sets the trigger.
                if (NumberOfMessages != Infinite && NumberOfMessages <= Messages.Count)
                {
                    Trigger.Set();
                }
            }
        }

        #region Implementation of IDisposable
        
        /// <summary>
        /// Holding the Messages lock keeps a reply from being added while the messages are
        /// disposed, and the flag turns repeated calls into no-ops.
        /// </summary>
        public void Dispose()
        {
            lock (Messages)
            {
                if (!_disposed)
                {
                    Trigger.Dispose();
                    foreach (var message in Messages)
                    {
                        message.Dispose();
                    }
                    _disposed = true;
                }
            }
        }

        protected virtual void ResetForWait()
        {
            Trigger.Reset();
            _waited = true;
            // Zero expected messages, or replies that came before the wait began, signal at once,
            // so the wait returns true immediately.
            if (NumberOfMessages == 0 || (NumberOfMessages != Infinite && NumberOfMessages <= Messages.Count))
            {
                Trigger.Set();
            }
        }
        #endregion

        protected virtual void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }
    }
}
