using Duende.IdentityServer.Configuration;
using Duende.IdentityServer.Events;
using Duende.IdentityServer.Services;
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;
using Duende.IdentityServer;
using Microsoft.Extensions.Options;
using AuthenticationServer.Configuration;
using AuthenticationServer.Extensions;
using EventsOptions = AuthenticationServer.Configuration.EventsOptions;

namespace AuthenticationServer.Services.Events
{
    /// <summary>
    /// Provides a default implementation of the IEventService.
    /// Gives the ability to configure which category of event to persist.
    /// </summary>
    public class EventService : DefaultEventService
    {
        /// <summary>
        /// Read once at construction through IOptions, so category changes apply only to a new
        /// instance.
        /// </summary>
        private readonly EventsOptions _options;
        private readonly IHttpContextAccessor? _context;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventService" /> class.
        /// </summary>
        /// <param name="options">The options.</param>
        /// <param name="serverOptions">The IdentityServer options.</param>
        /// <param name="context">The current http context.</param>
        /// <param name="sink">The event sink</param>
        /// <param name="clock"></param>
        /// <exception cref="System.ArgumentNullException">options</exception>
        public EventService(IOptions<EventsOptions> options, IdentityServerOptions serverOptions, IHttpContextAccessor? context,
            IEventSink sink, IClock clock)
            : base(serverOptions, context, sink, clock)
        {
            // Throws when options itself is null. A null Value also throws.
            _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
            _context = context;
        }

        /// <summary>
        /// The address is rewritten before any filtering, so it changes even for events that are
        /// then rejected.
        /// </summary>
        protected override bool CanRaiseEvent(Event evt)
        {
            // Update the RemoteIpAddress from the forwarded assets. 
            var context = _context?.HttpContext;
            if (context != null)
            {
                evt.RemoteIpAddress = context.GetClientIpAddress();
            }

            // An event is raised only when the base IdentityServer event settings allow it and its
            // category is configured.
            return base.CanRaiseEvent(evt) && CanRaiseEventCategory(evt);
        }

        /// <summary>
        /// Checks to see if this event should be raised according to the configured options.
        /// </summary>
        /// <param name="evt"></param>
        protected virtual bool CanRaiseEventCategory(Event evt)
        {
            // Null or empty Categories blocks every event, and "*" allows every category. Matching
            // ignores case, so "authentication" matches "Authentication".
            var categories = _options.Categories;
            return categories != null && categories.Any(x => x == "*" || string.Equals(x, evt.Category, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
