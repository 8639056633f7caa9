/*
 * Authenticates SAML 2.0 form posts and sends unauthenticated users to a configured login URL. On
 * authenticate, the handler base64-decodes the SAMLResponse field and parses it. It requires a
 * Success status and an Assertion, and requires a valid XML signature on the first Response or
 * Assertion, checked against the identity provider's certificate. It then checks the assertion's
 * time window and audience, and turns the NameID and attribute values into claims on a ticket.
 * Each rejection comes back as a Fail result, while a request that is not a form POST with that
 * field gets NoResult. On challenge, browsers are redirected and XMLHttpRequest calls get a bare
 * 401.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using MideNo.Identity.Configuration;

namespace AuthenticationServer.Middleware
{
    /// <summary>
    /// Options, Context, Scheme and Logger come from the AuthenticationHandler base class and are
    /// set before either override runs.
    /// </summary>
    public class SamlAuthenticationHandler : AuthenticationHandler<SamlAuthenticationOptions>
    {
        public SamlAuthenticationHandler(
            IOptionsMonitor<SamlAuthenticationOptions> options,
            ILoggerFactory logger,
            UrlEncoder encoder)
            : base(options, logger, encoder)
        {
        }

        /// <summary>
        /// BuildRedirectUri is the base-class helper that prefixes the configured LoginUrl with the
        /// request's scheme, host and path base. RedirectToLogin then reads only the RedirectUri
        /// from this context.
        /// </summary>
        protected override Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            var redirectContext = new RedirectContext<SamlAuthenticationOptions>(
                Context,
                Scheme,
                Options,
                properties,
                BuildRedirectUri(Options.LoginUrl));

            return RedirectToLogin(redirectContext);
        }

        /// <summary>
        /// The checks run from cheap structure tests to the signature, then the time and audience
        /// conditions, and only then claim building. No value from the XML becomes a claim until a
        /// signature over the Response or the Assertion has verified.
        /// </summary>
        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            // Log correlation ID for troubleshooting production issues
            var correlationId = Guid.NewGuid().ToString("N").Substring(0, 8);
            using var scope = Logger.BeginScope(new Dictionary<string, object> { { "CorrelationId", correlationId } });
            
            Logger.LogDebug("[{CorrelationId}] Starting SAML authentication request processing", correlationId);

            // Only process POST requests to the callback path
            if (!Context.Request.Method.Equals("POST", StringComparison.OrdinalIgnoreCase))
            {
                Logger.LogDebug("[{CorrelationId}] Request method is not POST, skipping SAML handler", correlationId);
                return AuthenticateResult.NoResult();
            }

            // Check if this is a form post with SAML response
            if (!Context.Request.HasFormContentType)
            {
                Logger.LogDebug("[{CorrelationId}] Request does not have form content type, skipping SAML handler", correlationId);
                return AuthenticateResult.NoResult();
            }

            var form = await Context.Request.ReadFormAsync();
            // A missing field gives an empty StringValues, which counts as empty in the test below
            // and yields NoResult.
            var samlResponse = form["SAMLResponse"];

            if (string.IsNullOrEmpty(samlResponse))
            {
                Logger.LogDebug("[{CorrelationId}] No SAMLResponse found in form data, skipping SAML handler", correlationId);
                return AuthenticateResult.NoResult();
            }

            Logger.LogInformation("[{CorrelationId}] Processing SAML response (length: {Length} chars)", correlationId, samlResponse.ToString().Length);

            try
            {
                // Decode the base64-encoded SAML response
                var decodedBytes = Convert.FromBase64String(samlResponse);
                var decodedXml = Encoding.UTF8.GetString(decodedBytes);

                Logger.LogDebug("[{CorrelationId}] SAML response decoded successfully (XML length: {Length} chars)", correlationId, decodedXml.Length);

                // Parse the XML response
                XDocument doc;
                // The parse gets its own try so that malformed XML gets a specific failure message
                // instead of the generic one from the outer catch.
                try
                {
                    doc = XDocument.Parse(decodedXml);
                    Logger.LogDebug("[{CorrelationId}] SAML XML parsed successfully", correlationId);
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex, "[{CorrelationId}] SAML response contains invalid XML", correlationId);
                    return AuthenticateResult.Fail("Invalid SAML response - malformed XML");
                }

                XNamespace assertionNs = XNamespace.Get("urn:oasis:names:tc:SAML:2.0:assertion");
                XNamespace protocolNs = XNamespace.Get("urn:oasis:names:tc:SAML:2.0:protocol");

                // Validate the response
                var response = doc.Descendants(protocolNs + "Response").FirstOrDefault();
                if (response == null)
                {
                    Logger.LogWarning("[{CorrelationId}] SAML response does not contain a Response element", correlationId);
                    return AuthenticateResult.Fail("Invalid SAML response - missing Response element");
                }

                Logger.LogDebug("[{CorrelationId}] SAML Response element found", correlationId);

                // Check status
                var statusCode = response.Descendants(protocolNs + "StatusCode").FirstOrDefault();
                var statusValue = statusCode?.Attribute("Value")?.Value;
                Logger.LogDebug("[{CorrelationId}] SAML status code: {StatusCode}", correlationId, statusValue ?? "(none)");

                if (statusValue != "urn:oasis:names:tc:SAML:2.0:status:Success")
                {
                    Logger.LogWarning("[{CorrelationId}] SAML authentication failed with status: {Status}", correlationId, statusValue ?? "unknown");
                    return AuthenticateResult.Fail("SAML authentication denied by identity provider: " + statusValue);
                }

                // Extract assertion
                var assertion = doc.Descendants(assertionNs + "Assertion").FirstOrDefault();
                if (assertion == null)
                {
                    Logger.LogWarning("[{CorrelationId}] SAML response does not contain an assertion", correlationId);
                    return AuthenticateResult.Fail("Invalid SAML response - no assertion found");
                }

                Logger.LogDebug("[{CorrelationId}] SAML Assertion found", correlationId);

                // The response or the assertion read here must carry the identity provider's valid
                // signature.
                if (!IsSignedByIdentityProvider(decodedXml))
                {
                    Logger.LogWarning("[{CorrelationId}] SAML response carries no valid signature of the identity provider", correlationId);
                    return AuthenticateResult.Fail("Invalid SAML response - signature not valid");
                }

                // Validate assertion conditions (NotBefore, NotOnOrAfter)
                var conditionsResult = ValidateAssertionConditions(assertion, assertionNs, correlationId);
                if (!conditionsResult.IsValid)
                {
                    Logger.LogWarning("[{CorrelationId}] SAML assertion validation failed: {Reason}", correlationId, conditionsResult.Error);
                    return AuthenticateResult.Fail(conditionsResult.Error);
                }

                Logger.LogDebug("[{CorrelationId}] SAML assertion conditions validated successfully", correlationId);

                // Extract NameID
                var nameIdValue = assertion.Descendants(assertionNs + "NameID")
                    .FirstOrDefault()?.Value;

                if (string.IsNullOrEmpty(nameIdValue))
                {
                    Logger.LogWarning("[{CorrelationId}] SAML assertion does not contain a NameID", correlationId);
                    return AuthenticateResult.Fail("Invalid SAML assertion - missing subject identifier");
                }

                Logger.LogInformation("[{CorrelationId}] SAML NameID extracted: {NameId}", correlationId, nameIdValue);

                // Initialize claims list with proper type System.Security.Claims.Claim
                var claims = new List<System.Security.Claims.Claim>
                {
                    new System.Security.Claims.Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", nameIdValue)
                };

                // Extract attributes from the assertion
                Logger.LogDebug("[{CorrelationId}] Starting attribute extraction", correlationId);
                
                // Each non-empty AttributeValue becomes its own claim, so a multi-valued attribute
                // yields several claims of one type. For example, an attribute with values "a", ""
                // and "b" adds two claims, and attributeCount, which counts values rather than
                // attributes, rises by 2.
                var attributeStatements = assertion.Descendants(assertionNs + "AttributeStatement");
                int attributeCount = 0;
                
                foreach (var attributeStatement in attributeStatements)
                {
                    foreach (var attribute in attributeStatement.Descendants(assertionNs + "Attribute"))
                    {
                        var attributeName = attribute.Attribute("Name")?.Value;
                        var attributeValues = attribute.Descendants(assertionNs + "AttributeValue")
                            .Select(av => av.Value)
                            .Where(v => !string.IsNullOrEmpty(v));

                        foreach (var attributeValue in attributeValues)
                        {
                            // Map attribute name if mapping exists, otherwise use the attribute name as claim type
                            var claimType = Options.AttributeMapping.ContainsKey(attributeName)
                                ? Options.AttributeMapping[attributeName]
                                : attributeName;

                            claims.Add(new System.Security.Claims.Claim(claimType, attributeValue));
                            attributeCount++;
                            
                            Logger.LogDebug("[{CorrelationId}] Mapped attribute '{AttributeName}' to claim '{ClaimType}' with value '{Value}'", 
                                correlationId, attributeName, claimType, attributeValue);
                        }
                    }
                }

                Logger.LogInformation("[{CorrelationId}] Extracted {Count} attributes from SAML assertion", correlationId, attributeCount);

                // Validate required attributes
                if (Options.RequiredAttributes != null && Options.RequiredAttributes.Count > 0)
                {
                    Logger.LogDebug("[{CorrelationId}] Validating {Count} required attributes", correlationId, Options.RequiredAttributes.Count);
                    
                    var missingRequired = Options.RequiredAttributes
                        .Where(required => !claims.Any(c => 
                            c.Type == required || 
                            (Options.AttributeMapping.ContainsKey(required) && c.Type == Options.AttributeMapping[required])))
                        .ToList();

                    if (missingRequired.Any())
                    {
                        Logger.LogWarning("[{CorrelationId}] SAML assertion missing required attributes: {Attributes}", correlationId, string.Join(", ", missingRequired));
                        return AuthenticateResult.Fail("SAML assertion missing required attributes: " + string.Join(", ", missingRequired));
                    }
                    
                    Logger.LogDebug("[{CorrelationId}] All required attributes present", correlationId);
                }

                // Create authentication ticket
                var identity = new ClaimsIdentity(claims, Scheme.Name);
                var principal = new ClaimsPrincipal(identity);

                Logger.LogInformation("[{CorrelationId}] SAML authentication successful for user: {NameId} with {ClaimCount} claims", 
                    correlationId, nameIdValue, claims.Count);

                // The ticket carries no AuthenticationProperties.
                var ticket = new AuthenticationTicket(principal, Scheme.Name);
                return AuthenticateResult.Success(ticket);
            }
            catch (FormatException ex)
            {
                Logger.LogError(ex, "[{CorrelationId}] SAML response is not valid base64", correlationId);
                return AuthenticateResult.Fail("Invalid SAML response - encoding error");
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "[{CorrelationId}] Unexpected error processing SAML response", correlationId);
                return AuthenticateResult.Fail("SAML authentication error: " + ex.Message);
            }
        }

        /// <summary>
        /// Only the redirect URI from the context is used, and nothing is written to the response
        /// body in either branch.
        /// </summary>
        private Task RedirectToLogin(RedirectContext<SamlAuthenticationOptions> context)
        {
            if (IsAjaxRequest(Context.Request))
            {
                Context.Response.StatusCode = 401;
            }
            else
            {
                Context.Response.Redirect(context.RedirectUri);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The header must equal "XMLHttpRequest" exactly and case-sensitively. A header with
        /// several values does not match.
        /// </summary>
        private static bool IsAjaxRequest(HttpRequest request)
        {
            return string.Equals(request.Headers["X-Requested-With"], "XMLHttpRequest", StringComparison.Ordinal);
        }

        /// <summary>
        /// True when the first Response or the first Assertion, the elements the handler reads,
        /// holds a signature over itself that verifies with the identity provider's signing
        /// certificate.
        /// </summary>
        private bool IsSignedByIdentityProvider(string xml)
        {
            // With no certificate path configured, no response can pass this check, so
            // authentication never succeeds.
            if (string.IsNullOrEmpty(Options.IdpSigningCertificatePath))
                return false;

            // The certificate is loaded from its file on every call and disposed when the method
            // returns.
            using var certificate = Core.Api.Extensions.KestrelServerOptionsExtensions.LoadFromFile(new Core.Configuration.ClientCertificate
            {
                CertificatePath = Options.IdpSigningCertificatePath,
                Password = Options.IdpSigningCertificatePassword,
            });
            // The digest covers the exact character content, so whitespace must survive loading
            // for a valid signature to verify.
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(xml);
            // Both lookups take the first match in document order, and either may be null if the
            // element is absent.
            var signedElements = new[]
            {
                document.GetElementsByTagName("Response", "urn:oasis:names:tc:SAML:2.0:protocol").OfType<XmlElement>().FirstOrDefault(),
                document.GetElementsByTagName("Assertion", "urn:oasis:names:tc:SAML:2.0:assertion").OfType<XmlElement>().FirstOrDefault(),
            };

            // One validly signed element is enough; absent elements are dropped before the test.
            return signedElements.Where(x => x != null).Any(element =>
            {
                // Only a Signature that is a direct child element in the XML-DSig namespace
                // counts; one nested deeper is ignored.
                var signature = element.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.LocalName == "Signature" && x.NamespaceURI == SignedXml.XmlDsigNamespaceUrl);
                if (signature == null)
                    return false;

                var signedXml = new SignedXml(element);
                signedXml.LoadXml(signature);
                // Requiring exactly one Reference, pointing at "#" plus this element's ID, ties
                // the signature to the element being read rather than to some other part of the
                // document. Passing true to CheckSignature verifies with the certificate's public
                // key only, without validating its chain or validity period.
                return signedXml.SignedInfo.References.Count == 1
                    && ((Reference)signedXml.SignedInfo.References[0]).Uri == "#" + element.GetAttribute("ID")
                    && signedXml.CheckSignature(certificate, true);
            });
        }

        /// <summary>
        /// Validates SAML assertion conditions (NotBefore/NotOnOrAfter and audience)
        /// </summary>
        private (bool IsValid, string Error) ValidateAssertionConditions(XElement assertion, XNamespace ns, string correlationId)
        {
            // Only a Conditions element that is a direct child of the assertion is considered.
            var conditions = assertion.Element(ns + "Conditions");
            
            // With no Conditions, neither the time window nor the audience is checked.
            if (conditions == null)
            {
                // No conditions element - this is acceptable but we log it
                Logger.LogDebug("[{CorrelationId}] No Conditions element found in assertion (optional)", correlationId);
                return (true, null);
            }

            Logger.LogDebug("[{CorrelationId}] Validating assertion conditions", correlationId);

            // Comparisons use UTC now and ignore DateTime.Kind. With a five-minute skew, a
            // NotBefore three minutes ahead passes, and a NotOnOrAfter four minutes past still
            // passes.
            var now = DateTime.UtcNow;
            var clockSkew = Options.ClockSkewTolerance;

            Logger.LogDebug("[{CorrelationId}] Current time: {Now}, Clock skew tolerance: {ClockSkew}", 
                correlationId, now.ToString("o"), clockSkew);

            // Validate NotBefore (assertion must not be valid before this time)
            var notBeforeAttr = conditions.Attribute("NotBefore");
            // A NotBefore value that fails to parse is skipped rather than rejected, and the same
            // holds for NotOnOrAfter.
            if (notBeforeAttr != null && DateTime.TryParse(notBeforeAttr.Value, 
                System.Globalization.CultureInfo.InvariantCulture, 
                System.Globalization.DateTimeStyles.RoundtripKind, 
                out var notBefore))
            {
                Logger.LogDebug("[{CorrelationId}] NotBefore: {NotBefore}, Effective validation time: {EffectiveTime}", 
                    correlationId, notBefore.ToString("o"), now.Add(clockSkew).ToString("o"));
                
                // The skew is added to now, so the assertion is accepted this early relative to
                // the identity provider's clock.
                if (now.Add(clockSkew) < notBefore)
                {
                    Logger.LogWarning("[{CorrelationId}] Assertion not yet valid - NotBefore check failed", correlationId);
                    return (false, $"SAML assertion is not yet valid (NotBefore: {notBefore:u}, Current: {now:u})");
                }
            }

            // Validate NotOnOrAfter (assertion must not be used after this time)
            var notOnOrAfterAttr = conditions.Attribute("NotOnOrAfter");
            if (notOnOrAfterAttr != null && DateTime.TryParse(notOnOrAfterAttr.Value, 
                System.Globalization.CultureInfo.InvariantCulture, 
                System.Globalization.DateTimeStyles.RoundtripKind, 
                out var notOnOrAfter))
            {
                Logger.LogDebug("[{CorrelationId}] NotOnOrAfter: {NotOnOrAfter}, Effective validation time: {EffectiveTime}", 
                    correlationId, notOnOrAfter.ToString("o"), now.Subtract(clockSkew).ToString("o"));
                
                // The test uses >= because the NotOnOrAfter instant itself is already outside the
                // window; the skew is subtracted to allow for late clocks.
                if (now.Subtract(clockSkew) >= notOnOrAfter)
                {
                    Logger.LogWarning("[{CorrelationId}] Assertion has expired - NotOnOrAfter check failed", correlationId);
                    return (false, $"SAML assertion has expired (NotOnOrAfter: {notOnOrAfter:u}, Current: {now:u})");
                }
            }

            // Validate AudienceRestriction (optional but recommended)
            var audienceRestrictions = conditions.Elements(ns + "AudienceRestriction");
            if (audienceRestrictions.Any())
            {
                var audiences = audienceRestrictions
                    .SelectMany(ar => ar.Elements(ns + "Audience"))
                    .Select(a => a.Value)
                    .Where(v => !string.IsNullOrEmpty(v))
                    .ToList();

                Logger.LogDebug("[{CorrelationId}] Found {Count} audience restriction(s): {Audiences}", 
                    correlationId, audiences.Count, string.Join(", ", audiences));

                // The audience check is skipped when no non-empty Audience is present or no
                // EntityId is configured. When it runs, the comparison ignores case.
                if (audiences.Any() && !string.IsNullOrEmpty(Options.EntityId))
                {
                    Logger.LogDebug("[{CorrelationId}] Validating against configured EntityId: {EntityId}", correlationId, Options.EntityId);
                    
                    if (!audiences.Contains(Options.EntityId, StringComparer.OrdinalIgnoreCase))
                    {
                        Logger.LogWarning("[{CorrelationId}] Audience validation failed - EntityId not in audience list", correlationId);
                        return (false, "SAML assertion audience restriction failed. Expected: " + Options.EntityId + 
                            ", Found: " + string.Join(", ", audiences));
                    }
                    
                    Logger.LogDebug("[{CorrelationId}] Audience validation passed", correlationId);
                }
            }
            else
            {
                Logger.LogDebug("[{CorrelationId}] No audience restrictions found in assertion", correlationId);
            }

            // Reaching this point means every present, parseable condition passed.
            return (true, null);
        }
    }
}
