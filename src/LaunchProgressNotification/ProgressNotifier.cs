/*
 * Tracks launch requests by transaction ID as entries in an observable toast list and reports
 * their progress, completion, errors and user aborts. COM callers drive it in order: NotifyLaunch
 * creates the entry and a five-minute inactivity timer, UpdateProgress advances it and restarts
 * that timer, and NotifyLaunchComplete or NotifyLaunchError finishes it. Each step also pushes the
 * newest state to the summary bar and the IPC desktop-lock notifier. Results go back to native
 * code through registered function pointers, as JSON objects with status, errorCode and
 * errorMessage. Error text is resolved through an error mapper, with a separate path for Shield
 * codes 3000 to 3050 whose details arrive as a pipe-separated string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

using LaunchProgressNotification.Resources;

namespace LaunchProgressNotification
{
    /// <summary>
    /// Exposed to COM with a fixed class ID and no generated class interface, so native callers
    /// reach it only through IProgressNotifier.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("5585635D-1617-3079-983F-7DA3E3FD5573")]
    [ComVisible(true)]
    public class ProgressNotifier : IProgressNotifier
    {
        #region private_members

        /// <summary>
        /// NotifyLaunchComplete uses this delay before removing a toast that has just turned
        /// active.
        /// </summary>
        private const int ACTIVE_TOAST_SHOW_DURATION_SEC = 3; // Duration for which a successfully launched toast is shown
        /// <summary>
        /// Window injected through the constructor; when set, CreateNewToast uses it instead of
        /// building a ProgressToastsStack. The production constructor leaves it null.
        /// </summary>
        private IProgressToastsWindow progressToastsWindow;
        /// <summary>
        /// The toast window currently shown, or null when none is open. RemoveNotification and
        /// OnWindowClosing reset it to null so the next CreateNewToast opens a new one. It also
        /// stays null while the desktop lock is enabled, which is why calls on it use ?.
        /// </summary>
        private IProgressToastsWindow progressToastsStack;
        /// <summary>
        /// Null if ErrorMapper construction fails or a test passes none; every lookup uses ?. and
        /// then falls back to the caller's raw error text.
        /// </summary>
        private IErrorMapper errorMapper;
        /// <summary>
        /// Holds the native function pointers registered over COM and invokes the launch-complete,
        /// abort and fix callbacks.
        /// </summary>
        private LaunchCallbackHandler callbackHandler;
        /// <summary>
        /// Read once in the constructor; while true, CreateNewToast never opens a window and state
        /// reaches the user only through the IPC notifier.
        /// </summary>
        private bool _isDesktopLockEnabled;
        /// <summary>
        /// Seconds without a progress update before a launch is failed with PRELAUNCH_ERR-20010;
        /// 300 is five minutes, and each UpdateProgress restarts the count.
        /// </summary>
        private const int ToastTimeOutValueInSecond = 300;
        /// <summary>
        /// Receives the latest ProgressInfo after each state change, for the desktop-lock view.
        /// </summary>
        private IPCBasedDesktopLockStatusNotifier _ipcBasedDesktopLockStatusNotifier;
        #endregion

        public ProgressSummary ProgressSummary { get; private set; }
        /// <summary>
        /// Newest entry first: CreateNewToast inserts at index 0, so index 0 is the most recent
        /// launch. Entries are looked up by TransactionID, and NotifyLaunch refuses duplicates.
        /// </summary>
        public ObservableCollection<ProgressInfo> ProgressNotifications { get; set; }
        public System.Windows.Input.ICommand AbortLaunchCommand { get; private set; }
        public System.Windows.Input.ICommand CloseNotificationCommand { get; private set; }
        /// <summary>
        /// Recounted on every read, so it reflects IsLaunchInProgress flags changed directly on
        /// items. Example: three toasts, one completed and two still launching, gives 2.
        /// </summary>
        public int LaunchesInProgress
        {
            get
            {
                return ProgressNotifications.Count(x => x.IsLaunchInProgress);
            }
        }

        /// <summary>
        /// Production constructor; runs the full isProd start-up path.
        /// </summary>
        public ProgressNotifier() : this(true)
        {
        }

        public ErrorDetailsViewModel ExpanderStackPanelViewModel { get; private set; }
        /// <summary>
        /// One inactivity timer per transaction ID. InitializeToastTimer adds entries and only
        /// RemoveNotification removes them.
        /// </summary>
        private Dictionary<string, DispatcherTimer> toastTimeOutTimers = new Dictionary<string, DispatcherTimer>();
        /// <summary>
        /// Wires state before any COM call: summary bar events, the two commands and the
        /// desktop-lock flag. With isProd true it starts tracing, the client service, crash
        /// reporting and analytics, hooks CCM shared-session completions to NotifyLaunchComplete,
        /// and builds the error mapper. With isProd false it only stores the injected mapper and
        /// starts none of those services.
        /// </summary>
        public ProgressNotifier(bool isProd, IProgressToastsWindow progressToastsWindow = null, IErrorMapper errorMapper = null)
        {
            Tracer.WriteLine(CdfTrace.Category.LaunchProgressNotification, "ProgressNotifier constructor called");
            ToastConfig.Init();
            ProgressSummary = new ProgressSummary();
            ProgressNotifications = new ObservableCollection<ProgressInfo>();
            callbackHandler = new LaunchCallbackHandler();
            this.progressToastsWindow = progressToastsWindow;
            _ipcBasedDesktopLockStatusNotifier = new IPCBasedDesktopLockStatusNotifier();
            _isDesktopLockEnabled = _ipcBasedDesktopLockStatusNotifier.IsDesktopLockEnabled();
            // Both commands hand their parameter to handlers that treat it as a transaction ID,
            // matched by its string form.
            AbortLaunchCommand = new RelayCommand(AbortLaunch);
            CloseNotificationCommand = new RelayCommand(CloseNotification);
            // The summary bar raises these events; one handler aborts every cancellable toast, the
            // other removes every toast.
            ProgressSummary.AbortingAllLaunches += AbortingAllLaunchesEventHandler;
            ProgressSummary.ClosingAllNotifications += ClosingAllNotificationsEventHandler;

            if (isProd)
            {
                Tracer.InitAOL();
                // Stops tracing when the process exits; the handler stays registered for the life
                // of the process.
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => Tracer.StopAOL();
                LibGacsClientService.Net.GacsClientService.Init(null, "", true);

                AppDomain.CurrentDomain.AssemblyResolve += Utility.Resolver; // required for libGacsClientService.
                Utility.InitSentry();

                Analytics.CtxAnalytics.InitAnalytics(string.Empty, string.Empty);
                // Shared-session completions from CCM reach NotifyLaunchComplete the same way COM
                // calls do.
                CCM.SharedSessionHandler += NotifyLaunchComplete; // CCM setup
                // A non-zero result is treated as a binding failure and only traced; the
                // constructor carries on.
                if (CCM.LaunchEx() != 0)
                {
                    Tracer.WriteLine(CdfTrace.Category.Error, "CCM Binding failed");
                }
                InitErrorMapper();
            }

            else //For UT's
            {
                // Tests supply their own mapper, which may be null.
                this.errorMapper = errorMapper;
            }

            // Forces software rendering for every WPF window in the process, not just the toasts.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
        }

        /// <summary>
        /// Leaves errorMapper null if construction throws; both catch blocks only log and record a
        /// breadcrumb, so every caller must tolerate a missing mapper.
        /// </summary>
        private void InitErrorMapper()
        {
            try
            {
                errorMapper = new ErrorMapper();
            }
            catch (InvalidOperationException ex)
            {
                Tracer.WriteLine(CdfTrace.Category.Error, "Error creating error mapper: " + ex.Message);
                SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("ErrorMapper instance is null, failed to create the instance");
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(CdfTrace.Category.Error, "Error creating error mapper: " + ex.Message);
                SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("Error creating error mapper: " + ex.Message);
            }
        }

        #region IProgressNotifier

        /// <summary>
        /// Entry point for COM Invocation of ProgressNotifier to notify launch request initiated
        /// </summary>
        public void NotifyLaunch(string transactionID, string resourceName, string iconPath, string title = "")
        {
            Tracer.WriteLine(CdfTrace.Category.LaunchProgressNotification, $"Notify Launch: {transactionID}, resource: {resourceName}, title:{title}");

            UtilityDotNet.CWAHelper cwaHelper = new UtilityDotNet.CWAHelper();
            // The attempt time is saved before the duplicate check, so a rejected duplicate still
            // updates it.
            cwaHelper.SaveLastSessionLaunchAttemptedTime();
            try
            {
                // A second NotifyLaunch for an ID already in the list is ignored: no new toast and
                // no new timer.
                ProgressInfo item = ProgressNotifications.FirstOrDefault(x => x.TransactionID == transactionID);
                if (item != null)
                {
                    Tracer.WriteLine(CdfTrace.Category.Error, "Notify Launch: " + transactionID + " already exists");
                    SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("NotifyLaunch: " + transactionID + " already exists");
                    return;
                }

                // The timer starts before the toast exists; CreateNewToast then inserts the toast
                // at index 0.
                InitializeToastTimer(transactionID, title);
                CreateNewToast(transactionID, resourceName, iconPath, title);
                SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb($"NotifyLaunch: {transactionID}, resource: {resourceName}, New toast created ");
                // Counts are taken after the insert, so the new launch is included.
                ProgressSummary.UpdateProgressSummaryForLaunchStart(LaunchesInProgress, ProgressNotifications.Count);
                progressToastsStack?.Restore();
                // Index 0 is the toast just inserted, starting at progress 0.
                ProgressSummary.UpdateProgressBar(ProgressNotifications[0], 0, LaunchesInProgress);
                _ipcBasedDesktopLockStatusNotifier?.UpdateProgressInfo(ProgressNotifications[0]);
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported here; the COM caller never receives the
                // exception.
                Tracer.WriteLine(CdfTrace.Category.Error, "NotifyLaunch: " + transactionID + " threw error " + ex.Message);
                SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("NotifyLaunch: " + transactionID + " threw error");
                SentryCrashReportingHelper.SentryCrashReporting.CaptureExceptionWithScope(ex, ex.ToString());
            }
        }

        /// <summary>
        /// Method to close expanded error toast when the next toast is created, if no-one else, is expanded.
        /// </summary>
        private void CloseExpandedToast()
        {
            // Acts only when two or more toasts exist; then each toast whose IsErrorToastExpanded
            // is true is collapsed, the newest included.
            if (ProgressNotifications.Count > 1)
            {
                for (int i = ProgressNotifications.Count - 1; i >= 0; i--)
                {
                    if (ProgressNotifications[i].IsErrorToastExpanded == true)
                        ProgressNotifications[i].CollapseErrorToast();
                }
            }
        }

        /// <summary>
        /// Builds a one-shot timer that fails a launch after ToastTimeOutValueInSecond seconds with
        /// no update. The tick looks the item up again by ID and reports PRELAUNCH_ERR-20010. If
        /// the launch is still in progress, it also sends a timed-out failure to the
        /// launch-complete callback and marks the item failed. In every case the toast then swaps
        /// its cancel button for a close button but stays in the list.
        /// </summary>
        private void InitializeToastTimer(string transactionID, string resourceTitle)
        {
            // A DispatcherTimer ticks on the dispatcher of the thread that creates it, so the tick
            // runs on the calling thread's dispatcher.
            var toasttimer = new DispatcherTimer();
            toasttimer.Interval = TimeSpan.FromSeconds(ToastTimeOutValueInSecond);

            toasttimer.Tick += (sender, e) =>
            {
                var item = ProgressNotifications.FirstOrDefault(x => x.TransactionID == transactionID);
                if (item != null)
                {
                    SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("Toast timeout Timer ticked for the transaction Id " + transactionID);
                    Utility.SendEventToSentry(item, transactionID, "Toast Timeout:PRELAUNCH_ERR-20010");
                    // Only a launch still in progress is failed; an item that already finished
                    // keeps its status.
                    if (item.IsLaunchInProgress)
                    {
                        try
                        {
                            string errorDetails = CreateErrorDetailsJson("Failure", "PRELAUNCH_ERR-20010", "Launch timed out");
                            callbackHandler.InvokeLaunchComplete(transactionID, errorDetails);
                        }
                        catch (Exception ex)
                        {
                            Tracer.WriteLine(CdfTrace.Category.Error, "InitializeToastTimer: failed to notify launch complete for " + transactionID + ": " + ex.Message);
                            SentryCrashReportingHelper.SentryCrashReporting.CaptureExceptionWithScope(ex, ex.ToString());
                        }
                        finally
                        {
                            // The finally block runs even if the callback throws, so the item is
                            // marked failed and no longer in progress either way.
                            item.LaunchStatus = LaunchStatusOptions.Failure;
                            item.IsLaunchInProgress = false;
                        }
                    }

                    item.CancelButtonVisibility = Visibility.Collapsed;
                    item.CloseButtonVisibility = Visibility.Visible;
                }
                // Stopping makes the timer fire once; it stays in the dictionary until
                // RemoveNotification.
                toasttimer.Stop();
            };
            // TryAdd keeps an existing entry for the same ID, and the indexer then starts that
            // existing timer rather than the one just built.
            toastTimeOutTimers.TryAdd(transactionID, toasttimer);
            toastTimeOutTimers[transactionID].Start();
        }

        /// <summary>
        /// Entry point for COM Invocation of ProgressNotifier to track error code for store
        /// </summary>
        public void TrackErrorCodeFortheStore(string transactionID, string errorCode, string storeDetails)
        {
            // Parses storeDetails JSON for four optional string fields. A missing field keeps its
            // empty default, and malformed JSON is logged and then treated like an empty object.
            // Example: {"StoreFrontDiscoveryURL":" a "} yields storeName " a " and empty gateway
            // and sync values.
            string storeName = string.Empty;
            string gatewayURL = string.Empty;
            string clSync = string.Empty;
            string clSyncStatus = string.Empty;

            UtilityDotNet.CWAHelper cwaHelper = new UtilityDotNet.CWAHelper();
            try
            {
                if (!string.IsNullOrEmpty(storeDetails))
                {
                    JsonElement root = JsonSerializer.Deserialize<JsonElement>(storeDetails);

                    if (root.TryGetProperty("StoreFrontDiscoveryURL", out JsonElement storeFrontDiscoveryURL))
                    {
                        storeName = storeFrontDiscoveryURL.GetString();
                    }

                    if (root.TryGetProperty("StorefrontRequestGatewayURL", out JsonElement storefrontRequestGatewayURL))
                    {
                        gatewayURL = storefrontRequestGatewayURL.GetString();
                    }

                    if (root.TryGetProperty("ClSyncLastSuccess", out JsonElement clSyncLastSuccess))
                    {
                        clSync = clSyncLastSuccess.GetString();
                    }

                    if (root.TryGetProperty("ClSyncLastSyncStatus", out JsonElement clSyncLastSyncStatus))
                    {
                        clSyncStatus = clSyncLastSyncStatus.GetString();
                    }
                }
            }
            catch (JsonException ex)
            {
                Tracer.WriteLine(CdfTrace.Category.Error, "Failed to deserialize storeDetails: " + ex.Message);
                SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("Failed to deserialize storeDetails for transaction " + transactionID);
            }

            // Parsing happens before this lookup, so an unknown ID still logs the parsed store
            // name.
            var item = ProgressNotifications.FirstOrDefault(x => x.TransactionID == transactionID);
            if (item == null)
            {
                Utility.TraceAndAddBreadCrumb($"Track Error code : {transactionID} not found for the store {storeName}.");
                Tracer.WriteLine(CdfTrace.Category.Error, $"Track Error code : {transactionID} not found for the store {storeName}.");
                return;
            }

            // SetErrorCode receives the untrimmed store name; the trimming below affects only the
            // registry check.
            item.SetErrorCode(errorCode, storeName, gatewayURL);
            // A whitespace-only name becomes empty, which skips the registry save.
            storeName = string.IsNullOrWhiteSpace(storeName) ? string.Empty : storeName.Trim();

            // Fallback chain: the new value from storeDetails, else the value already on the item,
            // else "Not available". Example: an empty clSync on an item that already holds a value
            // keeps that value.
            item.eDetails.ClSyncLastSuccess = !string.IsNullOrEmpty(clSync) ? clSync : !string.IsNullOrEmpty(item.eDetails.ClSyncLastSuccess) ? item.eDetails.ClSyncLastSuccess : "Not available";
            item.eDetails.ClSyncLastSyncStatus = !string.IsNullOrEmpty(clSyncStatus) ? clSyncStatus : !string.IsNullOrEmpty(item.eDetails.ClSyncLastSyncStatus) ? item.eDetails.ClSyncLastSyncStatus : "Not available";

            // Store and gateway URLs are saved only for browser-based launches with a non-empty
            // store name; the launch-type comparison ignores case.
            if (item.LaunchType.Equals("Browser Based Launch", StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrEmpty(storeName))
            {
                cwaHelper.SaveStoreAndGateWayUrlsToRegistry(storeName, gatewayURL);
            }
        }

        /// <summary>
        /// Entry point for COM Invocation of ProgressNotifier to set SSP error for transactionId
        /// </summary>
        public void SetErrorFromSSP(string transactionID, string errorText, int isIgnoreEngineError)
        {
            // Does nothing beyond logging when the ID is unknown.
            var item = ProgressNotifications.FirstOrDefault(x => x.TransactionID == transactionID);
            if (item == null)
            {
                Utility.TraceAndAddBreadCrumb("SetErrorFromSSP : " + transactionID + " not found.");
                Tracer.WriteLine(CdfTrace.Category.Error, "SetErrorFromSSP : " + transactionID + " not found.");
                return;
            }

            Tracer.WriteLine(CdfTrace.Category.Error, $"SetErrorFromSSP : {transactionID} - {errorText}.");
            // NotifyLaunchError's persistent-ICA path reads item.IsIgnoreEngineError and
            // item.newSSPErrorMsg.
            item.SetSSPErrorMsg(errorText, isIgnoreEngineError);
        }

        public void UpdateProgress(string transactionID, string message, string messageDetail, int progressBarValue)
        {
            try
            {
                // Any update restarts the inactivity countdown from the full 300 seconds, even for
                // an ID with no toast; Stop followed by Start resets the interval.
                if (toastTimeOutTimers.ContainsKey(transactionID))
                {
                    toastTimeOutTimers[transactionID].Stop();
                    toastTimeOutTimers[transactionID].Start();
                }
                var item = ProgressNotifications.FirstOrDefault(x => x.TransactionID == transactionID);
                if (item == null)
                {
                    Utility.TraceAndAddBreadCrumb($"Update progress: {transactionID} not found");
                    return;
                }

                // if the launch status is failure, do not update the progress and return
                if (item.LaunchStatus == LaunchStatusOptions.Failure)
                {
                    // A failed launch stays frozen unless persistent ICA is enabled. In that case
                    // it is put back into the launching state and the update continues below.
                    Tracer.WriteLine(CdfTrace.Category.Error, $"Update progress: {transactionID}, LaunchStatus: {item?.LaunchStatus}");
                    SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb($"Launch status is failed for the transaction Id {transactionID}");
                    if (!ToastConfig.PersistentIcaEnabled)
                    {
                        Utility.TraceAndAddBreadCrumb($"Persistent Ica not enabled.");
                        return;
                    }

                    // set to active state if persistent ICA is enabled
                    item.SetLaunchingState(item.ResourceName, string.Empty, true);
                    // will continue with remaining actions
                }

                // setting to inprogress only if intermediatefailure.
                // All failures in this method are handled by SetErrorFromSSP
                if (item.LaunchStatus == LaunchStatusOptions.IntermediateFailure)
                    item.LaunchStatus = LaunchStatusOptions.InProgress;

                // Update the message only if messge is not empty and not the same resource name
                if (!string.IsNullOrWhiteSpace(message) && !string.Equals(message.Trim(), item.ResourceName.Trim(), StringComparison.OrdinalIgnoreCase))
                    item.LaunchStatusMessage = message;

                // The detail always replaces LaunchStatusDetails, including when it is null or
                // empty.
                item.LaunchStatusDetails = messageDetail;

                // The trace records the raw message even when it was not applied to the toast.
                Tracer.WriteLine(CdfTrace.Category.LaunchProgressNotification, $"Update progress: {transactionID}, Message: {message}, MessageDetails: {messageDetail}");
                SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("Update status of " + transactionID + ", MessageDetails: " + messageDetail);
                // progressBarValue goes straight to the summary. NotifyFixIssue sends 10; launch
                // start, completion and error send 0.
                ProgressSummary.UpdateProgressBar(item, progressBarValue, LaunchesInProgress);
                _ipcBasedDesktopLockStatusNotifier?.UpdateProgressInfo(item);
            }
            catch (Exception ex)
            {
                // Failures are swallowed after reporting, so NotifyLaunchError and NotifyFixIssue
                // can call this without their own handling.
                Utility.TraceAndAddBreadCrumb("UpdateProgress: " + transactionID + " threw error " + ex.Message);
                SentryCrashReportingHelper.SentryCrashReporting.CaptureExceptionWithScope(ex, ex.ToString());
            }
        }

        public void NotifyLaunchComplete(string transactionID)
        {
            try
            {
                // The success callback goes out first and unconditionally, even if the ID has no
                // toast or the toast has already failed.
                string errorDetails = CreateErrorDetailsJson("Success", "0", "None");
                callbackHandler.InvokeLaunchComplete(transactionID, errorDetails);

                // Stopping the timer prevents a later timeout from failing a launch that already
                // finished.
                if (toastTimeOutTimers.ContainsKey(transactionID))
                {
                    toastTimeOutTimers[transactionID].Stop();
                }

                var item = ProgressNotifications.FirstOrDefault(x => x.TransactionID == transactionID);
                // A failed or intermediately failed toast keeps its error view; a success report
                // does not override it.
                if (item == null ||
                    item.LaunchStatus == LaunchStatusOptions.Failure ||
                    item.LaunchStatus == LaunchStatusOptions.IntermediateFailure)
                {
                    Tracer.WriteLine(CdfTrace.Category.Error, $"Notify Launch Complete: {transactionID} not found, LaunchStatus: {item?.LaunchStatus}");
                    return;
                }
                Utility.TraceAndAddBreadCrumb("Notify Launch Complete: " + transactionID);
                SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("NotifyLaunch: " + transactionID + " Launch completed");
                if (item.IsLaunchInProgress)
                    item.IsLaunchInProgress = false;
                // The active state is shown before the toast is scheduled for removal.
                item.SetActiveState();

                // Runs on the window's dispatcher, where the summary and the removal timer belong.
                // With no window open, as under the desktop lock, this block is skipped.
                progressToastsStack?.WindowDispatcher.Invoke(new Action(() =>
                {
                    progressToastsStack.Restore();
                    ProgressSummary.UpdateProgressBar(item, 0, LaunchesInProgress);
                    UpdateProgressSummary();
                    // Removes this toast ACTIVE_TOAST_SHOW_DURATION_SEC (3) seconds after success
                    // and then stops, so it fires once.
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromSeconds(ACTIVE_TOAST_SHOW_DURATION_SEC);

                    timer.Tick += (s, e) =>
                    {
                        RemoveNotification(item);
                        timer.Stop();
                    };
                    timer.Start();

                }));
                _ipcBasedDesktopLockStatusNotifier?.UpdateProgressInfo(item);
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(CdfTrace.Category.Error, "NotifyLaunchComplete: " + transactionID + " threw error " + ex.Message);
                SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("NotifyLaunchComplete: " + transactionID + " threw error ");
                SentryCrashReportingHelper.SentryCrashReporting.CaptureExceptionWithScope(ex, ex.ToString());
            }
        }

        /// <summary>
        /// Entry point for COM Invocation of ProgressNotifier to handle launch error
        /// </summary>
        public void NotifyLaunchError(string transactionID, string errorMessage, string resourceName, string errorTitle, string errorCode, string storeUrl)
        {
            try
            {
                // The callback is sent before the toast lookup. For an unknown ID,
                // SendLaunchCompleteCallback finds no item and sends an empty string as the error
                // details.
                SendLaunchCompleteCallback(transactionID, errorMessage, errorCode);
                Tracer.WriteLine(CdfTrace.Category.LaunchProgressNotification, $"Notify Launch Error: {transactionID}, {resourceName}, {errorTitle}, {errorMessage}");
                if (toastTimeOutTimers.ContainsKey(transactionID))
                {
                    toastTimeOutTimers[transactionID].Stop();
                }

                var item = ProgressNotifications.FirstOrDefault(x => x.TransactionID == transactionID);
                // An error for an unknown ID still produces a toast, created without a timeout
                // timer and marked not in progress.
                if (item == null)
                {
                    Utility.TraceAndAddBreadCrumb("Notify Launch Error: " + transactionID + " not found. Creating new error toast");
                    CreateNewToast(transactionID, resourceName);
                    item = ProgressNotifications.FirstOrDefault(x => x.TransactionID == transactionID);
                    item.IsLaunchInProgress = false;
                }

                // Check if the error is to be ignored if the ica is persistent
                if (ToastConfig.PersistentIcaEnabled && item.IsIgnoreEngineError == 1)
                {
                    // Persistent ICA with an ignorable engine error keeps the launch alive.
                    // UpdateProgress turns IntermediateFailure into InProgress while applying the
                    // title and SSP message, so the status is set back to IntermediateFailure
                    // afterwards. A later NotifyLaunchComplete is ignored until another
                    // UpdateProgress returns it to InProgress.
                    item.LaunchStatus = LaunchStatusOptions.IntermediateFailure;
                    UpdateProgress(transactionID, errorTitle, item.newSSPErrorMsg, 0);
                    item.LaunchStatus = LaunchStatusOptions.IntermediateFailure;
                    _ipcBasedDesktopLockStatusNotifier?.UpdateProgressInfo(item);
                    Tracer.WriteLine(CdfTrace.Category.LaunchProgressNotification, $"Notify Launch Error: {transactionID}, {resourceName}, {errorTitle}, {errorMessage} is ignored");
                    return;
                }
                Utility.TraceAndAddBreadCrumb($"{resourceName} with transaction id {transactionID} failed to launch. Error message - {errorMessage}. Error Code - {errorCode}");
                // The Shield path needs a stored intermediate code and a 3000 to 3050 code in the
                // message. If processing fails or the stored string has fewer than seven parts,
                // the mapper path below runs instead.
                if (!string.IsNullOrEmpty(item.IntermediateErrorCode) && IsShieldLaunchError(errorMessage) &&
                    ProcessShieldErrorMessage(item, errorCode))
                {
                    Tracer.WriteLine(CdfTrace.Category.LaunchProgressNotification, "ProcessShieldErrorMessage completed succesfully for " + item.IntermediateErrorCode);
                }
                else
                {
                    Tracer.WriteLine(CdfTrace.Category.LaunchProgressNotification, "ProcessShieldErrorMessage was not successful or normal ica launch case");
                    // Mapper text wins when an entry is found; otherwise the raw message and the
                    // item's existing recommendation are shown.
                    ErrorInfo e = errorMapper?.GetErrorInfo(item);

                    if (e != null)
                    {
                        item.eDetails.RemedyDetails = e.RemediationInfo;
                        SetRemedyAndRecommendationForTheError(item.TransactionID, e.RecommendationMessage, e.RemediationAction);
                        item.SetErrorState(e.ErrorMessage, errorTitle, errorCode, storeUrl, e.RecommendationMessage);
                    }
                    else
                    {
                        item.SetErrorState(errorMessage, errorTitle, errorCode, storeUrl, item.eDetails.RecommendationDetails);
                    }
                }
                
                // Only the newest toast, at index 0, is expanded to show its error.
                if (item == ProgressNotifications.FirstOrDefault())
                    item.ExpandErrorToast();

                Utility.SendEventToSentry(item, transactionID, item.ErrorCode, item.LaunchStatusDetails);
                // Analytics records that a fix was offered only when the fix button is visible.
                if (item.eDetails.FixButtonVisibility == Visibility.Visible)
                {
                    Utility.SendEventToGA(Analytics.CtxAnalyticsConst.ACTION_INSPECT_CONNECTION_FIX_DISPLAY, item);
                }

                progressToastsStack?.Restore();
                // In-progress is cleared after the error state is set; the summary is then
                // recomputed with this launch no longer counted.
                if (item.IsLaunchInProgress)
                    item.IsLaunchInProgress = false;
                UpdateProgressSummary();
                ProgressSummary.UpdateProgressBar(item, 0, LaunchesInProgress);
                Tracer.WriteLine(CdfTrace.Category.LaunchProgressNotification, "NotifyLaunchError completed successfully for " + transactionID);
                _ipcBasedDesktopLockStatusNotifier?.UpdateProgressInfo(item);
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(CdfTrace.Category.Error, "NotifyLaunchError : " + transactionID + " threw error : " + ex.Message);
                SentryCrashReportingHelper.SentryCrashReporting.CaptureExceptionWithScope(ex, ex.ToString());
            }
        }

        /// <summary>
        /// Creates the ErrorCode based on the input given
        /// </summary>
        private void SendLaunchCompleteCallback(string transactionID, string errorMessage, string errorCode)
        {
            try
            {
                // Builds the failure JSON for the launch-complete callback from the two codes
                // Utility.ExtractErrorCodes fills in. A prelaunch LPN code sends the workspace
                // code with the raw message. A Shield message extracts the codes again from part 0
                // of the stored pipe string. Anything else sends the LPN code as errorCode and the
                // workspace code as errorMessage. An unknown ID, or a Shield string with fewer
                // than seven parts, leaves the JSON empty.
                string errorJson = string.Empty;
                string errorCodeToSendToWorkspace = string.Empty;
                string errorCodeToSendFromLPN = string.Empty;
                var item = ProgressNotifications.FirstOrDefault(x => x.TransactionID == transactionID);
                if (item == null)
                {
                    Utility.TraceAndAddBreadCrumb($"SendLaunchCompleteCallback: {transactionID} not found.");
                }
                else
                {
                    // Error Message is in the format we expect - ERROR-XXX
                    Utility.ExtractErrorCodes(errorCode, ref errorCodeToSendToWorkspace, ref errorCodeToSendFromLPN);
                    // The lower-cased check matches prelaunch anywhere in the code, in any case.
                    if (errorCodeToSendFromLPN.ToLowerInvariant().Contains("prelaunch"))
                    {
                        errorJson = CreateErrorDetailsJson("Failure", errorCodeToSendToWorkspace, errorMessage);
                    }
                    else if (IsShieldLaunchError(errorMessage))
                    {
                        string[] shieldErrorParts = item.IntermediateErrorCode.Split('|');
                        // Shield launch error is in the format "ERROR code|Error message|Error title|Recommendation|Remedy|component|Component error code"
                        if (shieldErrorParts.Length >= 7)
                        {
                            Utility.ExtractErrorCodes(shieldErrorParts[0], ref errorCodeToSendToWorkspace, ref errorCodeToSendFromLPN);
                            // If the error code extracted from the shield message starts with prelaunch error then error json should contain ERROR container with
                            // error code and error message as shield error message.
                            if (errorCodeToSendFromLPN.ToLowerInvariant().Contains("prelaunch"))
                            {
                                // For a Shield prelaunch code, the message sent is Shield's own
                                // message from part 1.
                                errorJson = CreateErrorDetailsJson("Failure", errorCodeToSendToWorkspace, shieldErrorParts[1]);
                            }
                            else
                            {
                                // Same argument order as the general branch: the LPN code fills
                                // errorCode and the workspace code fills errorMessage.
                                errorJson = CreateErrorDetailsJson("Failure", errorCodeToSendFromLPN, errorCodeToSendToWorkspace);
                            }
                        }
                    }
                    else
                    {
                        errorJson = CreateErrorDetailsJson("Failure", errorCodeToSendFromLPN, errorCodeToSendToWorkspace);
                    }
                }
                callbackHandler.InvokeLaunchComplete(transactionID, errorJson);
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(CdfTrace.Category.Error, "SendLaunchCompleteCallback: " + transactionID + " threw error : " + ex.Message);
                SentryCrashReportingHelper.SentryCrashReporting.CaptureExceptionWithScope(ex, ex.ToString());
                // Even on failure the callback is invoked, with an empty string as details.
                callbackHandler.InvokeLaunchComplete(transactionID, string.Empty);
            }
        }

        /// <summary>
        /// Serializes an anonymous object with the properties status, errorCode and errorMessage,
        /// in that order; status is lower-cased. Example: ("Success", "0", "None") gives
        /// {"status":"success","errorCode":"0","errorMessage":"None"}. A null status throws inside
        /// the try, and the fallback returns the same three keys with empty strings.
        /// </summary>
        public string CreateErrorDetailsJson(string status, string errorCode, string errorMessage)
        {
            try
            {
                var errorDetails = new
                {
                    status = status.ToLowerInvariant(),
                    errorCode = errorCode,
                    errorMessage = errorMessage
                };

                return JsonSerializer.Serialize(errorDetails);
            }
            catch (System.Exception)
            {
                Tracer.WriteLine(CdfTrace.Category.Error, "Failed to create error details json");
                SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("Failed to create error details json");
                return JsonSerializer.Serialize(new { status = string.Empty, errorCode = string.Empty, errorMessage = string.Empty });
            }
        }


        /// <summary>
        /// Function to check if the error is shield error
        /// The error codes sent from Shield are in the format 3xxx
        /// </summary>
        private bool IsShieldLaunchError(string errMessage)
        {
            // The word boundaries require the code to stand alone. "error 3025" and "3050" match;
            // "3051" and "13005" do not. A null message throws inside Regex.Match, is caught, and
            // gives false.
            try
            {
                // Match the 4-digit codes 3000 to 3050
                if (Regex.Match(errMessage, @"\b(300[0-9]|30[1-4][0-9]|3050)\b").Success)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(CdfTrace.Category.Error, "Failure in IsShieldLaunchError : " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Function to process the Shield specific error message
        /// </summary>
        private bool ProcessShieldErrorMessage(ProgressInfo item, string errorCode)
        {
            // Returns true only when the stored intermediate code splits into at least seven
            // parts; otherwise NotifyLaunchError falls back to the mapper path.
            // IntermediateErrorCode is replaced by errorCode before the length check, so it
            // changes even when false is returned.
            try
            {
                // Layout assumed below, for example "ERR|msg|title|rec|remedy|comp|42": part 0 is the
                // code, 1 the message, 2 the title, 3 the recommendation, 4 the remedy, 5 the
                // component and 6 the component code.
                string[] shieldErrorParts = item.IntermediateErrorCode.Split('|');
                // Overwrite the Errorcode always, if Shield sends a generic error code
                item.IntermediateErrorCode = errorCode;
                // Shield launch error is in the format "ERROR code|Error message|Error title|Recommendation|Remedy|component|Component error code"
                if (shieldErrorParts.Length >= 7)
                {
                    // The component fields take Shield's values only for the mapper lookup and are
                    // restored right after. The item keeps the values set by
                    // SetErrorComponentNameAndErrorCodeForTheError.
                    string component = item.ErrorComponent;
                    string componentErrorCode = item.ComponentErrorCode;
                    item.ErrorComponent = shieldErrorParts[5];
                    item.ComponentErrorCode = shieldErrorParts[6];
                    ErrorInfo e = errorMapper?.GetErrorInfo(item);
                    item.ErrorComponent = component;
                    item.ComponentErrorCode = componentErrorCode;
                    if (e != null)
                    {
                        item.eDetails.RemedyDetails = e.RemediationInfo;
                        SetRemedyAndRecommendationForTheError(item.TransactionID, e.RecommendationMessage, e.RemediationAction);
                        // With a mapper hit, the title still comes from Shield part 2 and the code
                        // shown is errorCode.
                        item.SetErrorState(e.ErrorMessage, shieldErrorParts[2], errorCode, item.StoreUrl, e.RecommendationMessage);
                    }
                    else
                    {
                        // Without a mapper hit, Shield's own parts are used: recommendation 3,
                        // remedy 4, message 1, title 2 and code 0.
                        SetRemedyAndRecommendationForTheError(item.TransactionID, shieldErrorParts[3], shieldErrorParts[4]);
                        item.SetErrorState(shieldErrorParts[1], shieldErrorParts[2], shieldErrorParts[0], item.StoreUrl, shieldErrorParts[3]);
                    }
                    Tracer.WriteLine(CdfTrace.Category.Error, "Successfully processed Shield Error Message");
                    return true;
                }
            }

            catch (Exception ex)
            {
                // Any exception gives false, which sends the caller down the mapper path.
                Tracer.WriteLine(CdfTrace.Category.Error, "Failure in ProcessShieldErrorMessage : " + ex.Message);
            }

            return false;
        }
        #endregion
        #region Abort
        /// <summary>
        /// Entry point for COM Invocation of handling launch abortion request
        /// </summary>
        public void EnableDisableAbort(string transactionID, bool isEnabled){

            // An unknown ID still recomputes the abort-all button.
            var item = ProgressNotifications.FirstOrDefault(x => x.TransactionID == transactionID);
            if (item != null)
            {
                item.SetCancelButtonVisibilityState(isEnabled);
            }

            int launchesInProgress = ProgressNotifications.Count(x => x.IsLaunchInProgress);
            // Abort-all shows only with two or more toasts, at least one cancel button visible and
            // at least one launch in progress. Example: two toasts, one launching with its cancel
            // button visible, gives true; a single toast always gives false.
            var shouldAbortAllbuttonVisible = ProgressNotifications.Count > 1 && ProgressNotifications.Any(x => x.CancelButtonVisibility == Visibility.Visible) && launchesInProgress > 0;
            ProgressSummary.UpdateAbortAllButtonVisibility(shouldAbortAllbuttonVisible);
        }

        public void RegisterLaunchAbortHandler(IntPtr functionPtr)
        {
            // AbortLaunch invokes the stored pointer.
            callbackHandler.RegisterLaunchAbortHandler(functionPtr);
        }

        /// <summary>
        /// Entry point for COM Invocation of launch complete handler registration
        /// </summary>
        public void RegisterLaunchCompleteHandler(IntPtr functionPtr)
        {
            // Invoked on completion, error, timeout and abort, each time with a details string.
            callbackHandler.RegisterLaunchCompleteHandler(functionPtr);
        }

        /// <summary>
        /// Entry point for COM Invocation of fix button click handler registration.
        /// </summary>
        public void RegisterFixButtonHandler(IntPtr functionPtr)
        {
            // NotifyFixIssue invokes this with a fixAction and resourceName JSON.
            callbackHandler.RegisterFixButtonClickHandler(functionPtr);
        }

        /// <summary>
        /// Runs from AbortLaunchCommand with the toast's transaction ID. Before any local state
        /// changes, native code is told to abort and then receives a failure completion whose
        /// errorCode and errorMessage are both "User Cancelled".
        /// </summary>
        private void AbortLaunch(object transactionID)
        {
            callbackHandler.InvokeAbortLaunch(transactionID.ToString());
            callbackHandler.InvokeLaunchComplete(transactionID.ToString(), CreateErrorDetailsJson("Failure", "User Cancelled", "User Cancelled"));

            var item = ProgressNotifications.FirstOrDefault(x => x.TransactionID == transactionID.ToString());
            if(item.IsLaunchInProgress)
                item.IsLaunchInProgress = false;

            DateTime date;
            // UserCancelTime holds a time string on entry. It is replaced by the elapsed minutes
            // as text, or by "Not Found" if the string doesn't parse. Example: a stored time two
            // and a half minutes ago becomes about "2.5".
            bool success = DateTime.TryParse(item.UserCancelTime, out date);
            item.UserCancelTime = success ? (DateTime.Now - date).TotalMinutes.ToString() : "Not Found";

            SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb($"AbortLaunch called for transactionId {transactionID} after: {item.UserCancelTime} minutes");

            Utility.SendEventToSentry(item, transactionID.ToString(), "UserCancelled:PRELAUNCH_ERR-20000", "User cancelled the launch");

            // Updating button visibiility as launch not in progress which is the case after cancellation
            ProgressSummary.UpdateProgressBar(item, 0, LaunchesInProgress);

            // The toast is removed at once, and its timer is dropped with it.
            RemoveNotification(item);
        }

        /// <summary>
        /// Called when user clicks Abort button on ProgressSummaryBar
        /// </summary>
        private void AbortingAllLaunchesEventHandler(object sender, EventArgs e)
        {
            // Loop through and abort launches in reverse order
            for(int i = ProgressNotifications.Count - 1; i >=0; i-- )
            {
                // Only toasts with a visible cancel button are aborted. AbortLaunch removes each
                // one from the list, so walking from the end keeps the remaining indexes valid.
                if (ProgressNotifications[i].CancelButtonVisibility == Visibility.Visible){
                    AbortLaunch(ProgressNotifications[i].TransactionID);
                }
            }
        }
        #endregion

        #region CloseNotification

        /// <summary>
        /// Handles the toast notification removal request
        /// </summary>
        private void CloseNotification(object transactionID)
        {
            // CloseNotificationCommand passes the transaction ID; the match uses its string form.
            var item = ProgressNotifications.FirstOrDefault(x => x.TransactionID == transactionID.ToString());
            RemoveNotification(item);
        }

        /// <summary>
        /// Called when user clicks Clear All Notifications button on ProgressSummaryBar
        /// </summary>
        private void ClosingAllNotificationsEventHandler(object sender, EventArgs e)
        {
            // Loop in reverse order due to deletions
            for (int i = ProgressNotifications.Count - 1; i >= 0; i--)
            {
                // Each removal recomputes the summary, and the last one closes the window.
                RemoveNotification(ProgressNotifications[i]);
            }
        }

        /// <summary>
        /// Method for removing a notification and dismissing the ProgressToast window if none are left.
        /// </summary>
        private void RemoveNotification(ProgressInfo notification)
        {
            // Removes one toast and its timer, recomputes the summary, and closes the window once
            // the list is empty.
            Tracer.WriteLine(CdfTrace.Category.LaunchProgressNotification, "Remove Notification called for transactionId : " + notification.TransactionID);
            SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("Remove Notification called for transactionId : " + notification.TransactionID);
            if (toastTimeOutTimers.ContainsKey(notification.TransactionID))
            {
                // The timer is stopped before removal so it cannot tick for a toast that is no
                // longer listed.
                toastTimeOutTimers[notification.TransactionID].Stop();
                toastTimeOutTimers.Remove(notification.TransactionID);
            }
            // Removing an item that is not in the list leaves the list unchanged.
            ProgressNotifications.Remove(notification);
            UpdateProgressSummary();

            // If no notifications are left, close the toast window
            if (ProgressNotifications.Count == 0)
            {
                progressToastsStack?.Close();
                // Clearing the reference lets CreateNewToast open a new window for the next
                // launch.
                progressToastsStack = null;
            }
        }
        #endregion


        #region HelperFunctions

        /// <summary>
        /// Method to trigger update in ProgressSummary Values
        /// Called on Events that affect ProgressSummary
        /// </summary>
        private void UpdateProgressSummary()
        {
            // On an empty list, All returns true for both checks, so allFailed and allSucceeded
            // are both passed as true with zero counts. Example: statuses Failure and Success give
            // false, false, true.
            int launchesInProgress = ProgressNotifications.Count(x => x.IsLaunchInProgress);

            ProgressSummary.UpdateProgressSummary(
                ProgressNotifications.All(p => p.LaunchStatus == LaunchStatusOptions.Failure),
                ProgressNotifications.All(p => p.LaunchStatus == LaunchStatusOptions.Success),
                ProgressNotifications.Any(p => p.LaunchStatus == LaunchStatusOptions.Failure),
                launchesInProgress,
                ProgressNotifications.Count
                );

            // Same abort-all rule as EnableDisableAbort.
            var shouldAbortAllbuttonVisible = ProgressNotifications.Count > 1 && ProgressNotifications.Any(x => x.CancelButtonVisibility == Visibility.Visible) && launchesInProgress > 0;
            ProgressSummary.UpdateAbortAllButtonVisibility(shouldAbortAllbuttonVisible);
        }

        /// <summary>
        /// Handles the window's own closing: all toasts are dropped and the reference is cleared,
        /// so the next launch opens a new window.
        /// </summary>
        private void OnWindowClosing(object sender, EventArgs e)
        {
            ProgressNotifications.Clear();
            progressToastsStack.UpdateProgressBar(0);
            progressToastsStack = null;
        }

        /// <summary>
        /// Method to create new ToastNotification
        /// </summary>
        private void CreateNewToast(string transactionID, string resourceName, string iconPath = "", string title = "")
        {
            var progressInfo = new ProgressInfo(transactionID, resourceName, iconPath, title);
            // Each toast's fix request is forwarded to NotifyFixIssue, whose resourceName
            // parameter receives the event's action string.
            progressInfo.FixIssueRequested += (transactionId, actionString, remedytype) => NotifyFixIssue(transactionId, actionString, remedytype);
            // Newest first. The insert precedes CloseExpandedToast so that its count includes the
            // new toast.
            ProgressNotifications.Insert(0, progressInfo);
            CloseExpandedToast();

            // At most one window is open at a time, and none is created under the desktop lock. An
            // injected window is used in place of a new ProgressToastsStack.
            if (_isDesktopLockEnabled == false && progressToastsStack == null)
            {
                progressToastsStack = progressToastsWindow ?? new ProgressToastsStack(this);
                progressToastsStack.OnClosingEvent += OnWindowClosing;
                // The summary gets the same window reference.
                ProgressSummary.ProgressToastsWindow = progressToastsStack;
                progressToastsStack.Show();
            }
        }

        /// <summary>
        /// Entry point for COM Invocation of ProgressNotifier to add bread crumbs to the Sentry crash reporting
        /// </summary>
        public void AddBreadCrumb(string transactionID, string breadCrumb)
        {
            // Only logs and records the breadcrumb, prefixed with the ID; no toast state changes.
            Tracer.WriteLine(CdfTrace.Category.LaunchProgressNotification, "AddBreadCrumb called for transactionId " + transactionID + " with breadCrumb: " + breadCrumb);
            SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("TransactionId - " + transactionID + ":" + breadCrumb);
        }

        /// <summary>
        /// Entry point for COM Invocation of ProgressNotifier to check if Fix button has to be enabled
        /// </summary>
        public void ShouldEnableFixButton(string transactionID, string isEnabled)
        {
            try
            {
                var item = ProgressNotifications.FirstOrDefault(x => x.TransactionID == transactionID);
                if (item != null)
                {
                    Tracer.WriteLine(CdfTrace.Category.LaunchProgressNotification, "Fix Button Enabled Value sent  : " + isEnabled);
                    bool isEnabledValue = true;
                    // bool.TryParse sets the out value to false when parsing fails, so null or
                    // unreadable text disables the button.
                    bool.TryParse(isEnabled, out isEnabledValue);
                    bool isBrowserBasedLaunch = item.LaunchType.Equals("Browser Based Launch", StringComparison.OrdinalIgnoreCase);
                    bool isFixButtonClicked = item.IsFixButtonClicked;
                    // Enabled only when requested, not a browser-based launch, and not already
                    // clicked. Example: "true" after a click gives false, which is how
                    // NotifyFixIssue disables the button.
                    item.IsFixButtonEnabled = isEnabledValue && !isBrowserBasedLaunch && !isFixButtonClicked;
                    Tracer.WriteLine(CdfTrace.Category.LaunchProgressNotification, $"Final Fix Button Enabled Value : {item.IsFixButtonEnabled}");
                }
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(CdfTrace.Category.Error, "ShouldEnableFixButton: " + transactionID + " threw error " + ex.Message);
                SentryCrashReportingHelper.SentryCrashReporting.CaptureExceptionWithScope(ex, ex.ToString());
            }
        }

        /// <summary>
        /// Entry point for COM Invocation of ProgressNotifier to set remedy and recommendation for the given error
        /// </summary>
        public void SetRemedyAndRecommendationForTheError(string transactionID, string recommendation, string remedy)
        {
            try
            {
                var item = ProgressNotifications.FirstOrDefault(x => x.TransactionID == transactionID);
                if (item != null)
                {
                    Tracer.WriteLine(CdfTrace.Category.LaunchProgressNotification, "Remedy for the given transactionID " + remedy + ", recommendation for the given transactionId " + recommendation);
                    // RecommendationDetails is overwritten even with null or empty text, and
                    // LaunchErrorRemedyHandler maps the remedy string to a RemedyType.
                    item.eDetails.RecommendationDetails = recommendation;
                    item.eDetails.RemedyType = LaunchErrorRemedyHandler.Instance.GetRemedyType(remedy);
                }
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(CdfTrace.Category.Error, "SetRemedyAndRecommendationForTheError: " + transactionID + " threw error " + ex.Message);
                SentryCrashReportingHelper.SentryCrashReporting.CaptureExceptionWithScope(ex, ex.ToString());
            }
        }

        /// <summary>
        /// Entry point for COM Invocation of ProgressNotifier to set Component name and error code for the given error
        /// </summary>
        public void SetErrorComponentNameAndErrorCodeForTheError(string transactionID, string errorComponentName, string errorCode)
        {
            try
            {
                var item = ProgressNotifications.FirstOrDefault(x => x.TransactionID == transactionID);
                if (item != null)
                {
                    Tracer.WriteLine(CdfTrace.Category.LaunchProgressNotification, "Error was thrown by the component: " + errorComponentName + ", code: " + errorCode);
                    // NotifyLaunchError's mapper lookup uses these values;
                    // ProcessShieldErrorMessage replaces them only for the length of its own
                    // lookup.
                    item.ErrorComponent = errorComponentName;
                    item.ComponentErrorCode = errorCode;
                }
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(CdfTrace.Category.Error, "SetErrorComponentNameAndErrorCodeForTheError: " + transactionID + " threw error " + ex.Message);
                SentryCrashReportingHelper.SentryCrashReporting.CaptureExceptionWithScope(ex, ex.ToString());
            }
        }

        /// <summary>
        /// Method to trigger Fix Issue on LPN
        /// Method is triggered when the fix button is clicked.
        /// </summary>
        public void NotifyFixIssue(string transactionID, string resourceName, LaunchErrorRemedyHandler.RemedyType remedyType)
        {
            // Unknown IDs are ignored. Otherwise the toast is set back in progress and marked
            // clicked before ShouldEnableFixButton runs, so the button comes out disabled.
            var item = ProgressNotifications.FirstOrDefault(x => x.TransactionID == transactionID);
            if (item != null)
            {
                Utility.SendEventToGA(Analytics.CtxAnalyticsConst.ACTION_INSPECT_CONNECTION_FIX_CLICK, item);
                item.LaunchStatus = LaunchStatusOptions.InProgress;
                item.IsFixButtonClicked = true;
                ShouldEnableFixButton(transactionID, "true");
                // Goes through UpdateProgress, which also restarts the inactivity timer and sets
                // progress 10.
                UpdateProgress(transactionID, ProgressNotificationResource.PrepareFix, ProgressNotificationResource.PrepareFix, 10);

                // One second later the error toast collapses and the apply-fix message replaces
                // the prepare message; the timer stops after one tick.
                DispatcherTimer timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(1);

                timer.Tick += (s, e) =>
                {
                    item.CollapseErrorToast();
                    UpdateProgress(transactionID, ProgressNotificationResource.ApplyFix, ProgressNotificationResource.ApplyFix, 10);
                    timer.Stop();
                };
                timer.Start();
                item.eDetails.FixButtonOpacity = 1.0;

                // The callback receives JSON such as {"fixAction":"X","resourceName":"Y"}, where
                // fixAction is the enum name. It is sent right away, before the one-second timer
                // fires.
                string fixDetails = JsonSerializer.Serialize(new { fixAction = remedyType.ToString(), resourceName = resourceName });
                callbackHandler?.InvokeFixButtonClick(transactionID, fixDetails);
            }
        }

        #endregion
    }
}
