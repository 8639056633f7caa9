using System.Threading.Tasks;

namespace AuthenticationServer.Services
{
    /// <summary>
    /// Contract for sending one text message to a phone number asynchronously.
    /// </summary>
    public interface ISmsSender
    {
        /// <summary>
        /// Sends the sms asynchronous.
        /// </summary>
        /// <param name="phoneNumber">The phone number.</param>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        Task SendSmsAsync(string phoneNumber, string message);
    }
}
