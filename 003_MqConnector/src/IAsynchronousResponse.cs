/*
 * Contract for gathering reply messages: messages are added one at a time, callers wait with a
 * timeout, and HasTimedOut reports the wait's result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amqp;

namespace MqConnector
{
    public interface IAsynchronousResponse : IDisposable
    {
        ICollection<Message> Messages { get; }
        Task<bool> WaitAsync(TimeSpan timeSpan);
        Task<bool> WaitAsync(int millisecondsTimeout);
        bool HasTimedOut { get; }
        void AddMessage(Message message);
    }
}
