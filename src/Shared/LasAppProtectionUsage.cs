using System.Runtime.Versioning;
using Microsoft.Win32;

namespace Shared;

/// <summary>
/// Consumes the native client's App-Protection usage registry DWORD at
/// HKCU\Software\Obrotro\AppProtection\Telemetry (read + selective clear of the sent bits).
/// The storage layer is behind a thin seam (<see cref="ILasAppProtectionUsageStore"/>) so the
/// clear/drop-bits logic is host-testable; the concrete store wraps
/// SubKeyPath="Software\Obrotro\AppProtection\Telemetry" and ValueName="AppPUsageToLUI".
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class LasAppProtectionUsage
{
    private const long DwordMask = 0xFFFFFFFFL;

    private readonly ILasAppProtectionUsageStore _store;

    internal LasAppProtectionUsage()
        : this(new RegistryLasAppProtectionUsageStore())
    {
    }

    internal LasAppProtectionUsage(ILasAppProtectionUsageStore store)
    {
        _store = store;
    }

    /// <summary>Reads the raw registry DWORD (missing value, key, or malformed type = 0), masked
    /// to 32 unsigned bits.</summary>
    internal long Read()
    {
        try
        {
            // A null store result reads as 0; the mask keeps only the low 32 bits, so the result
            // ranges from 0 to 4294967295.
            return (_store.Read() ?? 0L) & DwordMask;
        }
        catch
        {
            return 0; // missing value/key, malformed type, OR an unreadable store = 0
        }
    }

    /// <summary>Reads the value, clears only the bits in <paramref name="sentMask"/> (preserving
    /// bits set after the read), writes back the remainder, and returns true iff the write
    /// succeeded (or there was nothing to clear). Full reset = 0xFFFFFFFF.</summary>
    internal bool ClearConsumedBits(long sentMask)
    {
        // Bits above 32 are dropped first, so a mask made only of high bits counts as nothing to
        // clear.
        sentMask &= DwordMask;
        if (sentMask == 0)
        {
            return true; // nothing consumed — a clear is a no-op by contract
        }

        try
        {
            var current = _store.Read();
            if (current is not long value)
            {
                return true; // nothing to clear
            }

            // Example: value 0b1011 with sentMask 0b0011 leaves 0b1000; bits not in the mask,
            // including ones set after sending, survive.
            var remainder = value & ~sentMask & DwordMask;
            // Skips the write when none of the sent bits are still set, so an unchanged value is
            // never rewritten.
            if (remainder == (value & DwordMask))
            {
                return true; // nothing changed
            }

            // A failed write throws and lands in the catch, so false means the bits are still set.
            _store.Write(remainder);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
