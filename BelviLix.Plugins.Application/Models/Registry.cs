using Microsoft.Win32;
using System;
using System.Linq;

namespace BelviLix.Plugins.Application.Models
{
    /// <summary>
    /// Handles Windows registry.
    /// </summary>
    public static class Registry
    {
        /// <summary>
        /// Reads string value from Windows registry.
        /// </summary>
        /// <param name="keyName">Registry entry.</param>
        /// <param name="valueName">Name of the field in registry entry.</param>
        /// <param name="value">String value, that is got from registry.</param>
        /// <returns>True, if region reading was successfully executed. Otherwise False.</returns>
        public static bool ReadString(string keyName, string valueName, ref string value)
        {
            // Any exception shows a dialog and returns false. An absent value or key also returns
            // false, and in both cases value is left unchanged.
            try
            {
                string entry;

                // The cast throws when the stored value is not a string, so a value of another
                // registry type also ends in the error dialog.
                entry = (string)Microsoft.Win32.Registry.GetValue(keyName, valueName, null);

                if (entry != null)
                    value = string.Copy(entry);
                else
                    return false;
            }
            catch(Exception ex)
            {
                // Without a running WPF application the dialog has no owner window.
                System.Windows.MessageBox.Show(System.Windows.Application.Current?.MainWindow, ex.Message, "Windows registry handling error",
                   System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Write string to registry.
        /// </summary>
        /// <param name="keyName">Registry entry.</param>
        /// <param name="valueName">Name of the field in registry entry.</param>
        /// <param name="value">String value, that is put into registry.</param>
        /// <returns>True, if region writing was successfully executed. Otherwise False.</returns>
        public static bool WriteString(string keyName, string valueName, string value)
        {
            try
            {
                // SetValue creates the key when it is missing. The key name must start with a
                // valid root such as HKEY_CURRENT_USER.
                Microsoft.Win32.Registry.SetValue(keyName, valueName, value);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(System.Windows.Application.Current?.MainWindow, ex.Message, "Windows registry handling error",
                   System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }

            return true;
        }
    }
}
