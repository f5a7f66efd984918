/*
 * Holds three native callbacks, for aborting a launch, reporting launch completion and reacting to
 * a fix button click, which arrive as raw function pointers. Each Register method turns a pointer
 * into a managed delegate with Marshal.GetDelegateForFunctionPointer and stores it. Each Invoke
 * method later calls the stored delegate with Unicode string arguments. A Register call has to
 * come before the matching Invoke, or the Invoke does nothing. Failures in either step are traced
 * and reported to Sentry rather than thrown to the caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using SentryCrashReportingHelper;

namespace LaunchProgressNotification
{
    public class LaunchCallbackHandler
    {
        /// <summary>
        /// Winapi calling convention with LPWStr marshalling means the native function receives
        /// each string as a pointer to a null-terminated UTF-16 buffer; the same holds for the
        /// other two delegates.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Unicode)]
        private delegate void AbortLaunchCallback([MarshalAs(UnmanagedType.LPWStr)] string transactionID);

        [UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Unicode)]
        private delegate void FixButtonClickedCallback([MarshalAs(UnmanagedType.LPWStr)] string transactionID, [MarshalAs(UnmanagedType.LPWStr)] string remedyDetails);

        [UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Unicode)]
        private delegate void LaunchCompleteCallback(
        [MarshalAs(UnmanagedType.LPWStr)] string transactionID,
        [MarshalAs(UnmanagedType.LPWStr)] string errorDetails);

        /// <summary>
        /// Null until the matching Register call succeeds; a later successful Register call
        /// replaces the stored delegate.
        /// </summary>
        LaunchCallbackHandler.AbortLaunchCallback? abortLaunch;
        LaunchCallbackHandler.LaunchCompleteCallback? launchComplete;
        LaunchCallbackHandler.FixButtonClickedCallback? fixButtonClicked;

        public void RegisterLaunchAbortHandler(IntPtr functionPtr)
        {
            try
            {
                // A zero pointer makes this throw, which lands in the catch and leaves any
                // previously stored delegate in place.
                abortLaunch = Marshal.GetDelegateForFunctionPointer<AbortLaunchCallback>(functionPtr);
            }
            catch (Exception ex)
            {
                //Log Trace
                Tracer.WriteLine(CdfTrace.Category.Error, "Failed to register launch abort handler : " + ex.Message);
                SentryCrashReporting.CaptureExceptionWithScope(ex, ex.ToString());
            }
        }

        public void RegisterLaunchCompleteHandler(IntPtr functionPtr)
        {
            try
            {
                launchComplete = Marshal.GetDelegateForFunctionPointer<LaunchCompleteCallback>(functionPtr);
            }
            catch (Exception ex)
            {
                //Log Trace
                Tracer.WriteLine(CdfTrace.Category.Error, "Failed to register launch complete handler : " + ex.Message);
                SentryCrashReporting.CaptureExceptionWithScope(ex, ex.ToString());
            }
        }
        public void RegisterFixButtonClickHandler(IntPtr functionPtr)
        {
            try
            {
                fixButtonClicked = Marshal.GetDelegateForFunctionPointer<FixButtonClickedCallback>(functionPtr);
            }
            catch (Exception ex)
            {
                //Log Trace
                Tracer.WriteLine(CdfTrace.Category.Error, "Failed to register fix button click handler : " + ex.Message);
                SentryCrashReporting.CaptureExceptionWithScope(ex, ex.ToString());
            }
        }
        public void InvokeAbortLaunch(string transactionID)
        {
            try
            {
                // The null-conditional call skips the native call without any trace when no
                // handler was registered.
                abortLaunch?.Invoke(transactionID);
            }
            catch (Exception ex)
            {
                //Log Trace
                Tracer.WriteLine(CdfTrace.Category.Error, "Failed to invoke abort launch callback : " + ex.Message);
                SentryCrashReporting.CaptureExceptionWithScope(ex, ex.ToString());
            }
        }
        public void InvokeLaunchComplete(string transactionID, string statusDetails)
        {
            try
            {
                // statusDetails reaches the native side as the second string, the errorDetails
                // parameter of the delegate.
                launchComplete?.Invoke(transactionID, statusDetails);
            }
            catch (Exception ex)
            {
                //Log Trace
                Tracer.WriteLine(CdfTrace.Category.Error, "Failed to invoke launch complete callback : " + ex.Message);
                SentryCrashReporting.CaptureExceptionWithScope(ex, ex.ToString());
            }
        }

        public void InvokeFixButtonClick(string transactionID, string remedyDetails)
        {
            try
            {
                // As with the other Invoke methods, an exception thrown while calling the native
                // callback is traced and reported, then swallowed.
                fixButtonClicked?.Invoke(transactionID, remedyDetails);
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(CdfTrace.Category.Error, "Failed to invoke fix button click callback : " + ex.Message);
                SentryCrashReporting.CaptureExceptionWithScope(ex, ex.ToString());
            }
        }
    }
}
