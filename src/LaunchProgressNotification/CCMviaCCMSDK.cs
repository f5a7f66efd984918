/*
 * Finds the native CCM SDK folder through the registry, makes it loadable, initializes the SDK and
 * subscribes two native callbacks. Session-sharing events set a flag and pass their transaction ID
 * to CCM.SharedSessionHandler. Session-state events are handled by ID: log-server data is read
 * from native memory and sent to the AO listener pipe, telemetry info is read and uploaded when a
 * feature flag allows it, and a reconnect start launches SelfService.exe with a JSON payload. The
 * subscription flag is static and is shared by all instances in the process. The finalizer
 * uninitializes the SDK.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Obrotro.FeatureFlagsWrapper;

namespace LaunchProgressNotification
{
    public class CCMviaCCMSDK
    {
        private bool sessionSharingEventReceived = false;
        public bool SessionSharingEventReceived
        {
            get { return sessionSharingEventReceived; }
            set { sessionSharingEventReceived = value; }
        }
        /// <summary>
        /// Static: after one instance subscribes, CCMInitialize on any later instance skips
        /// subscribing and leaves that instance's delegate fields null.
        /// </summary>
        private static bool eventSubscribed = false;
        /// <summary>
        /// Kept in fields so the delegates handed to native code stay reachable as long as this
        /// object is.
        /// </summary>
        private CCMSessionSharingEventCallbackFP sessionSharingEventCallBack;
        private CCMSessionStateEventCallbackFP sessionStateEventCallback;
        /// <summary>
        /// Created for each instance with a fixed pipe name, and used only by the log-server-data
        /// event.
        /// </summary>
        private readonly Shared.AotListenerServiceCommunicator aotListenerServiceCommunicator =
            new Shared.AotListenerServiceCommunicator("ReceiverToAotNamedPipe6DF6E7B7-5B10-417F-ADF4-D05305A1692A");
        private readonly TelemetryImmediateUploader telemetryUploader = new TelemetryImmediateUploader();

        /// <summary>
        /// Holds -1 until Initialize runs, then the raw SDK or fallback code. ccmUnInitializeResult
        /// is set only by the finalizer.
        /// </summary>
        public int ccmInitializeResult = -1;
        public int ccmUnInitializeResult = -1;

        public CCMviaCCMSDK(string connectionName)
        {
            // The result is only traced. Callers that need the SDK code read ccmInitializeResult.
            int initializeResult = CCMInitialize(connectionName, true);
            Tracer.WriteLine(CdfTrace.Category.Core, $"CCM Initialize call returned with result = {initializeResult}");
        }

        public int CCMInitialize(string connectionName, bool waitForEvents)
        {

            // Initialize the CCM SDK
            ccmInitializeResult = Initialize(connectionName);
            // Both 0 and 65522 count as a usable SDK. Any other value stops here, including the
            // 0xFFFF and 0xFFF3 fallbacks from Initialize.
            if (ccmInitializeResult != 0 && ccmInitializeResult != 65522)
            {
                Tracer.WriteLine(CdfTrace.Category.Core, "CCM Initialize failed and returned without subscription of events");
                return ccmInitializeResult;
            }

            // Subscribe to CCM events only if ccm sdk s successfully initialized
            if (waitForEvents && !eventSubscribed)
            {
                Tracer.WriteLine(CdfTrace.Category.Core, "CCM was initialized and now shared session and session state events will be subscribed");

                // Set up callback for shared session events and subscribe
                sessionSharingEventCallBack = OnSessionSharingEvent;
                IntPtr sessionSharingEventCallBackSender = IntPtr.Zero;
                this.CCMSubscribeSessionSharingEvents(sessionSharingEventCallBack, sessionSharingEventCallBackSender);
                // GC.KeepAlive only guarantees reachability up to this point. The field assignment
                // above is what keeps the delegate alive afterwards.
                GC.KeepAlive(sessionSharingEventCallBack);

                // Set up callback for session state events and subscribe
                sessionStateEventCallback = OnSessionStateEvent;
                IntPtr sessionStateEventCallBackSender = IntPtr.Zero;
                // The subscribe wrappers only trace the native result, so the flag below is set
                // even if a subscription call reported failure.
                this.CCMSubscribeSessionStateEvents(sessionStateEventCallback, sessionStateEventCallBackSender);
                GC.KeepAlive(sessionStateEventCallback);

                // Update event subscription flag
                eventSubscribed = true;
            }

            Tracer.WriteLine(CdfTrace.Category.Core, "CCM Initialize returned with success");
            // Success returns 0x10004, not the SDK code. A call made after events are already
            // subscribed also ends here.
            return 0x10004;
        }

        // Destructor to ensure uninitialization
        ~CCMviaCCMSDK()
        {
            // Runs on the finalizer thread at a time the GC chooses. It calls Uninitialize
            // whatever the earlier initialize result was.
            Tracer.WriteLine(CdfTrace.Category.Core, "CCM uninitialized called by destructor");
            ccmUnInitializeResult = this.Uninitialize();
        }

        /// <summary>
        /// Tries HKLM first and falls back to HKCU only when HKLM gives no usable folder. The
        /// ccmsdk.dll name is appended to the stored folder with no separator, so the value must
        /// already end with one. An exception returns whatever path was found before it, possibly
        /// empty.
        /// </summary>
        private string GetCCMSDKLocation()
        {
            Microsoft.Win32.RegistryKey key = null;
            string strInstallPath = string.Empty;
            Func<Microsoft.Win32.RegistryKey, string> getPath = (key) =>
            {
                if (key != null)
                {
                    var installFolder = key.GetValue("InstallFolder");
                    Tracer.WriteLine(CdfTrace.Category.Core, $"Install Folder Registry Key: {key}, InstallFolder: {installFolder}");
                    if (installFolder != null && File.Exists(installFolder.ToString() + "ccmsdk.dll"))
                    {
                        return installFolder.ToString();
                    }
                }

                return string.Empty;
            };

            try
            {
                // OpenSubKey returns null for a missing key, and getPath turns that into an empty
                // string.
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\Install\ICA Client");
                strInstallPath = getPath(key);
                key?.Dispose();
                // If HKLM typical will be 32-bit path. To switch to the 64-bit CCM SDK try the HKCU
                if (string.IsNullOrEmpty(strInstallPath))
                {
                    key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Install\ICA Client");
                    strInstallPath = getPath(key);
                    key?.Dispose();
                }

            }
            catch (Exception ex)
            {

                Tracer.WriteLine(CdfTrace.Category.ErrorReportable, $"Install Folder Registry open failed. {ex}");
            }

            return strInstallPath;
        }

        /// <summary>
        /// Returns the native CCMInitialize result, 0xFFF3 if that call throws, or 0xFFFF when no
        /// SDK folder is found or PATH could not be updated. SetDllDirectory and the PATH change
        /// both affect the whole process.
        /// </summary>
        public int Initialize(string connectionName)
        {
            string ccmsdkPath = GetCCMSDKLocation();
            if (!string.IsNullOrEmpty(ccmsdkPath))
            {
                UnsafeNativeMethods.SetDllDirectory(ccmsdkPath);
                string pathEnvVariable = System.Environment.GetEnvironmentVariable("path");
                // A case-insensitive substring test. For example, a PATH entry "c:\sdk\old"
                // already counts as containing "C:\SDK\", so nothing is appended.
                bool pathProper = pathEnvVariable.ToLowerInvariant().Contains(ccmsdkPath.ToLowerInvariant());
                if (!pathProper)
                {
                    pathEnvVariable = pathEnvVariable + ";" + ccmsdkPath;
                    try
                    {
                        // Changes only this process's environment, which is what the native loader
                        // searches when it resolves dependencies.
                        System.Environment.SetEnvironmentVariable("path", pathEnvVariable);
                        pathProper = true;
                    }
                    catch
                    {
                        pathProper = false;
                        Tracer.WriteLine(CdfTrace.Category.Core, "Set CCM path environment failed");
                    }
                }
                // Call CCM initialize only if the path is proper for ccm sdk
                if (pathProper)
                {
                    try
                    {
                        return UnsafeNativeMethods.CCMInitialize(connectionName);
                    }
                    catch (Exception ex)
                    {
                        // Capture the exception
                        Tracer.WriteLine(CdfTrace.Category.ErrorReportable, "CCM Initialize failed: " + ex.Message);
                        return 0xFFF3; // Return the error code
                    }
                }
            }
            Tracer.WriteLine(CdfTrace.Category.ErrorReportable, "CCM SDK not found");
            // Reached both when the folder is missing and when updating PATH failed.
            return 0xFFFF;
        }

        public int Uninitialize()
        {
            try
            {
                // Returns the native result, or 0xFFFF if the call throws.
                return UnsafeNativeMethods.CCMUninitialize();
            }
            catch (System.Exception ex)
            {
                Tracer.WriteLine(CdfTrace.Category.ErrorReportable, "couldn't uninitialize ccm sdk properly: " + ex.Message);
                return 0xFFFF;
            }
        }

        /// <summary>
        /// Called from native code through the subscribed delegate. The session IDs and eventID are
        /// only traced.
        /// </summary>
        public void OnSessionSharingEvent(IntPtr ccmSessionSharingEventContext, string transactionId, int ccmSessionID1, int ccmSessionID2, int eventID)
        {
            Tracer.WriteLine(CdfTrace.Category.Core, $"OnSessionSharingEvent transactionId:{transactionId}, ccmSessionID1:{ccmSessionID1}, ccmSessionID2:{ccmSessionID2}");
            SessionSharingEventReceived = true;
            CCM.SharedSessionHandler(transactionId);
            GC.KeepAlive(ccmSessionSharingEventContext);
        }

        /// <summary>
        /// A null native pointer becomes an empty string, so consumers never get null. Non-null
        /// pointers are read as null-terminated wide strings.
        /// </summary>
        private static string PtrToStringOrEmpty(IntPtr ptr) =>
            ptr == IntPtr.Zero ? string.Empty : Marshal.PtrToStringUni(ptr);

        public void OnSessionStateEvent(IntPtr ccmSessionStateEventContext, int ccmSessionID, int eventID)
        {
            // IDs with no matching case fall through to default and are traced as errors.
            var eventType = (CCMSessionStateEventID)eventID;
            switch (eventType)
            {
                case CCMSessionStateEventID.CCMSessionStateEvent_AOLogServerDataReady:
                    {
                        Tracer.WriteLine(CdfTrace.Category.Core, $"CCMSessionStateEvent_AOLogServerDataReady ccmSessionID:{ccmSessionID}");

                        // On success the SDK fills logServerDataPtr with a pointer to a native
                        // CCM_AOLogServerData.
                        int aoResult = UnsafeNativeMethods.CCMGetAOLogServerData(ccmSessionID, out IntPtr logServerDataPtr);
                        if (aoResult == 0)
                        {
                            try
                            {

                                // PtrToStructure copies the native struct into a managed value.
                                // Its string members are still pointers, read below.
                                CCM_AOLogServerData logServerData = Marshal.PtrToStructure<CCM_AOLogServerData>(logServerDataPtr);
                                string logServerURL = PtrToStringOrEmpty(logServerData.AOLogServerUrl);
                                string logServerTicket = PtrToStringOrEmpty(logServerData.AOLogServerStaTicket);
                                string gatewayURL = PtrToStringOrEmpty(logServerData.AOLogServerGatewayUrl);
                                // The ticket is passed on but left out of the trace.
                                Tracer.WriteLine(CdfTrace.Category.Core, $"AO Log Server Data for session {ccmSessionID}: " +
                                    $"LogServerURL={logServerURL}, " +
                                    $"GatewayURL={gatewayURL}"
                                );

                                // Notify the AO listener service with the log server info. If there is no AO listener service running for this session, this will quietly fail, giving us the ability to optionally pass data to a service if one is running.
                                aotListenerServiceCommunicator.SendLogServerInfo(logServerURL, logServerTicket, gatewayURL);
                            }
                            catch (System.Exception ex)
                            {
                                // Marshaling and sending errors are caught here, so the callback
                                // always returns normally to native code.
                                Tracer.WriteLine(CdfTrace.Category.ErrorReportable, $"Failed to get AO Log Server Data for session {ccmSessionID}: {ex.Message}");
                            }
                        }
                        else
                        {
                            Tracer.WriteLine(CdfTrace.Category.ErrorReportable, $"Failed to get AO Log Server Data for session {ccmSessionID}, result: {aoResult}");
                        }

                        break;
                    }
                case CCMSessionStateEventID.CCMSessionStateEvent_TelemetryInfoReady:
                    {
                        Tracer.WriteLine(CdfTrace.Category.Core, $"[LAS_TELE] CCMSessionStateEvent_TelemetryInfoReady ccmSessionID:{ccmSessionID}");
                       
                        bool isFFEnabled = false;
                        // Only the method's return value decides. When it is false, the event is
                        // skipped before any native call.
                        if (!FeatureFlagHelper.isFeatureEnabled("rfwin41667lastelemetryenabled",ref isFFEnabled))
                        {
                            Tracer.WriteLine(CdfTrace.Category.Core, "[LAS_TELE] LAS telemetry disabled via feature flag; skipping hybrid-launch upload.");
                            break;
                        }
                        int tlmResult = UnsafeNativeMethods.CCMGetTelemetryInfo(ccmSessionID, out IntPtr telemetryDataPtr);
                        if (tlmResult == 0)
                        {
                            try
                            {
                                CCM_TelemetryInfo telemetryData = Marshal.PtrToStructure<CCM_TelemetryInfo>(telemetryDataPtr);
                                string storeFrontUrl = PtrToStringOrEmpty(telemetryData.TelemetryStoreFrontUrl);
                                string storeFrontTicket = PtrToStringOrEmpty(telemetryData.TelemetryStoreFrontTicket);
                                string staTicket = PtrToStringOrEmpty(telemetryData.TelemetryStaTicket);
                                string gatewayUrl = PtrToStringOrEmpty(telemetryData.TelemetryGatewayURL);

                                // Both tickets are passed to the uploader but left out of the
                                // trace.
                                Tracer.WriteLine(CdfTrace.Category.Core, $"[LAS_TELE] Telemetry Info for session {ccmSessionID}: " +
                                    $"StoreFrontURL={storeFrontUrl}, " +
                                    $"GatewayURL={gatewayUrl}"
                                );

                                telemetryUploader.UploadImmediate(storeFrontUrl, storeFrontTicket, staTicket, gatewayUrl);
                            }
                            catch (System.Exception ex)
                            {
                                Tracer.WriteLine(CdfTrace.Category.ErrorReportable, $"[LAS_TELE] Failed to get Telemetry Info for session {ccmSessionID}: {ex.Message}");
                            }
                        }
                        else
                        {
                            Tracer.WriteLine(CdfTrace.Category.ErrorReportable, $"[LAS_TELE] Failed to get Telemetry Info for session {ccmSessionID}, result: {tlmResult}");
                        }

                        break;
                    }
                case CCMSessionStateEventID.CCMSessionStateEvent_BeginSessionReconnect:
                    {
                        Tracer.WriteLine(CdfTrace.Category.Core, $"CCMSessionStateEvent_BeginSessionReconnect ccmSessionID:{ccmSessionID}");

                        var reconnectData = new Shared.AcrSrReconnectIpcMessage
                        {
                            SessionId = ccmSessionID,
                            // Only return session information for now. Here we may need to load additional data like the resource ID.
                            ResourceId = string.Empty,
                            StoreUrl = string.Empty,
                            GatewayUrl = string.Empty
                        };
                        // The payload is the JSON form of the message, carrying the session ID and
                        // three empty strings.
                        string payload = Newtonsoft.Json.JsonConvert.SerializeObject(reconnectData);

                        var cwaHelper = new UtilityDotNet.CWAHelper();
                        // The install path is joined to the relative exe path with no separator
                        // added.
                        string selfServiceExe = cwaHelper.GetClientInstallPath() + @"SelfServicePlugin\SelfService.exe";

                        if (File.Exists(selfServiceExe))
                        {
                            var startInfo = new ProcessStartInfo(selfServiceExe)
                            {
                                UseShellExecute = false
                            };
                            // ArgumentList quotes each entry, so the JSON payload reaches
                            // SelfService.exe as one argument even with spaces or quotes in it.
                            // The started process is not awaited; only its handle is released.
                            startInfo.ArgumentList.Add("-acrsrreconnect");
                            startInfo.ArgumentList.Add(payload);
                            Process.Start(startInfo)?.Dispose();
                        }
                        else
                        {
                            Tracer.WriteLine(CdfTrace.Category.ErrorReportable, "SelfService.exe not found at path: " + selfServiceExe);
                        }

                        break;
                    }
                default:
                    // Unknown event IDs are only traced.
                    Tracer.WriteLine(CdfTrace.Category.ErrorReportable, $"default Event received: {eventID}");
                    break;
            }

            GC.KeepAlive(ccmSessionStateEventContext);
        }

        /// <summary>
        /// Passes the delegate and context to native code. The result is traced but not returned,
        /// so CCMInitialize cannot act on a failure.
        /// </summary>
        public void CCMSubscribeSessionSharingEvents(Delegate onSessionSharingEventsCallBackFC, IntPtr pContext)
        {
            var res = UnsafeNativeMethods.CCMSubscribeSessionSharingEvents(onSessionSharingEventsCallBackFC, pContext);
            Tracer.WriteLine(CdfTrace.Category.Core, "CCMSubscribeSessionSharingEvents result = " + res.ToString());
        }

        public void CCMSubscribeSessionStateEvents(Delegate onSessionStateEventsCallBackFC, IntPtr pContext)
        {
            var res = UnsafeNativeMethods.CCMSubscribeSessionStateEvents(onSessionStateEventsCallBackFC, pContext);
            Tracer.WriteLine(CdfTrace.Category.Core, "CCMSubscribeSessionStateEvents result = " + res.ToString());
        }
    }
}
