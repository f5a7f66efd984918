/*
 * Supplies static helpers for the launch-progress component. An assembly-resolve handler finds the
 * install folder in the registry and loads a fixed set of dependency DLLs from folders below it.
 * Crash reporting starts only when the GACS analytics settings allow it. Launch failures are
 * reported as typed exceptions with lowercase tags, after an error string of the form
 * "<title>:<code>" is split into its two parts. A separate method sends an analytics event for the
 * store URL. Tracing goes through Tracer in every method, and most failures are traced and
 * swallowed instead of being thrown.
 */
using Analytics;
using CDFControlCS;
using LibGacsClientService.Net;
using LaunchFailed;
using SentryCrashReportingHelper;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using UtilityDotNet;
using Tracer = LaunchProgressNotification.Tracer;
using static LibGacsClientService.Net.AnalyticsSettingsHelper;


namespace LaunchProgressNotification
{
    public class Utility
    {
        /// <summary>
        /// Relative subkey that GetPathFromReg looks up first under HKLM and then under HKCU.
        /// </summary>
        private const string InstallPath = @"Software\Obrotro\Install\ICA Client";
        private const string InstallKey = "InstallFolder";
        // Sentry configuration
        private const string sentryProjectdsn = "<SENTRY_DSN>";
        public const string Category = "Receiver-Launch";
        /// <summary>
        /// Created by InitSentry; the breadcrumb and capture calls below are static and do not go
        /// through this instance.
        /// </summary>
        private static SentryCrashReporting? sentryCrashReporting;

        /// <summary>
        /// Get path from registry.
        /// </summary>      
        /// <returns>Return path</returns>       
        private static string GetPathFromReg(string regPath, string keyName)
        {
            // Stays empty when neither hive has the value, and Path.Combine("", "Receiver") then
            // gives the relative path "Receiver".
            string regValue = "";
            // Only a hit under HKLM sets this flag, so HKCU is read only when the machine-wide
            // value is absent.
            bool isRegFound = false;
            using (RegistryKey regSubKey = Registry.LocalMachine.OpenSubKey(regPath))
            {
                if (regSubKey != null)
                {
                    object RegResult = regSubKey.GetValue(keyName);
                    if (RegResult != null)
                    {
                        // The cast throws InvalidCastException if the value is not a string;
                        // GetDllPathMapping catches it and returns an empty map.
                        regValue = (string)RegResult;
                        isRegFound = true;
                    }
                    regSubKey.Close();
                }
            }

            //If LM key not found.
            if (!isRegFound)
            {
                //Fetch path from CU
                using (RegistryKey regSubKey = Registry.CurrentUser.OpenSubKey(regPath))
                {
                    if (regSubKey != null)
                    {
                        object RegResult = regSubKey.GetValue(keyName);
                        if (RegResult != null)
                        {
                            regValue = (string)RegResult;
                        }
                        regSubKey.Close();
                    }
                }
            }

            return regValue;
        }

        /// <summary>
        /// Get the Dll paths for all dlls based on manifest config in Receiver folder.
        /// </summary>      
        /// <returns>Return Dictionary[DllName, DllPath]</returns>       
        private static Dictionary<string, string> GetDllPathMapping()
        {
            // Returned even when an exception stops filling part-way, so the caller may get an
            // empty or partial map.
            Dictionary<string, string> dllFolderMap = new Dictionary<string, string>();
            try
            {
                // Install path from registry : eg. "C:\Program Files\Obrotro\ICA Client"
                string? axInstallationPath = GetPathFromReg(InstallPath, InstallKey);
                // For example, an install folder of C:\X gives C:\X\Receiver and
                // C:\X\Receiver\CrashReportingDotNet.
                string receiverInstallationPath = Path.Combine(axInstallationPath, @"Receiver");
                string crashDotNetInstallationPath = Path.Combine(receiverInstallationPath,"CrashReportingDotNet");
                // The crash-reporting assemblies and their System.* dependencies map to the
                // CrashReportingDotNet subfolder; Dictionary.Add would throw on a repeated name,
                // so each key must stay unique.
                dllFolderMap.Add("Sentry.dll", crashDotNetInstallationPath);
                dllFolderMap.Add("SentryCrashReportingHelperDotnet.dll", crashDotNetInstallationPath);
                dllFolderMap.Add("System.Buffers.dll", crashDotNetInstallationPath);
                dllFolderMap.Add("System.Collections.Immutable.dll", crashDotNetInstallationPath);
                dllFolderMap.Add("System.Memory.dll", crashDotNetInstallationPath);
                dllFolderMap.Add("System.Numerics.Vectors.dll", crashDotNetInstallationPath);
                dllFolderMap.Add("System.Reflection.Metadata.dll", crashDotNetInstallationPath);
                dllFolderMap.Add("System.Runtime.CompilerServices.Unsafe.dll", crashDotNetInstallationPath);
                dllFolderMap.Add("System.Runtime.InteropServices.RuntimeInformation.dll", crashDotNetInstallationPath);
                dllFolderMap.Add("System.Text.Encodings.Web.dll", crashDotNetInstallationPath);
                dllFolderMap.Add("System.Text.Json.dll", crashDotNetInstallationPath);
                dllFolderMap.Add("System.Threading.Tasks.Extensions.dll", crashDotNetInstallationPath);
                dllFolderMap.Add("System.ValueTuple.dll", crashDotNetInstallationPath);
                // These three load from the Receiver folder itself, not from the crash-reporting
                // subfolder.
                dllFolderMap.Add("Newtonsoft.Json.dll", receiverInstallationPath);
                dllFolderMap.Add("UtilityDotNet.dll", receiverInstallationPath);
                dllFolderMap.Add("System.Management.dll", receiverInstallationPath);
            }
            catch (Exception e)
            {
                Tracer.WriteLine(CdfTrace.Category.SysFault, "Error occurred while getting dll path mapping: " + e.ToString());
            }
            return dllFolderMap;
        }

        /// <summary>
        /// Get Assembly about required dlls based on Registry Installation Path.
        /// Note: Registry and AppReceiver use AnyCPU configuration, therefore LaunchProgressNotification reads the registry directly.
        /// </summary>      
        /// <returns>Return Assembly</returns>       
        public static Assembly? Resolver(object? sender, ResolveEventArgs args)
        {
            try
            {
                // divides the AssemblyName string into two substrings, the first substring contains the DLL file name
                string dllFileName = args.Name.Split(new char[] { ',' }, 2)[0] + ".dll";
                // The map is rebuilt, and the registry read again, on every resolve request.
                Dictionary<string, string> dlltoPathMap = GetDllPathMapping();
                // Returning null for names outside the map leaves the normal load failure to the
                // runtime.
                if (!dlltoPathMap.ContainsKey(dllFileName))
                    return null;
                string? receiverInstallationPath = dlltoPathMap[dllFileName];
                string resolverPath = Path.Combine(receiverInstallationPath, dllFileName);
                if (File.Exists(resolverPath))
                {
                    // LoadFile loads from this exact path, whatever version the request asked for.
                    return System.Reflection.Assembly.LoadFile(resolverPath);
                }
                else
                {
                    // A missing crash-reporting assembly is only traced, since adding a breadcrumb
                    // needs Sentry and its helper and would re-enter this resolver.
                    if (!receiverInstallationPath.Equals(dlltoPathMap["Sentry.dll"]))
                        Utility.TraceAndAddBreadCrumb("Dazzle Resolver file not found : " + resolverPath);
                    else
                        Tracer.WriteLine(CdfTrace.Category.SysFault, "Resolver file(" + dllFileName + ") not found");
                }
            }
            catch (Exception e)
            {
                // Errors are traced and the handler returns null, so a failed resolve does not
                // throw from here.
                Tracer.WriteLine(CdfTrace.Category.SysFault, "Error occured while resolving and loading assembly: " + e.ToString());
            }
            return null;
        }


        /// <summary>
        /// Inits Sentry if its enabled in registry.
        /// </summary>  
        public static void InitSentry()
        {
            try
            {
                // The instance is created before the settings check, so it exists even when crash
                // reporting is disabled.
                sentryCrashReporting = new SentryCrashReporting();
                GacsClientService gacsObj = GacsClientService.SharedService();
                if (AnalyticsSettingsHelper.IsAnalyticsEnabled(AnalyticsSettingsHelper.AnalyticsType.CRASHREPORTING, gacsObj))
                {
                    // Crash reporting starts only when the GACS settings enable the CRASHREPORTING
                    // type; otherwise the disabled state is only traced.
                    sentryCrashReporting.InitCrashReporting(sentryProjectdsn, Category);
                    Tracer.WriteLine(CdfTrace.Category.Info, "Sentry initialized successfully");
                }
                else
                {
                    Tracer.WriteLine(CdfTrace.Category.Info, "Sentry analytics disabled via GACS settings");
                }
            }
            catch (Exception e)
            {
                // Any failure is traced and swallowed, so the caller carries on without crash
                // reporting.
                Tracer.WriteLine(CdfTrace.Category.SysFault, "Error occured while initializing Sentry: " + e.ToString());
            }
        }

        public static void TraceAndAddBreadCrumb(string message)
        {
            Tracer.WriteLine(CdfTrace.Category.Info, message);
            // Each breadcrumb is tagged with the shared "Receiver-Launch" category at info level.
            SentryCrashReporting.AddBreadCrumb(message, Category, SentryCrashReporting.BreadcrumbLevel.info);
        }
        // Helper method to extract ErrorTitle and errorCode
        public static void ExtractErrorCodes(string errorCode, ref string errorTitle, ref string eCode)
        {
            // Error code is in the format <ErrorTitle>:<ErrorCode>
            // e.g. "LAUNCHERR:ECA-101007" or "DISCOVERR:GBE-0511311"

            if (!string.IsNullOrEmpty(errorCode))
            {
                // Splits at the first colon only, so "A:B:C" gives title "A" and code "B:C", and
                // "X:" gives an empty code.
                ReadOnlySpan<char> span = errorCode.AsSpan();
                int seperatorIndex = span.IndexOf(':');
                // Without a colon both ref values are left unchanged, so callers keep whatever
                // defaults they passed in.
                if (seperatorIndex != -1)
                {
                    errorTitle = span.Slice(0, seperatorIndex).ToString();
                    eCode = span.Slice(seperatorIndex + 1).ToString();
                }
            }
        }

        public static void SendEventToSentry(ProgressInfo progressInfo, string transactionId, string errorCode, string errorMessage = null)
        {
            // The method checks progressInfo, then errorCode, then transactionId, and it returns
            // silently after a trace if any of them is null.
            if (progressInfo == null)
            {
                Tracer.WriteLine(CdfTrace.Category.SysFault, "progressInfo is null");
                return;
            }
            // "Not Found" takes the place of any missing value, so every tag below has a non-null
            // value.
            string resourceName = progressInfo.ResourceName ?? "Not Found";
            string resourceLaunchType = progressInfo.LaunchType ?? "Not Found";
            string storeUrlHost = "Not Found";
            if (!string.IsNullOrEmpty(progressInfo.StoreUrl))
            {
                try
                {
                    Uri uri = new Uri(progressInfo.StoreUrl);
                    storeUrlHost = uri.Host;
                }
                catch (UriFormatException ex)
                {
                    Tracer.WriteLine(CdfTrace.Category.SysFault, $"Invalid URL format: {progressInfo.StoreUrl}, Exception: {ex}");
                }
            }

            string srcEcode = "Not Found";
            string ecode = "Not Found";
            string srcTitle = "Not Found";
            string title = "Not Found";
            string gatewayUrl = progressInfo.GatewayUrl;
            bool isShieldError = false;

            if (errorCode == null)
            {
                Tracer.WriteLine(CdfTrace.Category.SysFault, "errorCode is null");
                return;
            }

            // The part before the colon goes to srcEcode and the part after it to ecode, so
            // "LAUNCHERR:ECA-101007" gives srcEcode "LAUNCHERR" and ecode "ECA-101007", and that
            // title ends up in the ErrorMessage tag.
            ExtractErrorCodes(errorCode, ref srcEcode, ref ecode);

            string errorCategory;
            Exception exception; 

            // A case-insensitive substring test, so any error string containing "prelaunch_err"
            // counts as pre-download and everything else as post-download.
            if (errorCode.ToLowerInvariant().Contains("prelaunch_err"))
            {
                errorCategory = "PreICADownloadError";
                // The type name includes the code, for example
                // "PreICADownloadException-ECA-101007", so each code gets its own exception type;
                // when no type can be created, the fixed PreICADownloadException is used instead.
                Type? dynamicException = DynamicExceptionCreator.CreateExceptionType("PreICADownloadException" + "-" + ecode);
                exception = dynamicException != null ? (Exception)Activator.CreateInstance(dynamicException, ecode)! :
                                                                 new PreICADownloadException(ecode);
                // The pattern matches a standalone number from 3000 to 3050: 300[0-9] covers
                // 3000–3009, 30[1-4][0-9] covers 3010–3049, plus 3050; the word boundaries reject
                // "13005".
                if (!string.IsNullOrEmpty(progressInfo.IntermediateErrorCode) && System.Text.RegularExpressions.Regex.Match(progressInfo.IntermediateErrorCode, @"\b(300[0-9]|30[1-4][0-9]|3050)\b").Success)
                {
                    // Here title receives the part before the colon and srcTitle the part after
                    // it; with no colon both stay "Not Found", although isShieldError is still
                    // set.
                    Utility.ExtractErrorCodes(progressInfo.IntermediateErrorCode, ref title, ref srcTitle);
                    isShieldError = true;
                }
            }
            else
            {
                errorCategory = "PostICADownloadError";
                Type? dynamicException = DynamicExceptionCreator.CreateExceptionType("PostICADownloadException" + "-" + ecode);
                exception = dynamicException != null ? (Exception)Activator.CreateInstance(dynamicException, ecode)! :
                                                                  new PostICADownloadException(ecode);
            }
            // This check comes after the exception has been built, so a null transactionId
            // discards the exception without reporting it.
            if (transactionId == null)
            {
                Tracer.WriteLine(CdfTrace.Category.SysFault, "transactionId is null");
                return;
            }

            // Every tag value is lowercased, so tags differing only in case are reported
            // identically.
            Dictionary<string, string> customTags = new Dictionary<string, string>
            {
                { "ResourceName", resourceName.ToLowerInvariant() },
                { "ResourceLaunchType", resourceLaunchType.ToLowerInvariant() },
                { "ErrorCode", ecode.ToLowerInvariant() },
                { "ErrorMessage", srcEcode.ToLowerInvariant() },
                { "Error Category", errorCategory.ToLowerInvariant() },
                { "StoreUrl", storeUrlHost.ToLowerInvariant() },
                { "TransactionId", transactionId.ToLowerInvariant() }
            };
            // Only the pre-download branch sets isShieldError, so the two shield tags never appear
            // for post-download errors.
            if (isShieldError)
            {
                customTags.Add("ShieldTitle", title.ToLowerInvariant());
                customTags.Add("ShieldErrorCode", srcTitle.ToLowerInvariant());
            }

            SentryCrashReporting.CaptureExceptionWithScopeAndCustomTags(
                exception,
                customTags,
                captureErrorMessage: null
            );

        }

        /// <summary>
        /// Get the full app version string.
        /// </summary>    
        public static string GetAppVersionString()
        {
            CWAHelper cwaHelper = new CWAHelper();
            string appVersion = cwaHelper.GetAppVersionForWindows(); //xx.x.x

            // For example, an app version of "24.2.0" gives "Obrotro Workspace app 24.2.0".
            string appFullVersion = "Obrotro Workspace app " + appVersion;
            return appFullVersion; //Obrotro Workspace app xx.x.x
        }

        public static void SendEventToGA(string actionName, ProgressInfo item)
        {
            // Unlike the Sentry report, this sends the full store URL rather than only its host,
            // with "Not Found" when it is empty; a null item throws NullReferenceException.
            Dictionary<string, string> best_effort_user_properties = new Dictionary<string, string>()
            {
                ["store_url"] = string.IsNullOrEmpty(item.StoreUrl)? "Not Found": item.StoreUrl,
            };

            // The array length is passed next to the array, so the count always equals the number
            // of dictionary entries.
            AnalyticsProperty[] best_effort_properties_array = best_effort_user_properties.Select(pd =>
            new AnalyticsProperty { propertyName = pd.Key, propertyValue = pd.Value }).ToArray();
            // Logs the action under the inspect-connection category with an empty label and a
            // value of 1.
            CtxAnalytics.GetAnalytics().LogEventWithProperties(CtxAnalyticsConst.CATEGORY_INSPECT_CONNECTION
                                                             , actionName
                                                             , string.Empty
                                                             , 1
                                                             , best_effort_properties_array
                                                             , best_effort_properties_array.Length
                                                             , true);
        }
    } 
}
