/*
 * Declares the numeric session event IDs, the Unicode payload structs and the stdcall callback
 * signatures that native session code uses to report state and sharing events. The payload fields
 * are raw pointers, so the receiving code reads the strings out of them itself.
 */
using System;
using System.Runtime.InteropServices;

namespace LaunchProgressNotification
{
    public enum CCMSessionStateEventID
    {
        /// <summary>
        /// The values are fixed by the native sender and are not contiguous (33, 34, 37), so they
        /// cannot be replaced by ordinal positions.
        /// </summary>
        CCMSessionStateEvent_BeginSessionReconnect = 33,
        CCMSessionStateEvent_AOLogServerDataReady = 34,
        CCMSessionStateEvent_TelemetryInfoReady = 37,
    }

    public enum CCMSessionSharingEventID
    {
        CCMSessionSharingEvent_Success = 0,
    }

    /// <summary>
    /// CharSet has no effect on IntPtr fields; each one holds a pointer to a wide string, which
    /// must be read with a Unicode conversion such as Marshal.PtrToStringUni.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CCM_AOLogServerData
    {
        public IntPtr AOLogServerUrl;
        public IntPtr AOLogServerStaTicket;
        public IntPtr AOLogServerGatewayUrl;
        public IntPtr TransactionId;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CCM_TelemetryInfo
    {
        public IntPtr TelemetryStoreFrontUrl;
        public IntPtr TelemetryStoreFrontTicket;
        public IntPtr TelemetryStaTicket;
        public IntPtr TelemetryGatewayURL;
    }

    /// <summary>
    /// A delegate of this type handed to native code must stay referenced on the managed side, or
    /// the garbage collector may collect it while native code still calls it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void CCMSessionStateEventCallbackFP(IntPtr CCMSessionStateEventContext, Int32 CCMSessionID, Int32 CCMEventID);
    
    /// <summary>
    /// Here the runtime converts TransactionId from a wide string, unlike the pointer fields in the
    /// payload structs.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void CCMSessionSharingEventCallbackFP(IntPtr CCMSessionSharingEventContext, [MarshalAs(UnmanagedType.LPWStr)] String TransactionId, Int32 CCMSessionID1, Int32 CCMSessionID2, Int32 CCMEventID);
}
