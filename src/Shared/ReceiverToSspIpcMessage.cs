namespace Shared;

public enum ReceiverSspIpcMessageType
{
    SessionLaunchProgress,
    SessionLaunchComplete,
    SessionLaunchError
}

/// <summary>
/// One launch status line sent to the self-service app over its named pipe.
/// </summary>
public class ReceiverToSspIpcMessage
{
    public ReceiverSspIpcMessageType MessageType { get; set; }
    public string TransactionId { get; set; }
    public string Message { get; set; }
    public string MessageDetail { get; set; }
    public string ResourceName { get; set; }
}

/// <summary>
/// The session to reconnect, handed to the self-service app on its command line.
/// </summary>
public class AcrSrReconnectIpcMessage
{
    public int SessionId { get; set; }
    public string ResourceId { get; set; }
    public string StoreUrl { get; set; }
    public string GatewayUrl { get; set; }
}
