/*
 * Stores the App-Protection usage count as a REG_DWORD under the current user's key. Read returns
 * null when the key or value is missing or not a DWORD. Write opens the key but does not create
 * it, so it throws when the key is absent.
 */
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace Shared;

/// <summary>
/// Concrete App-Protection usage store: HKCU\Software\Obrotro\AppProtection\Telemetry, REG_DWORD
/// under ValueName, parsed as an unsigned 32-bit integer.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class RegistryLasAppProtectionUsageStore : ILasAppProtectionUsageStore
{
    internal const string SubKeyPath = @"Software\Obrotro\AppProtection\Telemetry";

    internal const string ValueName = "AppPUsageToLUI";

    public long? Read()
    {
        using var key = Registry.CurrentUser.OpenSubKey(SubKeyPath);
        var value = key?.GetValue(ValueName);
        // A DWORD comes back as a signed int, and the uint cast keeps its bits, so -1 reads as
        // 4294967295.
        return value is int i ? (uint)i : null; // missing/typed-wrong = null
    }

    public void Write(long value)
    {
        using var key = Registry.CurrentUser.OpenSubKey(SubKeyPath, writable: true)
            ?? throw new InvalidOperationException("HKCU\\Software\\Obrotro\\AppProtection\\Telemetry could not be opened for write; App-Protection usage was not reset.");
        // The reverse casts store 4294967295 as int -1, the same 32 bits.
        key.SetValue(ValueName, unchecked((int)(uint)value), RegistryValueKind.DWord);
    }
}
