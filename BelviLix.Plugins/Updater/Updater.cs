/*
 * Runs the external PluginUpdater.exe for one plugin and reports its exit code. A constructor
 * resolves the executable path and the platform token, and reads the plugin GUID from the registry
 * through WinRegistryReader. Check then tests these values, starts the process with quoted
 * arguments and waits for it to exit. The updatesChecked flag makes each later Check on the same
 * instance return 0 without starting the process.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace BelviLix.Plugins.Updater
{
    public class Updater
    {
        private const string Executable = "PluginUpdater.exe";
        /// <summary>
        /// Set only after a started process exits, so a failed precondition lets a later Check try
        /// again.
        /// </summary>
        private bool updatesChecked;
        private string platform;
        private string pluginGuid;
        private string executable;

        public string PluginName { get; set; }

        public Updater(string executablePath, string platform, string pluginName, string pluginsRegistrySubKey, bool mcacaCommon = false)
        {
            executable = System.IO.Path.Combine(executablePath, Executable);
            this.platform = platform;
            PluginName = pluginName;
            // The Revit platform, or mcacaCommon, reads the shared GUID under the platform's
            // Plugins key; otherwise the GUID comes from the current AutoCAD release's
            // Applications key.
            pluginGuid = (this.platform == UpdaterPlatform.Revit) ? WinRegistryReader.GetPluginCommonGuid(pluginsRegistrySubKey, this.platform)
                         : mcacaCommon ? WinRegistryReader.GetPluginCommonGuid(pluginsRegistrySubKey, this.platform)
                                       : WinRegistryReader.GetPluginGuid(pluginsRegistrySubKey);
        }

        public Updater(string executablePath, string platform, string pluginName, string registrySubKey, string registryValue)
        {
            executable = System.IO.Path.Combine(executablePath, Executable);
            this.platform = platform;
            PluginName = pluginName;
            // Reads the GUID from a named value under the vendor key instead of the platform keys.
            pluginGuid = WinRegistryReader.GetPluginGuid(registrySubKey, registryValue);
        }

        /// <summary>
        /// Negative results name the first missing input: -1 platform, -2 plugin name, -3 GUID, -4
        /// executable file; otherwise the updater's own exit code is returned.
        /// </summary>
        public int Check(bool ignoreUnistallDataFromWinReg = false)
        {
            if (updatesChecked)
            {
                return 0;
            }
            if (string.IsNullOrEmpty(platform))
            {
                return -1;
            }
            if (string.IsNullOrEmpty(PluginName))
            {
                return -2;
            }
            if (string.IsNullOrEmpty(pluginGuid))
            {
                return -3;
            }
            if (!System.IO.File.Exists(executable))
            {
                return -4;
            }            

            Process p = null;
            if (!ignoreUnistallDataFromWinReg)
            {
                p = Process.Start(executable, QuoteArgument(platform) + " " + QuoteArgument(PluginName) + " " + QuoteArgument(pluginGuid));
            }
            else
            {
                // This form appends two empty quoted arguments and a final "yes" after the three
                // usual ones.
                p = Process.Start(executable, " " + QuoteArgument(platform) + " " + QuoteArgument(PluginName) + " " + QuoteArgument(pluginGuid) + " \"" + string.Empty + "\" \"" + string.Empty +  "\" \"yes\"");
            }

            using (p)
            {
                // Polls every 500 ms, blocking the calling thread until the updater exits.
                while (!p.HasExited)
                {
                    System.Threading.Thread.Sleep(500);
                }
                updatesChecked = true;
                return p.ExitCode;
            }
        }

        private static string QuoteArgument(string value)
        {
            // Quotes by Windows command-line rules: backslashes before a quote are doubled and the
            // quote is escaped, so say "hi" becomes "say \"hi\""; null becomes "".
            var escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they do not escape the closing quote: C:\dir\
            // becomes "C:\dir\\".
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }
    }
    /// <summary>
    /// Platform tokens passed as the updater's first argument and compared by the constructor and
    /// WinRegistryReader.
    /// </summary>
    public class UpdaterPlatform
    {
        public const string Revit = "mcrev";
        public const string AutoCad = "mcaca";

    }
    /// <summary>
    /// Registry subkey names per plugin and platform; several constants share one value and so read
    /// the same key.
    /// </summary>
    public class UpdaterRegistryKey
    {
        // Autodesk mcaca plugin reg. key
        public const string AutoCAD__Manufacturer__ = "__Manufacturer__";

        public const string AutoCADDalvivia = "DalviviaWeb";
        public const string AutoCADTTM = "ELMEVIKBelviLixPlugin";
        public const string AutoCADSiemens = "SiemensBelviLixPlugin";
        public const string AutoCADDorbelia = "Dorbelia";
        public const string AutoCADZenrilixRUD = "Zenrilix";
        public const string AutoCADZenrilixProSilencer = "ProSilencer";
        public const string AutoCADZenrilixAHUDesign = "SwAHUD";
        public const string AutoCADObrevelCAD = "Obrevel";
        public const string AutoCADObrevelConfigurator = "Obrevel";
        public const string AutoCADSolribexExSelectPro = "EXselectPROplugin";
        public const string AutoCADSylatoSelvivan = "Sylato-Selvivan";
        public const string AutoCADBrinevanVentX = "BrinevanVentXBelviLixPlugin";
        public const string AutoCADBrinevanTuiskuX= "BrinevanTuiskuXBelviLixPlugin";
        public const string AutoCADSolreren = "SolrerenBelviLixPlugin";

        // Autodesk mcrev (Revit) plugin reg. key
        public const string Revit__Manufacturer__ = "__Manufacturer__";

        public const string RevitDalvivia = "Dalvivia";
        public const string RevitFentarioEpf = "FENTARIO";
        public const string RevitDorbelia = "Dorbelia";
        public const string RevitZenrilixRUD = "Zenrilix";
        public const string RevitZenrilixProSilencer = "Zenrilix";
        public const string RevitZenrilixAHUDesign = "Zenrilix";
        public const string RevitObrevelCAD = "Obrevel";
        public const string RevitObrevelDesign = "Obrevel";
        public const string RevitObrevelConfigurator = "Obrevel";
        public const string RevitSolribexExSelectPro = "ExSelectPro";
        public const string RevitBrinevanVentX = "Brinevan";
        public const string RevitBrinevanHuuvaX = "Brinevan";
        public const string RevitBrinevanTuiskuX = "Brinevan";
        public const string RevitDorritor = "Dorritor";
        public const string RevitGalbenix = "Galbenix";
        public const string RevitSyviRia = "SyviRia";

    }
}
