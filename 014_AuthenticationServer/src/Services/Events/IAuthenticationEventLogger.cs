/*
 * Contract for writing one authentication event; callers await its completion.
 */
using AuthenticationServer.Events;
using System.Threading.Tasks;

namespace AuthenticationServer.Services.Events
{
    public interface IAuthenticationEventLogger
    {
        Task LogEventAsync(IAuthenticationEvent evt);
    }
}
