/*
 * Sends string messages to named queues over an AMQP session and matches replies to the waiting
 * request by CorrelationId. Each request obtains cached sender and receiver links for the queue,
 * which are created and opened on first use under static semaphores. Queues without their own
 * receiver settings share one global receiver. A request carries the receiver's queue name as
 * ReplyTo, a fresh GUID CorrelationId and an expiry equal to its wait time, and its response
 * object is registered in _responseBuffer before sending. OnMessageReceived, started on every
 * receiver link, routes each reply to that buffer, and the sender removes it when its wait ends.
 */
using Amqp;
using Amqp.Framing;
using Extensions;
using Extensions.Logging;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MqConnector.Amqp;
using MqConnector.Configuration;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MqConnector
{
    public class AmqpService : IMqService, IDisposable
    {
        /// <summary>
        /// These are static, so link creation is serialized across every AmqpService instance in
        /// the process, not only within one; each lock guards the creation of one kind of link.
        /// </summary>
        private static readonly SemaphoreSlim PublisherLock = new SemaphoreSlim(1, 1);
        private static readonly SemaphoreSlim ReceiverLock = new SemaphoreSlim(1, 1);
        private static readonly SemaphoreSlim GlobalReceiverLock = new SemaphoreSlim(1, 1);

        private readonly IOptions<RequestLoggingOptions> _loggingOptions;
        /// <summary>
        /// Links are cached under the queue name the caller passed; a queue without its own
        /// receiver maps to the shared global receiver.
        /// </summary>
        private readonly ConcurrentDictionary<string, ISenderLink> _senders;
        private readonly ConcurrentDictionary<string, IReceiverLink> _receivers;  
        /// <summary>
        /// Pending requests are keyed by CorrelationId, and OnMessageReceived finds the waiting
        /// response here. A key is present only between registration and the finally block of a
        /// SendAsync call.
        /// </summary>
        private readonly ConcurrentDictionary<string, IAsynchronousResponse> _responseBuffer;
        private readonly ISession _session;
        private readonly ILoggerFactory _loggerFactory;
        private readonly ILogger<AmqpService> _logger;
        private readonly MqOptions _options;
        /// <summary>
        /// Created on first need by GetGlobalConsumerAsync and shared by all queues that have no
        /// configured receiver options.
        /// </summary>
        private  IReceiverLink _globalReceiver;
        private bool _disposed;

        public AmqpService(ISession session, IOptions<MqOptions> options, IOptions<RequestLoggingOptions> loggingOptions, ILoggerFactory loggerFactory)
        {
            _loggingOptions = loggingOptions ?? throw new ArgumentNullException(nameof(loggingOptions));
            _session = session ?? throw new ArgumentNullException(nameof(session));
            _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            _logger = loggerFactory.CreateLogger<AmqpService>();
            _senders = new ConcurrentDictionary<string, ISenderLink>();
            _receivers = new ConcurrentDictionary<string, IReceiverLink>();
            _responseBuffer = new ConcurrentDictionary<string, IAsynchronousResponse>();            
        }

        #region SendAsync Methods

        /// <summary>
        /// Waits for one reply using the queue's configured wait time. Returns that reply's body
        /// when the result reports success, otherwise null.
        /// </summary>
        public async Task<string> SendAsync(string messageBody, string queue)
        {
            ThrowIfDisposed();
            var result = await SendAsync(messageBody, 1, queue);
            return result.Succeeded ? result.Responses.FirstOrDefault() : null;
        }

        public async Task<string> SendAsync(string messageBody, string queue, TimeSpan waitTime)
        {
            ThrowIfDisposed();
            var result = await SendAsync(messageBody, 1, queue, waitTime);
            return result.Succeeded ? result.Responses.FirstOrDefault() : null;
        }

        /// <summary>
        /// Works like the count-based SendAsync, but each reply passes through
        /// messageReceivedCallback via CustomAsynchronousResponse. A reply for which the callback
        /// returns true ends the wait at once; the other replies count toward waitForResponses.
        /// </summary>
        public async Task<MqResult> SendAsync(string messageBody, string queue, Func<string, bool> messageReceivedCallback, int waitForResponses, TimeSpan? waitTime = null)
        {
            ThrowIfDisposed();
            _logger.LogDebug($"Sending message '{messageBody}' to queue '{queue}'.");
            var sender = await GetSenderForQueueAsync(queue);
            var consumer = await GetConsumerForQueueAsync(queue);

            // The timeout is used both when creating the 
            // message and when determining how long to wait
            // for the response(s)
            var timeout = waitTime ?? GetWaitTime(queue);

            var message = CreateMessage(messageBody, consumer.QueueName, timeout);

            // The string callback sees only the message body converted to text.
            using (var response = InvokeCreateResponse(waitForResponses, receivedMessage =>
                                                                 {
                                                                     return messageReceivedCallback(receivedMessage.Body.ToString());
                                                                 }))
            {
                // Riskier, but definitely faster to use CorrelationId as the key and not the response
                _responseBuffer.AddOrUpdate(message.Properties.CorrelationId, response, (id, buffer) => buffer);
                try
                {
                    var requestLogger = _loggerFactory.CreateLogger(_loggingOptions.Value.LoggerName);
                    var stopWatch = Stopwatch.StartNew();

                    // The buffer was registered before this send, so a reply that arrives before
                    // the await below resumes is still matched.
                    await sender.SendAsync(message);

                    if (!await response.WaitAsync(timeout))
                    {
                        stopWatch.Stop();
                        requestLogger.LogDebug($"Request/Response for message {message.Properties.CorrelationId} timed out after {stopWatch.ElapsedMilliseconds}ms.");
                        _logger.LogDebug($"Timed out ({timeout}ms) waiting for response for message '{message.Properties.CorrelationId}'.");
                        // On timeout, the replies collected so far are still returned inside the
                        // TimeOut result.
                        return MqResult.TimeOut(Bodies(response));
                    }

                    stopWatch.Stop();
                    requestLogger.LogDebug($"Request/Response for message {message.Properties.CorrelationId} received at {DateTimeOffset.UtcNow.ToString()} and took {stopWatch.ElapsedMilliseconds}ms.");

                    var result = Bodies(response);
                    _logger.LogDebug($"Received {result.Length} messages [{string.Join(",", result)}].");
                    return MqResult.Success(result);
                }
                finally
                {
                    IAsynchronousResponse buffer;
                    // Removing the entry stops later replies with this CorrelationId from being
                    // matched. It runs before the using block disposes the response, and a failed
                    // removal is only logged, not thrown.
                    if (!_responseBuffer.TryRemove(message.Properties.CorrelationId, out buffer))
                    {
                        _logger.LogError($"Unable to remove response buffer for message '" + message.Properties.CorrelationId + "'.");
                    }
                }                            
            }
        }

        /// <summary>
        /// A late reply may still be added while the caller reads the replies, so they are read
        /// under the lock that adding takes.
        /// </summary>
        private static string[] Bodies(IAsynchronousResponse response)
        {
            lock (response.Messages)
            {
                return response.Messages.Select(x => x.Body.ToString()).ToArray();
            }
        }

        /// <summary>
        /// Sends a request and waits until waitForResponses replies arrive or the timeout passes. A
        /// count of 0 is signalled at once in ResetForWait. A count of -1 (Infinite) is never
        /// signalled, so the call ends at the timeout with a TimeOut result holding every reply
        /// collected.
        /// </summary>
        public async Task<MqResult> SendAsync(string messageBody, int waitForResponses, string queue, TimeSpan? waitTime = null)
        {
            ThrowIfDisposed();
            _logger.LogDebug($"Sending message '{messageBody}' to queue '{queue}'.");
            var sender = await GetSenderForQueueAsync(queue);
            var consumer = await GetConsumerForQueueAsync(queue);

            var timeout = waitTime ?? GetWaitTime(queue);

            var message = CreateMessage(messageBody, consumer.QueueName, timeout);
            var correlationId = message.Properties.CorrelationId;

            using (var response = InvokeCreateResponse(waitForResponses))
            {
                _responseBuffer.AddOrUpdate(correlationId, response, (id, buffer) => buffer);
                try
                {
                    var requestLogger = _loggerFactory.CreateLogger(_loggingOptions.Value.LoggerName);
                    var stopWatch = Stopwatch.StartNew();

                    await sender.SendAsync(message);
                    requestLogger.LogDebug($"Message {correlationId} sent at {DateTimeOffset.UtcNow.ToString()}.");

                    var received = await response.WaitAsync(timeout);
                    stopWatch.Stop();

                    // Bodies are read once, before the outcome is checked, so both the timeout and
                    // the success paths return the replies collected so far.
                    var bodies = Bodies(response);
                    if (!received)
                    {
                        requestLogger.LogDebug($"Request/Response for message {correlationId} timed out after {stopWatch.ElapsedMilliseconds}ms.");
                        _logger.LogDebug($"Timed out ({timeout}ms) waiting for response for message '{correlationId}'.");
                        return MqResult.TimeOut(bodies);
                    }

                    requestLogger.LogDebug($"Request/Response for message {correlationId} received at {DateTimeOffset.UtcNow.ToString()} and took {stopWatch.ElapsedMilliseconds}ms.");
                    _logger.LogDebug($"Received {bodies.Length} messages [{string.Join(",", bodies)}].");
                    return MqResult.Success(bodies);
                }
                finally
                {
                    IAsynchronousResponse buffer;
                    if (!_responseBuffer.TryRemove(correlationId, out buffer))
                    {
                        _logger.LogError("Unable to remove response buffer for message '" + correlationId + "'.");
                    }
                }
            }
        }

        #endregion

        #region SendAndForgetAsync Methods
        
        /// <summary>
        /// Fire-and-forget: the message gets no ReplyTo and no expiry, no receiver link is
        /// obtained, and no response is registered or awaited.
        /// </summary>
        public async Task SendAndForgetAsync(string messageBody, string queue)
        {
            ThrowIfDisposed();
            var sender = await GetSenderForQueueAsync(queue);
            var message = CreateMessage(messageBody);
            await sender.SendAsync(message);                
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a message with a new GUID CorrelationId and the given ReplyTo. When a timeout is
        /// given, the absolute expiry is now plus that span; e.g. a 5 s timeout gives an expiry 5 s
        /// after creation.
        /// </summary>
        private Message CreateMessage(string message, string queue = null, TimeSpan? timeout = null)
        {
            var result = new Message(message)
                         {
                             Properties = new Properties
                                          {
                                              ReplyTo = queue,
                                              CorrelationId = Guid.NewGuid().ToString()


                                          }
                         };
            if (timeout.HasValue)
            {
                result.Properties.AbsoluteExpiryTime = DateTime.UtcNow.Add(timeout.Value);
            }

            _loggerFactory.CreateLogger("AmqpService.Message")
                ?.LogDebug($"Created message: {message}\nCorrelationId: {result.Properties.CorrelationId}\nReplyTo: {result.Properties.ReplyTo}\nExpires: {result.Properties.AbsoluteExpiryTime.ToUnixTimeMilliseconds()}");
            return result;
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Closes every open sender, every per-queue receiver and the global receiver, skipping
        /// links that are already closed. It runs on every Dispose(bool) call, including the one
        /// from the finalizer, so closing is not gated by _disposed.
        /// </summary>
        private void ReleaseUnmanagedResources()
        {
            if (_senders != null)
            {
                foreach (var sender in _senders)
                {
                    if (sender.Value.IsClosed)
                    {
                        continue;
                    }

                    sender.Value.Close(null);
                    _logger.LogDebug($"Sender '{sender.Value.Name}' closed for '{sender.Key}'.");
                }
            }

            if (_receivers != null)
            {
                foreach (var receiver in _receivers)
                {
                    if (receiver.Value.IsClosed)
                    {
                        continue;
                    }

                    receiver.Value.Close(null);
                    _logger.LogDebug($"Receiver '{receiver.Value.Name}' closed for '{receiver.Key}'.");

                }
            }

            if (_globalReceiver != null && !_globalReceiver.IsClosed)
            {
                // ReSharper disable once PossibleNullReferenceException
                _globalReceiver.Close(null);
                _logger.LogDebug($"Global Receiver '{_globalReceiver.Name}' closed.");
            }
        }

        /// <summary>
        /// Only an explicit Dispose (disposing true) disposes the links and any pending responses,
        /// and only once; the finalizer path just closes links. A response disposed here makes any
        /// later AddMessage on it throw ObjectDisposedException, which OnMessageReceived catches.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            ReleaseUnmanagedResources();
            if (disposing && !_disposed)
            {
                if (_senders != null)
                {
                    foreach (var publisher in _senders.Values)
                    {
                        publisher.Dispose();
                    }
                }

                if (_receivers != null)
                {
                    foreach (var consumer in _receivers.Values)
                    {
                        consumer.Dispose();
                    }
                }

                _globalReceiver?.Dispose();

                if (_responseBuffer != null)
                {
                    foreach (var buffer in _responseBuffer.Values)
                    {
                        buffer.Dispose();
                    }
                }

                _disposed = true;
            }

        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~AmqpService()
        {
            Dispose(false);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Double-checked creation: the cache is read without the lock, then read again under
        /// PublisherLock. Concurrent callers for the same queue therefore create only one link, and
        /// a closed cached link is replaced.
        /// </summary>
        private async Task<ISenderLink> GetSenderForQueueAsync(string queue, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();

            ISenderLink sender;
            if (!_senders.TryGetValue(queue, out sender) || sender.IsClosed)
            {
                await PublisherLock.WaitAsync(cancellationToken);
                try
                {
                    if (!_senders.TryGetValue(queue, out sender) || sender.IsClosed)
                    {
                        // Queue names match the configuration case-insensitively, and an
                        // unconfigured queue gets default options named after it. The defaults
                        // filled in below are written into the configured options object, so they
                        // persist for later calls.
                        var options = _options.Queues.FirstOrDefault(x => queue.Equals(x.Name, StringComparison.OrdinalIgnoreCase)) ?? new MqQueueOptions
                                                                                                                                       {
                                                                                                                                           Name = queue
                                                                                                                                       };
                        if (String.IsNullOrEmpty(options.Sender.Address))
                        {
                            options.Sender.Address = options.Name;
                        }
                        if (String.IsNullOrEmpty(options.Sender.Name))
                        {
                            options.Sender.Name = "AmqpService.Sender." + queue;
                        }
                        sender = this.InvokeCreateSenderLink(_session, options.Sender);
                        // The link is opened before it is cached, so callers that read the cache
                        // without the lock never get an unopened sender.
                        await sender.OpenAsync(); 
                        _logger.LogDebug($"Sender '{options.Sender.Name}' created for '{queue}'.");

                        _senders.AddOrUpdate(queue, sender, (dq, ds) => sender);
                    }
                }
                finally
                {
                    PublisherLock.Release();
                }
            }
            return sender;
        }

        private async Task<IReceiverLink> GetConsumerForQueueAsync(string queue, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();

            IReceiverLink receiver;
            if (!_receivers.TryGetValue(queue, out receiver) || receiver.IsClosed)
            {
                // Looked up before the lock is taken. A configured Receiver selects a dedicated
                // link for this queue; its absence selects the shared global receiver.
                var receiverOptions = _options.Queues.FirstOrDefault(x => queue.Equals(x.Name, StringComparison.OrdinalIgnoreCase))?.Receiver;

                await ReceiverLock.WaitAsync(cancellationToken);
                try
                {
                    if (receiverOptions != null)
                    {
                        // Check again in this branch to verify there hasn't been any changes while waiting
                        if (!_receivers.TryGetValue(queue, out receiver) || receiver.IsClosed)
                        {
                            if (String.IsNullOrEmpty(receiverOptions.Name))
                            {
                                receiverOptions.Name = "AmqpService.Consumer." + queue;
                            }

                            receiver = this.InvokeCreateReceiverLink(_session, receiverOptions);
                            await receiver.OpenAsync();
                            // Starting with the configured credit hands every message this link
                            // delivers to OnMessageReceived.
                            receiver.Start(receiverOptions.Credit, this.OnMessageReceived);
                            _receivers.AddOrUpdate(queue, receiver, (dq, dr) => receiver);
                        }
                    }
                    else
                    {
                        // The global receiver is also cached under this queue's key, so later
                        // lookups for the queue skip the lock while the receiver stays open.
                        receiver = await GetGlobalConsumerAsync();
                        _receivers.AddOrUpdate(queue, receiver, (dq, dr) => receiver);
                    }
                }
                finally
                {
                    ReceiverLock.Release();
                }

            }
            return receiver;
        }

        /// <summary>
        /// Runs for each message delivered on any started receiver link. An unmatched message is
        /// settled by its own expiry in Unix milliseconds. With expiry 1000 and now 1200, 1000
        /// &lt;= 1200, so it is accepted and removed from the queue. Otherwise it is released back
        /// to the broker, which can deliver it again.
        /// </summary>
        private void OnMessageReceived(global::Amqp.IReceiverLink receiver, Message message)
        {
            IAsynchronousResponse response;
            if (!_responseBuffer.TryGetValue(message.Properties.CorrelationId, out response))
            {
                if (message.Properties.AbsoluteExpiryTime.ToUnixTimeMilliseconds() <= DateTime.UtcNow.ToUnixTimeMilliseconds())
                {
                    _loggerFactory.CreateLogger("AmqpService.Message")?.LogDebug($"Expired message deleted: CorrelationId: {message.Properties.CorrelationId}, Now: {DateTime.UtcNow.ToUnixTimeMilliseconds()}, Expires: {message.Properties.AbsoluteExpiryTime.ToUnixTimeMilliseconds()}");
                    receiver.Accept(message);
                    return;
                }
                receiver.Release(message);

                _loggerFactory.CreateLogger("AmqpService.Message") ?.LogDebug($"Message released: CorrelationId: {message.Properties.CorrelationId}, Expires: {message.Properties.AbsoluteExpiryTime.ToUnixTimeMilliseconds()}");
                _logger.LogTrace("Message received that did not correlate to any sent message: '" + message.Properties.CorrelationId + "'.");
                return;
            }

            // Accepted before it is handed on: once the response has its messages, the waiting
            // thread disposes them, and a disposed message can no longer be accepted.
            receiver.Accept(message);

            try
            {
                response.AddMessage(message);
            }
            catch (ObjectDisposedException)
            {
                // The request took its last reply and ended while this one was on its way. Thrown
                // here, on the connection's thread, it would close the connection for every
                // request.
                return;
            }

            // Reached only when the reply was added to a response that is still live.
            _loggerFactory.CreateLogger("AmqpService.Message") ?.LogDebug($"Message Accepted: CorrelationId: {message.Properties.CorrelationId}, Expires: {message.Properties.AbsoluteExpiryTime.ToUnixTimeMilliseconds()}");
            _logger.LogTrace("Message received correlating to sent message: '" + message.Properties.CorrelationId + "'.");
        }

        /// <summary>
        /// The only caller holds ReceiverLock, so creation is already serialized. When none are
        /// configured, default options are created, and a missing name is written into whichever
        /// options object is used.
        /// </summary>
        private async Task<IReceiverLink> GetGlobalConsumerAsync()
        {
            if (_globalReceiver == null || _globalReceiver.IsClosed)
            {
                var options = _options.Receiver ?? new MqReceiverOptions();
                if (String.IsNullOrEmpty(options.Name))
                {
                    options.Name = "AmqpService.GlobalReceiver";
                }

                await GlobalReceiverLock.WaitAsync();
                try
                {
                    // You don't have to lock the session, as the SDK handles this for you.
                    _globalReceiver = this.InvokeCreateReceiverLink(_session, options);
                    await _globalReceiver.OpenAsync();
                    // Started with the same handler as the dedicated receivers, so replies routed
                    // here for any queue find their buffers.
                    _globalReceiver.Start(options.Credit, this.OnMessageReceived);
                    _logger.LogDebug("Global Receiver created.");
                }
                finally
                {
                    GlobalReceiverLock.Release();
                }
            }
            return _globalReceiver;
        }

        /// <summary>
        /// These factory methods are virtual, so a subclass can supply its own links or response
        /// objects.
        /// </summary>
        protected virtual ISenderLink InvokeCreateSenderLink(ISession session, MqSenderOptions options)
        {
            return new AmqpSenderLink(session, options, _loggerFactory);
        }

        protected virtual IReceiverLink InvokeCreateReceiverLink(ISession session, MqReceiverOptions options)
        {
            return new AmqpReceiverLink(session, options, _loggerFactory);
        }

        protected virtual IAsynchronousResponse InvokeCreateResponse(int numberOfMessages)
        {
            return new AsynchronousResponse(_loggerFactory)
                   {
                       NumberOfMessages = numberOfMessages
                   };
        }

        protected virtual IAsynchronousResponse InvokeCreateResponse(int numberOfMessages, Func<Message, bool> messageReceivedCallback)
        {
            return new CustomAsynchronousResponse(_loggerFactory)
            {
                NumberOfMessages = numberOfMessages,
                MessageReceivedCallback = messageReceivedCallback
            };
        }

        /// <summary>
        /// The wait time falls back from the queue's Receiver options, to the global Receiver
        /// options, to defaults; e.g. a MessageTimeout of 3000 gives 3 seconds.
        /// </summary>
        protected virtual TimeSpan GetWaitTime(string queue)
        {
            var options = _options.Queues.FirstOrDefault(x => queue.Equals(x.Name, StringComparison.OrdinalIgnoreCase))?.Receiver ?? _options.Receiver ?? new MqReceiverOptions();
            return TimeSpan.FromMilliseconds(options.MessageTimeout);
        }

        protected void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        #endregion
    }

    /// <summary>
    /// A response whose callback can end the wait early. A message the callback accepts is stored
    /// and sets the trigger at once, whatever NumberOfMessages is. A rejected message, or any
    /// message when no callback is set, is still stored and counted by the base logic. E.g.
    /// expecting 3 replies, an accepted first reply ends the wait with one stored.
    /// </summary>
    public class CustomAsynchronousResponse : AsynchronousResponse
    {
        public CustomAsynchronousResponse(ILoggerFactory loggerFactory) : base(loggerFactory)
        {
        }

        /// <summary>
        /// Only settable from outside; AmqpService sets it when it creates the response.
        /// </summary>
        public Func<Message, bool> MessageReceivedCallback { private get; set; }
        public override void AddMessage(Message message)
        {
            lock (Messages)
            {
                this.ThrowIfDisposed();
                if (MessageReceivedCallback != null && MessageReceivedCallback(message))
                {
                    Messages.Add(message);
                    Trigger.Set();
                }
                else
                {
                    // The base method takes the same Messages lock again; Monitor locks are
                    // re-entrant on one thread, so this does not block.
                    base.AddMessage(message);
                }
            }
        }
    }
}
