/*
 * Routes each IdentityServer event to a logger. It first replaces the event's remote IP with the
 * address GetClientIpAddress reads from the current HTTP context. Authentication-category events
 * then go to the user-management or authentication event logger, chosen by interface, and all
 * other events are written to the ILogger as a structured object.
 */
using System;
using System.Threading.Tasks;
using Duende.IdentityServer.Events;
using Duende.IdentityServer.Services;
using Microsoft.AspNetCore.Http;
using AuthenticationServer.Events;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using AuthenticationServer.Extensions;

namespace AuthenticationServer.Services.Events
{
    /// <summary>
    /// This will override the default logging sink  
    /// <see href="https://github.com/DuendeSoftware/IdentityServer/blob/main/src/IdentityServer/Services/Default/DefaultEventSink.cs"/>
    /// which logs the event IEvent to our serilog logger.
    /// </summary>
    public class EventLoggingSink : IEventSink
    {
        private readonly ILogger<DefaultEventService> _logger;
        private readonly IAuthenticationEventLogger _authenticationEventLogger;
        private readonly IUserManagementEventLogger? _userManagementEventLogger;
        private readonly IHttpContextAccessor? _httpContextAccessor;

        /// <summary>
        /// Only the authentication logger is required. A null ILogger falls back to NullLogger, so
        /// the logging calls below never hit null.
        /// </summary>
        public EventLoggingSink(ILogger<DefaultEventService> logger, IAuthenticationEventLogger authenticationEventLogger, IUserManagementEventLogger? userManagementEventLogger = null, IHttpContextAccessor? httpContextAccessor = null)
        {
            _authenticationEventLogger = authenticationEventLogger ??
                                         throw new ArgumentNullException(nameof(authenticationEventLogger));
            _userManagementEventLogger = userManagementEventLogger;

            _logger = logger ?? NullLogger<DefaultEventService>.Instance;
            _httpContextAccessor = httpContextAccessor;
        }

        public Task PersistAsync(Event evt)
        {
            // Update the RemoteIpAddress from the forwarded assets. 
            if (evt == null)
                throw new ArgumentNullException(nameof(evt));

            // With no accessor or no current request, the event keeps the IP it already carries.
            var context = _httpContextAccessor?.HttpContext;
            if (context != null)
            {
                evt.RemoteIpAddress = context.GetClientIpAddress();
            }

            if (evt.Category == "Authentication")
            {
                // User management is tested first, so an event implementing both interfaces
                // reaches the user-management logger when one is registered; otherwise it falls
                // through to the authentication check.
                if (evt is IUserManagementEvent userManagementEvent && _userManagementEventLogger != null)
                {
                    return _userManagementEventLogger.LogEventAsync(userManagementEvent);
                }
                else if (evt is IAuthenticationEvent authEvt)
                {
                    return _authenticationEventLogger.LogEventAsync(authEvt);
                }
                else
                {
                    // Authentication events matching neither interface are logged like any other
                    // category.
                    _logger.LogInformation("{@event}", evt);
                }
            }
            else
            {
                _logger.LogInformation("{@event}", evt);
            }

            // Completes synchronously for events logged through _logger.
            return Task.CompletedTask;
        }
    }
}
