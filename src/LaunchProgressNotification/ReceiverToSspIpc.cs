/*
 * Sends launch status messages to another process over a local named pipe, one JSON line per
 * message. SendMsgFromReceiverToSsp packs its arguments into a ReceiverToSspIpcMessage, serialises
 * it with Json.NET and passes it to CommunicateWithSsp. That method reuses one connection across
 * calls and reconnects when it is missing or not connected. A SessionLaunchComplete message closes
 * the connection after it is sent.
 */
using System;
using System.IO;
using System.IO.Pipes;
using Newtonsoft.Json;
using Shared;

namespace LaunchProgressNotification
{
    public class ReceiverToSspIpc
    {
        private NamedPipeClientStream? client;
        private StreamWriter? writer;
        /// <summary>
        /// Static, so sends from every instance of this class are serialised against one another.
        /// </summary>
        private static readonly object _lock = new object();

        public void SendMsgFromReceiverToSsp(ReceiverSspIpcMessageType messageType, string transactionId, string message, string messageDetail, string resourceName)
        {
            var updateRequestMessage = new ReceiverToSspIpcMessage
            {
                MessageType = messageType,
                TransactionId = transactionId,
                Message = message,
                MessageDetail = messageDetail,
                ResourceName = resourceName
            };

            string serializedUpdateMessage = JsonConvert.SerializeObject(updateRequestMessage);
            CommunicateWithSsp(serializedUpdateMessage, messageType.Equals(ReceiverSspIpcMessageType.SessionLaunchComplete));
        }


        /// <summary>
        /// Connection, write and drain failures are traced and not thrown, so callers never see
        /// them.
        /// </summary>
        private void CommunicateWithSsp(string serializedUpdateMessage, bool disconnect)
        {
            try
            {
                lock (_lock)
                {
                    if (client == null || !client.IsConnected)
                    {
                        client?.Dispose();
                        client = new NamedPipeClientStream(
                                         serverName: ".",
                                         pipeName: "ReceiverToSspNamedPipe-B975DEC8-A3B8-442F-B9BF-78A827ADDAAC",
                                         direction: PipeDirection.InOut);

                        // Waits up to 5000 ms for the server; a timeout throws and lands in the
                        // catch below.
                        client.Connect(5000);
                        client.ReadMode = PipeTransmissionMode.Message;
                        Tracer.WriteLine(CdfTrace.Category.Method, "Receiver connected to SSP named pipe.");
                        writer = new StreamWriter(client);
                    }
                    
                    writer.WriteLine(serializedUpdateMessage);
                    Tracer.WriteLine(CdfTrace.Category.Method, "Message sent from Receiver to SSP: " + serializedUpdateMessage);
                    writer.Flush();
                    // Blocks until the other end has read everything written, so a dispose that
                    // follows does not cut the message short.
                    client.WaitForPipeDrain();
                }
            }
            catch (Exception e)
            {
                Tracer.WriteLine(CdfTrace.Category.Info, $"IPC with SelfService over named pipe failed: {e}");
            }
            finally
            {            
                // Runs even after a failure, so a SessionLaunchComplete send always drops the
                // connection.
                if (disconnect)
                {
                    lock (_lock) client?.Dispose();
                    Tracer.WriteLine(CdfTrace.Category.Method, "Receiver client instance disposed off successfully.");
                }
            }
        }
    }
}
