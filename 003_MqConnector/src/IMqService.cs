/*
 * Declares the queue messaging service. Its overloads send a text body to a named queue and return
 * a string, an MqResult or nothing. They can also take a wait time, a count of responses to wait
 * for, or a predicate over received text.
 */
using System;
using System.Threading.Tasks;

namespace MqConnector
{
    public interface IMqService : IDisposable
    {
        Task<string> SendAsync(string messageBody, string queue);

        Task<string> SendAsync(string messageBody, string queue, TimeSpan waitTime);

        Task<MqResult> SendAsync(string messageBody, int waitForResponses, string queue, TimeSpan? waitTime = null);

        Task<MqResult> SendAsync(
            string messageBody,
            string queue,
            Func<string, bool> messageReceivedCallback,
            int waitForResponses,
            TimeSpan? waitTime = null);

        Task SendAndForgetAsync(string messageBody, string queue);
    }
}
