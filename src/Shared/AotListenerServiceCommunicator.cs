using System.IO;
using System.IO.Pipes;
using Newtonsoft.Json;

namespace Shared;

/// <summary>
/// Hands the AO log server data to the AO listener service over its local named pipe, as one JSON
/// line. When no listener is there, nothing is sent and nothing is thrown.
/// </summary>
internal sealed class AotListenerServiceCommunicator
{
    private const int ConnectTimeoutMilliseconds = 1000;

    private readonly string pipeName;

    internal AotListenerServiceCommunicator(string pipeName)
    {
        this.pipeName = pipeName;
    }

    internal void SendLogServerInfo(string logServerUrl, string logServerTicket, string gatewayUrl)
    {
        try
        {
            using var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out);
            client.Connect(ConnectTimeoutMilliseconds);
            using var writer = new StreamWriter(client);
            writer.WriteLine(JsonConvert.SerializeObject(new
            {
                LogServerUrl = logServerUrl,
                LogServerTicket = logServerTicket,
                GatewayUrl = gatewayUrl
            }));
            writer.Flush();
        }
        catch (Exception ex) when (ex is TimeoutException || ex is IOException)
        {
            LaunchProgressNotification.Tracer.WriteLine(CdfTrace.Category.Info, "No AO listener service took the log server info: " + ex.Message);
        }
    }
}
