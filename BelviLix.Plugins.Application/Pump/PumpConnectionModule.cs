using System;
using BelviLix.Plugins.Models.Pump;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Application.ConnectionModule;
using BelviLix.Plugins.Schemas;

namespace BelviLix.Plugins.Application.Pump
{
    /// <summary>
    /// Base class for connection module for Pump application
    /// </summary>
    public abstract class PumpConnectionModule : BaseConnectionModule
    {
        /// <summary>
        /// Starts the Pump product operation.
        /// </summary>
        /// <param name="platform">Id of the platform (AutoCAD,Revit or MCRevit)</param>
        /// <param name="applicationName">Name of the application</param>
        /// <param name="viewModel">Data viewmodel</param>
        /// <returns name="operation">Product placement operation</returns>
        public abstract BelviLix.Plugins.Models.Pump.Pump StartInsertOperation(string platform, Version pluginVersion, string applicationName, PumpPipeworkSelectionViewModel viewModel, PlatformSettings settings);

        /// <summary>
        /// Validate the xml string
        /// </summary>
        /// <param name="productXml">Product xml string</param>
        /// <param name="message">Validation messages</param>
        /// <summary name="true">Validation result</summary>
        public virtual bool ValidateXml(string productXml, out string message)
        {
            // The out parameter must be assigned before returning, and the validator receives it
            // by ref to add messages.
            message = string.Empty;
            var validator = new ProductXmlSchemaValidator();
            // Returns the validator's result; message holds any validation text it added.
            return validator.ValidateWithEmbeddedSchemas(productXml, ref message);
        }
    }
}
