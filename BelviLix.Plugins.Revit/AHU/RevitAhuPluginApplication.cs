using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Application.AHU;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Revit.UI;
using Action = BelviLixPluginStatistics.Action;

namespace BelviLix.Plugins.Revit.AHU
{
    /// <summary>
    /// The AHU application in Revit: the document of the running command, start-up and shutdown,
    /// the ribbon button and the AHU commands. Dialogs stay in the command methods; the work is done
    /// in the methods they call (ReadAhuProject, InstallAhus, CommandUpdateAhu,
    /// CommandUpdateAhuPost, ValidateAhu, GetAhuViewItems).
    /// </summary>
    public abstract class RevitAhuPluginApplication : AhuPluginApplication
    {
        protected Autodesk.Revit.ApplicationServices.Application app = null;
        protected UIDocument uiDoc = null;

        public RevitAhuPluginApplication(string pluginName) : base(pluginName) { }

        /// <summary>
        /// Must run at the start of each external command: it takes the active document the
        /// commands work in. Always returns 0.
        /// </summary>
        public int InitCommand(ExternalCommandData commandData)
        {
            app = commandData.Application.Application;
            uiDoc = commandData.Application.ActiveUIDocument;

            return 0;
        }

        public virtual Result OnStartup(UIControlledApplication application)
        {
            try
            {
                this.Initialize();
            }
            catch (Exception exception)
            {
                ShowException(exception, PluginName);
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        public virtual Result OnShutdown(UIControlledApplication application)
        {
            // Temporary files are cleared on every shutdown, whether startup succeeded or not.
            CustomerData.ApplicationTempFilesClear();

            return Result.Succeeded;
        }

        /// <summary>
        /// Adds a push button for the command class to the panel: image is the small (16x16) icon,
        /// largeImage the large (32x32) one.
        /// </summary>
        public void AddPluginButton(Assembly assembly, RibbonPanel panel, string commandName, string className, System.Windows.Media.ImageSource image, System.Windows.Media.ImageSource largeImage, string toolTip, string longDescription, System.Windows.Media.ImageSource toolTipImage)
        {
            PushButtonData buttonData = new PushButtonData(className, commandName, assembly.Location, className)
            {
                Image = image,
                LargeImage = largeImage,
                ToolTip = toolTip,
                LongDescription = longDescription,
                ToolTipImage = toolTipImage
            };
            panel.AddItem(buttonData);
        }

        /// <summary>
        /// A new project of one unit with the flows and pressure drops of the ducts the user picks;
        /// the systems are validated against the sized unit only when ducts were picked.
        /// </summary>
        public virtual AhuProject CommandInsertAhu(ref bool validateSystems, CustomerData customerData, bool separateInletAndOutlet)
        {
            customerData.SessionGuid = Guid.NewGuid();
            AhuProject project = new AhuProject();
            project.Ahus.Add(new PluginAhu { CustomerData = customerData });
            validateSystems = BelviLixMgr.GetAirFlowsAndPressureDrops(uiDoc, "Select all ductworks for air handling unit and hit Finish button", project.Ahus[0], separateInletAndOutlet);

            return project;
        }

        /// <summary>
        /// The user picks an AHU XML file; its units are shown in the install view and installed.
        /// </summary>
        public void CommandImportAhu(CustomerData customerData, List<Type> knownTypes)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = customerData.GetApplicationNameVersion(),
                Filter = "XML files (*.xml)|*.xml"
            };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            AhuProject project = ReadAhuProject(dialog.FileName, customerData, knownTypes);
            if (project == null || project.Ahus.Count == 0)
            {
                System.Windows.MessageBox.Show("The file holds no air handling unit that can be read.", customerData.GetApplicationNameVersion());
                return;
            }

            ShowInstallDialog(false, customerData, project, InstallViewMode.Import);
        }

        /// <summary>
        /// Reads an AHU XML file: AhuProject.ConvertXmlToProject validates it against the customer's
        /// schemas (a failure throws) and reads it, null when it cannot be read. The drawings the
        /// units name lie beside the file; they are copied to a new session folder in the
        /// application's temp folder, where Install reads a unit's drawing.
        /// </summary>
        public AhuProject ReadAhuProject(string xmlFileName, CustomerData customerData, List<Type> knownTypes)
        {
            AhuProject project = AhuProject.ConvertXmlToProject(xmlFileName, null, knownTypes, customerData);
            if (project == null)
            {
                return null;
            }

            customerData.SessionGuid = Guid.NewGuid();
            string sessionFolder = customerData.SessionGuid + "\\";
            Directory.CreateDirectory(Utils.GetApplicationTempPath(customerData.ApplicationName) + sessionFolder);
            foreach (PluginAhu ahu in project.Ahus)
            {
                ahu.DxfFileName = CopyToSessionFolder(ahu.DxfFileName, Path.GetDirectoryName(xmlFileName), sessionFolder, customerData);
                ahu.Childs.ForEach(child => child.DxfFileName = CopyToSessionFolder(child.DxfFileName, Path.GetDirectoryName(xmlFileName), sessionFolder, customerData));
            }

            return project;
        }

        /// <summary>
        /// Shows the units in the install view and, when the user confirms, installs them. With
        /// validateSystems the units are checked against their systems first, and nothing is
        /// installed when the check fails.
        /// </summary>
        public void ShowInstallDialog(bool validateSystems, CustomerData customerData, AhuProject project, InstallViewMode mode)
        {
            if (validateSystems && !ValidateAhu(project, customerData))
            {
                return;
            }

            string title = customerData.GetApplicationNameVersion() + (mode == InstallViewMode.Import ? " - Import air handling units" : " - Insert air handling units");
            InstallView view = new InstallView(title, project.Ahus);
            if (view.ShowDialog() == true)
            {
                InstallAhus(project, customerData);
            }
        }

        /// <summary>
        /// Installs each unit of the project at the point the user picks for it. When the user
        /// cancels a pick, the units after it are not installed. Gives the placed instances.
        /// </summary>
        public List<FamilyInstance> InstallAhus(AhuProject project, CustomerData customerData)
        {
            List<FamilyInstance> instances = new List<FamilyInstance>();
            foreach (PluginAhu ahu in project.Ahus)
            {
                FamilyInstance instance = new BelviLixAhu(ahu) { CustomerData = customerData }.Install(uiDoc);
                if (instance == null)
                {
                    break;
                }
                AddStatistics(this, Action.Insert, ahu.ProductCode, string.Empty, "Revit", app.VersionNumber, "AHU", string.Empty);
                instances.Add(instance);
            }

            return instances;
        }

        /// <summary>
        /// The units to update, selected by the user when the list is null, as a project of the
        /// sizing tool's project (the first unit's ParentID). Each unit's air systems, flows and
        /// pressure drops are read again from the ducts connected to its instance. Null when no
        /// unit is selected.
        /// </summary>
        public AhuProject CommandUpdateAhu(List<BaseBelviLixAhu> ahusToUpdate, CustomerData customerData, bool separateInletAndOutlet)
        {
            if (ahusToUpdate == null)
            {
                ahusToUpdate = BelviLixMgr.SelectBelviLixAhuOrComponent(app, uiDoc, string.Format("Select {0} air handling units to update", customerData.Customer), true, customerData, false, separateInletAndOutlet);
            }
            if (ahusToUpdate == null || ahusToUpdate.Count == 0)
            {
                return null;
            }

            AhuProject project = new AhuProject(ahusToUpdate[0].ParentID);
            foreach (BaseBelviLixAhu ahu in ahusToUpdate)
            {
                ahu.ConnectionSystems.SupplyAirSide.ClearSystems();
                ahu.ConnectionSystems.ExtractAirSide.ClearSystems();
                BelviLixMgr.SetAirFlowsAndPressureDrops(BelviLixMgr.GetConnectedDucts(ahu.Instance), ahu, separateInletAndOutlet);
                ahu.CalculateDpMinMaxLimits();
                project.Ahus.Add(ahu);
            }

            return project;
        }

        /// <summary>
        /// Replaces each placed unit of projectIn that the sizing tool gave back (the unit of
        /// projectOut with the same ID) by its new data, at the same point and with the same
        /// rotation.
        /// </summary>
        public void CommandUpdateAhuPost(AhuProject projectIn, AhuProject projectOut, CustomerData customerData)
        {
            foreach (PluginAhu ahu in projectOut.Ahus)
            {
                if (projectIn.Ahus.Find(placed => placed.Equals(ahu)) is BaseBelviLixAhu placed)
                {
                    ReplaceAhu(placed, ahu, customerData);
                }
            }
        }

        /// <summary>
        /// Selects placed units; gives back those whose checks (PluginAhu.Validate) warn, for update,
        /// or null when there are none.
        /// </summary>
        public virtual List<BaseBelviLixAhu> CommandValidateAhu(CustomerData customerData, bool separateInletAndOutlet = false)
        {
            List<BaseBelviLixAhu> ahus = BelviLixMgr.SelectBelviLixAhuOrComponent(app, uiDoc, string.Format("Select {0} air handling units to validate", customerData.Customer), true, customerData, false, separateInletAndOutlet);
            ahus = ahus.Where(ahu => ahu.Validate(customerData, true).Any()).ToList();

            return ahus.Count > 0 ? ahus : null;
        }

        /// <summary>
        /// Checks each unit's connection systems against its duct connections: an air side may have
        /// no more systems than the unit has open duct connections on it. The problems found are
        /// shown; true when there are none.
        /// </summary>
        public virtual bool ValidateAhu(AhuProject project, CustomerData customerData, bool useBelviLixParam = false)
        {
            List<string> errors = new List<string>();
            foreach (PluginAhu ahu in project.Ahus)
            {
                foreach (KeyValuePair<string, MagiDefines.EWA_SystemType> side in PluginAhu.AirSideTypes)
                {
                    int ductCount = ahu.Connections.Count(c => c.SystemType == side.Value && c.ConnectionType.ToLower() == "duct" && !c.IsPlug());
                    int systemCount = ahu.GetConnectionSystems(side.Value).Count();
                    if (systemCount > ductCount)
                    {
                        errors.Add(string.Format("Unit {0} has {1} {2} duct connection(s) for {3} {2} system(s).", ahu.Name, ductCount, side.Key.ToLower(), systemCount));
                    }
                }
            }

            if (errors.Count > 0)
            {
                ShowValidationErrors(errors, customerData);
            }

            return errors.Count == 0;
        }

        /// <summary>
        /// The user selects a placed unit; a view shows its properties and documents.
        /// </summary>
        public void CommandViewAhu(CustomerData customerData)
        {
            List<BaseBelviLixAhu> ahus = BelviLixMgr.SelectBelviLixAhuOrComponent(app, uiDoc, string.Format("Select {0} air handling unit", customerData.Customer), false, customerData, false, false);
            if (ahus.Count == 0)
            {
                return;
            }

            new AhuDataView(customerData.GetApplicationNameVersion() + " - " + ahus[0].Name, customerData.Logo, GetAhuViewItems(ahus[0])).ShowDialog();
        }

        /// <summary>
        /// What the unit view lists: the unit's visible properties, its documents, then its web page
        /// (Url) as a document when it has one.
        /// </summary>
        public List<ModelProperty> GetAhuViewItems(PluginAhu ahu)
        {
            List<ModelProperty> items = ahu.Properties.Where(p => ahu.Properties.GetVisibility(p.ID)).ToList();
            items.AddRange(ahu.Documents);
            if (!string.IsNullOrEmpty(ahu.Url))
            {
                items.Add(new DocumentProperty("Product page", DocumentProperty.URL, ahu.Url));
            }

            return items;
        }

        protected virtual void ShowValidationErrors(List<string> errors, CustomerData customerData)
        {
            System.Windows.MessageBox.Show(string.Join("\n\n", errors), customerData.GetApplicationNameVersion());
        }

        /// <summary>
        /// Deletes the placed unit and installs the new data at its point, turned as it was.
        /// </summary>
        private FamilyInstance ReplaceAhu(BaseBelviLixAhu placed, PluginAhu ahu, CustomerData customerData)
        {
            Document doc = uiDoc.Document;
            LocationPoint location = (LocationPoint)placed.Instance.Location;
            XYZ point = location.Point;
            double rotation = location.Rotation;
            using (Transaction transaction = new Transaction(doc, "Remove unit"))
            {
                transaction.Start();
                doc.Delete(placed.Instance.Id);
                transaction.Commit();
            }

            FamilyInstance instance = new BelviLixAhu(ahu) { CustomerData = customerData }.Install(uiDoc, point);
            if (rotation != 0)
            {
                using (Transaction transaction = new Transaction(doc, "Rotate unit"))
                {
                    transaction.Start();
                    ElementTransformUtils.RotateElement(doc, instance.Id, Line.CreateBound(point, point + XYZ.BasisZ), rotation);
                    transaction.Commit();
                }
            }
            AddStatistics(this, Action.Modify, ahu.ProductCode, string.Empty, "Revit", app.VersionNumber, "AHU", string.Empty);

            return instance;
        }

        /// <summary>
        /// Copies a drawing named in an imported file from the file's folder to the session folder
        /// and gives its name there; an empty name stays empty.
        /// </summary>
        private static string CopyToSessionFolder(string dxfFileName, string xmlFolder, string sessionFolder, CustomerData customerData)
        {
            if (string.IsNullOrEmpty(dxfFileName))
            {
                return dxfFileName;
            }
            string name = sessionFolder + Path.GetFileName(dxfFileName);
            File.Copy(Path.Combine(xmlFolder, dxfFileName), Utils.GetApplicationTempPath(customerData.ApplicationName) + name, true);

            return name;
        }
    }
}
