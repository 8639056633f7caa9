/*
 * Contract for an AMQP session wrapper: exposes the library Session and its closed state, and
 * opens it, optionally with a custom Begin frame.
 */
using System;
using System.Threading.Tasks;
using Amqp;
using Amqp.Framing;

namespace MqConnector
{
    public interface ISession : IDisposable
    {
        Session Session { get; }

        Task CloseAsync(int timeout = 60000);
        bool IsClosed { get; }
        void Open();
        Task OpenAsync();
        Task OpenAsync(Begin begin, OnBegin onBegin);
    }
}
