using BelviLix.Plugins.Models;
using BelviLix.Plugins.Statistics;
using BelviLix.Plugins.Updater;
using BelviLixPluginStatistics;
using System;
using Win32 = System.Windows;
using Action = BelviLixPluginStatistics.Action;

namespace BelviLix.Plugins.Application
{
    /// <summary>
    /// Base for each plugin application. The constructor creates the statistics component;
    /// Initialize opens it and Close flushes it. CustomerData must be set before AddStatistics is
    /// called.
    /// </summary>
    public abstract class BasePluginApplication
    {
        /// <summary>
        /// Static, so it is shared by every plugin application in the process. It is set only after
        /// a check that finds no updates, so a check that finds updates is repeated on the next
        /// call.
        /// </summary>
        private static bool updatesChecked = false;

        /// <summary>
        /// Plugin name text
        /// </summary>
        public string PluginName { get; set; }

        /// <summary>
        /// Handle the plugin statistics
        /// </summary>
        public BelviLixPluginStatistics.BelviLixPluginStatistics DBPluginStats { get; set; }

        /// <summary>
        /// Read by CreateStatistics for manufacturer, module and application names. A null value
        /// fails there.
        /// </summary>
        public CustomerData CustomerData { get; set; }

        /// <summary>
        /// Show exceptions to the user
        /// </summary>
        public void ShowException(Exception ex, string applicationNameVersion)
        {
            Win32::MessageBox.Show(ex.Message, applicationNameVersion);
        }

        /// <summary>
        /// Plugin applications constructor
        /// </summary>
        /// <param name="pluginName"></param>
        public BasePluginApplication(string pluginName)
        {
            PluginName = pluginName;

            // instantiate the database handling component
            DBPluginStats = new BelviLixPluginStatistics.BelviLixPluginStatistics();
        }

        /// <summary>
        /// Plugin application initialization
        /// </summary>
        public virtual void Initialize()
        {
            // Same call as InitializeStatsDB, for subclasses that extend the lifecycle through the
            // virtual method.
            DBPluginStats.InitializeStatistics(TelemetryServer.South);
        }

        /// <summary>
        /// Plugin application close phase
        /// </summary>
        public virtual void Close()
        {
            DBPluginStats.FlushStatistics();
        }

        /// <summary>
        /// Initialize statistics database
        /// </summary>
        public void InitializeStatsDB()
        {            
            DBPluginStats.InitializeStatistics(TelemetryServer.South);
        }

        /// <summary>
        /// Flush statistics database
        /// </summary>
        public void CloseStatsDB()
        {
            DBPluginStats.FlushStatistics();
        }

        //action: 0-INS, 1-MOD, 2-DEL, 3-EXE
        /// <summary>
        /// Add usage statistics of the plugin
        /// </summary>
        /// <param name="action"></param>
        /// <param name="productCode"></param>
        /// <param name="productVariantCode"></param>
        public void AddStatistics(object callingClass, Action action, string productCode, string productVariantCode, string platform, string platformVersion, string productClass, string customClass)
        {
            // Stays empty when the caller is none of the listed application types.
            string discipline = string.Empty;

            
            // Discipline comes from the runtime type of the caller, so a new application type
            // records an empty discipline until it is added to one of these checks.
            if (callingClass is Ventilation.VentilationApplication || callingClass is AHU.AhuPluginApplication || callingClass is Hood.HoodApplication)
            {
                discipline = Discipline.Ventilation;
            }

            if (callingClass is Shunt.ShuntApplication || callingClass is Pump.PumpApplication)
            {
                discipline = Discipline.Piping;
            }

            PluginStats pluginStat = CreateStatistics(action, platform, platformVersion, productCode, productVariantCode, discipline, productClass, customClass);

            // Insert has its own store call; every other action shares the update call. An action
            // outside these cases is built into a record but never stored.
            switch (action)
            {
                case Action.Insert:
                    DBPluginStats.AddInsertStatistics(pluginStat);
                    break;

                case Action.Modify:   // MOD, DEL, EXE
                case Action.Delete:
                case Action.Execute:
                    DBPluginStats.AddUpdateStatistics(pluginStat);
                    break;
            }
        }

        /// <summary>
        /// Get the plugin's product version
        /// </summary>
        /// <returns>Product version as string</returns>
        public string GetAssemblyPluginVersion(string format)
        {
            // get the assembly version
            Version version = System.Reflection.Assembly.GetCallingAssembly().GetName().Version;

            string result;

            // Any format string other than these two falls back to the full four-part version
            // text.
            switch (format)
            {
                case "{0}.{1}.{2}":
                    result = string.Format(format, version.Major, version.Minor, version.Build);
                    break;

                case "{0}{1}{2}":
                    // Minor and build are padded to two digits, so 1.2.3 becomes "10203". A part
                    // of 100 or more gives three digits and an ambiguous result.
                    result = string.Format(format, version.Major, version.Minor.ToString().PadLeft(2, '0'), version.Build.ToString().PadLeft(2, '0'));
                    break;

                default:
                    result = version.ToString();
                    break;
            }

            return result;
        }

        /// <summary>
        ///     Get assembly's plugin version
        /// </summary>
        /// <returns>Product version as Version object</returns>
        public Version GetAssemblyPluginVersion()
        {
            // get the assembly version

            return System.Reflection.Assembly.GetCallingAssembly().GetName().Version;
        }

        /// <summary>
        /// Get plugin assembly title
        /// </summary>
        /// <returns></returns>
        public string GetAssemblyTitle()
        {
            // GetCallingAssembly reports the assembly that called this method, not this library.
            // The cast yields null when that assembly has no title attribute, and the next line
            // then throws.
            System.Reflection.AssemblyTitleAttribute title = (System.Reflection.AssemblyTitleAttribute)
                Attribute.GetCustomAttribute(System.Reflection.Assembly.GetCallingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute), false);

            return title.Title;
        }

        /// <summary>
        /// Get BelviLix version
        /// </summary>
        /// <returns></returns>
        public virtual int GetBelviLixVersion()
        {
            // Base value. Subclasses that know the host version override this.
            return 0;
        }

        public virtual void WriteLogComment(Exception e, string comment)
        {
        }

        /// <summary>
        /// Check for updates
        /// </summary>
        /// <param name="updater">Updater, that is used to search for updates.</param>
        /// <returns>True, if some updates were found. Otherwise False.</returns>
        public virtual bool CheckForUpdates(Updater.Updater updater)
        {
            // Any failure during the check is caught, the flag is left unset, and false is
            // returned, so the next call tries again.
            try
            {
                // check updates in server
                if (!updatesChecked && updater.Check(false) > 0)
                {
                    return true;
                }

                updatesChecked = true;
            }
            catch (Exception ee)
            {
                string message = "Check for updates failed." + Environment.NewLine + ee.Message;
            }

            return false;
        }

        /// <summary>
        /// Create plugin statistics
        /// </summary>
        /// <param name="action"></param>
        /// <param name="platform"></param>
        /// <param name="platformVersion"></param>
        /// <param name="productCode"></param>
        /// <param name="productVariantCode"></param>
        /// <returns></returns>
        private PluginStats CreateStatistics(Action action, string platform, string platformVersion, string productCode, string productVariantCode,
                                             string discipline, string productClass, string customClass)
        {
            return new PluginStats
            {
                Action = action,
                ManufacturerName = CustomerData.ManufacturerName,
                ManufacturerId = CustomerData.ManufacturerId,
                ModuleName = CustomerData.ModuleName,
                Platform = platform,
                PlatformVersion = platformVersion,
                PluginName = CustomerData.ApplicationName,
                PluginVersion = InstallationInfo.GetInstance().GetApplicationVersion().ToString(),
                ProductCode = productCode,
                VariantCode = productVariantCode,
                Discipline = discipline,
                ProductClass = productClass,
                CustomClass = customClass
            };
        }
    }
}
