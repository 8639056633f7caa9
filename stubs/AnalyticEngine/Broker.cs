// Stand-in for the remote analytic engine: the AMQP side. It accepts senders to any address and
// receivers on dynamic or named sources, hands each request to the engine and sends the replies to
// the request's ReplyTo with its CorrelationId.
using System.Collections.Concurrent;
using Amqp;
using Amqp.Framing;
using Amqp.Listener;

namespace AnalyticEngine;

public sealed class Broker : ILinkProcessor, IDisposable
{
    private readonly ContainerHost _host;
    private readonly Engine _engine;
    private readonly EngineSettings _settings;
    private readonly ConcurrentDictionary<string, ReplyEndpoint> _replyLinks = new();

    public Broker(EngineSettings settings, Engine engine)
    {
        _settings = settings;
        _engine = engine;
        _host = new ContainerHost(new Address(settings.Address));
        _host.RegisterLinkProcessor(this);
    }

    public void Open() => _host.Open();

    public void Dispose() => _host.Close();

    public void Process(AttachContext attachContext)
    {
        var attach = attachContext.Attach;
        if (attach.Role)
        {
            // The peer receives: replies go out on this link.
            var source = (Source)attach.Source;
            if (source.Dynamic)
                source.Address = "reply." + Guid.NewGuid().ToString("N");
            var endpoint = new ReplyEndpoint(attachContext.Link);
            _replyLinks[source.Address] = endpoint;
            attachContext.Complete(endpoint, 0);
        }
        else
        {
            var address = ((Target)attach.Target).Address;
            // The credit is given back as the requests are taken.
            attachContext.Complete(new RequestEndpoint(this, address), 200);
        }
    }

    private void OnRequest(string address, Message request)
    {
        var replyTo = request.Properties?.ReplyTo;
        var correlationId = request.Properties?.CorrelationId;
        var body = request.Body?.ToString();
        Task.Run(() =>
        {
            IEnumerable<string> replies;
            try
            {
                replies = _engine.Handle(address, body);
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine($"Request to '{address}' failed: {exception}");
                replies = [Engine.Error("PROCESSING_ERROR", exception.Message).ToString()];
            }

            if (string.IsNullOrEmpty(replyTo) || !_replyLinks.TryGetValue(replyTo, out var link))
            {
                Console.Error.WriteLine($"No reply link '{replyTo}' for a request to '{address}'.");
                return;
            }
            foreach (var reply in replies)
            {
                try
                {
                    link.Send(new Message(reply) { Properties = new Properties { CorrelationId = correlationId, To = replyTo } });
                }
                catch (Exception exception)
                {
                    Console.Error.WriteLine($"Reply to '{replyTo}' failed: {exception}");
                }
            }
        });
    }

    private sealed class RequestEndpoint(Broker broker, string address) : LinkEndpoint
    {
        public override void OnMessage(MessageContext messageContext)
        {
            broker.OnRequest(address, messageContext.Message);
            messageContext.Complete();
        }

        public override void OnFlow(FlowContext flowContext) { }

        public override void OnDisposition(DispositionContext dispositionContext) { }
    }

    /// <summary>
    /// The link the peer receives its replies on: sends as the peer's credit allows and keeps the
    /// rest until more credit comes. Sending happens outside the lock, as the link may wait for the
    /// session window, which the flows handled here open.
    /// </summary>
    private sealed class ReplyEndpoint(ListenerLink link) : LinkEndpoint
    {
        private readonly Queue<Message> _pending = new();
        private int _credit;

        public void Send(Message message)
        {
            lock (_pending)
                _pending.Enqueue(message);
            Pump();
        }

        /// <summary>
        /// The flow tells how much the credit grew; no growth means the peer took it back.
        /// </summary>
        public override void OnFlow(FlowContext flowContext)
        {
            lock (_pending)
                _credit = flowContext.Messages > 0 ? _credit + flowContext.Messages : 0;
            Pump();
        }

        private void Pump()
        {
            while (true)
            {
                Message message;
                lock (_pending)
                {
                    if (_credit == 0 || _pending.Count == 0)
                        return;
                    _credit--;
                    message = _pending.Dequeue();
                }

                link.SendMessage(message);
            }
        }

        public override void OnDisposition(DispositionContext dispositionContext) { }

        public override void OnMessage(MessageContext messageContext) => messageContext.Complete();
    }
}
