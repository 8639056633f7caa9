// Stand-in for Sustainsys.Saml2 (not served): the members the authentication server calls. A
// challenge sends a SAML 2.0 authentication request to the identity provider's single sign-on URL
// (HTTP-Redirect binding); the assertion consumer service ({ModulePath}/Acs) accepts the provider's
// POSTed response when its signature verifies with one of the provider's signing certificates, and
// signs the user in with the NameID and the attributes as claims.
using System.IO.Compression;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.Encodings.Web;
using System.Xml;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Sustainsys.Saml2.AspNetCore2;
using Sustainsys.Saml2.Configuration;
using Sustainsys.Saml2.Metadata;
using Sustainsys.Saml2.Saml2P;
using Sustainsys.Saml2.WebSso;

namespace Sustainsys.Saml2
{
    public enum CertificateUse { Both = 0, Signing = 1, Encryption = 2 }

    /// <summary>A certificate of this service provider.</summary>
    public class ServiceCertificate
    {
        public X509Certificate2 Certificate { get; set; }
        public CertificateUse Use { get; set; }
    }

    /// <summary>The identity provider's signing certificates.</summary>
    public class SigningKeyCollection : List<X509Certificate2>
    {
        public void AddConfiguredKey(X509Certificate2 certificate) => Add(certificate);
    }

    /// <summary>An identity provider.</summary>
    public class IdentityProvider(EntityId entityId, SPOptions spOptions)
    {
        public EntityId EntityId { get; } = entityId;
        public SPOptions SPOptions { get; } = spOptions;
        public string MetadataLocation { get; set; }
        public bool LoadMetadata { get; set; }
        public bool AllowUnsolicitedAuthnResponse { get; set; }
        public Saml2BindingType Binding { get; set; } = Saml2BindingType.HttpRedirect;
        public bool WantAuthnRequestsSigned { get; set; }
        public Uri SingleSignOnServiceUrl { get; set; }
        public Uri SingleLogoutServiceUrl { get; set; }
        public SigningKeyCollection SigningKeys { get; } = new();

        /// <summary>Reads the single sign-on URL and signing certificates from the metadata, once, when asked to.</summary>
        internal void EnsureMetadata()
        {
            if (!LoadMetadata || SigningKeys.Count > 0 || MetadataLocation == null)
                return;
            var metadata = MetadataLoader.LoadIdp(MetadataLocation, false);
            SingleSignOnServiceUrl ??= metadata.SingleSignOnServiceUrl;
            SigningKeys.AddRange(metadata.SigningCertificates);
        }
    }
}

namespace Sustainsys.Saml2.Metadata
{
    public class EntityId(string id)
    {
        public string Id { get; } = id;
    }

    /// <summary>An identity provider's metadata: its entity id, single sign-on URL and signing certificates.</summary>
    public class IdpMetadata
    {
        public EntityId EntityId { get; set; }
        public Uri SingleSignOnServiceUrl { get; set; }
        public List<X509Certificate2> SigningCertificates { get; } = new();
    }

    public static class MetadataLoader
    {
        private const string Md = "urn:oasis:names:tc:SAML:2.0:metadata";

        public static IdpMetadata LoadIdp(string metadataLocation, bool allowInsecureEndpoints)
        {
            // Metadata is read over https, or over http on this machine only.
            var location = new Uri(metadataLocation);
            if (!allowInsecureEndpoints && location.Scheme != Uri.UriSchemeHttps && !location.IsLoopback)
                throw new InvalidOperationException("Metadata must be read over https.");
            using var http = new HttpClient();
            return Read(http.GetStringAsync(metadataLocation).GetAwaiter().GetResult());
        }

        public static IdpMetadata Read(string xml)
        {
            var document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            document.LoadXml(xml);
            var ns = new XmlNamespaceManager(document.NameTable);
            ns.AddNamespace("md", Md);
            ns.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
            var metadata = new IdpMetadata { EntityId = new EntityId(document.DocumentElement.GetAttribute("entityID")) };
            var sso = document.SelectSingleNode("//md:IDPSSODescriptor/md:SingleSignOnService", ns) as XmlElement;
            if (sso != null)
                metadata.SingleSignOnServiceUrl = new Uri(sso.GetAttribute("Location"));
            foreach (XmlNode certificate in document.SelectNodes("//md:IDPSSODescriptor/md:KeyDescriptor[not(@use) or @use='signing']//ds:X509Certificate", ns))
                metadata.SigningCertificates.Add(X509CertificateLoader.LoadCertificate(Convert.FromBase64String(certificate.InnerText.Trim())));
            return metadata;
        }
    }
}

namespace Sustainsys.Saml2.Configuration
{
    /// <summary>This service provider's settings.</summary>
    public class SPOptions
    {
        public EntityId EntityId { get; set; }
        public string ModulePath { get; set; } = "/Saml2";
        public Uri ReturnUrl { get; set; }
        public bool WantAssertionsSigned { get; set; } = true;
        public List<ServiceCertificate> ServiceCertificates { get; } = new();
    }
}

namespace Sustainsys.Saml2.Saml2P
{
    /// <summary>An authentication request about to be sent.</summary>
    public class Saml2AuthenticationRequest
    {
        public string Id { get; } = "_" + Guid.NewGuid().ToString("N");
        public Uri DestinationUrl { get; set; }
        public Uri AssertionConsumerServiceUrl { get; set; }
        public EntityId Issuer { get; set; }
        public bool ForceAuthentication { get; set; }

        public string ToXml() =>
            $"<samlp:AuthnRequest xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"{Id}\" Version=\"2.0\" " +
            $"IssueInstant=\"{DateTime.UtcNow:yyyy-MM-ddTHH:mm:ssZ}\" Destination=\"{DestinationUrl}\" AssertionConsumerServiceURL=\"{AssertionConsumerServiceUrl}\"" +
            (ForceAuthentication ? " ForceAuthn=\"true\"" : string.Empty) +
            $"><saml:Issuer>{System.Security.SecurityElement.Escape(Issuer?.Id)}</saml:Issuer></samlp:AuthnRequest>";
    }

    /// <summary>A response the identity provider posted.</summary>
    public class Saml2Response(XmlDocument document)
    {
        public XmlDocument Document { get; } = document;
    }
}

namespace Sustainsys.Saml2.WebSso
{
    public enum Saml2BindingType { HttpRedirect = 1, HttpPost = 2, Artifact = 3 }

    /// <summary>The outcome of the assertion consumer service.</summary>
    public class CommandResult
    {
        public ClaimsPrincipal Principal { get; set; }
        public string RelayState { get; set; }
    }
}

namespace Sustainsys.Saml2.AspNetCore2
{
    public class Notifications
    {
        public Action<Saml2AuthenticationRequest, IdentityProvider, IDictionary<string, string>> AuthenticationRequestCreated { get; set; } = (_, _, _) => { };
        public Action<CommandResult, Saml2Response> AcsCommandResultCreated { get; set; } = (_, _) => { };
    }

    /// <summary>The scheme's options.</summary>
    public class Saml2Options : AuthenticationSchemeOptions
    {
        public SPOptions SPOptions { get; } = new();
        public List<IdentityProvider> IdentityProviders { get; } = new();
        public Notifications Notifications { get; } = new();
        public string SignInScheme { get; set; }
    }

    public static class Saml2AuthExtensions
    {
        public static AuthenticationBuilder AddSaml2(this AuthenticationBuilder builder, string scheme, string displayName, Action<Saml2Options> configureOptions) =>
            builder.AddScheme<Saml2Options, Saml2Handler>(scheme, displayName, configureOptions);
    }

    /// <summary>Sends authentication requests and accepts the responses at {ModulePath}/Acs.</summary>
    public class Saml2Handler(IOptionsMonitor<Saml2Options> options, ILoggerFactory logger, UrlEncoder encoder)
        : AuthenticationHandler<Saml2Options>(options, logger, encoder), IAuthenticationRequestHandler
    {
        private const string Saml = "urn:oasis:names:tc:SAML:2.0:assertion";
        private const string RelayCookie = ".Saml2.Relay";

        protected override Task<AuthenticateResult> HandleAuthenticateAsync() => Task.FromResult(AuthenticateResult.NoResult());

        protected override Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            // This stub always takes the first identity provider, while Sustainsys uses the one
            // named by the idp item of the properties when one is given.
            var idp = Options.IdentityProviders.FirstOrDefault() ?? throw new InvalidOperationException("No identity provider is configured.");
            idp.EnsureMetadata();
            var request = new Saml2AuthenticationRequest
            {
                DestinationUrl = idp.SingleSignOnServiceUrl,
                AssertionConsumerServiceUrl = new Uri($"{Request.Scheme}://{Request.Host}{Request.PathBase}{Options.SPOptions.ModulePath}/Acs"),
                Issuer = Options.SPOptions.EntityId,
            };
            Options.Notifications.AuthenticationRequestCreated(request, idp, properties.Items);
            var relayState = Guid.NewGuid().ToString("N");
            Response.Cookies.Append(RelayCookie + relayState, Properties().Protect(properties), new CookieOptions { HttpOnly = true, IsEssential = true, SameSite = SameSiteMode.None, Secure = Request.IsHttps });

            // The request is always deflated into the query string and never signed, because
            // Binding, WantAuthnRequestsSigned and ServiceCertificates are not read here.
            // Sustainsys posts a form for the HttpPost binding and signs the request when asked
            // to.
            using var buffer = new MemoryStream();
            using (var deflate = new DeflateStream(buffer, CompressionLevel.Optimal, true))
                deflate.Write(Encoding.UTF8.GetBytes(request.ToXml()));
            var location = QueryHelpers.AddQueryString(idp.SingleSignOnServiceUrl.ToString(), new Dictionary<string, string>
            {
                ["SAMLRequest"] = Convert.ToBase64String(buffer.ToArray()),
                ["RelayState"] = relayState,
            });
            Response.Redirect(location);
            return Task.CompletedTask;
        }

        public async Task<bool> HandleRequestAsync()
        {
            // Only a POST to /Acs is handled here, while Sustainsys also serves this service
            // provider's metadata at ModulePath itself and handles sign-out and logout requests
            // under it.
            if (!HttpMethods.IsPost(Request.Method) || !string.Equals(Request.Path, Options.SPOptions.ModulePath + "/Acs", StringComparison.OrdinalIgnoreCase))
                return false;

            var form = await Request.ReadFormAsync();
            var relayState = form["RelayState"].ToString();
            var properties = Properties().Unprotect(Request.Cookies[RelayCookie + relayState]);
            var idp = Options.IdentityProviders.FirstOrDefault();
            idp?.EnsureMetadata();
            if (properties == null && idp?.AllowUnsolicitedAuthnResponse != true)
            {
                Response.StatusCode = StatusCodes.Status400BadRequest;
                return true;
            }
            Response.Cookies.Delete(RelayCookie + relayState);

            var document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            document.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(form["SAMLResponse"])));
            var principal = Read(document, idp);
            if (principal == null)
            {
                Response.StatusCode = StatusCodes.Status403Forbidden;
                return true;
            }

            var result = new CommandResult { Principal = principal, RelayState = relayState };
            Options.Notifications.AcsCommandResultCreated(result, new Saml2Response(document));
            // An unsolicited response lands on "/" here and SPOptions.ReturnUrl is never read,
            // while Sustainsys sends it to that ReturnUrl.
            properties ??= new AuthenticationProperties { RedirectUri = "/" };
            await Context.SignInAsync(Options.SignInScheme, result.Principal, properties);
            Response.Redirect(properties.RedirectUri ?? "/");
            return true;
        }

        private PropertiesDataFormat Properties() =>
            new(((IDataProtectionProvider)Context.RequestServices.GetService(typeof(IDataProtectionProvider))).CreateProtector(nameof(Saml2Handler), Scheme.Name));

        /// <summary>The signed assertion's subject and attributes, or null when no signature verifies.</summary>
        private ClaimsPrincipal Read(XmlDocument document, IdentityProvider idp)
        {
            // Only the first Signature element in the document is checked. The response Status,
            // the assertion's time conditions, its audience and InResponseTo are never read, and
            // EncryptedAssertion is not looked for; Sustainsys validates all of these and decrypts
            // encrypted assertions.
            var signature = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).OfType<XmlElement>().FirstOrDefault();
            if (signature == null || idp == null)
                return null;
            var signed = new SignedXml((XmlElement)signature.ParentNode);
            signed.LoadXml(signature);
            var reference = ((Reference)signed.SignedInfo.References[0]).Uri.TrimStart('#');
            var signedElement = signature.ParentNode as XmlElement;
            if (signedElement?.GetAttribute("ID") != reference || !idp.SigningKeys.Any(x => signed.CheckSignature(x, true)))
                return null;

            var assertion = signedElement.LocalName == "Assertion" ? signedElement : signedElement.GetElementsByTagName("Assertion", Saml).OfType<XmlElement>().FirstOrDefault();
            var nameId = assertion?.GetElementsByTagName("NameID", Saml).OfType<XmlElement>().FirstOrDefault()?.InnerText;
            if (nameId == null)
                return null;
            var issuer = idp.EntityId.Id;
            // Sustainsys also adds claims that single logout needs, a logout name identifier and
            // the session index, which this stub leaves out.
            var claims = new List<Claim> { new(ClaimTypes.NameIdentifier, nameId, ClaimValueTypes.String, issuer) };
            foreach (var attribute in assertion.GetElementsByTagName("Attribute", Saml).OfType<XmlElement>())
                foreach (var value in attribute.GetElementsByTagName("AttributeValue", Saml).OfType<XmlElement>())
                    claims.Add(new Claim(attribute.GetAttribute("Name"), value.InnerText, ClaimValueTypes.String, issuer));
            return new ClaimsPrincipal(new ClaimsIdentity(claims, Scheme.Name));
        }
    }
}
