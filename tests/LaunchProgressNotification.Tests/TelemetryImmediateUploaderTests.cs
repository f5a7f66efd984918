/*
 * Tests that the immediate uploader posts a ClientConfiguration event carrying the storefront
 * ticket, disposes its gateway client once a call no longer names a gateway, and sends nothing
 * when the URL or ticket is empty. Local listeners on loopback ports receive the requests.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace LaunchProgressNotification.Tests;

public class TelemetryImmediateUploaderTests
{
    /// <summary>
    /// Binding a TcpListener to port 0 lets the system choose a port that is free at that moment;
    /// it is released and then used in the HttpListener prefix.
    /// </summary>
    private static HttpListener StartListener(out string url)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        url = $"http://127.0.0.1:{port}/telemetry/";
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        return listener;
    }

    [Fact]
    public async Task UploadImmediate_PostsOneClientConfigurationEventWithTheStoreFrontTicket()
    {
        using HttpListener listener = StartListener(out string url);
        // The wait for a request begins before the upload so the request cannot be missed.
        Task<HttpListenerContext> request = listener.GetContextAsync();

        new TelemetryImmediateUploader().UploadImmediate(url, "storefront-ticket", string.Empty, string.Empty);

        // Up to 20 seconds are allowed, as the request may still be in flight after
        // UploadImmediate returns.
        Assert.Same(request, await Task.WhenAny(request, Task.Delay(TimeSpan.FromSeconds(20))));
        HttpListenerContext context = await request;
        using var reader = new StreamReader(context.Request.InputStream);
        using JsonDocument body = JsonDocument.Parse(await reader.ReadToEndAsync());
        // Closing the response lets the uploader's request finish.
        context.Response.Close();
        Assert.Equal("POST", context.Request.HttpMethod);
        Assert.Contains("storefront-ticket", context.Request.Headers["Authorization"]);
        Assert.Equal("ClientConfiguration", body.RootElement.GetProperty("Type").GetString());
    }

    [Fact]
    public async Task UploadImmediate_WithoutTheGatewayAnyMore_DisposesTheGatewayClient()
    {
        // A raw TCP listener acts as the gateway so the test can see when its connection is
        // closed.
        var gatewayListener = new TcpListener(IPAddress.Loopback, 0);
        gatewayListener.Start();
        string gateway = $"http://127.0.0.1:{((IPEndPoint)gatewayListener.LocalEndpoint).Port}";
        var uploader = new TelemetryImmediateUploader();

        uploader.UploadImmediate(gateway + "/telemetry/", "storefront-ticket", "sta-ticket", gateway);
        using TcpClient connection = await gatewayListener.AcceptTcpClientAsync();
        NetworkStream stream = connection.GetStream();
        var buffer = new byte[8192];
        // Read the request bytes, then answer with a minimal 200 response so the client keeps the
        // connection.
        Assert.True(await stream.ReadAsync(buffer) > 0);
        await stream.WriteAsync("HTTP/1.1 200 OK\r\nContent-Length: 0\r\n\r\n"u8.ToArray());

        // No STA ticket or gateway this time, which should make the uploader drop the previous
        // gateway client.
        uploader.UploadImmediate(gateway + "/telemetry/", "storefront-ticket", string.Empty, string.Empty);

        // Disposing the old gateway client closes its connection; a kept client holds it open.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        // Reading until 0 bytes means the peer closed the connection; if it stays open, the
        // timeout cancels the read and the test fails.
        while (await stream.ReadAsync(buffer, timeout.Token) > 0)
        {
        }
        gatewayListener.Stop();
    }

    [Fact]
    public async Task UploadImmediate_WithoutUrlOrTicket_SendsNothing()
    {
        using HttpListener listener = StartListener(out string url);
        Task<HttpListenerContext> request = listener.GetContextAsync();
        var uploader = new TelemetryImmediateUploader();

        // An empty URL or an empty storefront ticket stops the upload before any request is made.
        uploader.UploadImmediate(string.Empty, "storefront-ticket", string.Empty, string.Empty);
        uploader.UploadImmediate(url, string.Empty, string.Empty, string.Empty);

        // No request may arrive within one second.
        Assert.NotSame(request, await Task.WhenAny(request, Task.Delay(TimeSpan.FromSeconds(1))));
    }
}
