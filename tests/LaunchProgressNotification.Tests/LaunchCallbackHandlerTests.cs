/*
 * Tests that LaunchCallbackHandler stores native function pointers and calls them with the
 * transaction id and details as UTF-16 string pointers, and that a zero pointer does not replace a
 * registered one. Static unmanaged methods stand in for the launcher's callbacks and record each
 * call in a shared list.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace LaunchProgressNotification.Tests;

/// <summary>
/// The callbacks are native function pointers, as the launcher hands them in: a pointer made from
/// a managed delegate would come back as that delegate, not as the handler's own delegate type.
/// </summary>
public unsafe class LaunchCallbackHandlerTests
{
    /// <summary>
    /// Static because UnmanagedCallersOnly methods must be static; each test clears it first, since
    /// both tests write to it.
    /// </summary>
    private static readonly List<string> received = new List<string>();

    /// <summary>
    /// The attribute lets the method's address be taken as an unmanaged function pointer; it cannot
    /// be called from managed code directly.
    /// </summary>
    [UnmanagedCallersOnly]
    private static void OnLaunchComplete(IntPtr transactionID, IntPtr details) =>
        received.Add($"complete {Marshal.PtrToStringUni(transactionID)} {Marshal.PtrToStringUni(details)}");

    [UnmanagedCallersOnly]
    private static void OnAbortLaunch(IntPtr transactionID) =>
        received.Add($"abort {Marshal.PtrToStringUni(transactionID)}");

    [UnmanagedCallersOnly]
    private static void OnFixButtonClicked(IntPtr transactionID, IntPtr details) =>
        received.Add($"fix {Marshal.PtrToStringUni(transactionID)} {Marshal.PtrToStringUni(details)}");

    [Fact]
    public void RegisteredFunctionPointers_ReceiveTheTransactionIdAndTheDetails()
    {
        received.Clear();
        var handler = new LaunchCallbackHandler();

        // Taking the address, typing it as an unmanaged pointer and casting to IntPtr gives the
        // raw pointer form the register methods accept.
        handler.RegisterLaunchCompleteHandler((IntPtr)(delegate* unmanaged<IntPtr, IntPtr, void>)&OnLaunchComplete);
        handler.RegisterLaunchAbortHandler((IntPtr)(delegate* unmanaged<IntPtr, void>)&OnAbortLaunch);
        handler.RegisterFixButtonClickHandler((IntPtr)(delegate* unmanaged<IntPtr, IntPtr, void>)&OnFixButtonClicked);
        handler.InvokeLaunchComplete("tx-1", "{\"status\":\"success\"}");
        handler.InvokeAbortLaunch("tx-2");
        handler.InvokeFixButtonClick("tx-3", "{\"fixAction\":\"RestartVDA\"}");

        // The entries must arrive in invocation order, proving each callback fires during its
        // Invoke call.
        Assert.Equal(new[] { "complete tx-1 {\"status\":\"success\"}", "abort tx-2", "fix tx-3 {\"fixAction\":\"RestartVDA\"}" }, received);
    }

    [Fact]
    public void ZeroPointer_IsRefusedAndTheEarlierCallbackStays()
    {
        received.Clear();
        var handler = new LaunchCallbackHandler();
        handler.RegisterLaunchAbortHandler((IntPtr)(delegate* unmanaged<IntPtr, void>)&OnAbortLaunch);

        // Registering zero is ignored, so the abort callback from above still receives "tx-1".
        handler.RegisterLaunchAbortHandler(IntPtr.Zero);
        handler.InvokeAbortLaunch("tx-1");

        Assert.Equal(new[] { "abort tx-1" }, received);
    }
}
