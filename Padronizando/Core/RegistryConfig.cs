/*
 * Stores named string values under one HKCU key. Each method catches every exception, so a failure
 * makes Read return null and makes the other methods do nothing.
 */
using Microsoft.Win32;

namespace Padronizando.Core
{
    /// <summary>
    /// Stores configuration in HKEY_CURRENT_USER\EldaNor\Padronizando.
    /// </summary>
    public static class RegistryConfig
    {
        /// <summary>
        /// This full-path form is used only by Registry.GetValue. SubKeyPath is the same key given
        /// relative to CurrentUser, so the two constants must stay in step.
        /// </summary>
        private const string RegistryPath = @"HKEY_CURRENT_USER\EldaNor\Padronizando";
        private const string SubKeyPath = @"EldaNor\Padronizando";

        public static string Read(string name)
        {
            try
            {
                // A missing key or missing value gives null, the same result as an exception.
                return Registry.GetValue(RegistryPath, name, null)?.ToString();
            }
            catch
            {
                return null;
            }
        }

        public static void Write(string name, string value)
        {
            try
            {
                // CreateSubKey opens the key, or creates it if it does not exist yet.
                using (var key = Registry.CurrentUser.CreateSubKey(SubKeyPath))
                {
                    key?.SetValue(name, value);
                }
            }
            catch { }
        }

        public static void Delete(string name)
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(SubKeyPath, true))
                {
                    // Passing false means a value that does not exist is not treated as an error.
                    key?.DeleteValue(name, false);
                }
            }
            catch { }
        }

        public static void DeleteAll()
        {
            try
            {
                // Removes the key together with every value under it. Passing false tolerates a
                // key that is already gone.
                Registry.CurrentUser.DeleteSubKeyTree(SubKeyPath, false);
            }
            catch { }
        }
    }
}
