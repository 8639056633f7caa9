// Stand-in for Duende.IdentityServer (not served): options, constants and the clock.
namespace Duende.IdentityServer.Configuration
{
    /// <summary>The sign-in framework's options.</summary>
    public class IdentityServerOptions
    {
        public string IssuerUri { get; set; }
        public EventsOptions Events { get; set; } = new();
        public InputLengthRestrictions InputLengthRestrictions { get; set; } = new();
        public UserInteractionOptions UserInteraction { get; set; } = new();
    }

    /// <summary>Which kinds of events are raised.</summary>
    public class EventsOptions
    {
        public bool RaiseSuccessEvents { get; set; }
        public bool RaiseFailureEvents { get; set; }
        public bool RaiseInformationEvents { get; set; }
        public bool RaiseErrorEvents { get; set; }
    }

    public class InputLengthRestrictions
    {
        public int ClientId { get; set; } = 100;
        public int ClientSecret { get; set; } = 100;
    }

    /// <summary>The sign-in site's pages.</summary>
    public class UserInteractionOptions
    {
        /// <summary>
        /// The defaults here are capitalised, whereas Duende's are lower-case, such as
        /// /account/login, /account/logout, /home/error and returnUrl.
        /// </summary>
        public string LoginUrl { get; set; } = "/Account/Login";
        public string LoginReturnUrlParameter { get; set; } = "ReturnUrl";
        public string LogoutUrl { get; set; } = "/Account/Logout";
        public string LogoutIdParameter { get; set; } = "logoutId";
        public string ErrorUrl { get; set; } = "/Home/Error";
        public string ErrorIdParameter { get; set; } = "errorId";
    }
}

namespace Duende.IdentityServer
{
    public static class IdentityServerConstants
    {
        public const string DefaultCookieAuthenticationScheme = "idsrv";
        public const string ExternalCookieAuthenticationScheme = "idsrv.external";
        public const string LocalIdentityProvider = "local";

        public static class ParsedSecretTypes
        {
            public const string NoSecret = "NoSecret";
            public const string SharedSecret = "SharedSecret";
        }
    }

    /// <summary>The current time.</summary>
    public interface IClock
    {
        DateTimeOffset UtcNow { get; }
    }

    public class DefaultClock : IClock
    {
        public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
    }

    /// <summary>How stored grants are kept.</summary>
    public class PersistentGrantOptions
    {
        /// <summary>
        /// This defaults to false here, whereas Duende defaults it to true, so stored grant data
        /// there is data-protected unless it is turned off.
        /// </summary>
        public bool DataProtectData { get; set; }
    }
}
