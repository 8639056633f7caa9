/*
 * Builds an HTML email from the configured sender to one recipient and delivers it over SMTP with
 * MailKit. SendEmailAsync checks the options read once in the constructor, then connects,
 * optionally authenticates, sends and disconnects on a client from InvokeCreateSmtpClient. Missing
 * configuration and send exceptions are logged, not thrown, so callers get a completed task either
 * way.
 */
using System;
using System.Net.Security;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using AuthenticationServer.Configuration;
using AuthenticationServer.Extensions;
using MailKit.Net.Smtp;
using MimeKit;
using MimeKit.Text;

namespace AuthenticationServer.Services.Email;

/// <summary>
/// SMTP email sender
/// </summary>
public class SmtpEmailSender : IEmailSender
{
    private readonly ILogger<SmtpEmailSender> _logger;
    private readonly SmtpOptions _options;

    /// <summary>Initializes a new instance of the <see cref="SmtpEmailSender"/> class.</summary>
    /// <param name="options">The options.</param>
    /// <param name="loggerFactory">The logger factory.</param>
    public SmtpEmailSender(IOptions<SmtpOptions> options, ILoggerFactory loggerFactory)
    {
        _options = options.Value;
        _logger = loggerFactory.CreateLogger<SmtpEmailSender>();
    }

    /// <summary>
    /// Sends an email.
    /// </summary>
    /// <param name="emailAddress">The email address.</param>
    /// <param name="subject">The subject.</param>
    /// <param name="message">The message.</param>
    public async Task SendEmailAsync(string emailAddress, string subject, string message)
    {
        // When the options are incomplete the method only logs and returns, so the caller cannot
        // tell from the task that nothing was sent.
        if (!_options.IsConfigured())
        {
            _logger.LogError("Email Smtp Server information is not configured.");

            return;
        }

        _logger.LogDebug($"Sending email to '{emailAddress}' : '{subject}'");

        MimeMessage? mimeMessage = new();

        mimeMessage.From.Add(new MailboxAddress(_options.From, _options.Email));
        // The recipient gets no display name, only the address.
        mimeMessage.To.Add(new MailboxAddress(default, emailAddress));
        mimeMessage.Subject = subject;
        // The message is used as the HTML body exactly as given.
        mimeMessage.Body = new TextPart(TextFormat.Html) { Text = message };

        try
        {
            using ISmtpClient? client = InvokeCreateSmtpClient();

            if (!_options.VerifyServerCertificates)
            {
                client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            }

            if (!string.IsNullOrEmpty(_options.Domain))
            {
                client.LocalDomain = _options.Domain;
            }

            await client.ConnectAsync(_options.Host, _options.Port, _options.UseSsl);
            // With XOAUTH2 removed, AuthenticateAsync with a user name and password picks one of
            // the server's other mechanisms instead.
            client.AuthenticationMechanisms.Remove("XOAUTH2");

            // If either credential is empty, no authentication is done and the mail is sent over
            // the unauthenticated connection.
            if (!string.IsNullOrEmpty(_options.User) && !string.IsNullOrEmpty(_options.Password))
            {
                await client.AuthenticateAsync(_options.User, _options.Password);
            }

            await client.SendAsync(mimeMessage);
            // Passing true sends QUIT so the server closes the session cleanly.
            await client.DisconnectAsync(true);

            _logger.LogDebug("Email sent to '" + emailAddress + "'.");
        }
        catch (Exception e)
        {
            // Connect, authentication and send errors all end here and are not rethrown.
            _logger.LogError(e, "Unable to send email.");
        }
    }

    /// <summary>Creates the SMTP client.</summary>
    /// <returns>SMTP client.</returns>
    protected virtual ISmtpClient InvokeCreateSmtpClient()
    {
        // Protected virtual, so a subclass can return another ISmtpClient.
        ISmtpClient? client = new SmtpClient();

        return client;
    }
}
