// Stand-in for the product's desktop-lock configuration library (DesktopLockConfigHelper), which
// can't be had here. It reads the desktop-lock policy from the registry the way ToastConfig reads
// its policy.
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace DesktopLockConfigHelper
{
    [SupportedOSPlatform("windows")]
    public class DesktopLockConfigHelper
    {
        private const string DesktopLockPolicyKey = @"SOFTWARE\Policies\Obrotro\ICA Client\DesktopLock";
        private const string EnabledValueName = "Enabled";

        /// <summary>
        /// configString gets the policy value as it was read, or an empty string when it is
        /// missing. Only "true" (case-insensitive) enables desktop lock.
        /// </summary>
        public bool IsDesktopLockEnabled(out string configString, IntPtr reserved)
        {
            using RegistryKey key = Registry.LocalMachine.OpenSubKey(DesktopLockPolicyKey);
            configString = key?.GetValue(EnabledValueName) as string ?? string.Empty;
            return bool.TryParse(configString, out bool enabled) && enabled;
        }
    }
}
