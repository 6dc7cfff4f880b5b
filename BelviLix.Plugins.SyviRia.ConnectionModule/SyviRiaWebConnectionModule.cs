/*
 * Opens the external dimensioning UI for a plugin project and turns the XML it leaves behind into
 * a new AhuProject. The method first builds a WebApplicationViewModel from the customer data, the
 * first usable airflow and pressure values of the incoming AHUs, and the connection mode. It then
 * starts the UI executable with quoted arguments and blocks until it exits. Next it reads the XML
 * the UI saved into a per-session temp folder and deserializes it. Finally it rewrites drawing
 * paths, copies connection systems and customer data onto the result, confirms the project ID, and
 * may start a follow-up download.
 */
namespace BelviLix.Plugins.SyviRia.ConnectionModule
{
    using BelviLix.Plugins.Application;
    using BelviLix.Plugins.Application.ConnectionModule;
    using BelviLix.Plugins.Application.Download;
    using BelviLix.Plugins.Application.ViewModels;
    using BelviLix.Plugins.Models;
    using BelviLix.Plugins.Models.AHU;
    using BelviLix.Plugins.UserInterface.Web;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;

    public class SyviRiaWebConnectionModule : WebConnectorModule
    {
        public SyviRiaWebConnectionModule(string dimensioningProgramName, List<Type> knownTypes) : base(dimensioningProgramName, knownTypes) { }

        /// <summary>
        /// Returns null unless the UI process exits with code 1 and leaves an XML file that
        /// deserializes to at least one AHU. retVal stays false if the executable is missing or
        /// Process.Start throws.
        /// </summary>
        public override AhuProject OpenDimensioningSoftware(AhuProject projectIn, CustomerData customerData, ConnectionMode mode, out bool? retVal, string specialName = "", string specialValue = "", bool callerIsRevitPlugin = false, string downloadExtension = ".xml")
        {
            retVal = false;

            WebApplicationViewModel webApplication = new WebApplicationViewModel(customerData.ApplicationName, callerIsRevitPlugin)
            {
                SessionID = customerData.SessionGuid.ToString(),
                DownloadUri = customerData.XMLDownloadUrl + customerData.SessionGuid.ToString() + downloadExtension
            };

            string airFlowSupply = string.Empty;
            string airFlowExtract = string.Empty;
            string pressureDropSupply = string.Empty;
            string pressureDropExtract = string.Empty;
            string pressureDropOutdoor = string.Empty;
            string pressureDropExhaust = string.Empty;

            // For each value, the first AHU holding something other than empty or "0" wins, and
            // later AHUs are read only while the value is still empty or "0". The current value is
            // passed as the fallback. Example: supply airflow "0" on the first AHU, "250" on the
            // second and "300" on the third gives "250".
            if (projectIn?.Ahus != null && projectIn.Ahus.Count > 0)
            {
                foreach (PluginAhu ahu in projectIn.Ahus)
                {
                    if (airFlowSupply == "0" || airFlowSupply == string.Empty)
                    {
                        airFlowSupply = ahu.Properties.GetPropertyValue<string>("AirFlowSupply_ls", airFlowSupply);
                    }
                    if (airFlowExtract == "0" || airFlowExtract == string.Empty)
                    {
                        airFlowExtract = ahu.Properties.GetPropertyValue<string>("AirFlowExtract_ls", airFlowExtract);
                    }
                    if (pressureDropSupply == "0" || pressureDropSupply == string.Empty)
                    {
                        pressureDropSupply = ahu.Properties.GetPropertyValue<string>("PressureDropSupply_Pa", pressureDropSupply);
                    }
                    if (pressureDropExtract == "0" || pressureDropExtract == string.Empty)
                    {
                        pressureDropExtract = ahu.Properties.GetPropertyValue<string>("PressureDropExtract_Pa", pressureDropExtract);
                    }
                    if (pressureDropOutdoor == "0" || pressureDropOutdoor == string.Empty)
                    {
                        pressureDropOutdoor = ahu.Properties.GetPropertyValue<string>("PressureDropOutdoor_Pa", pressureDropOutdoor);
                    }
                    if (pressureDropExhaust == "0" || pressureDropExhaust == string.Empty)
                    {
                        pressureDropExhaust = ahu.Properties.GetPropertyValue<string>("PressureDropExhaust_Pa", pressureDropExhaust);
                    }
                }
            }
            webApplication.AirFlowSupply_ls = airFlowSupply;
            webApplication.AirFlowExtract_ls = airFlowExtract;
            webApplication.PressureDropSupply_Pa = pressureDropSupply;
            webApplication.PressureDropExtract_Pa = pressureDropExtract;
            webApplication.PressureDropOutdoor_Pa = pressureDropOutdoor;
            webApplication.PressureDropExhaust_Pa = pressureDropExhaust;
            webApplication.SpecialName = specialName;
            webApplication.SpecialValue = specialValue;

            // NewProject posts "new", and UpdateProject posts "open" with the first AHU's ParentID
            // and ID. Any other mode leaves PostAction untouched.
            if (mode == ConnectionMode.NewProject)
            {
                webApplication.PostAction = "new";
            }
            else if (mode == ConnectionMode.UpdateProject)
            {
                if (projectIn?.Ahus != null && projectIn.Ahus.Count > 0)
                {
                    webApplication.ProjectID = projectIn.Ahus[0].ParentID;
                    webApplication.AhuID = projectIn.Ahus[0].ID;
                }
                webApplication.PostAction = "open";
            }

            this.connectionMode = mode;
            // The post data is decoded as UTF-8 and appended after "cadLogin=true&" as the query
            // string. When there is no post data, the bare application URL is used.
            string postDataContent = System.Text.Encoding.UTF8.GetString(webApplication.GetPostData());
            if (string.IsNullOrEmpty(postDataContent))
            {
                webApplication.Address = customerData.WebApplicationUrl;
            }
            else
            {
                webApplication.Address = customerData.WebApplicationUrl +
                                            "?cadLogin=true&" +
                                            postDataContent;
            }
            webApplication.LogOutAddress = customerData.LogOutAddress;

            // Launching the UI and reading its output happen only when the plugin UI executable
            // exists. Otherwise retVal stays false and the method returns null at the check below.
            string uiPath = base.GetPluginUiPath();
            bool cancelled = false;
            if (File.Exists(uiPath))
            {
                // The target path is the application temp path, then the session GUID, then the
                // file name of DownloadUri. For example, a DownloadUri ending in "abc.xml" gives
                // "<temp>\<guid>\abc.xml".
                string dlTempPath = Utils.GetApplicationTempPath(customerData.ApplicationName) + "\\" + customerData.SessionGuid.ToString() + "\\" + Path.GetFileName(webApplication.DownloadUri);

                // Clearing the session folder first keeps an XML file from an earlier run from
                // being picked up as this run's result. A failed delete is ignored and the folder
                // is recreated over whatever remains.
                if (Directory.Exists(Path.GetDirectoryName(dlTempPath)))
                {
                    try
                    {
                        Directory.Delete(Path.GetDirectoryName(dlTempPath), true);
                    }
                    catch (Exception) { }
                }

                Directory.CreateDirectory(Path.GetDirectoryName(dlTempPath));

                // "Continue" is passed only when the server does not invoke the UI, and otherwise
                // an empty quoted argument is passed.
                string specialActionArgument = customerData.ServerInvokes ? string.Empty : "Continue";

                // The arguments are "run" followed by the address, the application name, the
                // special action, the download URI and the target path, in that order. The UI
                // depends on this order.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    CreateNoWindow = false,
                    UseShellExecute = false,
                    FileName = uiPath,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Arguments = "run " + QuoteArgument(webApplication.Address) + " " + QuoteArgument(customerData.ApplicationName) + " " + QuoteArgument(specialActionArgument) + " " + QuoteArgument(webApplication.DownloadUri) + " " + QuoteArgument(dlTempPath)
                };
                try
                {
                    using (Process newProcess = Process.Start(startInfo))
                    {
                        // Polls every 500 ms until the process exits, so the calling thread is
                        // blocked for the whole UI session.
                        while (!newProcess.HasExited)
                        {
                            Thread.Sleep(500);
                        }
                        // Exit code 1 is the only code treated as success; any other code sets
                        // retVal to false.
                        retVal = newProcess.ExitCode == 1;
                    }
                }
                catch
                {
                }

                try
                {
                    string xmlFile = string.Empty;
                    // Takes the first file ending in ".xml", compared case-insensitively. When
                    // downloadExtension is not ".xml" and the folder holds any file, cancelled is
                    // set before the check, which later skips the download assistant.
                    foreach (string file in Directory.GetFiles(Path.GetDirectoryName(dlTempPath)))
                    {
                        if (downloadExtension != ".xml" && !cancelled)
                        {
                            cancelled = true;
                        }
                        if (file.ToLower().EndsWith(".xml"))
                        {
                            xmlFile = file;
                            break;
                        }
                    }
                    if (!string.IsNullOrEmpty(xmlFile) && File.Exists(xmlFile))
                    {
                        // The XML is read with the Windows-1252 code page, not UTF-8.
                        webApplication.DownloadingResults = File.ReadAllText(xmlFile, System.Text.Encoding.GetEncoding(1252));
                    }
                }
                catch (Exception) { }
            }

            if (retVal == false || string.IsNullOrEmpty(webApplication.DownloadingResults))
            {
                return null;
            }

            //Parse results
            var projectOut = AhuProject.DeserializeAhusAndComponents(webApplication.DownloadingResults, knownTypes);
            // A null project or one without AHUs is treated like a failed run.
            if (projectOut == null || projectOut.Ahus.Count == 0)
            {
                return null;
            }
            // Drawing paths become relative to the session folder, for example "plan.dxf" becomes
            // "<guid>\plan.dxf". Empty names stay empty.
            var newPath = customerData.SessionGuid.ToString() + "\\";

            // set project drawing path if exists
            projectOut.Ahus.First().DxfFileName = projectOut.Ahus.First().DxfFileName == string.Empty ? string.Empty : $"{newPath}{projectOut.Ahus.First().DxfFileName}";

            // set drawing path for children.
            projectOut.Ahus.ForEach(ahu => {
                // Children of every AHU are prefixed, while above only the first AHU's own drawing
                // name is.
                ahu.Childs.ForEach(child => {
                    // set drawing path if exists
                    child.DxfFileName = child.DxfFileName == string.Empty ? string.Empty : $"{newPath}{child.DxfFileName}";
                });
            });

            if (projectOut != null)
            {
                // Each returned AHU takes the connection systems of the first incoming AHU, when
                // there is one. Each also gets the customer data on itself and its children, and
                // its Vendor is taken from that customer data.
                foreach (var item in projectOut.Ahus)
                {
                    if (projectIn?.Ahus != null && projectIn.Ahus.Count > 0)
                    {
                        item.CopyConnectionSystems(projectIn.Ahus[0]);
                    }

                    item.CustomerData = customerData;
                    item.Childs.ForEach(child => { child.CustomerData = customerData; });
                    item.Vendor = item.CustomerData.Customer;
                }
            }
            // Limits are calculated only after customer data and connection systems have been
            // assigned.
            projectOut.Ahus.ForEach(ahu => { ahu.CalculateDpMinMaxLimits(); });

            //Save downloaded XML
            string filenameId = projectOut.ID;
            // The saving step receives the file-name part of the project ID and may replace
            // filenameId through ref.
            this.ConfirmProjectFileSaving(Path.GetFileName(projectOut.ID), customerData, ref filenameId);

            if (projectOut != null)
            {
                // The confirmed ID is applied only when there is an incoming project with AHUs. It
                // becomes the project ID and every AHU's ParentID, and connection systems and
                // customer data are set again.
                if (projectIn?.Ahus != null && projectIn.Ahus.Count > 0)
                {
                    projectOut.ID = filenameId;
                    foreach (var item in projectOut.Ahus)
                    {
                        item.CopyConnectionSystems(projectIn.Ahus[0]);
                        item.CustomerData = customerData;
                        item.ParentID = filenameId;
                        item.Childs.ForEach(child => { child.CustomerData = customerData; });
                    }
                }
            }

            if (!cancelled)
            {
                // The assistant uses the base XML download URL and the application temp path, not
                // the session subfolder.
                var downloadAssistant = new DownLoadingAssistant
                {
                    DownloadUri = customerData.XMLDownloadUrl,
                    DownloadPath = Utils.GetApplicationTempPath(customerData.ApplicationName),
                    Project = projectOut
                };
                downloadAssistant.RunDownload();
            }
            return projectOut;
        }

        /// <summary>
        /// Quotes a value as one Windows command-line argument. Backslashes stay literal unless a
        /// quote follows them. Before an embedded quote they are doubled and one more is added to
        /// escape it, and trailing ones are doubled because the closing quote follows. A null value
        /// becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            StringBuilder builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Example: for a\"b the single backslash becomes 1*2+1 = 3 backslashes before the
                // quote, giving "a\\\"b".
                builder.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                builder.Append(c);
            }
            // Example: C:\dir\ ends with one pending backslash, which is written twice, giving
            // "C:\dir\\".
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }
    }

}
