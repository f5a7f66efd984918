/*
 * Reads a machine-wide policy flag from the registry when Init is called and exposes it through
 * the static PersistentIcaEnabled field, which stays false until then.
 */
using Microsoft.Win32;

namespace LaunchProgressNotification
{
    public class ToastConfig
    {
        private static string PersistentIcaRegKey = "SOFTWARE\\Policies\\Obrotro\\ICA Client\\PersistentICA";
        private static string EnablePersistentIcaReg = "Enabled";

        public static bool PersistentIcaEnabled = false;
        public static void Init()
        {
            PersistentIcaEnabled = IsPersistentIcaEnabled();
        }
        private static bool IsPersistentIcaEnabled()
        {
            bool isPersistentIcaEnabled = false;

            using (RegistryKey? key = Registry.LocalMachine.OpenSubKey(PersistentIcaRegKey))
            {
                if (key != null)
                {
                    // The value must be stored as a string; bool.TryParse accepts True or False in
                    // any case, and anything else, such as 1, leaves the flag false.
                    var keyValue = (string?)key.GetValue(EnablePersistentIcaReg);
                    if (keyValue != null)
                    {
                        bool.TryParse(keyValue, out isPersistentIcaEnabled);
                    }
                }
            }

            return isPersistentIcaEnabled;
        }
    }
}
