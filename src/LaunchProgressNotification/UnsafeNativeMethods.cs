using System;
using System.Runtime.InteropServices;

namespace LaunchProgressNotification
{
    /// <summary>
    /// Calls into kernel32 and the CCM SDK (ccmsdk.dll), which the host installs. Where the SDK is
    /// missing, each SDK call throws DllNotFoundException.
    /// </summary>
    internal static class UnsafeNativeMethods
    {
        private const string CcmSdkDll = "ccmsdk.dll";

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetDllDirectory(string lpPathName);

        [DllImport(CcmSdkDll, CharSet = CharSet.Unicode)]
        internal static extern int CCMInitialize([MarshalAs(UnmanagedType.LPWStr)] string connectionName);

        [DllImport(CcmSdkDll)]
        internal static extern int CCMUninitialize();

        [DllImport(CcmSdkDll)]
        internal static extern int CCMSubscribeSessionSharingEvents(Delegate callback, IntPtr context);

        [DllImport(CcmSdkDll)]
        internal static extern int CCMSubscribeSessionStateEvents(Delegate callback, IntPtr context);

        [DllImport(CcmSdkDll)]
        internal static extern int CCMGetAOLogServerData(int sessionId, out IntPtr logServerData);

        [DllImport(CcmSdkDll)]
        internal static extern int CCMGetTelemetryInfo(int sessionId, out IntPtr telemetryInfo);
    }
}
