using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using CtxLogFileService.Cli;
using Microsoft.Win32;
using UtilityDotNet;

namespace Shared;

/// <summary>
/// Builds the named LAS telemetry payload from OS, registry and native API probes.
/// Every probe is wrapped in a safe helper that catches everything and returns "" / 0 / false,
/// so an unavailable value is reported as empty and never throws.
/// </summary>
[SupportedOSPlatform("windows")]
internal static class LasTelemetryParamsBuilder
{
    // Canonical event-type values
    public const string EventType = "ClientConfiguration";
    /// <summary>
    /// SchemaVersion, EventType and ProductName are sent verbatim in every event; changing any of
    /// them changes what the receiving side sees for every client.
    /// </summary>
    public const string SchemaVersion = "1.0";
    public const string ProductName = "ObrotroReceiver";

    /// <summary>
    /// Management metadata bits are OR-ed together, so each value must stay a distinct power of
    /// two; the unknown-MDM bit sits at 65536, well clear of the low flags.
    /// </summary>
    private const long DeviceMgmtIntune = 1L;
    private const long DeviceMgmtGpo = 2L;
    private const long DeviceMgmtCliInstall = 4L;
    private const long DeviceMgmtManagedApis = 8L;
    private const long DeviceMgmtMdmUnknown = 65536L;

    /// <summary>
    /// Capability bits combine the same way: a device with Zscaler and Horizon reports 1 | 4 = 5.
    /// </summary>
    private const long CapabilityZscaler = 1L;
    private const long CapabilityAvd = 2L;
    private const long CapabilityVmwareHorizon = 4L;

    /// <summary>
    /// Only Managed is compared against; any other value, including Unmanaged, maps to the
    /// Unmanaged enum in BuildPayload.
    /// </summary>
    private const int ManagedStatusManaged = 1;
    private const int ManagedStatusUnmanaged = 2;

    /// <summary>
    /// Compared with wProductType; every other product type (domain controller or server) takes the
    /// server naming branch.
    /// </summary>
    private const byte VerNtWorkstation = 1;

    /// <summary>
    /// Every probe swallows its own failure, so this never throws for a missing value; empty
    /// strings become null so the field is left unset rather than sent as "".
    /// </summary>
    public static TelemetryPayloadCli BuildPayload(long apUsage)
    {
        var payload = new TelemetryPayloadCli
        {
            PlatformType = TelemetryPlatformTypeCli.Windows,
            ProcessorType = GetProcessorType(),
            OsType = NullIfEmpty(GetOsType()),
            DeviceModel = NullIfEmpty(GetDeviceModel()),
            DeviceGuid = NullIfEmpty(GetDeviceGuid()),
            Country = NullIfEmpty(GetCountryCode()),
            TimeZone = NullIfEmpty(GetTimeZoneIana()),
            Language = NullIfEmpty(GetLanguageCode()),
            DeviceManagedStatus = GetDeviceManagedStatus() == ManagedStatusManaged
                ? TelemetryManagementStatusCli.Managed
                : TelemetryManagementStatusCli.Unmanaged,
        };

        // Bitmask fields are omitted entirely when 0 (mirrors the native client omitting the
        // parameter rather than sending "0").
        var capabilities = GetClientCapabilities();
        // Zero means no vendor was detected; the field stays unset instead of carrying 0.
        if (capabilities != 0)
        {
            payload.Capabilities = capabilities;
        }

        var mgmt = GetDeviceManagementMetadata();
        if (mgmt != 0)
        {
            payload.DeviceManagementMetadata = mgmt;
        }

        // AppProtectionUsage is ours (not native): present only when non-zero, after the bitmasks.
        if (apUsage != 0)
        {
            // A caller passing 0 gets no AppProtectionUsage field at all, so "no usage" and "not
            // reported" look the same downstream.
            payload.AppProtectionUsage = apUsage;
        }

        return payload;
    }

    /// <summary>
    /// Each call makes a fresh event Id, so building twice for one logical event yields two
    /// distinct Ids.
    /// </summary>
    public static TelemetryEventCli BuildEvent(long apUsage) => new()
    {
        Id = Guid.NewGuid().ToString(),
        Version = SchemaVersion,
        Type = EventType,
        Product = ProductName,
        ProductVersion = ResolveProductVersion(),
        Payload = BuildPayload(apUsage),
    };



    public static string ResolveClientId()
    {
        var guid = GetDeviceGuid();
        // With no device GUID available, every call returns a new random id, so the id is not
        // stable across calls in that case.
        return string.IsNullOrEmpty(guid) ? Guid.NewGuid().ToString() : guid;
    }

    private static string ResolveProductVersion()
    {
        var clientVersion = GetClientVersion();
        // Falls back to this assembly's version only when the client version probe returns empty.
        return string.IsNullOrEmpty(clientVersion) ? GetHostAssemblyVersion() : clientVersion;
    }

    private static string GetHostAssemblyVersion()
    {
        try
        {
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString();
            return string.IsNullOrEmpty(version) ? "0.0.0.0" : version;
        }
        catch
        {
            return "0.0.0.0";
        }
    }

    // ------------------------------------------------------------------ OS / version

    /// <summary>OsType via RtlGetVersion (returns the real version regardless of the app's
    /// manifest). For major version 10 the text is picked by build number: servers are
    /// "Windows Server 2025" (>= 26000), "Windows Server 2022" (>= 20348) or "Windows 10 Server";
    /// workstations are "Windows 11 25H2" (>= 26200), "Windows 11 24H2" (>= 26000),
    /// "Windows 11" (>= 22000) or "Windows 10". Older 6.x versions map to their named releases.
    /// Appends " Service Pack N" when wServicePackMajor > 0.</summary>
    public static string GetOsType()
    {
        try
        {
            var osInfo = new NativeMethods.RTL_OSVERSIONINFOEXW
            {
                dwOSVersionInfoSize = (uint)Marshal.SizeOf<NativeMethods.RTL_OSVERSIONINFOEXW>(),
            };

            // The size field must be set before the call; a nonzero NTSTATUS leaves the struct
            // unusable, so empty is returned.
            if (NativeMethods.RtlGetVersion(ref osInfo) != 0) // NTSTATUS success == 0
            {
                return string.Empty;
            }

            var major = osInfo.dwMajorVersion;
            var minor = osInfo.dwMinorVersion;
            var build = osInfo.dwBuildNumber;
            var isWorkstation = osInfo.wProductType == VerNtWorkstation;

            // Stays "unknown" for any major.minor pair not matched below, for example 5.x; the
            // service pack suffix may still be appended.
            string osType = "unknown";

            // The text tag is picked by build number, not the major.minor pair — Server vs
            // Client is gated solely by wProductType.
            if (major == 10 && !isWorkstation)
            {
                // Thresholds are checked from the highest build down, so order matters: build
                // 26100 on a server gives "Windows Server 2025" before the 20348 test is reached.
                osType = build >= 26000 ? "Windows Server 2025"
                       : build >= 20348 ? "Windows Server 2022"
                       : "Windows 10 Server";
            }
            else if (major == 10 && isWorkstation)
            {
                // Example: build 22631 is below 26000 but at least 22000, so it reports "Windows
                // 11"; 26200 reports "Windows 11 25H2".
                osType = build >= 26200 ? "Windows 11 25H2"
                       : build >= 26000 ? "Windows 11 24H2"
                       : build >= 22000 ? "Windows 11"
                       : "Windows 10";
            }
            else if (major == 6 && minor == 3)
            {
                osType = isWorkstation ? "Windows 8.1" : "Windows Server 2012 R2";
            }
            else if (major == 6 && minor == 2)
            {
                osType = isWorkstation ? "Windows 8" : "Windows Server 2012";
            }
            else if (major == 6 && minor == 1)
            {
                osType = isWorkstation ? "Windows 7" : "Windows Server 2008 R2";
            }
            else if (major == 6 && minor == 0)
            {
                osType = isWorkstation ? "Windows Vista" : "Windows Server 2008";
            }

            if (osInfo.wServicePackMajor != 0)
            {
                // Invariant culture keeps the number free of locale-specific digits, for example
                // "Windows 7 Service Pack 1".
                osType = osType + " Service Pack " + osInfo.wServicePackMajor.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            return osType;
        }
        catch
        {
            return string.Empty;
        }
    }

    // ------------------------------------------------------------------ Device model

    /// <summary>Registry SystemProductName with the BIOS path as fallback — NOT CIM
    /// Win32_ComputerSystem.Model.</summary>
    public static string GetDeviceModel()
    {
        var model = ReadHklmString(
            @"SYSTEM\CurrentControlSet\Control\SystemInformation", "SystemProductName");
        // The BIOS key is read only when the first value is missing, empty or not a string.
        if (string.IsNullOrEmpty(model))
        {
            model = ReadHklmString(@"HARDWARE\DESCRIPTION\System\BIOS", "SystemProductName");
        }

        return model ?? string.Empty;
    }

    // ------------------------------------------------------------------ Capabilities

    /// <summary>Per-vendor detection across HKLM+HKCU × Registry64+Registry32.</summary>
    public static long GetClientCapabilities()
    {
        long capabilities = 0;

        // One hit in any hive or view is enough to set the bit; each vendor is probed
        // independently, so bits combine.
        if (AnyKeyExistsAnyHiveAnyView(@"SOFTWARE\Zscaler Inc.\Zscaler"))
        {
            capabilities |= CapabilityZscaler;
        }

        if (AnyKeyExistsAnyHiveAnyView(
                @"SOFTWARE\Microsoft\RDInfraAgent",
                @"SOFTWARE\FSLogix"))
        {
            capabilities |= CapabilityAvd;
        }

        if (AnyKeyExistsAnyHiveAnyView(
                @"SOFTWARE\Omnissa\Horizon\Client",
                @"SOFTWARE\VMware, Inc.\Installer\Features_HorizonAgent"))
        {
            capabilities |= CapabilityVmwareHorizon;
        }

        return capabilities;
    }

    // ------------------------------------------------------------------ Managed status

    /// <summary>return (JoinStatus=="AD" || IsAADJoined) ? 1 : 2. Values 1/2 follow the Obrotro ICA
    /// on premises telemetry specification DeviceManagedStatus mapping.</summary>
    public static int GetDeviceManagedStatus()
    {
        var joinInfo = GetDomainJoinInfo();
        // Ordinal comparison: only the exact "AD" string from GetDomainJoinInfo counts as a domain
        // join.
        return (string.Equals(joinInfo.JoinStatus, "AD", StringComparison.Ordinal) || joinInfo.IsAADJoined)
            ? ManagedStatusManaged
            : ManagedStatusUnmanaged;
    }

    // ------------------------------------------------------------------ MDM / management

    /// <summary>Own-MDM detection only (DeviceMgmtIntune / DeviceMgmtGpo / DeviceMgmtCliInstall /
    /// DeviceMgmtManagedApis / DeviceMgmtMdmUnknown).</summary>
    public static long GetDeviceManagementMetadata()
    {
        long mgmt = 0;

        if (HklmKeyExists(@"SOFTWARE\Microsoft\Enrollments"))
        {
            mgmt |= DeviceMgmtIntune;
        }

        // This is a second, independent join query; GPO is inferred from a domain join alone.
        var joinInfo = GetDomainJoinInfo();
        if (string.Equals(joinInfo.JoinStatus, "AD", StringComparison.Ordinal))
        {
            mgmt |= DeviceMgmtGpo;
        }

        // Exact, case-sensitive match on "CommandLine"; any other value or a missing value leaves
        // the bit clear.
        if (string.Equals(
                ReadHklmString(@"SOFTWARE\Obrotro\Install\ICA Client", "InstallMethod"),
                "CommandLine",
                StringComparison.Ordinal))
        {
            mgmt |= DeviceMgmtCliInstall;
        }

        if (DetectManagedApis())
        {
            mgmt |= DeviceMgmtManagedApis;
        }

        // Depends on the Intune bit computed above, so this check must stay after the enrollments
        // check.
        if (HklmKeyExists(@"SOFTWARE\Microsoft\Windows\CurrentVersion\MDM")
            && (mgmt & DeviceMgmtIntune) == 0)
        {
            // An MDM key without an Intune enrollment is reported as an unknown MDM.
            mgmt |= DeviceMgmtMdmUnknown;
        }

        return mgmt;
    }

    // ------------------------------------------------------------------ Locale / device GUID

    /// <summary>GetUserGeoID(GEOCLASS_NATION) + GetGeoInfoW(GEO_ISO2) — NOT
    /// RegionInfo.CurrentRegion.TwoLetterISORegionName (which follows the UI culture). Unmapped
    /// geoId → empty.</summary>
    public static string GetCountryCode() =>
        Safe(() =>
        {
            var geoId = NativeMethods.GetUserGeoID(NativeMethods.GEOCLASS_NATION);
            var buffer = new char[16];
            // The result count includes the terminating null, hence the TrimEnd; zero means the
            // geo id has no ISO2 mapping.
            var chars = NativeMethods.GetGeoInfoW(
                geoId, NativeMethods.GEO_ISO2, buffer, buffer.Length, 0);
            return chars > 0 ? new string(buffer, 0, chars).TrimEnd('\0') : string.Empty;
        });

    /// <summary>TimeZoneInfo.Local IANA id — the local Id when it already is one, otherwise the
    /// converted Windows id.</summary>
    public static string GetTimeZoneIana() =>
        Safe(() =>
        {
            var tz = TimeZoneInfo.Local;
            if (tz.HasIanaId)
            {
                return tz.Id;
            }

            // A Windows id with no IANA mapping yields empty rather than the Windows id.
            return TimeZoneInfo.TryConvertWindowsIdToIanaId(tz.Id, out var iana) ? iana : string.Empty;
        });

    /// <summary>GetUserDefaultUILanguage — reports the UI LANGUAGE as an upper-case two-letter
    /// code, deliberately NOT the locale (NOT CultureInfo.CurrentCulture).</summary>
    public static string GetLanguageCode() =>
        Safe(() =>
        {
            var langId = NativeMethods.GetUserDefaultUILanguage();

            // Only the first two characters of the culture name are kept, for example "en-US"
            // becomes "EN".
            var isoName = new System.Globalization.CultureInfo(langId).Name;
            return isoName.Length >= 2 ? isoName.Substring(0, 2).ToUpperInvariant() : string.Empty;
        });

    /// <summary>CWAHelper.GetStoredClientIdForWindows, falling back to GetClientIdForWindows.</summary>
    public static string GetDeviceGuid() =>
        Safe(() =>
        {
            var helper = new CWAHelper();
            var stored = helper.GetStoredClientIdForWindows();
            // The stored id wins; the computed id is used only when none is stored.
            return string.IsNullOrEmpty(stored) ? helper.GetClientIdForWindows() : stored;
        });

    /// <summary>Vendor-canonical client/build version source.</summary>
    public static string GetClientVersion() =>
        Safe(() => new CWAHelper().GetAppVersionForWindows());

    /// <summary>
    /// OS architecture, not process architecture, so a 32-bit process on a 64-bit OS still reports
    /// X64.
    /// </summary>
    public static TelemetryProcessorTypeCli GetProcessorType() =>
        RuntimeInformation.OSArchitecture switch
        {
            Architecture.X86 => TelemetryProcessorTypeCli.X86,
            Architecture.X64 => TelemetryProcessorTypeCli.X64,
            Architecture.Arm64 => TelemetryProcessorTypeCli.Arm64,
            _ => TelemetryProcessorTypeCli.Unknown,
        };

    // ------------------------------------------------------------------ Domain / AAD join

    /// <summary>NetGetAadJoinInformation + NetGetJoinInformation. JoinStatus is one of
    /// "none" | "unjoined" | "workgroup" | "AD"; IsAADJoined is set only for a device-joined
    /// AAD state on an AD or workgroup machine.</summary>
    public static DomainJoinInfo GetDomainJoinInfo()
    {
        var info = new DomainJoinInfo { JoinStatus = "none", IsAADJoined = false };
        var aadJoinInfo = IntPtr.Zero;
        var nameBuffer = IntPtr.Zero;

        try
        {
            // The status is checked below; the join type is read regardless of whether this call
            // succeeded, or whether Windows has it at all (before Windows 10 it does not).
            int aadStatus;
            try
            {
                aadStatus = NativeMethods.NetGetAadJoinInformation(null, out aadJoinInfo);
            }
            catch (EntryPointNotFoundException)
            {
                aadStatus = -1;
            }

            // The return code is ignored; on failure bufferType stays 0 and the switch yields
            // "none".
            _ = NativeMethods.NetGetJoinInformation(null, out nameBuffer, out var bufferType);
            info.JoinStatus = (bufferType) switch
            {
                NativeMethods.NetSetupUnjoined => "unjoined",
                NativeMethods.NetSetupWorkgroupName => "workgroup",
                NativeMethods.NetSetupDomainName => "AD",
                _ => "none",
            };

            // NET_ERR_SUCCESS == 0; the native join_type Azure == 1. The struct's first field
            // is the join type, read as an int.
            if (aadStatus == 0 && aadJoinInfo != IntPtr.Zero)
            {
                // Reads only the first int of the returned structure; no other field is touched.
                var deviceJoined = Marshal.ReadInt32(aadJoinInfo);
                if (deviceJoined == 1
                    && (string.Equals(info.JoinStatus, "AD", StringComparison.Ordinal)
                        || string.Equals(info.JoinStatus, "workgroup", StringComparison.Ordinal)))
                {
                    info.IsAADJoined = true;
                }
            }

            return info;
        }
        catch
        {
            return info;
        }
        finally
        {
            // Both native buffers are freed here on every path, including after an exception, and
            // only when they were allocated.
            if (nameBuffer != IntPtr.Zero)
            {
                NativeMethods.NetApiBufferFree(nameBuffer);
            }

            if (aadJoinInfo != IntPtr.Zero)
            {
                NativeMethods.NetFreeAadJoinInformation(aadJoinInfo);
            }
        }
    }

    // ------------------------------------------------------------------ helpers

    /// <summary>Placeholder for the managed-APIs fingerprint set: no stable fingerprint exists
    /// yet, so the DeviceMgmtManagedApis bit is never set in this build.</summary>
    private static bool DetectManagedApis() => false;

    // -------------------------------------------------- registry probe helpers

    /// <summary>The registry "key exists" probe checks BOTH hives and BOTH views (64-bit view +
    /// 32-bit WOW6432Node view) for every path: an HKCU-only install still yields its bit, and a
    /// WOW6432Node-only install is not missed by the 64-bit view alone.</summary>
    private static bool AnyKeyExistsAnyHiveAnyView(params string[] paths)
    {
        // Order is path, then hive, then view; the first key found stops the search.
        foreach (var path in paths)
        {
            foreach (var hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
            {
                foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
                {
                    try
                    {
                        // Each base key is opened and disposed per attempt, so one failing view
                        // does not affect the others.
                        using var baseKey = RegistryKey.OpenBaseKey(hive, view);
                        using var key = baseKey?.OpenSubKey(path);
                        if (key != null)
                        {
                            return true;
                        }
                    }
                    catch
                    {
                        // Unreadable location — try the next one.
                    }
                }
            }
        }

        return false;
    }

    /// <summary>HKLM "key exists" probe: an absent subkey → null → false, never throws.</summary>
    private static bool HklmKeyExists(string path)
    {
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(path);
            return key != null;
        }
        catch
        {
            return false;
        }
    }

    private static string? ReadHklmString(string path, string valueName)
    {
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(path);
            // A value of another registry type (for example a DWORD) reads as null, not as its
            // text.
            return key?.GetValue(valueName) as string;
        }
        catch
        {
            return null;
        }
    }

    private static string? NullIfEmpty(string value) => string.IsNullOrEmpty(value) ? null : value;

    private static string Safe(Func<string> fetch)
    {
        try
        {
            // A null result is reported as empty, so callers only ever check for empty strings.
            return fetch() ?? string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    public struct DomainJoinInfo
    {
        public string JoinStatus; // "none" | "unjoined" | "workgroup" | "AD"
        public bool IsAADJoined;
    }

    private static class NativeMethods
    {
        // Geo
        internal const int GEOCLASS_NATION = 16;
        internal const int GEO_ISO2 = 4;

        // Join status
        internal const int NetSetupUnknownStatus = 0;
        internal const int NetSetupUnjoined = 1;
        internal const int NetSetupWorkgroupName = 2;
        internal const int NetSetupDomainName = 3;

        // RtlGetVersion (ntdll)
        [DllImport("ntdll.dll", CharSet = CharSet.Unicode)]
        internal static extern int RtlGetVersion(ref RTL_OSVERSIONINFOEXW versionInfo);

        // Geo + UI language (kernel32)
        [DllImport("kernel32.dll")]
        internal static extern int GetUserGeoID(int geoClass);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        internal static extern int GetGeoInfoW(
            int location,
            int geoType,
            [Out] char[] geoData,
            int geoDataCount,
            int langId);

        [DllImport("kernel32.dll")]
        internal static extern ushort GetUserDefaultUILanguage();

        // AAD/domain join (netapi32)
        [DllImport("netapi32.dll")]
        internal static extern int NetGetAadJoinInformation(
            [MarshalAs(UnmanagedType.LPWStr)] string tenantId,
            out IntPtr joinInfo);

        [DllImport("netapi32.dll")]
        internal static extern void NetFreeAadJoinInformation(IntPtr joinInfo);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        internal static extern uint NetGetJoinInformation(
            [MarshalAs(UnmanagedType.LPWStr)] string server,
            out IntPtr nameBuffer,
            out int bufferType);

        [DllImport("netapi32.dll")]
        internal static extern int NetApiBufferFree(IntPtr buffer);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct RTL_OSVERSIONINFOEXW
        {
            public uint dwOSVersionInfoSize;
            public uint dwMajorVersion;
            public uint dwMinorVersion;
            public uint dwBuildNumber;
            public uint dwPlatformId;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;

            public ushort wServicePackMajor;
            public ushort wServicePackMinor;
            public ushort wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }
    }
}
