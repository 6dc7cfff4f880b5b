using System;
using System.IO;
using System.Reflection;

namespace BelviLix.Plugins
{
    /// <summary>
    /// Where and which version of the plugin is installed. The plugin's libraries are installed
    /// together, so this library's folder and version stand for the installation.
    /// </summary>
    public class InstallationInfo
    {
        private static InstallationInfo instance;
        private static readonly object instanceLock = new object();

        private readonly Assembly assembly;

        private InstallationInfo()
        {
            assembly = typeof(InstallationInfo).Assembly;
        }

        public static InstallationInfo GetInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new InstallationInfo();
                }
                return instance;
            }
        }

        public Version GetApplicationVersion()
        {
            return assembly.GetName().Version;
        }

        public string GetInstallationDirectory()
        {
            return Path.GetDirectoryName(assembly.Location);
        }
    }
}
