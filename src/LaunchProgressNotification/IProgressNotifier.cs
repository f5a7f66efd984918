/*
 * Exposes launch-progress reporting to native callers through COM, with each call keyed by a
 * transaction ID string. The calls cover the start of a launch, progress updates, completion,
 * errors and enabling the abort control. Native code also registers raw function pointers that are
 * used as handlers for abort and completion. Because the interface derives from IUnknown, callers
 * bind by vtable slot, so method order is part of the contract.
 */
using Analytics;
using CDFControlCS;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using UtilityDotNet;
using LaunchProgressNotification;
using LibGacsClientService.Net;
using LaunchFailed;
using Tracer = LaunchProgressNotification.Tracer;
using static LibGacsClientService.Net.AnalyticsSettingsHelper;

namespace LaunchProgressNotification
{
    /// <summary>
    /// The GUID is the interface's COM identity; changing it breaks clients built against the
    /// current value.
    /// </summary>
    [ComVisible(true)]
    [Guid("1BDE8D20-FA95-4B55-BEE4-C5068230DEC2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]  //Required for ComVisible interface because by default ComVisible interface is derived from IDispatch 
    public interface IProgressNotifier
    {
        /// <summary>
        /// COM callers bind by slot, so each parameter is part of the binary contract; callers
        /// outside C# may not see the default value of title.
        /// </summary>
        void NotifyLaunch(string transactionID, string resourceName, string iconPath, string title = "");

        void UpdateProgress(string transactionID, string message, string messageDetail, int progressBarValue);

        void NotifyLaunchComplete(string transactionID);

        void NotifyLaunchError(string transactionID, string errorMessage, string resourceName, string errorTitle, string errorCode, string storeUrl);

        void EnableDisableAbort(string transactionID, bool isEnabled);

        /// <summary>
        /// Receives a raw native function pointer; nothing in this interface states its signature,
        /// so the implementation and the native caller must agree on it.
        /// </summary>
        void RegisterLaunchAbortHandler(IntPtr functionPtr);

        void RegisterLaunchCompleteHandler(IntPtr functionPtr);

        
        /// <summary>
        /// Even the members marked as not used keep their vtable slots, so removing or reordering
        /// them shifts every later method for existing COM callers.
        /// </summary>
        void RegisterFixButtonHandler(IntPtr functionPtr); //not used

        // Custom APIs
        void TrackErrorCodeFortheStore(string transactionID, string errorCode, string storeDetails); //not used

        void AddBreadCrumb(string transactionID, string breadCrumb); //not used

        void SetErrorFromSSP(string transactionID, string errorText, int isIgnoreEngineError); //not used

        void ShouldEnableFixButton(string transactionID, string isEnabled); //not used

        void SetRemedyAndRecommendationForTheError(string transactionID, string recommendation, string remedy); //not used

        void SetErrorComponentNameAndErrorCodeForTheError(string transactionID, string errorComponentName, string errorCode); //not used
    }
}
