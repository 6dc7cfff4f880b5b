using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using System;
using System.Collections.Generic;
using System.IO;

namespace BelviLix.Plugins.Application.ConnectionModule
{
    /// <summary>
    /// Base of the connection modules that open a web sizing tool through the plugin's helper
    /// program and read the designed units back.
    /// </summary>
    public abstract class WebConnectorModule : BaseConnectionModule
    {
        /// <summary>
        /// File name of the helper program that hosts the web sizing tool. It is installed next to
        /// the plugin assembly.
        /// </summary>
        public const string PluginUiFileName = "BelviLixWebUi.exe";

        protected string dimensioningProgramName;

        /// <summary>
        /// Types the designed project is deserialized with
        /// </summary>
        protected List<Type> knownTypes;

        /// <summary>
        /// Mode of the last OpenDimensioningSoftware call
        /// </summary>
        protected ConnectionMode connectionMode;

        protected WebConnectorModule(string dimensioningProgramName, List<Type> knownTypes)
        {
            this.dimensioningProgramName = dimensioningProgramName;
            this.knownTypes = knownTypes;
        }

        /// <summary>
        /// Opens the sizing tool with the input project and returns the designed project. The base
        /// has no tool to open: retVal is false and no project is returned.
        /// </summary>
        public virtual AhuProject OpenDimensioningSoftware(AhuProject projectIn, CustomerData customerData, ConnectionMode mode, out bool? retVal, string specialName = "", string specialValue = "", bool callerIsRevitPlugin = false, string downloadExtension = ".xml")
        {
            connectionMode = mode;
            retVal = false;
            return null;
        }

        /// <summary>
        /// Path of the helper program: PluginUiFileName in the folder of the module's assembly.
        /// </summary>
        public string GetPluginUiPath()
        {
            return Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), PluginUiFileName);
        }

        /// <summary>
        /// The web tool keeps the projects it designs, so nothing is written here: the saved
        /// project's id is the file name part of the designed project's id. An empty name leaves
        /// filenameId as it is.
        /// </summary>
        public void ConfirmProjectFileSaving(string fileName, CustomerData customerData, ref string filenameId)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                filenameId = fileName;
            }
        }
    }
}
