using System;
using Microsoft.Win32;

namespace Dravavik.Configuration.Helper
{
    /// <summary>
    /// Writes the WebBrowser emulation value for this executable under the current user's hive.
    /// </summary>
    public class BrowserEmulation
    {
        // Internet Explorer Root Key
        private const string InternetExplorerRootKey = @"Software\Microsoft\Internet Explorer";

        // For setting Browser Emulation mode
        private const string BrowserEmulationKey = InternetExplorerRootKey + @"\Main\FeatureControl\FEATURE_BROWSER_EMULATION";

        /// <summary>
        /// Sets the emulation version of the WebBrowser control
        /// for the current program.
        /// </summary>
        /// <returns>Whether the process succeeded.</returns>
        public static bool SetBrowserEmulationVersion(BrowserEmulationVersion browserEmulationVersion)
        {
            // Stays false if the key is missing or access is denied.
            bool result = false;

            try
            {
                // Opened writable; returns null when the key does not exist, and the key is not
                // created here.
                var  key = Registry.CurrentUser.OpenSubKey(BrowserEmulationKey, true);

                if (key != null)
                {
                    // The value name is the executable's file name only, so copies of the program
                    // with other file names get separate entries.
                    string programName = System.IO.Path.GetFileName(System.Environment.GetCommandLineArgs()[0]);

                    // Default means no override, so the entry is removed and the control falls
                    // back to its built-in mode.
                    if (browserEmulationVersion != BrowserEmulationVersion.Default)
                    {
                        // if it is a valid value, update or create the value
                        key.SetValue(programName, (int)browserEmulationVersion, RegistryValueKind.DWord);
                    }
                    else
                    {
                        // otherwise, remove the existing value
                        key.DeleteValue(programName, false);
                    }
                    // Reached only after the write or delete completed without an exception.
                    result = true;
                }
            }
            catch (System.Security.SecurityException)
            {
                // The user does not have the permissions required to read from the registry key.
            }
            catch (System.UnauthorizedAccessException)
            {
                // The user does not have the necessary registry rights.
            }

            return result;
        }
    }
}
