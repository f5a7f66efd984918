using System.Runtime.InteropServices;
using System.Windows.Threading;
using LaunchProgressNotification;

namespace LaunchHost;

/// <summary>
/// Does what the native launcher does: creates the notifier, registers its callbacks as function
/// pointers, reports two launches, and runs the dispatcher that the toast window needs.
/// </summary>
internal static class Program
{
    [UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Unicode)]
    private delegate void LaunchCompleteCallback([MarshalAs(UnmanagedType.LPWStr)] string transactionID, [MarshalAs(UnmanagedType.LPWStr)] string errorDetails);

    [UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Unicode)]
    private delegate void AbortLaunchCallback([MarshalAs(UnmanagedType.LPWStr)] string transactionID);

    [UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Unicode)]
    private delegate void FixButtonClickedCallback([MarshalAs(UnmanagedType.LPWStr)] string transactionID, [MarshalAs(UnmanagedType.LPWStr)] string remedyDetails);

    // Held in static fields, so the function pointers stay valid for as long as the process runs.
    private static readonly LaunchCompleteCallback onLaunchComplete = (transactionID, errorDetails) => Console.WriteLine($"Launch complete: {transactionID} {errorDetails}");
    private static readonly AbortLaunchCallback onAbortLaunch = transactionID => Console.WriteLine($"Abort launch: {transactionID}");
    private static readonly FixButtonClickedCallback onFixButtonClicked = (transactionID, remedyDetails) => Console.WriteLine($"Fix: {transactionID} {remedyDetails}");

    [STAThread]
    private static void Main()
    {
        IProgressNotifier notifier = new ProgressNotifier();
        notifier.RegisterLaunchCompleteHandler(Marshal.GetFunctionPointerForDelegate(onLaunchComplete));
        notifier.RegisterLaunchAbortHandler(Marshal.GetFunctionPointerForDelegate(onAbortLaunch));
        notifier.RegisterFixButtonHandler(Marshal.GetFunctionPointerForDelegate(onFixButtonClicked));

        notifier.NotifyLaunch("transaction-1", "Desktop", string.Empty);
        notifier.NotifyLaunch("transaction-2", "Calculator", string.Empty);
        notifier.UpdateProgress("transaction-1", "Starting the session", "Connecting to the machine", 50);
        notifier.UpdateProgress("transaction-2", "Starting the session", "Connecting to the machine", 30);
        notifier.NotifyLaunchComplete("transaction-1");
        notifier.NotifyLaunchError("transaction-2", "The machine that hosts this resource is not responding.", "Calculator",
            "Could not launch Calculator", "LAUNCHERR:ECA-101007", "https://store.example.com/");

        Dispatcher.Run();
    }
}
