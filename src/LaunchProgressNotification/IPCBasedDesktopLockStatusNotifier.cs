/*
 * Forwards launch progress to another process over IPC, but only while the desktop lock
 * configuration reports enabled. UpdateProgressInfo checks that configuration on each call and
 * maps the launch status to a message type. It then sends the transaction ID, status text, details
 * and resource name through the one ReceiverToSspIpc created at construction.
 */
using System;
using DesktopLockConfigHelper;
namespace LaunchProgressNotification
{
    public class IPCBasedDesktopLockStatusNotifier
    {
        private ReceiverToSspIpc receiverToSsp;
        public IPCBasedDesktopLockStatusNotifier()
        {
            receiverToSsp = new ReceiverToSspIpc();
        }

        public void UpdateProgressInfo(ProgressInfo progressInfo)
        {
            if (IsDesktopLockEnabled())
            {
                // Any status other than Success, Failure or IntermediateFailure, such as
                // InProgress, is sent as a progress message.
                Shared.ReceiverSspIpcMessageType messageType = Shared.ReceiverSspIpcMessageType.SessionLaunchProgress;
                switch (progressInfo.LaunchStatus)
                {
                    case LaunchStatusOptions.Success:
                        messageType = Shared.ReceiverSspIpcMessageType.SessionLaunchComplete;
                        break;
                    case LaunchStatusOptions.Failure:
                    case LaunchStatusOptions.IntermediateFailure:
                        messageType = Shared.ReceiverSspIpcMessageType.SessionLaunchError;
                        break;
                    default:
                        break;
                }
                receiverToSsp.SendMsgFromReceiverToSsp(messageType, progressInfo.TransactionID,
                    progressInfo.LaunchStatusMessage, progressInfo.LaunchStatusDetails,progressInfo.ResourceName);
            }
        }

        public bool IsDesktopLockEnabled()
        {
            string configString;
            DesktopLockConfigHelper.DesktopLockConfigHelper configHelper = new DesktopLockConfigHelper.DesktopLockConfigHelper();
            // A new helper reads the configuration on every call, with IntPtr.Zero as the second
            // argument. The returned configuration string is only traced.
            bool status = configHelper.IsDesktopLockEnabled(out configString, IntPtr.Zero);
            Tracer.WriteLine(CdfTrace.Category.Info, "DesktopLockInfo: " + configString);
            return status;
        }
    }
}
