using System;
using System.Runtime.InteropServices;
using CDFControlCS;
using libctxlogfileserviceCLI;


namespace LaunchProgressNotification
{
    /// <summary>
    /// Routes every trace to the debug provider and, for Error severity, to the AOL providers; all
    /// providers are created once in static initialisers.
    /// </summary>
    public static class Tracer
    {
        // TraceProviderGUID for LaunchProgressNotification.
        private static readonly Guid LaunchProgressNotificationGuid = new Guid("2FDCC70D-78E0-46EE-B3DE-A560A110B09C");

        // AOLTraceProviderGuid for LaunchProgressNotification
        public static readonly Guid AOLTraceProviderGuid = new Guid("33B8C715-844B-4803-9DD6-F6DECD858BED");

        private static readonly CdfTrace Cdf = new CdfTrace(LaunchProgressNotificationGuid, "AppReceiver_LaunchProgressNotification");

        // AOL Trace provider - includes all components that should log to AOL
        private static readonly CdfTrace AOLCdf;

        // GUID for AotListener.exe — logs to AOL only for the user-facing monitoring trace (UserActivity) points.
        // Debug traces go only to Cdf (logbroker.log).
        private static readonly Guid AotListenerTraceProviderGuid = new Guid("3ED00F72-1A01-47C3-846B-9F131C46A234");
        private static readonly CdfTrace AotListenerCdf;

        // Tracks whether AoLog was successfully started
        private static bool _aolStarted = false;

        // Return value from AoLog.CtxAoLogStart() when AoLog is disabled or not installed
        private const int AOLOG_S_DISABLED = unchecked((int)0x20040001);

        /// <summary>
        /// Each AOL provider is built in its own try so a failure in one leaves the other usable; a
        /// null provider is skipped by AOLRecordTrace rather than failing type initialisation.
        /// </summary>
        static Tracer()
        {
            try
            {
                AOLCdf = new CdfTrace(AOLTraceProviderGuid, "AOLAppReceiver_LaunchProgressNotification");
            }
            catch (Exception)
            {
                AOLCdf = null;
            }

            try
            {
                AotListenerCdf = new CdfTrace(AotListenerTraceProviderGuid, "AOLAppReceiver_LaunchProgressNotification");
            }
            catch (Exception)
            {
                AotListenerCdf = null;
            }
        }

        public static bool Enabled
        {
            get { return Cdf.Enabled; }
        }

        /// <summary>
        /// Initialize AOL logging. Should be called once at application startup.
        /// </summary>
        public static void InitAOL()
        {
            try
            {
                // The provider is enabled only after a zero start result, and _aolStarted is set
                // only when both calls return zero, so the RTP provider never writes without a
                // started session.
                int ret = AoLog.CtxAoLogStart();
                if (ret == 0)
                {
                    ret = AoLog.CtxAoLogEnableProvider(AOLTraceProviderGuid);
                    if (ret == 0)
                    {
                        _aolStarted = true;
                        AOLogUserActivityInfo("LaunchProgressNotification: AoLog Started");
                    }
                    else
                    {
                        // The started session is stopped, since StopAOL skips it.
                        AoLog.CtxAoLogStop();
                        WriteLine(CdfTrace.Category.SysFault, $"AoLog.CtxAoLogEnableProvider() failed with Error {ret:X8}");
                    }
                }
                else if (ret == AOLOG_S_DISABLED)
                {
                    Cdf.Trace(CdfTrace.Category.Info, CdfTrace.SeverityLevel.Debug, $"AoLog is disabled or not installed, skipping AOL initialization");
                }
                else
                {
                    WriteLine(CdfTrace.Category.SysFault, $"AoLog.CtxAoLogStart() failed with Error {ret:X8}");
                }
            }
            catch (Exception ex)
            {
                WriteLine(CdfTrace.Category.SysFault, $"AOL initialization failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Stop AOL logging. Should be called at application shutdown.
        /// </summary>
        public static void StopAOL()
        {
            // Stop is skipped unless start fully succeeded, so a failed or disabled start never
            // triggers a stop call.
            if (!_aolStarted)
                return;

            try
            {
                int ret = AoLog.CtxAoLogStop();
                if (ret != 0)
                {
                    WriteLine(CdfTrace.Category.SysFault, $"AoLog.CtxAoLogStop() failed with Error {ret:X8}");
                }
                // The flag is cleared even when stop returns nonzero, so a second StopAOL call
                // does nothing; if the call throws, the flag stays set.
                _aolStarted = false;
            }
            catch (Exception ex)
            {
                WriteLine(CdfTrace.Category.SysFault, $"AOL stop failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Both copies go out at Debug severity, so a WriteLine does not reach the AotListener
        /// provider, which takes only Error.
        /// </summary>
        public static void WriteLine(CdfTrace.Category errType, string message)
        {
            Cdf.Trace(errType, CdfTrace.SeverityLevel.Debug, message);
            AOLRecordTrace(errType, CdfTrace.SeverityLevel.Debug, message);
        }

        /// <summary>
        /// DEVNOTE: This trace point is identifiable through REVEAL trace points and
        /// should conform to the FRA defined naming requirements.
        /// </summary>
        public static void AOLogUserActivityInfo(string message)
        {
            // All user-activity methods pass Error severity so they pass the Error filter in
            // AOLRecordTrace; the category alone tells info, error, warning and fatal apart.
            AOLRecordTrace(CdfTrace.Category.Info, CdfTrace.SeverityLevel.Error, message);
        }

        /// <summary>
        /// DEVNOTE: This trace point is identifiable through REVEAL trace points and
        /// should conform to the FRA defined naming requirements.
        /// </summary>
        public static void AOLogUserActivityError(string message)
        {
            AOLRecordTrace(CdfTrace.Category.SysFault, CdfTrace.SeverityLevel.Error, message);
        }

        /// <summary>
        /// DEVNOTE: This trace point is identifiable through REVEAL trace points and
        /// should conform to the FRA defined naming requirements.
        /// </summary>
        public static void AOLogUserActivityWarning(string message)
        {
            // Warnings reuse the Security category because CdfTrace offers no warning category
            // here.
            AOLRecordTrace(CdfTrace.Category.Security, CdfTrace.SeverityLevel.Error, message);
        }

        /// <summary>
        /// DEVNOTE: This trace point is identifiable through REVEAL trace points and
        /// should conform to the FRA defined naming requirements.
        /// </summary>
        public static void AOLogUserActivityFatal(string message)
        {
            AOLRecordTrace(CdfTrace.Category.Fatal, CdfTrace.SeverityLevel.Error, message);
        }

        /// <summary>
        /// Records trace to AOL providers. Always writes to AotListenerCdf (AOTListener scope, same log as Cdf).
        /// Only writes to AOLCdf (RTP scope) when severity is Error, to reduce RTP noise.
        /// </summary>
        private static void AOLRecordTrace(CdfTrace.Category category, CdfTrace.SeverityLevel level, string message)
        {
            // Use specific AOL trace provider (ControlGuid = 33B8C715-844B-4803-9DD6-F6DECD858BED)
            if (_aolStarted && AOLCdf != null && AOLCdf.Enabled)
            {
                AOLCdf.Trace(category, level, message);
            }

            // AotListenerCdf logs to the same \\.\cdflogfile as Cdf. Only user-facing trace
            // points (AOLog methods, all of which use Error severity) are written to AOL/RTP via this GUID — debug traces go only to logbroker.log.
            if (AotListenerCdf != null && AotListenerCdf.Enabled && level == CdfTrace.SeverityLevel.Error)
            {
                // The AOLog methods pass Error, so this branch runs for their writes alone.
                AotListenerCdf.Trace(category, level, message);
            }
        }
    }
}
