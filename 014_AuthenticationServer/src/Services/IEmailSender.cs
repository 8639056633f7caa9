using System.Threading.Tasks;

namespace AuthenticationServer.Services
{
    /// <summary>
    /// Interface for email functions.
    /// </summary>
    /// <remarks>
    /// This backend implementation is useful if we want to automate email sending from 
    /// our server and dont want to call it through ajax.
    /// </remarks>
    /// <seealso cref="Microsoft.AspNetCore.Identity.UI.Services.IEmailSender" />
    public interface IEmailSender
    {
        /// <summary>
        /// Sends the email asynchronous.
        /// </summary>
        /// <param name="emailAddress">The email address.</param>
        /// <param name="subject">The subject.</param>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        Task SendEmailAsync(string emailAddress, string subject, string message);
    }
}
