using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace AuthenticationServer.Services
{
    /// <summary>
    /// SMS sender implementation.
    /// </summary>
    public class SmsSender : ISmsSender
    {
        /// <summary>
        /// Create new instance of <see cref="SmsSender"/>.
        /// </summary>
        /// <param name="loggerFactory">Logger factory.</param>
        public SmsSender(ILoggerFactory loggerFactory)
        {
            this._logger = loggerFactory.CreateLogger<SmsSender>();
        }

        private readonly ILogger<SmsSender> _logger;

        /// <summary>
        /// Not supported for SMS at this time.
        /// </summary>
        /// <param name="phoneNumber">Receiver's phone number.</param>
        /// <param name="message">SMS message to send.</param>
        /// <returns>Task.</returns>
        public Task SendSmsAsync(string phoneNumber, string message)
        {
            // Every call fails. The error is logged and NotSupportedException is thrown, so
            // callers cannot rely on SMS delivery.
            _logger.LogError("SMS Messages is not supported.");
            throw new System.NotSupportedException("SMS Messages Is Currently Not Supported.");
        }
    }
}
