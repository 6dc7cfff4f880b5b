/*
 * Reads plugin settings from the Windows registry under HKLM, plus the current AutoCAD release
 * from HKCU. Each method opens keys read-only with using declarations and returns an empty string
 * or a default when a key is missing, so callers such as Updater treat an empty GUID as absent.
 */
using Microsoft.Win32;
using System;
using BelviLix.Plugins.Updater;

namespace BelviLix.Plugins
{
    public static class WinRegistryReader
    {
        public static string GetPluginGuid(string registrySubKey, string registryValue)
        {
            // The subkey is appended under a fixed vendor key in HKLM.
            string regPath = @"SOFTWARE\Welvidor Oy\" + registrySubKey;
            using var regKey = Registry.LocalMachine.OpenSubKey(regPath);
            if (regKey != null)
            {
                // A present key without this value returns null rather than an empty string.
                return (string)regKey.GetValue(registryValue);
            }
            return string.Empty;
        }

        public static string GetUpdaterLocationsUrl()
        {
            try
            {
                string regPath = @"SOFTWARE\Welvidor Oy\Plugin Manager";
                using RegistryKey regKey = Registry.LocalMachine.OpenSubKey(regPath);

                if (regKey != null)
                {
                    // Any exception, such as a denied key, returns an empty string.
                    return (string)regKey.GetValue("LocationListURL", string.Empty);
                }
            }
            catch (Exception e)
            {
                return string.Empty;
            }

            return string.Empty;
        }

        public static string GetPluginGuid(string pluginsRegistrySubKey)
        {
            var appPath = @"Software\Autodesk\AutoCAD";
            using var appKey = Registry.CurrentUser.OpenSubKey(appPath);
            if (appKey != null)
            {
                // The release is read from CurVer in HKCU, then the product from CurVer inside
                // that release key, and the GUID from the matching Applications subkey under HKLM.
                string release = (string)appKey.GetValue("CurVer");
                using var curVerKey = appKey.OpenSubKey(release);
                if (curVerKey != null)
                {
                    string product = (string)curVerKey.GetValue("CurVer");
                    var regPath = appPath + @"\" + release + @"\" + product + @"\Applications\" + pluginsRegistrySubKey;
                    using var regKey = Registry.LocalMachine.OpenSubKey(regPath);
                    if (regKey != null)
                    {
                        return (string)regKey.GetValue("CurrentGuid");
                    }
                }
            }

            return string.Empty;
        }

        public static string GetPluginCommonGuid(string pluginsRegistrySubKey, string platform)
        {
            // Any platform other than the Revit token reads the ForAutoCAD branch.
            var regSubPath = platform == UpdaterPlatform.Revit ? "ForRevit" : "ForAutoCAD";

            // Path.Combine adds the backslash between the base key and the branch name.
            string regPath = System.IO.Path.Combine(@"SOFTWARE\Welvidor Oy\Plugins", regSubPath);
            using var regKey = Registry.LocalMachine.OpenSubKey(regPath);
            if (regKey != null)
            {
                using var pluginKey = regKey.OpenSubKey(pluginsRegistrySubKey);
                if (pluginKey != null)
                {
                    return (string)pluginKey.GetValue("CurrentGuid");
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Get Plugin Cloud API server.
        /// READ ONLY registry setting.
        /// 1 (default);
        /// 2 (next);
        /// 3 (dev);
        /// </summary>
        /// <param name="manufacturerName"></param>
        /// <param name="moduleName"></param>
        /// <returns></returns>
        public static int GetPluginCloudApiServer(string manufacturerName, string moduleName)
        {
            try
            {
                // Default, nothing defined or readong from reg. failed (except)
                string regPath = @"SOFTWARE\"+ manufacturerName + @"\" + moduleName;
                using var regKey = Registry.LocalMachine.OpenSubKey(regPath);
                if (regKey == null)
                    return 1;

                // A value that is not an int makes the cast throw, and the catch returns 1;
                // integers outside 1 to 3 also fall back to 1, e.g. 5 gives 1.
                int server = (int)regKey.GetValue("CloudAPIServer", 1);

                // Check just in case
                return server == 1 || server == 2 || server == 3 ? server : 1;
            }
            catch
            {
                return 1;
            }
        }
    }
}
