/*
 * A minimal SMTP server on a loopback port chosen by the operating system. It serves sessions one
 * at a time and puts the text of each DATA section into an unbounded channel. The constructor
 * starts the listener and a background accept loop; tests point the mail sender at Port and take
 * messages in arrival order with NextMessageAsync.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Channels;

namespace AuthenticationServer.Tests;

/// <summary>
/// An SMTP listener on loopback that keeps each message it is given (headers and body).
/// </summary>
public sealed class SmtpListener : IDisposable
{
    /// <summary>
    /// Port 0 lets the operating system pick a free port, which Port reads back after Start.
    /// </summary>
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    private readonly Channel<string> _messages = Channel.CreateUnbounded<string>();

    public SmtpListener()
    {
        _listener.Start();
        _ = AcceptAsync();
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    /// <summary>
    /// Waits at most ten seconds for the next message, then throws TimeoutException, so a mail that
    /// never arrives fails the test instead of hanging it.
    /// </summary>
    public async Task<string> NextMessageAsync() => await _messages.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(10));

    /// <summary>
    /// Handles one connection at a time. Every command other than DATA and QUIT gets a 250 reply,
    /// and the bare 250 to EHLO advertises no extensions, so the sender falls back to plain SMTP.
    /// </summary>
    private async Task AcceptAsync()
    {
        while (true)
        {
            using var client = await _listener.AcceptTcpClientAsync();
            using var stream = client.GetStream();
            using var reader = new StreamReader(stream, Encoding.ASCII);
            await using var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            await writer.WriteLineAsync("220 localhost");
            while (await reader.ReadLineAsync() is { } line)
            {
                var command = line.Split(' ')[0].ToUpperInvariant();
                if (command == "DATA")
                {
                    await writer.WriteLineAsync("354 go on");
                    var message = new StringBuilder();
                    // Reads up to the lone "." terminator and undoes dot-stuffing, so a line sent
                    // as "..x" is kept as ".x".
                    while (await reader.ReadLineAsync() is { } data && data != ".")
                        message.AppendLine(data.StartsWith("..") ? data[1..] : data);
                    await _messages.Writer.WriteAsync(message.ToString());
                    await writer.WriteLineAsync("250 kept");
                }
                else if (command == "QUIT")
                {
                    await writer.WriteLineAsync("221 bye");
                    break;
                }
                else
                {
                    await writer.WriteLineAsync(command == "EHLO" ? "250 localhost" : "250 ok");
                }
            }
        }
    }

    public void Dispose() => _listener.Stop();
}
