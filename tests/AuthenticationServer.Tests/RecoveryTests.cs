/*
 * Drives account recovery, registration and two-factor sign-in end to end over HTTP against the
 * shared host, reading outgoing mail back from the host's SMTP listener. Users are created
 * directly through UserService in a fresh DI scope, and after that the tests act only through HTTP
 * requests. Mail is taken in arrival order with host.Mail.NextMessageAsync, so each test has to
 * read exactly the messages its own steps send. Configuration that a test changes is put back in a
 * finally block, because later tests run against the same host.
 */
using System.Net;
using System.Text.RegularExpressions;
using Identity.Models;
using Identity.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static AuthenticationServer.Tests.AuthenticationServerHost;

namespace AuthenticationServer.Tests;

/// <summary>
/// Joining the AuthenticationServer collection makes xUnit pass in the shared host through the
/// constructor and keeps this class from running in parallel with the other classes in that
/// collection.
/// </summary>
[Collection("AuthenticationServer")]
public class RecoveryTests(AuthenticationServerHost host)
{
    /// <summary>
    /// Creates a user with a confirmed email and the shared start password in its own scope, so the
    /// scoped UserService is disposed with it; the assertion fails the test if creation is refused,
    /// for example because the name already exists on the shared host.
    /// </summary>
    private async Task CreateUserAsync(string name, bool twoFactor = false)
    {
        using var scope = host.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserService>();
        var user = new User { UserName = name, Email = name + "@mideno.test", EmailConfirmed = true, TwoFactorEnabled = twoFactor };
        Assert.True((await users.CreateAsync(user, "Start-Passw0rd")).Succeeded);
    }

    [Fact]
    public async Task AForgottenPasswordIsResetThroughTheMailedLinkAndAForgottenUsernameIsMailed()
    {
        await CreateUserAsync("fred");
        using var browser = Browser();
        using var sent = await PostFormAsync(browser, "/Account/ForgotPassword", "/Account/ForgotPassword", new() { ["Username"] = "fred" });
        Assert.Contains("Check your mail", await sent.Content.ReadAsStringAsync());
        var mail = await host.Mail.NextMessageAsync();
        Assert.Contains("fred@mideno.test", mail);
        // The mail body is quoted-printable. Removing soft line breaks (an "=" at the end of a
        // line) joins the href back into one line, and turning "=3D" back into "=" restores the
        // query's equals signs before HTML entities are decoded.
        var link = WebUtility.HtmlDecode(Regex.Match(mail.Replace("=\r\n", ""), "href='([^']+)'").Groups[1].Value.Replace("=3D", "="));
        // The reset code is read from the link's query so that it can be posted back with the
        // reset form.
        var code = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(new Uri(link).Query)["code"].ToString();

        using var reset = await PostFormAsync(browser, new Uri(link).PathAndQuery, "/Account/ResetPassword",
            new() { ["Username"] = "fred", ["Code"] = code, ["Password"] = "New-Passw0rd", ["ConfirmPassword"] = "New-Passw0rd" });
        // The reset must redirect to the confirmation page, and a sign-in with the new password
        // from a separate client must then succeed, which shows the password really changed.
        Assert.Equal("/Account/ResetPasswordConfirmation", reset.Headers.Location!.OriginalString);
        Assert.Equal(HttpStatusCode.Redirect, (await SignInAsync(Browser(), "fred", "New-Passw0rd")).StatusCode);

        (await PostFormAsync(browser, "/Account/ForgotUsername", "/Account/ForgotUsername", new() { ["Email"] = "fred@mideno.test" })).Dispose();
        // The username reminder is the next message in the channel, which only works because the
        // reset mail was already taken above.
        Assert.Contains("fred", await host.Mail.NextMessageAsync());
    }

    [Fact]
    public async Task AVisitorRegistersOnlyWhileRegistrationIsOn()
    {
        using var browser = Browser();
        using var registered = await PostFormAsync(browser, "/Account/Register", "/Account/Register",
            new() { ["UserName"] = "gina", ["Email"] = "gina@mideno.test", ["Password"] = "Gina-Passw0rd", ["ConfirmPassword"] = "Gina-Passw0rd" });
        Assert.Equal(HttpStatusCode.Redirect, registered.StatusCode);
        Assert.Equal(HttpStatusCode.Redirect, (await SignInAsync(Browser(), "gina", "Gina-Passw0rd")).StatusCode);

        var configuration = host.Services.GetRequiredService<IConfiguration>();
        // The test relies on the running server reading this setting for each request, so
        // registration is switched off without a restart; the finally block turns it back on for
        // later tests.
        configuration["UserAccount:AccountCreation:AllowRegistration"] = "false";
        try
        {
            using var off = await Browser().GetAsync("/Account/Register");
            // The test only checks that the page is no longer a plain 200, so either a redirect or
            // an error status passes.
            Assert.NotEqual(HttpStatusCode.OK, off.StatusCode);
        }
        finally
        {
            configuration["UserAccount:AccountCreation:AllowRegistration"] = "true";
        }
    }

    [Fact]
    public async Task ATwoFactorUserSignsInWithTheCodeSentByMail()
    {
        // With two-factor on, a correct password leads to a redirect to SendCode rather than a
        // signed-in session.
        await CreateUserAsync("hugo", twoFactor: true);
        using var browser = Browser();
        using var signedIn = await SignInAsync(browser, "hugo", "Start-Passw0rd");
        var sendCode = signedIn.Headers.Location!.OriginalString;
        Assert.StartsWith("/Account/SendCode", sendCode);
        using var sent = await PostFormAsync(browser, sendCode, "/Account/SendCode", new() { ["SelectedProvider"] = "Email" });
        // The code is the run of digits after the mail's fixed phrase, and the SendCode response's
        // Location is the verify page posted to next.
        var code = Regex.Match(await host.Mail.NextMessageAsync(), @"security code is: (\d+)").Groups[1].Value;

        using var verified = await PostFormAsync(browser, sent.Headers.Location!.OriginalString, "/Account/VerifyCode",
            new() { ["Provider"] = "Email", ["Code"] = code, ["ReturnUrl"] = "/Grants" });
        Assert.Equal(HttpStatusCode.Redirect, verified.StatusCode);
        // A 200 from /Grants shows that the cookie set after verification now authenticates the
        // browser.
        Assert.Equal(HttpStatusCode.OK, (await browser.GetAsync("/Grants")).StatusCode);
    }
}
