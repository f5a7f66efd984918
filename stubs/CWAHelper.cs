// Stand-in for the product's client helper library (UtilityDotNet), which can't be had here.
// It reads and writes the client's values under its install key in the registry: HKLM first,
// then HKCU for reads, HKCU for writes. A missing value reads as empty.
using System.Globalization;
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace UtilityDotNet
{
    [SupportedOSPlatform("windows")]
    public class CWAHelper
    {
        private const string InstallKeyPath = @"Software\Obrotro\Install\ICA Client";

        public void SaveLastSessionLaunchAttemptedTime()
        {
            Write("LastSessionLaunchAttemptedTime", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
        }

        public void SaveStoreAndGateWayUrlsToRegistry(string storeUrl, string gatewayUrl)
        {
            Write("StoreUrl", storeUrl);
            Write("GatewayUrl", gatewayUrl ?? string.Empty);
        }

        public string GetAppVersionForWindows() => Read("Version");

        /// <summary>
        /// The install folder as the installer stores it, ending with a path separator.
        /// </summary>
        public string GetClientInstallPath() => Read("InstallFolder");

        public string GetStoredClientIdForWindows() => Read("ClientId");

        /// <summary>
        /// Makes a new client id and stores it, so that later reads of the stored id find it.
        /// </summary>
        public string GetClientIdForWindows()
        {
            string clientId = Guid.NewGuid().ToString();
            Write("ClientId", clientId);
            return clientId;
        }

        private static string Read(string valueName)
        {
            using RegistryKey machineKey = Registry.LocalMachine.OpenSubKey(InstallKeyPath);
            if (machineKey?.GetValue(valueName) is string machineValue)
            {
                return machineValue;
            }

            using RegistryKey userKey = Registry.CurrentUser.OpenSubKey(InstallKeyPath);
            return userKey?.GetValue(valueName) as string ?? string.Empty;
        }

        private static void Write(string valueName, string value)
        {
            using RegistryKey key = Registry.CurrentUser.CreateSubKey(InstallKeyPath);
            key.SetValue(valueName, value, RegistryValueKind.String);
        }
    }
}
