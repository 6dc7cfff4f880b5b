using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Application.ProgressBar;
using BelviLix.Plugins.Models.Pump;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.Revit
{
    /// <summary>
    /// PumpToRevit class converts BelviLix Pump to Revit family and then create selected Family Instances into Document.
    /// </summary>
    public class PumpToRevit : BaseProductToRevit
    {
        #region Member fields

        /// <summary>
        /// Maintain reference to pump product.
        /// </summary>
        private readonly Pump pump;

        /// <summary>
        /// The offset the pump.
        /// </summary>
        private readonly float offset;

        /// <summary>
        /// The system unique identifier.
        /// </summary>
        private readonly string systemUniqueId;

        #endregion Member fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PumpToRevit"/> class.
        /// </summary>
        /// <param name="revitApp">The revit application.</param>
        /// <param name="revitUiDoc">The revit UI document.</param>
        /// <param name="pump">The pump.</param>
        public PumpToRevit(Autodesk.Revit.ApplicationServices.Application revitApp, UIDocument revitUiDoc, Pump pump)
            : base(revitApp, revitUiDoc, pump)
        {
            // The offset and system id are read once here, so changing the selected variant after
            // construction does not affect this instance.
            this.pump = pump;
            var variant = this.pump.GetSelectedVariant();
            this.offset = variant.Offset;
            this.systemUniqueId = variant.SystemUniqueId;
        }

        #endregion Constructor

        #region method

        /// <summary>
        /// Enables adding pump product into project.
        /// </summary>
        /// <param name="statusMsg">StatusMsg send as parameter to be modified if error occourse</param>
        /// <returns>
        /// On successful finish returns true, otherwise false and try to fill statusMsg parameter
        /// </returns>
        public bool AddProduct(out string statusMsg)
        {
            // Starts empty so callers see no message when nothing failed; CreateFamily and
            // CreateFamilyInstances may fill it through ref.
            statusMsg = string.Empty;
            Thread progressBarThread = null;
            PluginProgressBarForm progressBar = null;
            TransactionGroup transGroup = null;
            try
            {
                // Every transaction made during insertion runs inside this group, so a single
                // rollback undoes the whole insertion and Assimilate merges it into one undo step
                // named after the family file.
                using (transGroup = new TransactionGroup(RevitDoc, "Insert " + RfaName))
                {
                    transGroup.Start();

                    // Runs inside the group, so any change it makes is rolled back together with
                    // the rest if insertion fails.
                    RenameRfa();

                    // Create progress info.
                    progressBarThread = new Thread(() =>
                    {
                    // The form is created on its own thread so its modal dialog does not block
                    // this thread, which keeps working on the document.
                    progressBar = new PluginProgressBarForm();
                        progressBar.ShowDialog();
                    });

                    // Show progress bar.
                    progressBarThread.Start();

                    // Create Family.
                    if (this.CreateFamily(ProductDataSettings(), ref statusMsg))
                    {
                        // Complete progress.
                        progressBar?.Close();
                        // The dialog is closed before the thread is aborted; the form field may
                        // still be null if the thread has not yet created it.
                        progressBarThread.Abort();
                    }
                    else
                    {
                        // Return for Rollback.
                        throw new Exception("Family creation failed");
                    }

                    // Create Family Instance - place it in document.
                    if (this.CreateFamilyInstances(ref statusMsg))
                    {
                        // Reached only when both family creation and placement succeeded; if
                        // placement returns false, the group is disposed without Assimilate and
                        // the method returns false.
                        transGroup.Assimilate();
                        return true;
                    }
                }
            }
            catch
            {
                // Any exception, including the deliberate one after failed family creation, ends
                // up here and the method returns false.
                progressBar?.Close();

                if (progressBarThread != null && progressBarThread.IsAlive)
                {
                    progressBarThread.Abort();
                }

                // The group is rolled back only if it is still open: construction or Start itself
                // may have thrown, and a group the using block has disposed is already rolled back.
                if (transGroup != null && transGroup.IsValidObject && transGroup.GetStatus() == TransactionStatus.Started)
                {
                    transGroup.RollBack();
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the family instance parameters.
        /// </summary>
        public override void SetFamilyInstanceParams()
        {
            // One failed offset stops the loop and the transaction is disposed without Commit, so
            // no instance keeps a new offset; the error is swallowed.
            try
            {
                using (var sysParamTransaction = new Transaction(this.RevitDoc, "Set instance parameters"))
                {
                    sysParamTransaction.Start();

                    foreach (var instance in this.FamilyInstances)
                    {
                        if (!instance.SetOffset(this.offset))
                        {
                            throw new Exception();
                        }
                    }

                    sysParamTransaction.Commit();
                }
            }
            catch
            {
                // Skip if Setting system failed
            }
        }

        /// <summary>
        /// Sets the family instances systems.
        /// </summary>
        public override void SetFamilyInstanceSystem()
        {
            try
            {
                // An empty system id means no system was chosen, so connectors are left as they
                // are.
                if (string.IsNullOrEmpty(this.systemUniqueId))
                {
                    return;
                }

                using (var sysParamTransaction = new Transaction(this.RevitDoc, "Set piping systems"))
                {
                    sysParamTransaction.Start();

                    // Null instances are skipped here, but not in SetFamilyInstanceParams.
                    foreach (var instance in this.FamilyInstances.Where(i => i != null))
                    {
                        // Get connections.
                        var connections = instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Where(connector => connector.Domain == Domain.DomainPiping);

                        // Collect and place all connectors of the element in to selected system.
                        connections.ToList().ForEach(connector =>
                        {
                            // Each connector gets its own set so it can be removed from its
                            // current system and added to the target system one at a time.
                            var connectorSet = new ConnectorSet();
                            connectorSet.Insert(connector);

                            // If system is used, move it for a moment out of it
                            if (connector.MEPSystem != null && !string.IsNullOrEmpty(connector.MEPSystem.UniqueId))
                            {
                                // The connector is detached from its current system before being
                                // added, because it can belong to only one system at a time.
                                RevitUtils.GetMepSystemWithUniqueId(this.RevitDoc, connector.MEPSystem.UniqueId).Remove(connectorSet);
                            }

                            // Move to new system
                            RevitUtils.GetMepSystemWithUniqueId(this.RevitDoc, this.systemUniqueId).Add(connectorSet);
                        });
                    }

                    // If any connector move throws, nothing is committed and all connectors keep
                    // their previous systems.
                    sysParamTransaction.Commit();
                }
            }
            catch
            {
                // Skip if Setting system failed
            }
        }

        /// <summary>
        /// Set the project data settings.
        /// </summary>
        /// <returns>Data settings</returns>
        private CProductDataSettings ProductDataSettings()
        {
            // Resources are located relative to the plugin assembly, so they must ship beside the
            // DLL.
            var assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (assemblyFolder == null)
            {
                // Returning null passes null settings to CreateFamily.
                return null;
            }

            var symbolPath = Path.Combine(assemblyFolder, this.FamilyTemplatesFolder);
            var ddqPath = Path.Combine(assemblyFolder, "MagiMcs.ddq");
            return new CProductDataSettings
            {
                SourceQb = this.pump.QpdMemoryStream,
                ProductID = this.pump.GetSelectedVariantId(),
                VariantID = this.pump.GetSelectedVariantId(),
                SizingMode = this.pump.SizingMode,
                RfaName = this.RfaName,
                Dictionary = ddqPath,
                SymbolPath = symbolPath,
                SymbolId = null, // Set null in order to reset symbol id for repeated insertion.
                AdditionalSymbolId = null, // Set null in order to reset additional symbol id for repeated insertion.
            };
        }

        #endregion Private method
    }
}
