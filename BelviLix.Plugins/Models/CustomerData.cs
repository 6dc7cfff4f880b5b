using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Microsoft.Win32;

namespace BelviLix.Plugins.Models
{
    /// <summary>
    /// Configuration of one customer's plugin: names, registry places, web addresses, schema names,
    /// images and the settings of the current session. The instance made last by
    /// CreateCustomerData is also reachable as CustomerSpecificData.
    /// </summary>
    public class CustomerData
    {
        /// <summary>
        /// The customer data of the running plugin, set by CreateCustomerData.
        /// </summary>
        public static CustomerData CustomerSpecificData { get; private set; }

        public string Customer { get; private set; }

        public string ApplicationName { get; private set; }

        public string ManufacturerName { get; set; }

        public string ManufacturerId { get; set; }

        public string ModuleName { get; set; }

        /// <summary>
        /// Full registry key name, hive included, e.g. "HKEY_LOCAL_MACHINE\SOFTWARE\Customer".
        /// </summary>
        public string RegistryFolder { get; set; }

        /// <summary>
        /// Per-user key of the plugin below HKEY_CURRENT_USER.
        /// </summary>
        public string PluginRegistryKey { get; set; }

        /// <summary>
        /// Name of the value under RegistryFolder that holds the web sizing tool's address.
        /// </summary>
        public string ConfiguratorWebAppUrlRegValue { get; set; }

        /// <summary>
        /// Name of the value under RegistryFolder that holds the sizing tool's API address.
        /// </summary>
        public string ConfiguratorApiUrlRegValue { get; set; }

        public Image Logo { get; set; }

        public string ArrowRightSupply { get; set; }

        public string ArrowRightOutdoor { get; set; }

        public string ArrowRightExhaust { get; set; }

        public string ArrowRightExtract { get; set; }

        /// <summary>
        /// Names of the schemas embedded in this library that product XML is validated with.
        /// </summary>
        public List<string> SchemaNames { get; set; }

        public string XMLDownloadUrl { get; set; }

        public string WebApplicationUrl { get; set; }

        public string LogOutAddress { get; set; }

        public Guid SessionGuid { get; set; }

        public DxfConverterSettings DxfConverterSettings { get; set; }

        /// <summary>
        /// True when the web server starts the sizing tool's work itself.
        /// </summary>
        public bool ServerInvokes { get; set; }

        public CustomerData()
        {
            SchemaNames = new List<string>();
            DxfConverterSettings = new DxfConverterSettings();
            XMLDownloadUrl = string.Empty;
            WebApplicationUrl = string.Empty;
            LogOutAddress = string.Empty;
        }

        /// <summary>
        /// Makes the customer data of a plugin and makes it the current CustomerSpecificData. The
        /// manufacturer name is the customer's name until it is set otherwise.
        /// </summary>
        public static CustomerData CreateCustomerData(string customer, string applicationName, string applicationKey, string applicationDataKey, string menuFileName)
        {
            CustomerData customerData = new CustomerData
            {
                Customer = customer,
                ApplicationName = applicationName,
                ManufacturerName = customer
            };
            CustomerSpecificData = customerData;
            return customerData;
        }

        /// <summary>
        /// Application name and installed version, e.g. "Designer plugin 1.2.0.0".
        /// </summary>
        public string GetApplicationNameVersion()
        {
            return ApplicationName + " " + InstallationInfo.GetInstance().GetApplicationVersion();
        }

        /// <summary>
        /// Reads the sizing tool's address from the value named ConfiguratorWebAppUrlRegValue under
        /// RegistryFolder. Gives defaultUrl when the key or the value is absent.
        /// </summary>
        public string GetConfiguratorUrl(string defaultUrl)
        {
            object url = Registry.GetValue(RegistryFolder, ConfiguratorWebAppUrlRegValue, defaultUrl);
            return url == null ? defaultUrl : url.ToString();
        }

        /// <summary>
        /// Deletes the application's temporary folder with everything in it. Files still in use
        /// are left behind.
        /// </summary>
        public void ApplicationTempFilesClear()
        {
            string path = Path.GetTempPath() + ApplicationName;
            if (!Directory.Exists(path))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                try
                {
                    File.Delete(file);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            try
            {
                Directory.Delete(path, true);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    /// <summary>
    /// Which DXF entities the DXF converter draws into a unit's geometry model.
    /// </summary>
    public class DxfConverterSettings
    {
        public bool DrawInserts { get; set; }

        public bool Draw3DFaces { get; set; }

        public bool DrawSplines { get; set; }

        public bool DrawLines { get; set; }

        public bool DrawCircles { get; set; }
    }
}
