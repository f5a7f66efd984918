/*
 * Sends one telemetry event right away before a launch, carrying App-Protection usage read from
 * local storage. UploadImmediate creates or reuses a single telemetry service and makes sure a
 * SOCKS HTTP client matches the current gateway and ticket. It then configures the service with
 * the StoreFront URL and, once configuration reports success, builds and sends the event. After a
 * successful send the consumed usage bits are cleared so they are not reported again. The service
 * and SOCKS client persist across calls under serviceLock, every failure is traced rather than
 * thrown, and TelemetryLoggerAdapter routes the service's log calls to the tracer.
 */
using System;
using System.IO;
using System.Runtime.Versioning;
using CtxLogFileService.Cli;
using CtxNetworkingCli;
using CtxUtilsCli;

namespace LaunchProgressNotification;

[SupportedOSPlatform("windows")]
internal sealed class TelemetryImmediateUploader : IDisposable
{
    /// <summary>
    /// Guards telemetryService, socksHttpClient and the two remembered configuration values.
    /// </summary>
    private readonly object serviceLock = new object();
    private readonly TelemetryLoggerAdapter logger = new TelemetryLoggerAdapter();
    /// <summary>
    /// Resolved once on first use, then shared by service creation and every send.
    /// </summary>
    private readonly Lazy<string> clientId = new Lazy<string>(Shared.LasTelemetryParamsBuilder.ResolveClientId);
    private readonly Shared.LasAppProtectionUsage appProtectionUsage = new Shared.LasAppProtectionUsage();
    private ICtxTelemetryServiceCli? telemetryService;
    private SocksHttpClient? socksHttpClient;
    /// <summary>
    /// The ticket and server URL the current SOCKS client was built with; compared on each call to
    /// decide whether the client can be reused.
    /// </summary>
    private string? configuredStaTicket;
    private string? configuredSocksServerUrl;

    public void UploadImmediate(string storeFrontUrl, string storeFrontTicket, string staTicket, string gatewayUrl)
    {
        try
        {
            // Both StoreFront values are required; the gateway URL and STA ticket are optional.
            if (string.IsNullOrEmpty(storeFrontUrl) || string.IsNullOrEmpty(storeFrontTicket))
            {
                Tracer.WriteLine(CdfTrace.Category.Error,
                    "[LAS_TELE] Telemetry immediate upload skipped: missing StoreFront URL or ticket.");
                return;
            }
            var service = GetOrCreateService();
            // Null when creation failed; nothing is cached then, so the next call tries to create
            // it again.
            if (service == null) return;

            lock (serviceLock)
            {
                // The gateway is used only when both a normalized gateway URL and an STA ticket
                // are present. For example, a gateway URL with an empty ticket passes null for
                // both SOCKS values.
                var socksWorkspaceUrl = Shared.LasGatewayUrl.Normalize(gatewayUrl);
                var useSocksForWorkspace = !string.IsNullOrEmpty(socksWorkspaceUrl)
                    && !string.IsNullOrEmpty(staTicket);
                var socksServerUrl = useSocksForWorkspace ? socksWorkspaceUrl : null;
                var staTicketForSocks = useSocksForWorkspace ? staTicket : null;

                // Without a gateway this releases any old client and leaves socksHttpClient null,
                // and that null is what ConfigureWithServiceUrl then receives.
                EnsureSocksHttpClient(useSocksForWorkspace, staTicketForSocks, socksServerUrl);
                service.ConfigureWithServiceUrl(
                    socksHttpClient!,
                    storeFrontUrl,
                    socksServerUrl,
                    staTicketForSocks,
                    storeFrontTicket,
                    (success, error) =>
                    {
                        // The inner catch keeps exceptions from escaping into the service that
                        // invokes this completion callback.
                        try
                        {
                            if (!success)
                            {
                                Tracer.WriteLine(CdfTrace.Category.Error,
                                    "[LAS_TELE] Telemetry networking configuration failed: " + (error ?? "unknown error"));
                                return;
                            }

                            // The same usage snapshot that is sent is later passed to
                            // ClearConsumedBits, so only what was reported is cleared.
                            var apUsage = appProtectionUsage.Read();
                            var evt = Shared.LasTelemetryParamsBuilder.BuildEvent(apUsage);
                            service.SendTelemetryEventImmediate(
                                evt, storeFrontTicket, clientId.Value,
                                (sendSuccess, sendError) =>
                                {
                                    if (sendSuccess)
                                    {
                                        Tracer.WriteLine(CdfTrace.Category.Info,
                                            "[LAS_TELE] Pre-launch LAS telemetry uploaded (hybrid launch).");
                                        // Clearing happens only after a confirmed send. If it
                                        // fails, the bits stay and go out again with the next
                                        // upload.
                                        if (!appProtectionUsage.ClearConsumedBits(apUsage))
                                        {
                                            Tracer.WriteLine(CdfTrace.Category.Error,
                                                "[LAS_TELE] App-Protection usage reset failed; usage will be re-reported.");
                                        }
                                    }
                                    else
                                    {
                                        Tracer.WriteLine(CdfTrace.Category.Error,
                                            "[LAS_TELE] Pre-launch LAS telemetry upload failed: " + (sendError ?? "unknown error"));
                                    }
                                });
                        }
                        catch (Exception ex)
                        {
                            Tracer.WriteLine(CdfTrace.Category.Error,
                                "[LAS_TELE] Telemetry upload (configure completion) threw: " + ex.Message);
                        }
                    });
            }
        }
        catch (Exception ex)
        {
            Tracer.WriteLine(CdfTrace.Category.Error,
                "[LAS_TELE] Telemetry immediate upload threw: " + ex.Message);
        }
    }

    private ICtxTelemetryServiceCli? GetOrCreateService()
    {
        lock (serviceLock)
        {
            // Created once; later calls return the same service even when a configuration attempt
            // fails.
            if (telemetryService != null) return telemetryService;
            try
            {
                var dataDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Obrotro", "Receiver", "Telemetry");
                // The data folder under local application data is created, if absent, before the
                // service is built over it.
                Directory.CreateDirectory(dataDir);
                telemetryService = CtxTelemetryServiceFactoryCli.CreateTelemetryService(
                    clientId.Value, logger, dataDir);
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(CdfTrace.Category.Error,
                    "[LAS_TELE] Failed to create telemetry service: " + ex.Message);
                // Left null so the next call retries creation.
                telemetryService = null;
            }
            return telemetryService;
        }
    }

    /// <summary>
    /// Only traces the request; it neither releases nor replaces socksHttpClient.
    /// </summary>
    private void OnSocksConnectionResetRequired(object? sender, EventArgs e)
    {
        Tracer.WriteLine(CdfTrace.Category.Info,
            "[LAS_TELE] SOCKS connection reset requested; a new client will be created on the next telemetry event.");
    }

    /// <summary>
    /// Called only under serviceLock. Reuses the client when the ticket matches exactly and the
    /// server URL matches ignoring case, so URLs differing only in letter case count as equal. Any
    /// other change releases the old client and builds a new one.
    /// </summary>
    private void EnsureSocksHttpClient(bool useGateway, string? staTicket, string? socksServerUrl)
    {
        if (!useGateway)
        {
            ReleaseSocksHttpClient();
            return;
        }

        if (socksHttpClient != null
            && string.Equals(configuredStaTicket, staTicket, StringComparison.Ordinal)
            && string.Equals(configuredSocksServerUrl, socksServerUrl, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        ReleaseSocksHttpClient();
        // The client logs through a delegate built from the shared logger and the STA ticket.
        socksHttpClient = new SocksHttpClient(
            new Shared.LasRedactingLoggerDelegate(logger, staTicket),
            staTicket!,
            socksServerUrl);
        socksHttpClient.OnConnectionResetRequired += OnSocksConnectionResetRequired;
        configuredStaTicket = staTicket;
        configuredSocksServerUrl = socksServerUrl;
    }

    /// <summary>
    /// Unhooks the reset handler before disposing the client, so events from the old client no
    /// longer reach this instance.
    /// </summary>
    private void ReleaseSocksHttpClient()
    {
        // Returns at once when no client exists, so callers need not check first. Clearing the
        // remembered values stops a later comparison from matching a released client.
        if (socksHttpClient == null) return;
        socksHttpClient.OnConnectionResetRequired -= OnSocksConnectionResetRequired;
        socksHttpClient.Dispose();
        socksHttpClient = null;
        configuredStaTicket = null;
        configuredSocksServerUrl = null;
    }

    /// <summary>
    /// Releases only the SOCKS client and leaves the telemetry service as it is. An error from the
    /// client's Dispose is traced and swallowed, and a second call returns at once.
    /// </summary>
    public void Dispose()
    {
        lock (serviceLock)
        {
            if (socksHttpClient == null) return;
            socksHttpClient.OnConnectionResetRequired -= OnSocksConnectionResetRequired;
            try { socksHttpClient.Dispose(); }
            catch (Exception ex)
            {
                Tracer.WriteLine(CdfTrace.Category.Error,
                    "[LAS_TELE] Error disposing SOCKS client: " + ex.Message);
            }
            socksHttpClient = null;
            configuredStaTicket = null;
            configuredSocksServerUrl = null;
        }
    }
}

[SupportedOSPlatform("windows")]
internal sealed class TelemetryLoggerAdapter : ICtxUtilsLoggerDelegateCli
{
    /// <summary>
    /// Fatal messages go to the All category, while verbose and AOL messages share Info with info
    /// messages. The file name argument is dropped from every line.
    /// </summary>
    public void LogFatal(string fileName, string functionName, string message, uint lineNumber) =>
        Tracer.WriteLine(CdfTrace.Category.All,
            $"[LAS_TELE][FATAL] {functionName}:{lineNumber} - {message}");

    public void LogError(string fileName, string functionName, string message, uint lineNumber) =>
        Tracer.WriteLine(CdfTrace.Category.Error,
            $"[LAS_TELE] {functionName}:{lineNumber} - {message}");

    public void LogWarning(string fileName, string functionName, string message, uint lineNumber) =>
        Tracer.WriteLine(CdfTrace.Category.Warning,
            $"[LAS_TELE] {functionName}:{lineNumber} - {message}");

    public void LogInfo(string fileName, string functionName, string message, uint lineNumber) =>
        Tracer.WriteLine(CdfTrace.Category.Info,
            $"[LAS_TELE] {functionName}:{lineNumber} - {message}");

    public void LogVerbose(string fileName, string functionName, string message, uint lineNumber) =>
        Tracer.WriteLine(CdfTrace.Category.Info,
            $"[LAS_TELE] {functionName}:{lineNumber} - {message}");

    public void LogAOL(string fileName, string functionName, string message, uint lineNumber) =>
        Tracer.WriteLine(CdfTrace.Category.Info,
            $"[LAS_TELE][AOL] {functionName}:{lineNumber} - {message}");
}
