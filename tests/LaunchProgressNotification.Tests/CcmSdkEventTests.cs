/*
 * Tests two paths: a session-sharing event from the SDK wrapper must reach the static
 * shared-session handler, and the listener communicator must write log-server info to a named
 * pipe, or return without throwing when no pipe server exists. The first test swaps a static
 * handler, so it restores it in a finally block.
 */
using System.IO.Pipes;
using System.Text.Json;

namespace LaunchProgressNotification.Tests;

public class CcmSdkEventTests
{
    [Fact]
    public void OnSessionSharingEvent_HandsTheTransactionIdToTheSharedSessionHandler()
    {
        string completed = null;
        // The handler is static shared state; the finally block resets it to null so later tests
        // do not inherit this capture.
        CCM.SharedSessionHandler = transactionId => completed = transactionId;
        try
        {
            var sdk = new CCMviaCCMSDK("Receiver");

            sdk.OnSessionSharingEvent(IntPtr.Zero, "tx-shared", 1, 2, (int)CCMSessionSharingEventID.CCMSessionSharingEvent_Success);

            Assert.Equal(0xFFFF, sdk.ccmInitializeResult);
            Assert.Equal("tx-shared", completed);
            Assert.True(sdk.SessionSharingEventReceived);
        }
        finally
        {
            CCM.SharedSessionHandler = null;
        }
    }

    [Fact]
    public async Task SendLogServerInfo_DeliversTheThreeValuesToTheListenerPipe()
    {
        string pipeName = "AotListenerTest-" + Guid.NewGuid();
        using var server = new NamedPipeServerStream(pipeName, PipeDirection.In);
        // Waiting starts before the send, so the communicator finds a server already listening on
        // the pipe.
        Task connected = server.WaitForConnectionAsync();

        // The send runs on another thread so this thread is free to await the connection and read.
        await Task.Run(() => new Shared.AotListenerServiceCommunicator(pipeName)
            .SendLogServerInfo("https://logs.example.com/", "log-ticket", "https://gateway.example.com"));
        await connected;
        // The message is read as a single line holding one JSON object with the three values.
        using var reader = new StreamReader(server);
        using JsonDocument line = JsonDocument.Parse(await reader.ReadLineAsync());

        Assert.Equal("https://logs.example.com/", line.RootElement.GetProperty("LogServerUrl").GetString());
        Assert.Equal("log-ticket", line.RootElement.GetProperty("LogServerTicket").GetString());
        Assert.Equal("https://gateway.example.com", line.RootElement.GetProperty("GatewayUrl").GetString());
    }

    [Fact]
    public void SendLogServerInfo_WithNoListener_ReturnsQuietly()
    {
        // A fresh GUID in the name ensures no server is listening on this pipe.
        var communicator = new Shared.AotListenerServiceCommunicator("AotListenerTest-" + Guid.NewGuid());

        Exception thrown = Record.Exception(() => communicator.SendLogServerInfo("https://logs.example.com/", "log-ticket", string.Empty));

        Assert.Null(thrown);
    }
}
