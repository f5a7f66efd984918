/*
 * Loads a native feature-flag library into the process and exposes its exported functions as
 * static C# methods. The static constructor calls Init once, before any member is used. Init tries
 * several places in turn to find the library, then looks up one export per
 * FeatureFlagHelperMethods member by its exact name and caches the pointers in _functions. Each
 * public wrapper follows the same path: check _isInitialized, fetch the cached pointer, convert it
 * to a delegate whose signature matches the export, and call it. When any step fails, the wrapper
 * logs through Trace and returns its own fixed fallback value, so callers never see a missing
 * library or a missing export as an exception.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Obrotro.FeatureFlagsWrapper
{
    /// <summary>
    /// All state is static and filled once by the static constructor; the wrappers only read
    /// _isInitialized and _functions after that, so no member here needs a call order from the
    /// caller.
    /// </summary>
    internal static class FeatureFlagHelper
    {
        #region Constants
        public const string CWARegistryLocation = @"Software\Obrotro\Install\ICA Client";
        public const string CWALaunchLocation = "InstallFolder";
        public const string Receiver = "Receiver";
        public const string FeatureFlagHelperDLL = "FeatureFlagHelper.dll";

        /// <summary>
        /// Registry subkey read by GetModulePath; the module file name is appended as the last key
        /// segment, so the key path changes if FeatureFlagHelperDLL is renamed.
        /// </summary>
        public const string FeatureFlagHelperPath = @"Software\Obrotro\Receiver\Modules\" + FeatureFlagHelperDLL;
        #endregion

        #region Module Loading and Function Pointers
        /// <summary>
        /// Handle returned by LoadLibrary for whichever candidate path loaded first; IntPtr.Zero
        /// means every attempt so far has failed, and Init uses that to decide whether to try the
        /// next location.
        /// </summary>
        private static IntPtr _moduleHandle;
        /// <summary>
        /// Set only after the library loaded and the export scan finished; every wrapper checks it
        /// first and returns its fallback while it is false.
        /// </summary>
        private static bool _isInitialized = false;
        /// <summary>
        /// Maps each enum member to its resolved export address; a member whose export was not
        /// found has no entry, which is how the wrappers tell "export missing" apart from "library
        /// missing".
        /// </summary>
        private static readonly Dictionary<FeatureFlagHelperMethods, IntPtr> _functions = new Dictionary<FeatureFlagHelperMethods, IntPtr>();

        /// <summary>
        /// The DefaultDllImportSearchPaths attribute limits where kernel32 itself is resolved from
        /// to System32; it has no effect on the paths later passed into LoadLibrary.
        /// </summary>
        [DllImport("kernel32", SetLastError = true), DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string lpFileName);

        /// <summary>
        /// ExactSpelling with Ansi binds to the ANSI export of GetProcAddress, which is what it
        /// expects, since Windows export names are narrow strings; the lookup is case-sensitive, so
        /// enum member names must match the export names exactly.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true), DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);
        #endregion
        /// <summary>
        /// The runtime runs a static constructor once per application domain, before the first
        /// access to any member, so the load and export scan finish before any wrapper can read
        /// _functions.
        /// </summary>
        static FeatureFlagHelper()
        {
            _moduleHandle = IntPtr.Zero;
            // The returned bool is ignored here; a failed load only shows up later as
            // _isInitialized staying false.
            Init();
        }

        /// <summary>
        /// Reads the library path from the registry value named by modulePath, for example "X64" on
        /// a 64-bit process, and returns an empty string if the key, the value or the read is
        /// missing or fails.
        /// </summary>
        static string GetModulePath(string modulePath)
        {
            string strReturnValue = string.Empty;
            string strModulePath = string.Empty;
            RegistryKey keyFeatureHelper = null;
            try
            {
                //HKLM first and then HKCU
                keyFeatureHelper = Registry.LocalMachine.OpenSubKey(FeatureFlagHelperPath) ??
                                   Registry.CurrentUser.OpenSubKey(FeatureFlagHelperPath);

                // If the key is null, or the value is absent, GetValue's default or the final ??
                // fallback produces an empty string, so the method never returns null.
                strModulePath = keyFeatureHelper?.GetValue(modulePath, strReturnValue)?.ToString() ?? strReturnValue;

                // An empty result is only logged here; Init checks for it again and skips
                // LoadLibrary when it finds one.
                if (string.IsNullOrEmpty(strModulePath))
                {
                    Trace.WriteLine("ERROR: Couldn't read FeatureFlagHelper dll registry path");
                }
            }
            catch
            {
                // Any registry exception, such as a denied read, is turned into the same
                // empty-string result as a missing value.
                strModulePath = strReturnValue;
                Trace.WriteLine("ERROR: Couldn't read FeatureFlagHelper dll registry path due to exception");
            }
            finally
            {
                // The key is closed on both the success path and the exception path; it is null
                // when neither hive had the subkey.
                keyFeatureHelper?.Close();
            }

            return strModulePath;
        }

        /// <summary>
        /// Gives the registry value name for the architecture of the running process rather than of
        /// the OS, so a 32-bit process on a 64-bit machine reads "X86"; any architecture not
        /// listed, such as 32-bit Arm, also falls to "X86".
        /// </summary>
        static string GetModulePathName()
        {
            // Based on clientsdk.cpp
            return RuntimeInformation.ProcessArchitecture switch
            {
                Architecture.X64 => "X64",
                Architecture.Arm64 => "ARM64",
                _ => "X86"
            };
        }

        /// <summary>
        /// Tries up to three sources in order (explicit folder, executable folder, registry path),
        /// stopping at the first LoadLibrary that returns a non-zero handle, then resolves exports.
        /// Returns true if the library is loaded and scanned, false if nothing loaded or an
        /// exception occurred.
        /// </summary>
        static bool Init(string path = "")
        {
            try
            {
                // Makes repeat calls cheap and prevents a second scan from overwriting the cached
                // pointers once loading has succeeded.
                if (_isInitialized)
                {
                    return true;
                }

                // Used for AM, UWP and Test automation
                if (!string.IsNullOrEmpty(path))
                {
                    // The static constructor passes no path, so on that call this branch is
                    // skipped and loading starts with the executable's folder.
                    _moduleHandle = LoadLibrary(Path.Combine(path, FeatureFlagHelperDLL));
                }

                // Used for SF, CEB and Toolwindow
                if (_moduleHandle == IntPtr.Zero)
                {
                    // Try loading "FeatureFlagHelper.dll" from the current executable's folder
                    using (Process proc = Process.GetCurrentProcess())
                    {
                        // MainModule can be null, and reading it can throw for some processes; in
                        // that case the outer catch logs the error and Init returns false without
                        // trying the registry.
                        string filePath = proc.MainModule?.FileName ?? string.Empty;

                        if (!string.IsNullOrEmpty(filePath))
                        {
                            // Reduces the full executable path to its directory, for example
                            // C:\App\Client.exe becomes C:\App, before the library name is
                            // appended.
                            filePath = Path.GetDirectoryName(filePath) ?? string.Empty;
                        }

                        if (!string.IsNullOrEmpty(filePath))
                        {
                            // The combined path is absolute, so LoadLibrary loads that exact file
                            // instead of searching the DLL search path.
                            filePath = Path.Combine(filePath, FeatureFlagHelperDLL);
                            _moduleHandle = LoadLibrary(filePath);
                        }
                    }
                }

                // Used for Toolwindow
                if (_moduleHandle == IntPtr.Zero)
                {
                    // Fall back to registry (or default) if needed
                    string modulePath = GetModulePath(GetModulePathName());

                    // An empty path means the registry gave nothing for this architecture, so
                    // LoadLibrary is not called with an empty name.
                    if (!string.IsNullOrEmpty(modulePath))
                    {
                        _moduleHandle = LoadLibrary(modulePath);
                    }
                }
                // All three sources failed, so _isInitialized stays false and every wrapper will
                // return its fallback value.
                if (_moduleHandle == IntPtr.Zero)
                {
                    Trace.WriteLine("ERROR: FeatureFlagHelper.dll could not be loaded.");
                    return false;
                }
                
                // Get the function handlers
                if (_moduleHandle != IntPtr.Zero)
                {
                    // Enum.GetValues walks every member of FeatureFlagHelperMethods, so adding a
                    // wrapper requires adding its export name to the enum, or the wrapper will
                    // always fall back.
                    var methods = Enum.GetValues(typeof(FeatureFlagHelperMethods)).Cast<FeatureFlagHelperMethods>();
                    foreach (var method in methods)
                    {
                        // method.ToString() gives the member's name, which is used as the export
                        // name; renaming an enum member therefore breaks the lookup for that
                        // export.
                        IntPtr functionPtr = GetProcAddress(_moduleHandle, method.ToString());
                        // A missing export does not fail the load: the member simply gets no
                        // dictionary entry, and only its wrapper returns the fallback while the
                        // others keep working.
                        if (functionPtr == IntPtr.Zero)
                        {
                            Trace.WriteLine($"ERROR: Function {method} not found in {FeatureFlagHelperDLL}.");
                            continue;
                        }

                        // Assignment by indexer rather than Add, so a repeated scan could never
                        // throw on a duplicate key.
                        _functions[method] = functionPtr;
                    }

                    // Set to true even when some exports were missing; per-export availability is
                    // tracked only by the dictionary entries.
                    _isInitialized = true;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception during loading or scanning leaves _isInitialized false, and Init
                // returns false below.
                Trace.WriteLine("ERROR: Exception occurred while loading feature flag handlers: " + ex.Message);
            }

            return false;
        }

        #region Enums And Delegate for Function Pointers
        /// <summary>
        /// Status value written by the native side; FLAG_FOUND is 0 and FLAG_NOTFOUND therefore
        /// takes 1, so the C# values must match the native enum's numbering.
        /// </summary>
        enum FEATURE_FLAG_STATUS
        {
            FLAG_FOUND = 0,
            FLAG_NOTFOUND
        };
        
        /// <summary>
        /// Each member name doubles as the native export name searched for by Init, so spelling and
        /// case here must match the library's exports exactly.
        /// </summary>
        enum FeatureFlagHelperMethods
        {
            isAuthmanLiteEnabled,
            isLongLivedTokenEnabled,
            isConnectionLeaseEnabled,
            isIcaFileInMemoryEnabled,
            isSendNetworkInfoToCASEnabled,
            isDevicePostureEnabled,
            isSeamlessZtnaSsoEnabled,
            isCwaToSraIpcEnabled,
            isCwaToSraCloudStoreEnabled,
            isCommonGacsLibraryFlowEnabled,
            isHTTPRedirectionEnabled,
            isUserAgentControllerEnabled,
            isTokenStoringEnabled,
            isConfigAccountFromSelfServiceEnabled,
            isSoftwareRenderingEnabledforSelfService,
            isAnalyticsBufferingEnabled,
            isAccountMigrationEnabled,
            isEdgeWebviewEnabled,
            isOverLayGreyScreenRemovalEnabled,
            isJumpListSupportEnabled,
            isStartMenuActionsSupportEnabled,
            isReconnectionPromptEnabled,
            isNewLaunchExpEnabled,
            isPerformanceInstrumentationEnabled,
            isAppProtectionAntiDllInjectionEnabled,
            isAppProtectionHealthCheckerEnabled,
            isAppProtectionEventsToDirectorEnabled,
            isQuickDesktopLaunchEnabled,
            isLaunchCEBFromWSUIEnabled,
            isDesktopViewerPowerSavingEnabled,
            isNewLaunchExperienceForSFEnabled,
            isCompressedGroupsEnabled,
            isDesktopShortcutsViaWSUIEnabled,
            isQuickDesktopLaunchForSFEnabled,
            isUnifiedAuthenticationEnabled,
            isAADSSOEnabled,
            isAuthenticatedGACSSupportEnabled,
            isAuthenticatedGACSSupportForOnPremPostAuthEnabled,
            isSelfServicePerfImprovementEnabled,
            isBrowserModeForCloudEnabled,
            isOnPremFTUPerfImprovementEnabled,
            isStaLeaseFallbackEnabled,
            isLocalAppProtectionEnabled,
            isChromiumTabStyleEnabled,
            isGoNativeForCloudEnabled,
            isResumableDownloadEnabled,
            isMultiStoreGACSSupportEnabled,
            isSingleStoreHybridGACSSupportEnabled,
            isGacsHybridForBeEnabled,
            isBatchingFilesForShieldEnabled,
            isVisuallyReadyNotificationsEnabled,
            isSimplifyBeaconLogicEnabled,
            isWorkspaceRestarterEnabled,
            isConnectionStrengthIndicatorEnabled,
            isOfflineAvailabilityIndicatorEnabled,
            isSentryForLaunchFailureEnabled,
            isSentryForAmEnabled,
            isScheduledAutoUpdateEnabled,
            isDiagnosticToolAsAdminEnabled,
            isDSAuthResiliencyEnabled,
            isGatewayDNSCachingEnabled,
            isActiveUserUpdateFeatureEnabled,
            isSentryForKernelCrashEnabled,
            isSentryForClientEnabled,
            isUdtRetryThreadEnabled,
            isAudioPLCEnabled,
            isResetSSLContextOnLogonEnabled,
            isPrinterMonitoringForClientEnabled,
            isInSessionReconnectEnabled,
            isPopSurveyEnabled,
            isWebLogOffSupportEnabled,
            isUsbRestartDeviceV2Enabled,
            isNewEndPointSettingsUIEnabled,
            isNewInSessionSettingsUIEnabled,
            isNewSettingsUIEnabled,
            isHdxDirectIntelligentRoutingEnabled,
            isVdgusbnV2Enabled,
            isFeatureEnabled,
            isSentryCrashReportingEnabled,
            getFeatureFlagStringValue,
            getFeatureFlagDwordValue,
            GetUpdaterChannelingConfig,
            isSilentAutoUpdateEnabled,
            getPluginsFeatureFlagStatusForCsharp,
            GetSelectedUpdaterChannelFromLD,
            useCEBFeatureFlags,
            isAutoUpdateV2Enabled,
            isAotLogCollectionEnabled,
            IsFeatureFlagEnabled,
            GetFeatureFlagDword,
            GetFeatureFlagString,
        };
        #endregion
        /// <summary>
        /// Signature shared by every parameterless export that returns a bool; the bool return uses
        /// default delegate marshaling as a 4-byte Win32 BOOL.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate bool StandardDelegate();
        /// <summary>
        /// Shared path for the parameterless boolean wrappers below; defaultValue is returned when
        /// the library is not loaded, the export is missing, delegate creation fails or the native
        /// call throws.
        /// </summary>
        static bool StandardCallHelper(FeatureFlagHelperMethods method, bool defaultValue = false)
        {
            try
            {
                // This case covers the library not loading at all; every flag then reports its own
                // fallback rather than a uniform false.
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return defaultValue;
                }

                // The library loaded but lacks this export, so Init stored no pointer for it.
                if (!_functions.TryGetValue(method, out IntPtr functionPtr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return defaultValue;
                }

                // The delegate is created on each call rather than cached; calling a pointer
                // through a delegate whose signature does not match the export leads to undefined
                // behaviour, so StandardDelegate must match every export routed through here.
                var function = Marshal.GetDelegateForFunctionPointer<StandardDelegate>(functionPtr);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return defaultValue;
                }

                // The native result is returned as is; defaultValue is only used when the call
                // cannot be made.
                return function();
            }
            catch (Exception ex)
            {
                // Exceptions raised while converting or invoking are logged with full detail, and
                // control falls through to the fallback return.
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return defaultValue;
        }

        //////////////////////// No parameter functions and return type bool//////////////////////////////////////
        //FF_AUTHMANLITE
        public static bool isAuthmanLiteEnabled()
        {
            // Fallback is true, so this feature stays on when the library or export is
            // unavailable; wrappers passing false turn their feature off in the same situation.
            return StandardCallHelper(FeatureFlagHelperMethods.isAuthmanLiteEnabled, defaultValue: true);
        }

        //FF_LONG_LIVED_TOKEN
        public static bool isLongLivedTokenEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isLongLivedTokenEnabled, defaultValue: true);
        }

        //FF_CONNECTION_LEASE
        public static bool isConnectionLeaseEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isConnectionLeaseEnabled, defaultValue: true);
        }

        //FF_ICA_FILE_IN_MEMORY
        public static bool isIcaFileInMemoryEnabled()
        {
            // Fallback false: with no library loaded, this wrapper reports the feature as off.
            return StandardCallHelper(FeatureFlagHelperMethods.isIcaFileInMemoryEnabled, false);
        }

        //FF_CAS_SEND_NETWORK_INFORMATION
        public static bool isSendNetworkInfoToCASEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isSendNetworkInfoToCASEnabled, false);
        }

        //FF_DEVICE_POSTURE
        public static bool isDevicePostureEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isDevicePostureEnabled, false);
        }

        //FF_SEAMLESS_ZTNA_SSO
        public static bool isSeamlessZtnaSsoEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isSeamlessZtnaSsoEnabled, false);
        }

        //FF_CWA_TO_SRA_IPC
        public static bool isCwaToSraIpcEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isCwaToSraIpcEnabled, false);
        }

        //FF_CWA_TO_SRA_CLOUDSTORE
        public static bool isCwaToSraCloudStoreEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isCwaToSraCloudStoreEnabled, false);
        }

        //FF_COMMON_GACS_LIBRARY_FLOW
        public static bool isCommonGacsLibraryFlowEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isCommonGacsLibraryFlowEnabled, false);
        }

        //CWAC-7087
        public static bool isHTTPRedirectionEnabled()
        {
            // Fallback true, the same as the authentication-related flags above, so a missing
            // export leaves this behaviour on.
            return StandardCallHelper(FeatureFlagHelperMethods.isHTTPRedirectionEnabled, defaultValue: true);
        }

        //UserAgentController
        public static bool isUserAgentControllerEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isUserAgentControllerEnabled, defaultValue: true);
        }
        //FF_ TOKEN_STORING
        public static bool isTokenStoringEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isTokenStoringEnabled, defaultValue: true);
        }

        //FF_STORE_ACCOUNT_FROM_SELFSERVICE 
        public static bool isConfigAccountFromSelfServiceEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isConfigAccountFromSelfServiceEnabled, defaultValue: true);
        }

        //FF_LIMIT_UI_ANIMATIONS_IN_SESSION
        public static bool isSoftwareRenderingEnabledforSelfService()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isSoftwareRenderingEnabledforSelfService, false);
        }

        //FF_ANALYTICS_BUFFERING_LITE
        public static bool isAnalyticsBufferingEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isAnalyticsBufferingEnabled, defaultValue: true);
        }

        //FF_ACCOUNT_MIGRATION
        public static bool isAccountMigrationEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isAccountMigrationEnabled, false);
        }

        //FF_EDGE_WEBVIEW_HANDLER
        public static bool isEdgeWebviewEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isEdgeWebviewEnabled, defaultValue: true);
        }

        //FF_BUBBLETIP_ENHANCEMENT_FOR_IDLE_POLICY
        public static bool isOverLayGreyScreenRemovalEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isOverLayGreyScreenRemovalEnabled, defaultValue: true);
        }

        //FF_JUMPLIST_SUPPORT
        public static bool isJumpListSupportEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isJumpListSupportEnabled, false);
        }

        //FF_STARTMENU_ACTIONS_SUPPORT
        public static bool isStartMenuActionsSupportEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isStartMenuActionsSupportEnabled, false);
        }

        //FF_IN_SESSION_RECONNECTION_PROMPT
        public static bool isReconnectionPromptEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isReconnectionPromptEnabled, false);
        }

        //FF_NEW_LAUNCH_EXPERIENCE and if this feature flag is enabled then please enable the feature flag FF_NEW_LAUNCH_EXPERIENCE_FOR_SF to improve launch experience for self service
        public static bool isNewLaunchExpEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isNewLaunchExpEnabled, false);
        }

        //FF_READY_TO_CONNECT_INSTRUMENTATION
        public static bool isPerformanceInstrumentationEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isPerformanceInstrumentationEnabled, false);
        }

        //FF_APP_PROTECTION_ANTI_DLL_INJECTION
        public static bool isAppProtectionAntiDllInjectionEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isAppProtectionAntiDllInjectionEnabled, false);
        }

        //FF_APP_PROTECTION_HEALTHCHECKER
        public static bool isAppProtectionHealthCheckerEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isAppProtectionHealthCheckerEnabled, defaultValue: true);
        }

        //FF_APP_PROTECTION_EVENTS_TO_DIRECTOR
        public static bool isAppProtectionEventsToDirectorEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isAppProtectionEventsToDirectorEnabled, defaultValue: true);
        }

        //FF_QUICK_DESKTOP_LAUNCH
        public static bool isQuickDesktopLaunchEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isQuickDesktopLaunchEnabled, false);
        }

        //FF_LAUNCH_CEB_FROM_WS_UI
        public static bool isLaunchCEBFromWSUIEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isLaunchCEBFromWSUIEnabled, false);
        }

        //FF_DESKTOP_VIEWER_POWER_SAVING
        public static bool isDesktopViewerPowerSavingEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isDesktopViewerPowerSavingEnabled, false);
        }

        //FF_NEW_LAUNCH_EXPERIENCE_FOR_SF
        public static bool isNewLaunchExperienceForSFEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isNewLaunchExperienceForSFEnabled, false);
        }

        //FF_COMPRESSED_GROUP
        public static bool isCompressedGroupsEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isCompressedGroupsEnabled, false);
        }

        //FF_DESKTOP_SHORTCUTS_CEB
        public static bool isDesktopShortcutsViaWSUIEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isDesktopShortcutsViaWSUIEnabled, false);
        }

        //FF_QUICK_DESKTOP_LAUNCH_SF
        public static bool isQuickDesktopLaunchForSFEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isQuickDesktopLaunchForSFEnabled, false);
        }

        //FF_UNIFIED_AUTHENTICATION
        public static bool isUnifiedAuthenticationEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isUnifiedAuthenticationEnabled, false);
        }

        //FF_AAD
        public static bool isAADSSOEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isAADSSOEnabled, false);
        }

        //FF_AUTHENTICATED_GACS_SUPPORT
        public static bool isAuthenticatedGACSSupportEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isAuthenticatedGACSSupportEnabled, false);
        }

        //FF_AUTHENTICATED_GACS_SUPPORT_FOR_ONPREM_POSTAUTH
        public static bool isAuthenticatedGACSSupportForOnPremPostAuthEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isAuthenticatedGACSSupportForOnPremPostAuthEnabled, false);
        }

        //FF_SELF_SERVICE_PERF_IMPROVEMENT
        public static bool isSelfServicePerfImprovementEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isSelfServicePerfImprovementEnabled, false);
        }

        //FF_BROWSER_MODE
        public static bool isBrowserModeForCloudEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isBrowserModeForCloudEnabled, false);
        }

        //FF_ONPREM_FTU_PERF_IMPROVEMENT
        public static bool isOnPremFTUPerfImprovementEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isOnPremFTUPerfImprovementEnabled, false);
        }

        //FF_STA_LEASE_FALLBACK
        public static bool isStaLeaseFallbackEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isStaLeaseFallbackEnabled, false);
        }

        //FF_LOCAL_APP_PROTECTION
        public static bool isLocalAppProtectionEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isLocalAppProtectionEnabled, false);
        }

        //FF_CHROMIUM_TAB_STYLE
        public static bool isChromiumTabStyleEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isChromiumTabStyleEnabled, false);
        }
        //FF_GO_NATIVE_CLOUD
        public static bool isGoNativeForCloudEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isGoNativeForCloudEnabled, defaultValue: true);
        }

        //FF_RESUMABLE_DOWNLOADS
        public static bool isResumableDownloadEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isResumableDownloadEnabled, defaultValue: true);
        }

        //FF_MULTI_STORE_GACS_SUPPORT
        public static bool isMultiStoreGACSSupportEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isMultiStoreGACSSupportEnabled, false);
        }

        //FF_SINGLE_STORE_HYBRID_GACS_SUPPORT
        public static bool isSingleStoreHybridGACSSupportEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isSingleStoreHybridGACSSupportEnabled, false);
        }

        //FF_GACS_HYBRID_FOR_BE
        public static bool isGacsHybridForBeEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isGacsHybridForBeEnabled, false);
        }

        //FF_BATCHING_FILES_FOR_SHIELD
        public static bool isBatchingFilesForShieldEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isBatchingFilesForShieldEnabled, false);
        }

        //FF_VISUALLY_READY_NOTIFICATIONS
        public static bool isVisuallyReadyNotificationsEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isVisuallyReadyNotificationsEnabled, false);
        }

        //FF_SIMPLIFY_BEACON_LOGIC
        public static bool isSimplifyBeaconLogicEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isSimplifyBeaconLogicEnabled, false);
        }

        //FF_WORKSPACE_RESTARTER
        public static bool isWorkspaceRestarterEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isWorkspaceRestarterEnabled, defaultValue: true);
        }

        //FF_CONNECTION_STRENGTH_INDICATOR
        public static bool isConnectionStrengthIndicatorEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isConnectionStrengthIndicatorEnabled, defaultValue: true);
        }

        //FF_OFFLINE_AVAILABILITY_INDICATOR
        public static bool isOfflineAvailabilityIndicatorEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isOfflineAvailabilityIndicatorEnabled, defaultValue: true);
        }

        //FF_CRASH_REPORTING_FOR_LAUNCH_FAILURE
        public static bool isSentryForLaunchFailureEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isSentryForLaunchFailureEnabled, defaultValue: true);
        }

        //FF_SENTRY_FOR_AM
        public static bool isSentryForAmEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isSentryForAmEnabled, defaultValue: true);
        }

        //FF_SCHEDULED_AUTO_UPDATE
        public static bool isScheduledAutoUpdateEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isScheduledAutoUpdateEnabled, false);
        }

        //FF_DIAGNOSTIC_TOOL_AS_ADMIN
        public static bool isDiagnosticToolAsAdminEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isDiagnosticToolAsAdminEnabled, false);
        }

        //FF_DS_AUTH_RESILIENCY
        public static bool isDSAuthResiliencyEnabled()
        {
           return StandardCallHelper(FeatureFlagHelperMethods.isDSAuthResiliencyEnabled, false);
        }

        /// <summary>
        /// Fallback true; like every wrapper here, it returns the native value whenever the export
        /// resolves.
        /// </summary>
        public static bool isGatewayDNSCachingEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isGatewayDNSCachingEnabled, defaultValue: true);
        }

        //FF_IS_ACTIVE_USER_UPDATE_FEATURE_ENABLED
        public static bool isActiveUserUpdateFeatureEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isActiveUserUpdateFeatureEnabled, defaultValue: true);
        }

        //FF_SENTRY_FOR_KERNEL_CRASH : Captures kernel CRASH and send to sentry for analytics.
        public static bool isSentryForKernelCrashEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isSentryForKernelCrashEnabled, defaultValue: true);
        }

        //FF_SENTRY_FOR_CLIENT_SIDE_ISSUES  : Captures client side issues and sends to sentry for analytics.
        public static bool isSentryForClientEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isSentryForClientEnabled, defaultValue: true);
        }

        //FF_UDT_RETRY_THREAD
        public static bool isUdtRetryThreadEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isUdtRetryThreadEnabled, defaultValue: true);
        }

        //FF_AUDIO_PLC
        public static bool isAudioPLCEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isAudioPLCEnabled, defaultValue: true);
        }

        //FF_RESET_SSLCONTEXT_ON_LOGON
        public static bool isResetSSLContextOnLogonEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isResetSSLContextOnLogonEnabled, false);
        }

        //FF_PRINTER_INFORMATION_FORCLIENT
        public static bool isPrinterMonitoringForClientEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isPrinterMonitoringForClientEnabled, defaultValue: true);
        }
        
        //FF_ICA_IN_SESSION_RECONNECT
        public static bool isInSessionReconnectEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isInSessionReconnectEnabled, false);
        }

        //FF_POP_SURVEY
        public static bool isPopSurveyEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isPopSurveyEnabled, false);
        }

        //FF_WEBLOGOFFSUPPORT
        public static bool isWebLogOffSupportEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isWebLogOffSupportEnabled, defaultValue: true);
        }

        //FF_USBRESTARTDEVICEV2
        public static bool isUsbRestartDeviceV2Enabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isUsbRestartDeviceV2Enabled, false);
        }

        //FF_NEWENDPOINTSETTINGSUI
        public static bool isNewEndPointSettingsUIEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isNewEndPointSettingsUIEnabled, defaultValue: false);
        }

        /// <summary>
        /// Fallback false, as for the other settings-UI flags next to it.
        /// </summary>
        public static bool isNewInSessionSettingsUIEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isNewInSessionSettingsUIEnabled, defaultValue: false);
        }

        public static bool isNewSettingsUIEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isNewSettingsUIEnabled, defaultValue: false);
        }

        //FF_HDX_DIRECT_INTELLIGENT_ROUTING
        public static bool isHdxDirectIntelligentRoutingEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isHdxDirectIntelligentRoutingEnabled, defaultValue: false);
        }

        //FF_MAP_FILTER_ALLOW_DENY_FOR_VDGUSBN_INTERFACE
        public static bool isVdgusbnV2Enabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isVdgusbnV2Enabled, defaultValue: false);
        }

        //////////////////////// Parameter functions and return type bool//////////////////////////////////////
        //FF_AUTOUPDATE_USE_SELECTED_CHANNEL_INFO
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        delegate bool Delegate_isFeatureEnabled([In, MarshalAs(UnmanagedType.LPWStr)] StringBuilder strFlagKey, ref FEATURE_FLAG_STATUS FeatureFlagStatus);
        /// <summary>
        /// Passes the key to the native export and reports through found whether the flag exists;
        /// the return value is the native result, or false if the call cannot be made.
        /// </summary>
        public static bool isFeatureEnabled(string strFeatureKey, ref bool found)
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.isFeatureEnabled;
            bool defaultValue = false;
            // found is reset before any early return, so a caller's stale true never survives a
            // failed call.
            found = false;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return defaultValue;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPtr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return defaultValue;
                }

                Delegate_isFeatureEnabled? function = Marshal.GetDelegateForFunctionPointer<Delegate_isFeatureEnabled>(functionPtr);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return defaultValue;
                }

                // Starts as FLAG_NOTFOUND so that, if the native side leaves the status unwritten,
                // found comes out false rather than true.
                FEATURE_FLAG_STATUS FeatureFlagStatus = FEATURE_FLAG_STATUS.FLAG_NOTFOUND;
                // A null strFeatureKey gives an empty StringBuilder, so the native side receives
                // an empty key rather than a null pointer.
                bool isFeatureEnabled = function(new StringBuilder(strFeatureKey), ref FeatureFlagStatus);
                // found depends only on the status; the returned bool is passed back unchanged
                // even when the flag was not found.
                found = (FeatureFlagStatus == FEATURE_FLAG_STATUS.FLAG_FOUND);

                return isFeatureEnabled;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return defaultValue;
        }

        //FF_SENDING_FEATURE_FLAG_TO_SENTRY_DLL
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate bool Delegate_isSentryCrashReportingEnabled([In, MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded);
        /// <summary>
        /// Forwards the impersonation choice to the export; fallback is true, so crash reporting
        /// stays on when the library or export is unavailable.
        /// </summary>
        public static bool isSentryCrashReportingEnabled(bool isProcessImpersonationNeeded = false)
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.isSentryCrashReportingEnabled;
            bool defaultValue = true;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return defaultValue;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPtr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return defaultValue;
                }

                Delegate_isSentryCrashReportingEnabled? function = Marshal.GetDelegateForFunctionPointer<Delegate_isSentryCrashReportingEnabled>(functionPtr);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return defaultValue;
                }

                return function(isProcessImpersonationNeeded);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return defaultValue;
        }

        /////Functions returning value other than bool////////////////////////////////

        //FF_ADDITIONAL_FEATURE_INFO
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        delegate FEATURE_FLAG_STATUS Delegate_getFeatureFlagStringValue([In, MarshalAs(UnmanagedType.LPWStr)] StringBuilder strFlagKey, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder strFlagVal, int FlagValSize);
        /// <summary>
        /// Reads a string-valued flag into a fixed 256-character buffer; found is true only when
        /// the native function returns FLAG_FOUND.
        /// </summary>
        public static string getFeatureFlagStringValue(string strFeatureKey, ref bool found)
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.getFeatureFlagStringValue;
            string defaultValue = string.Empty;
            // Reset first so every early return leaves found false alongside the empty-string
            // fallback.
            found = false;

            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return defaultValue;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPtr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return defaultValue;
                }

                Delegate_getFeatureFlagStringValue? function = Marshal.GetDelegateForFunctionPointer<Delegate_getFeatureFlagStringValue>(functionPtr);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return defaultValue;
                }

                // The same number is used for the StringBuilder capacity and for the size
                // argument, so the native side is told exactly how much room the buffer has.
                int FlagValSize = 256;
                StringBuilder strFlagKey = new StringBuilder(strFeatureKey);
                StringBuilder strFlagVal = new StringBuilder(FlagValSize);

                // The status here is the function's return value, unlike isFeatureEnabled, where
                // it comes back through a ref parameter.
                found = function(strFlagKey, strFlagVal, FlagValSize) == FEATURE_FLAG_STATUS.FLAG_FOUND;
                // The buffer contents are returned whether or not the flag was found; callers
                // should check found to tell a missing flag from an empty value.
                return strFlagVal.ToString();
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return defaultValue;
        }

        /// <summary>
        /// Signature for a lookup that returns an int and reports found status through a ref
        /// parameter, with an optional impersonation flag and session token handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        delegate int Delegate_getFeatureFlagDwordValue([In, MarshalAs(UnmanagedType.LPWStr)] StringBuilder strFlagKey, ref FEATURE_FLAG_STATUS FeatureFlagStatus,[In, MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded, IntPtr hSessionToken);
        /// <summary>
        /// hSessionToken defaults to 0, and the native side receives that as a null handle; the
        /// fallback value 0 cannot be told apart from a real 0 without checking found.
        /// </summary>
        public static int getFeatureFlagDwordValue(string strFeatureKey, ref bool found, bool isProcessImpersonationNeeded = false, nint hSessionToken = 0)
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.getFeatureFlagDwordValue;
            int defaultValue = 0;
            found = false;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return defaultValue;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPtr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return defaultValue;
                }

                Delegate_getFeatureFlagDwordValue? function = Marshal.GetDelegateForFunctionPointer<Delegate_getFeatureFlagDwordValue>(functionPtr);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return defaultValue;
                }

                StringBuilder strFlagKey = new StringBuilder(strFeatureKey);
                // Starts as FLAG_NOTFOUND so that an unwritten status leaves found false.
                FEATURE_FLAG_STATUS FeatureFlagStatus = FEATURE_FLAG_STATUS.FLAG_NOTFOUND;
                int flagVal = function(strFlagKey, ref FeatureFlagStatus, isProcessImpersonationNeeded, hSessionToken);
                // found reflects only the status; flagVal is returned unchanged in both cases.
                found = (FeatureFlagStatus == FEATURE_FLAG_STATUS.FLAG_FOUND);
                return flagVal;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return defaultValue;
        }

        //FF_UPDATER_UPDATE_CHANNELING
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int Delegate_GetUpdaterChannelingConfig([In, MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded);
        /// <summary>
        /// Returns the native int for the update channel configuration, or 0 when the library or
        /// export is unavailable or the call throws.
        /// </summary>
        public static int GetUpdaterChannelingConfig(bool isProcessImpersonationNeeded = false)
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.GetUpdaterChannelingConfig;
            int defaultValue = 0;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return defaultValue;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPtr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return defaultValue;
                }

                Delegate_GetUpdaterChannelingConfig? function = Marshal.GetDelegateForFunctionPointer<Delegate_GetUpdaterChannelingConfig>(functionPtr);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return defaultValue;
                }

                return function(isProcessImpersonationNeeded);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return defaultValue;
        }

        //FF_ENTERPRISE_SILENT_UPDATE
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate bool Delegate_isSilentAutoUpdateEnabled([In, MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded);
        /// <summary>
        /// Fallback false, so silent auto-update is reported as off whenever the export cannot be
        /// called.
        /// </summary>
        public static bool isSilentAutoUpdateEnabled(bool isProcessImpersonationNeeded = false)
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.isSilentAutoUpdateEnabled;
            bool defaultValue = false;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return defaultValue;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPtr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return defaultValue;
                }

                var function = Marshal.GetDelegateForFunctionPointer<Delegate_isSilentAutoUpdateEnabled>(functionPtr);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return defaultValue;
                }

                return function(isProcessImpersonationNeeded);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return defaultValue;
        }

        //FF_PLUGIN_SEAMLESSUPGRADE
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate void Delegate_getPluginsFeatureFlagStatusForCsharp(int pluginCount, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] pluginIds, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] pluginStatus, [In, MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded);
        /// <summary>
        /// Fills dictOfPlugins with one enabled/disabled entry per id, taken from a single native
        /// call that receives the ids and a bool array of the same length. A null or empty list
        /// gives an empty dictionary; any later failure leaves every id mapped to true.
        /// </summary>
        public static void GetPluginsFeatureFlagStatus(List<string> pluginIds, ref Dictionary<string, bool> dictOfPlugins, bool isProcessImpersonationNeeded = true)
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.getPluginsFeatureFlagStatusForCsharp;
            // The native call would get a zero count or a null array, so this case returns early
            // with a new empty dictionary instead of the caller's.
            if(pluginIds == null ||pluginIds.Count == 0)
            {
                Trace.TraceError($"No plugin Ids were provided to {method}.");
                dictOfPlugins = new Dictionary<string, bool>();
                return;
            }
            // Assuming all plugins are to be treated as true in case flag check is failing
            Dictionary<string, bool>? defaultValue = pluginIds.ToDictionary(
                pluginId => pluginId,
                pluginId => true
            );
            // The caller's reference is replaced at once, so on every early return below the
            // caller already holds the all-true dictionary.
            dictOfPlugins = defaultValue;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPtr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return;
                }

                Delegate_getPluginsFeatureFlagStatusForCsharp? function = Marshal.GetDelegateForFunctionPointer<Delegate_getPluginsFeatureFlagStatusForCsharp>(functionPtr);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return;
                }
                // The count comes from the list and is passed to the native side, which must write
                // exactly this many entries into the array.
                int noOfPlugins = pluginIds.Count;
                // The array starts all false; an entry the native side leaves unwritten therefore
                // overrides that plugin's default true with false.
                bool[] dictValArr = new bool[noOfPlugins];

                // ToArray takes a snapshot of the ids in list order, and that order ties each id
                // to its slot in dictValArr.
                function(noOfPlugins, pluginIds.ToArray(), dictValArr, isProcessImpersonationNeeded);

                // Results are matched by index, so pluginIds[i] receives dictValArr[i]; for ids
                // ["a","b"] and native output [false,true] the dictionary ends up a=false, b=true.
                for (int i = 0; i < noOfPlugins; i++)
                {
                    var pluginId = pluginIds[i];
                    var isEnabled = dictValArr[i];
                    // This updates the dictionary that was assigned at the start, so only the
                    // entries for these ids change.
                    dictOfPlugins[pluginId] = isEnabled;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
                // Points the caller back at the default dictionary object, which is the same
                // object the loop writes into.
                dictOfPlugins = defaultValue;
            }
        }

        //FF_SEAMLESS_UPGRADE
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int Delegate_GetSelectedUpdaterChannelFromLD([In, MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded);
        /// <summary>
        /// Returns the native channel value, or the fallback of 1 when the export cannot be called;
        /// no range check is applied to the native result.
        /// </summary>
        public static int GetSelectedUpdaterChannelFromLD(bool isProcessImpersonationNeeded = false)
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.GetSelectedUpdaterChannelFromLD;
            // Sticking to Seamless depending on third party or nested workspace app as default
            int defaultValue = 1;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return defaultValue;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPtr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return defaultValue;
                }

                Delegate_GetSelectedUpdaterChannelFromLD? function = Marshal.GetDelegateForFunctionPointer<Delegate_GetSelectedUpdaterChannelFromLD>(functionPtr);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return defaultValue;
                }

                return function(isProcessImpersonationNeeded);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return defaultValue;
        }

        //CEB Flags
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate void Delegate_useCEBFeatureFlags();
        /// <summary>
        /// Calls a native export that takes no arguments and returns nothing; failures are only
        /// traced, so callers cannot tell whether it ran.
        /// </summary>
        public static void useCEBFeatureFlags()
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.useCEBFeatureFlags;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPtr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return;
                }

                Delegate_useCEBFeatureFlags? function = Marshal.GetDelegateForFunctionPointer<Delegate_useCEBFeatureFlags>(functionPtr);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return;
                }

                // No result is returned, so any effect of this call can only be seen through the
                // other wrappers.
                function();
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }
        }

        //FF_AUTOUPDATE_USE_SELECTED_CHANNEL_INFO
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate bool Delegate_isAutoUpdateV2Enabled([In, MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded);
        /// <summary>
        /// Fallback false, so the second auto-update path is reported as off when the export is
        /// unavailable.
        /// </summary>
        public static bool isAutoUpdateV2Enabled(bool isProcessImpersonationNeeded = false)
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.isAutoUpdateV2Enabled;
            bool defaultValue = false;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return defaultValue;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPtr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return defaultValue;
                }

                Delegate_isAutoUpdateV2Enabled? function = Marshal.GetDelegateForFunctionPointer<Delegate_isAutoUpdateV2Enabled>(functionPtr);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return defaultValue;
                }

                return function(isProcessImpersonationNeeded);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return defaultValue;
        }

        //FF_AOT_LOG_COLLECTION
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate bool Delegate_isAotLogCollectionEnabled([MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded, IntPtr hSessionToken);
        /// <summary>
        /// Passes both the impersonation flag and a session token handle to the export, with 0 as
        /// the default handle and false as the fallback result.
        /// </summary>
        public static bool isAotLogCollectionEnabled(bool isProcessImpersonationNeeded = false, nint hSessionToken = 0)
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.isAotLogCollectionEnabled;
            bool defaultValue = false;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return defaultValue;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPtr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return defaultValue;
                }

                Delegate_isAotLogCollectionEnabled? function = Marshal.GetDelegateForFunctionPointer<Delegate_isAotLogCollectionEnabled>(functionPtr);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return defaultValue;
                }

                // hSessionToken is passed as the raw handle value; the caller keeps ownership of
                // it, and nothing here opens or closes it.
                return function(isProcessImpersonationNeeded, hSessionToken);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return defaultValue;
        }

        // Delegate for IsFeatureFlagEnabled
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        delegate bool Delegate_IsFeatureFlagEnabled([In, MarshalAs(UnmanagedType.LPWStr)] string flagName, bool bIsProcessImpersonationNeeded, IntPtr hSessionToken);

        /// <summary>
        /// Checks if a specified feature flag is enabled via the native FeatureFlagHelper DLL.
        /// </summary>
        /// <param name="flagName">The name of the feature flag.</param>
        /// <param name="bIsProcessImpersonationNeeded">Whether process impersonation is needed (defaults to false).</param>
        /// <param name="hSessionToken">The session token, if applicable (defaults to IntPtr.Zero).</param>
        /// <returns>True if the feature flag is enabled; otherwise, false.</returns>
        public static bool IsFeatureFlagEnabled(string flagName, bool bIsProcessImpersonationNeeded = false, IntPtr hSessionToken = default)
        {
            // Generic name-based flag check; unlike isFeatureEnabled it reports no found status,
            // so a missing flag and a disabled one both come back false.
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.IsFeatureFlagEnabled;
            bool defaultValue = false;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return defaultValue;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPtr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return defaultValue;
                }

                Delegate_IsFeatureFlagEnabled? function = Marshal.GetDelegateForFunctionPointer<Delegate_IsFeatureFlagEnabled>(functionPtr);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return defaultValue;
                }

                // flagName is marshaled straight to a wide string; the unannotated bool parameter
                // uses default marshaling as a 4-byte Win32 BOOL.
                return function(flagName, bIsProcessImpersonationNeeded, hSessionToken);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return defaultValue;
        }

        // Delegate for GetFeatureFlagDword
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        delegate uint Delegate_GetFeatureFlagDword([In, MarshalAs(UnmanagedType.LPWStr)] string flagName, bool bIsProcessImpersonationNeeded, IntPtr hSessionToken);

        /// <summary>
        /// Gets the DWORD value of a specified feature flag via the native FeatureFlagHelper DLL.
        /// </summary>
        /// <param name="flagName">The name of the feature flag.</param>
        /// <param name="bIsProcessImpersonationNeeded">Whether process impersonation is needed (defaults to false).</param>
        /// <param name="hSessionToken">The session token, if applicable (defaults to IntPtr.Zero).</param>
        /// <returns>The DWORD value of the feature flag if found; otherwise, 0.</returns>
        public static uint GetFeatureFlagDword(string flagName, bool bIsProcessImpersonationNeeded = false, IntPtr hSessionToken = default)
        {
            // Name-based DWORD lookup returning uint; 0 is both the fallback and a possible real
            // value, and no found status is available to tell them apart.
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.GetFeatureFlagDword;
            uint defaultValue = 0;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return defaultValue;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPtr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return defaultValue;
                }

                Delegate_GetFeatureFlagDword? function = Marshal.GetDelegateForFunctionPointer<Delegate_GetFeatureFlagDword>(functionPtr);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return defaultValue;
                }

                // The native DWORD is returned as a C# uint without conversion, so values above
                // int.MaxValue come through correctly.
                return function(flagName, bIsProcessImpersonationNeeded, hSessionToken);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return defaultValue;
        }

        // Delegate for GetFeatureFlagString
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        delegate int Delegate_GetFeatureFlagString([In, MarshalAs(UnmanagedType.LPWStr)] string flagName,[MarshalAs(UnmanagedType.LPWStr)] StringBuilder pstrFlagValue,int iFlagValueBuffSize,bool bIsProcessImpersonationNeeded, IntPtr hSessionToken);

        /// <summary>
        /// Gets the string value of a specified feature flag via the native FeatureFlagHelper DLL.
        /// </summary>
        /// <param name="flagName">The name of the feature flag.</param>
        /// <param name="bufferSize">The maximum size of the buffer to hold the value (defaults to 260).</param>
        /// <param name="isProcessImpersonationNeeded">Whether process impersonation is needed (defaults to false).</param>
        /// <param name="hSessionToken">The session token, if applicable (defaults to IntPtr.Zero).</param>
        /// <returns>The string value of the feature flag if found; otherwise, an empty string.</returns>
        public static string GetFeatureFlagString(string flagName, int bufferSize = 260, bool isProcessImpersonationNeeded = false, IntPtr hSessionToken = default)
        {
            // Name-based string lookup in which the native return code decides the result: 0 means
            // success, any other code gives the empty-string fallback.
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.GetFeatureFlagString;
            string defaultValue = string.Empty;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return defaultValue;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPtr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return defaultValue;
                }

                Delegate_GetFeatureFlagString? function = Marshal.GetDelegateForFunctionPointer<Delegate_GetFeatureFlagString>(functionPtr);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return defaultValue;
                }

                // Capacity equals the size reported to the native side; with the default of 260,
                // the export is told it may write up to 260 characters, terminator included.
                StringBuilder buffer = new StringBuilder(bufferSize);

                int result = function(flagName, buffer, bufferSize, isProcessImpersonationNeeded, hSessionToken);
                // Unlike getFeatureFlagStringValue, a failed lookup discards whatever the buffer
                // holds; for example, a non-zero result returns "" even if the native side wrote
                // partial text.
                return (result == 0) ? buffer.ToString() : defaultValue;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return defaultValue;
        }
    }
}
