/*
 * Contract for writing one user-management event; callers await its completion.
 */
using AuthenticationServer.Events;
using System.Threading.Tasks;

namespace AuthenticationServer.Services.Events
{
    public interface IUserManagementEventLogger
    {
        Task LogEventAsync(IUserManagementEvent evt);
    }
}
