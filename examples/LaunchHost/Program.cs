using System.Runtime.InteropServices;
using System.Windows.Threading;
using LaunchProgressNotification;

namespace LaunchHost;

/// <summary>
/// Does what the native launcher does: creates the notifier, registers its callbacks as native
/// function pointers, reports two launches, and runs the dispatcher that the toast window needs.
/// </summary>
internal static unsafe class Program
{
    // Native entry points: unlike a pointer made from a delegate, they stay valid for the whole
    // process and reach the notifier as plain function pointers.
    [UnmanagedCallersOnly]
    private static void OnLaunchComplete(IntPtr transactionID, IntPtr errorDetails) =>
        Console.WriteLine($"Launch complete: {Marshal.PtrToStringUni(transactionID)} {Marshal.PtrToStringUni(errorDetails)}");

    [UnmanagedCallersOnly]
    private static void OnAbortLaunch(IntPtr transactionID) =>
        Console.WriteLine($"Abort launch: {Marshal.PtrToStringUni(transactionID)}");

    [UnmanagedCallersOnly]
    private static void OnFixButtonClicked(IntPtr transactionID, IntPtr remedyDetails) =>
        Console.WriteLine($"Fix: {Marshal.PtrToStringUni(transactionID)} {Marshal.PtrToStringUni(remedyDetails)}");

    [STAThread]
    private static void Main()
    {
        IProgressNotifier notifier = new ProgressNotifier();
        notifier.RegisterLaunchCompleteHandler((IntPtr)(delegate* unmanaged<IntPtr, IntPtr, void>)&OnLaunchComplete);
        notifier.RegisterLaunchAbortHandler((IntPtr)(delegate* unmanaged<IntPtr, void>)&OnAbortLaunch);
        notifier.RegisterFixButtonHandler((IntPtr)(delegate* unmanaged<IntPtr, IntPtr, void>)&OnFixButtonClicked);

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
