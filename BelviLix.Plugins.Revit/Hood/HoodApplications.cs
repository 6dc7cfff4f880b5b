/*
 * Places a hood product in the active Revit document. HoodRevitApplication builds the ribbon and
 * creates a HoodRevitService at startup. On each command it passes the service the current
 * application and document, and it collects supply and return air systems before calling the base
 * insert command. HoodRevitService.InsertHood copies hood records into a temporary QPD database
 * and uses HoodFrameToRevit to place and offset frame instances from a temporary family. It then
 * adds an extract device, plus a supply device where a module has one, for every module at each
 * frame location and groups them into assemblies, all inside one transaction group. The temporary
 * database is deleted on the success, cancel and error paths.
 */
using BelviLix.Plugins.Application.Hood;
using System.IO;
using System.Reflection;
using System.Windows;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;
using System.Drawing;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Models.CustomerData;
using Welvidor.RevitAPI.Element;
using Autodesk.Revit.DB;
using System;
using Result = Autodesk.Revit.UI.Result;
using UnitUtils = Welvidor.RevitAPI.Unit.ForgeEmulate.UnitUtils;
using UnitTypeId = Welvidor.RevitAPI.Unit.ForgeEmulate.UnitTypeId;
using BelviLix.Plugins.Models.Hood;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.McRevClient;
using System.Linq;
using BelviLix.Plugins.Application.ProgressBar;
using System.Threading;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.Revit.Hood
{
    /// <summary>
    ///		Implementation of interface IHoodApplication. Base class for plugin code.
    /// </summary>
    public class HoodRevitApplication : HoodApplication
	{
		/// <summary>
		/// Set by InitCommand from the command data; GetPlatformVersion reads it, so it stays null
		/// until a command has run.
		/// </summary>
		private Autodesk.Revit.ApplicationServices.Application revitApp;
		/// <summary>
		/// Active document captured per command; CommandInsert and GetHoodSystems read it.
		/// </summary>
		private UIDocument revitUiDoc;
		/// <summary>
		/// Created by CreateRibbonPanel, so that method must run before either AddPluginButton
		/// method uses this field.
		/// </summary>
		private RibbonApplication ribbonApplication;
        /// <summary>
        /// The shared HoodService cast to the Revit type; it stays null when the shared service is
        /// some other type, and then InitCommand skips initialisation.
        /// </summary>
        private HoodRevitService revitService;

		public HoodRevitApplication(string pluginName) : base(pluginName) { }

        public RibbonPanel CreateRibbonPanel(UIControlledApplication application)
		{
			// Kept in a field because later button calls reuse the same instance.
			ribbonApplication = new RibbonApplication();
			return ribbonApplication.GetPluginRibbonPanel(application);
		}

		/// <summary>
		/// Each optional Bitmap goes through ToImageSource before the button is added to the panel.
		/// </summary>
		public void AddPluginButtonToPanel(Assembly assembly, RibbonPanel panel, string commandName, string className, Bitmap largeImage = null, Bitmap image = null,
			string toolTip = null, string longDescription = null, Bitmap toolTipImage = null)
		{
			ribbonApplication.AddPluginButton(assembly, panel, commandName, className,
				ribbonApplication.ToImageSource(largeImage),
				ribbonApplication.ToImageSource(image),
				toolTip, longDescription,
				ribbonApplication.ToImageSource(toolTipImage));
		}

		/// <summary>
		/// Same conversion as the panel overload, but the button goes into a split button.
		/// </summary>
		public void AddPluginButtonToSplitButton(Assembly assembly, SplitButton splitButton, string commandName, string className, Bitmap largeImage = null, Bitmap image = null,
			string toolTip = null, string longDescription = null, Bitmap toolTipImage = null)
		{
			ribbonApplication.AddPluginButton(assembly, splitButton, commandName, className,
				ribbonApplication.ToImageSource(largeImage),
				ribbonApplication.ToImageSource(image),
				toolTip, longDescription,
				ribbonApplication.ToImageSource(toolTipImage));
		}

		/// <summary>
		/// Runs on every command, so the service always works on the document the command was
		/// started in; it reports success as an int.
		/// </summary>
		public int InitCommand(ExternalCommandData commandData)
		{
			revitApp = commandData.Application.Application;
			revitUiDoc = commandData.Application.ActiveUIDocument;
            revitService = HoodApplication.HoodService as HoodRevitService;
            if (revitService != null)
            {
                revitService.Initialize(revitApp, revitUiDoc);
            }
			return (int)Result.Succeeded;
		}

		/// <summary>
		/// Implementation of external application startup event handler. Here the plugin is initialized.
		/// </summary>
		/// <param name="application">UIControlled application object provided by Revit</param>
		/// <returns>Success if no errors occurred during initialization</returns>
		public virtual Result OnStartup(UIControlledApplication application)
		{
			try
			{
				// Creating the service also initialises the BelviLix API client for this Revit
				// session.
				HoodService = new HoodRevitService(application);

				this.Initialize();
			}
			catch (Exception exception)
			{
				// Any exception from creating the service or from Initialize is shown and reported
				// to Revit as Failed.
				ShowException(exception, this.PluginName);
				return Result.Failed;
			}
			return Result.Succeeded;
		}

		/// <summary>
		/// Implementation of external application shutdown event handler. Here the plugin gets shut down.
		/// </summary>
		/// <param name="application">UIControlled application object provided by Revit</param>
		/// <returns>Success if no errors occurred during shutdown</returns>
		public virtual Result OnShutdown(UIControlledApplication application)
		{
			CustomerData.ApplicationTempFilesClear();
			return Result.Succeeded;
		}


		#region Plugin commands execution methods

		public void CommandInsert(Version pluginVersion)
		{
			// Nothing happens unless the active view passes the check.
			if (RevitUtils.CheckValidRevitView(CustomerSpecificData.ApplicationName, revitUiDoc))
			{
				var extractSystems = new Dictionary<int, string>();
				var supplySystems = new Dictionary<int, string>();
				// Key 0 is a placeholder for "no system". Real ids are added after it, so supply
				// systems with ids 1234 and 5678 give {0, 1234, 5678}.
				extractSystems.Add(0, "No extract system selected");
					supplySystems.Add(0, "No supply system selected");
				// Both dictionaries are filled in place; the ref parameters are not reassigned.
				GetHoodSystems(ref supplySystems, ref extractSystems);

				base.CommandInsert(pluginVersion, supplySystems, extractSystems);
			}
		}

		#endregion

		public override string GetPlatformName()
		{
			string platformName = "Revit";
            // Reports MCRevit when the API client was granted access to BelviLix.
            if (revitService.BelviLixLoaded) { platformName = "MCRevit"; }
			return platformName;
		}

		public override string GetPlatformVersion()
		{
			return revitApp.VersionNumber;
		}

		/// <summary>
		/// Gets existing hood systems to create lists of systems for UI.
		/// </summary>
		/// <param name="supplySystems"></param>
		/// <param name="extractSystems"></param>
		private void GetHoodSystems(ref Dictionary<int, string> supplySystems, ref Dictionary<int, string> extractSystems)
		{
			List<MechanicalSystem> supply = revitUiDoc.Document.MechanicalSystems(DuctSystemType.SupplyAir);
			// Return air systems are listed as the extract choices.
			List<MechanicalSystem> extract = revitUiDoc.Document.MechanicalSystems(DuctSystemType.ReturnAir);
			foreach (MechanicalSystem ms in supply)
			{
				supplySystems.Add(ms.Id.IntegerValue, ms.Name);
			}
			foreach (MechanicalSystem ms in extract)
			{
				extractSystems.Add(ms.Id.IntegerValue, ms.Name);
			}
		}
	}

	/// <summary>
	/// Revit side of the hood service: it gets the application and document through Initialize and
	/// then inserts hoods into that document.
	/// </summary>
	public class HoodRevitService : HoodService
	{
		protected UIDocument revitUiDoc;
        private QPDManager qpdManager;
        /// <summary>
        /// Static, so every service instance in the process shares one randomly generated client
        /// id.
        /// </summary>
        private static string magiRevitApiClientId = Guid.NewGuid().ToString();

        public HoodRevitService(UIControlledApplication revitUiApplication)
		{
			// The client is not stored; later code only reads the static ApiAccessGranted flag
			// through BelviLixLoaded.
			IMcRevApiClient apiClient = new McRevApiClient(magiRevitApiClientId);
            apiClient.Initialize(revitUiApplication);
        }

		public bool BelviLixLoaded
		{ get { return McRevApiClient.ApiAccessGranted; } }

		protected Autodesk.Revit.ApplicationServices.Application RevitApp { get; set; }

		/// <summary>
		/// Platform dependent hood insert implementation.
		/// </summary>
		/// <returns>
		/// Product code of the inserted hood. 
		/// Null if the insert was canceled or an error occured in inserting process.
		/// </returns>
		public override string InsertHood(Models.Hood.Hood hood)
		{
            PluginProgressBarForm progressBar = null;
            // The progress dialog runs modally on its own thread, so it can stay visible while
            // Revit work continues here. progressBar is assigned on that thread and can still be
            // null when Close is reached.
            ThreadStart progressBarStart = delegate ()
			{
				progressBar = new PluginProgressBarForm();
				progressBar.ShowDialog();
			};
            Thread progressBarThread = new Thread(progressBarStart);
            var statusMsg = string.Empty;
            TransactionGroup tg = null;
			try
			{
                // copy existing hood records from .QPD file
                CreateTempDatabase(ref hood);
				// The frame and device steps open their transactions inside this group, so
				// Assimilate merges them into one undo step named after the product code, and
				// RollBack undoes them all.
				using (tg = new TransactionGroup(revitUiDoc.Document, "Insert " + hood.ProductCode))
				{
                    tg.Start();
                    var frame = new HoodFrameToRevit(RevitApp, revitUiDoc, hood.BottomOffset, hood.WidthWithExtensions, hood.Depth, hood.Height);
                    var locations = new List<RevitFamilyInstanceLocation>();
                    Autodesk.Revit.DB.Level level = null;
                    // AddFrames returns -1 on error, 0 when nothing was placed, and otherwise the
                    // frame count; locations gets one entry per frame instance.
                    var result = frame.AddFrames(ref statusMsg, ref locations, ref level);
                    switch (result)
                    {
                        case -1:
                            throw new Exception(statusMsg);
                        case 0:
                            // When nothing is placed, the family load and delete are undone and
                            // null is returned with no message.
                            tg?.RollBack();
                            DeleteTempDatabase(hood);
                            return null;
                    }

                    // The progress bar starts only after frame placement has succeeded.
                    progressBarThread.Start();
                    var allHoodRevitIds = new List<ElementId>();
                    // Overwritten by each module's extract device, so the last module's extract
                    // device becomes the assembly's main element.
                    var mainRevitId = new ElementId(0);
                    foreach (RevitFamilyInstanceLocation location in locations)
                    {
                        foreach (HoodModule module in hood.HoodModules)
                        {
                            var hoodToRevit = new HoodToRevit(RevitApp, revitUiDoc, hood, module.ExtractDeviceId, hood.ExtractPartClassName, hood.ExtractModelStream, module.QModelParameters, module.ExtractAirFlow, hood.ExtractSystemId);
                            // Facing and hand orientation are copied from the frame; only the
                            // point is shifted along the hand direction by the module position.
                            var newLocation = new RevitFamilyInstanceLocation(location.Location, location.FacingOrientation, location.HandOrientation)
                            {Location = SetModuleLocationInHood(location, module.Position)};
                            List<ElementId> revitIdsTemp;
                            if (!hoodToRevit.AddHoodDevice(ref statusMsg, newLocation, level, out revitIdsTemp, out mainRevitId))
                            {
                                DeleteTempDatabase(hood);
                                throw new Exception(statusMsg);
                            }
                            allHoodRevitIds.AddRange(revitIdsTemp);
                            if (module.HasSupplyDevice)
                            {
                                var hoodToRevitSupply = new HoodToRevit(RevitApp, revitUiDoc, hood, module.SupplyDeviceId, hood.SupplyPartClassName, hood.SupplyModelStream, module.QModelParameters, module.SupplyAirFlow, hood.SupplySystemId);
                                List<ElementId> revitIdsTempSupply;
                                // The supply device shares the extract device's location, level
                                // and parameters; its main id is discarded.
                                if (!hoodToRevitSupply.AddHoodDevice(ref statusMsg, newLocation, level, out revitIdsTempSupply, out _))
                                {
                                    DeleteTempDatabase(hood);
                                    throw new Exception(statusMsg);
                                }
                                allHoodRevitIds.AddRange(revitIdsTempSupply);
                            }
                        }

                        // With fewer than two ids nothing is grouped and the list is not cleared,
                        // so those ids are carried into the next location's group.
                        if (allHoodRevitIds.Count >= 2)
                        {
                            var uniqueName = RevitAssembly.GetUniqueName(revitUiDoc, hood.ProductCode);
                            RevitAssembly.Create(revitUiDoc, allHoodRevitIds, mainRevitId, uniqueName);
                            allHoodRevitIds.Clear();
                        }
                    }
                    
                    tg.Assimilate();
                    progressBar?.Close();
                    // Ends the dialog thread after Close has been requested.
                    progressBarThread.Abort();
				}

				// Runs after the using block has disposed the group.
				DeleteTempDatabase(hood);
				return hood.ProductCode;
			}
			catch (Exception exception)
			{
                // Cleanup order: close the bar, stop its thread, roll back the group only if it is
                // still started, delete the temporary database, then show the error. The method
                // then returns null.
                if (progressBar != null) progressBar.Close();
                if (progressBarThread.IsAlive) progressBarThread.Abort();
                if (tg != null && tg.IsValidObject && tg.GetStatus() == TransactionStatus.Started) tg.RollBack();
                DeleteTempDatabase(hood);
				System.Windows.MessageBox.Show("Cannot insert hood to Revit project." + Environment.NewLine + exception.Message, "Hood insert operation", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			return null;
		}

		/// <summary>
		/// Must run before InsertHood, which reads both values.
		/// </summary>
		public void Initialize(Autodesk.Revit.ApplicationServices.Application revitApplication, UIDocument revitUiDocument)
		{
			RevitApp = revitApplication;
			revitUiDoc = revitUiDocument;
		}

		private XYZ SetModuleLocationInHood(RevitFamilyInstanceLocation location, int position)
		{
			// Module positions are in millimetres, and internal units are feet. A position of 1200
			// becomes about 3.937, the distance moved along HandOrientation.
			double internalPosition = UnitUtils.ConvertToInternalUnits(position, UnitTypeId.Millimeters);
			return CInstanceCreator.move(location.Location, location.HandOrientation, internalPosition);
		}

        private void CreateTempDatabase(ref Models.Hood.Hood hood)
        {
           // Kept in a field so DeleteTempDatabase can remove the file later.
           qpdManager = new QPDManager();
           qpdManager.OpenTempDb(ref hood);
           try
           {
               // Records are copied only when the hood's database already exists. CloseDB runs
               // even if copying throws.
               if (hood.DatabaseExistent)
               {
                   qpdManager.CopyHoodRecords(ref hood);
               }
           }
           finally
           {
               qpdManager.CloseDB();
           }
        }
    
        private void DeleteTempDatabase(Models.Hood.Hood hood)
        {
            // Depends on qpdManager having been set by CreateTempDatabase.
            qpdManager.DeleteDB(hood.QpdTempFileName);
        }

        private bool VerifyBelviLixApiResult(Welvidor.BelviLix.API.V1.ApiStatusCode magiResult)
		{
			// StatusEmpty gives false, StatusOk gives true, and every other status throws. The
			// default label's position does not matter, because StatusOk still matches its own
			// case.
			switch (magiResult)
			{
				case Welvidor.BelviLix.API.V1.ApiStatusCode.StatusClassNotSupported:
					throw new Exception("The action was canceled. Product class not supported by BelviLix.");
				case Welvidor.BelviLix.API.V1.ApiStatusCode.StatusEmpty:
					return false;
				case Welvidor.BelviLix.API.V1.ApiStatusCode.StatusFail:
					throw new Exception("The action was canceled. Unknown status from BelviLix.");
				default:
					throw new Exception("The action was canceled. Unknown status from BelviLix.");
				case Welvidor.BelviLix.API.V1.ApiStatusCode.StatusOk:
					return true;
			}
		}
    }

    /// <summary>
    /// Loads a frame family from the FamilyTemplates folder next to the assembly and sizes its
    /// first symbol. It lets the instance creator place the frames, offsets them, and records their
    /// positions and level. The family is then deleted.
    /// </summary>
    public class HoodFrameToRevit
	{
        private readonly string rfaName;
        private readonly string templatesDir;
        private readonly double bottomOffset;
        private readonly int width;
        private readonly int depth;
        private readonly int height;
        private readonly Autodesk.Revit.ApplicationServices.Application app;
        private readonly UIDocument uiDoc;
        /// <summary>
        /// Set in AddFrames and read by CreateFamilyInstances; while it is null, instance creation
        /// only reports a message.
        /// </summary>
        private FamilySymbol familySymbol;

        public HoodFrameToRevit(Autodesk.Revit.ApplicationServices.Application revitApp, UIDocument revitUiDoc, double bottomOffset, int width, int depth, int height)
        {
            this.app = revitApp;
            this.uiDoc = revitUiDoc;
            this.bottomOffset = bottomOffset;
            this.width = width;
            this.depth = depth;
            this.height = height;

            rfaName = "HoodFrame";
            // The family path becomes the assembly folder plus FamilyTemplates\HoodFrame.rfa.
            templatesDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\FamilyTemplates";
        }

        /// <summary>
        /// Returns the number of frames placed, 0 if none, and -1 on any exception or when the
        /// placement reports an error in statusMsg. Locations and level are filled only when frames
        /// exist, and level is taken from the first frame.
        /// </summary>
        public int AddFrames(ref string statusMsg, ref List<RevitFamilyInstanceLocation> locations, ref Autodesk.Revit.DB.Level level)
        {
            // Starts at -1, so an exception before any assignment returns -1.
            var instanceCount = -1;
            Transaction tr = null;

            try
            {
                // Load hood frame family and create instances
                using (tr = new Transaction(uiDoc.Document, "Create hood frame family"))
                {
                    tr.Start();
                    if (uiDoc.Document.LoadFamily(String.Concat(templatesDir, "\\", rfaName, ".rfa"), out Family family))
                    {
                        familySymbol = family.Symbols().First();
                        // The non-short-circuit | tries all three parameters even after one fails;
                        // any failure aborts the load transaction.
                        if (!familySymbol.SetNamedParameter("Width", width, UnitTypeId.Millimeters) |
                            !familySymbol.SetNamedParameter("Depth", depth, UnitTypeId.Millimeters) |
                            !familySymbol.SetNamedParameter("Height", height, UnitTypeId.Millimeters))
                        {
                            throw new Exception();
                        }
                    }
                    else
                    {
                        throw new Exception("Family load failed");
                    }
                    tr.Commit();
                }

                // Runs outside any open transaction, because the placement code and
                // SetInstanceParams open their own.
                var frames = CreateFamilyInstances(ref statusMsg);
                if (frames == null)
                {
                    // Null with no message means nothing was placed (0); null with a message is an
                    // error (-1). An empty list also gives 0.
                    instanceCount = string.IsNullOrEmpty(statusMsg) ? 0 : -1;
                }
                else
                {
                    instanceCount = frames.Count;
                    if (frames.Count >= 1)
                    {
                        // The level comes from the first frame. Only FamilyInstance elements add
                        // locations.
                        level = uiDoc.Document.GetElement(frames[0].LevelId) as Autodesk.Revit.DB.Level;
                        foreach (var element in frames)
                        {
                            if (element is FamilyInstance frame)
                            {
                                locations.Add(new RevitFamilyInstanceLocation(((LocationPoint)frame.Location).Point,
                                    frame.FacingOrientation, frame.HandOrientation));
                            }
                        }
                    }
                }

                // Delete family
                using (tr = new Transaction(uiDoc.Document, "Delete hood frame family"))
                {
                    tr.Start();
                    // The locations and level read above are plain values taken before the family
                    // is deleted.
                    RevitUtils.DeleteFamilyWithName(uiDoc, rfaName);
                    tr.Commit();
                }
            }
            catch (Exception exception)
            {
                // Replaces any message set earlier with the exception's message.
                statusMsg = exception.Message;
                // Rolls back the transaction that was last created only if it is still open; one
                // the using block has disposed was rolled back by the disposal.
                if (tr != null && tr.IsValidObject && tr.GetStatus() == TransactionStatus.Started) tr.RollBack();
            }

            return instanceCount;
        }

        /// <summary>
        /// Offsets every instance in one transaction. A non-FamilyInstance or a failed SetOffset
        /// throws out of the transaction, and CreateFamilyInstances catches it.
        /// </summary>
        private void SetInstanceParams(List<Autodesk.Revit.DB.Element> instances)
        {
            using (var tr = new Transaction(uiDoc.Document, "Set instance parameters"))
            {
                tr.Start();
                foreach (Autodesk.Revit.DB.Element elem in instances)
                {
                    // Set correct offset of the instance
                    if (elem is FamilyInstance instance)
                    {
                        if (!instance.SetOffset(bottomOffset))
                        {
                            throw new Exception();
                        }
                    }
                    else
                    {
                        throw new Exception();
                    }
                }

                tr.Commit();
            }
        }

        /// <summary>
        /// Returns null with a message when the symbol is missing or placement or offsetting
        /// throws. It returns null without a message if placeInstances returns null.
        /// </summary>
        private List<Autodesk.Revit.DB.Element> CreateFamilyInstances(ref string statusMsg)
        {
            List<Autodesk.Revit.DB.Element> instances = null;
            try
            {
                if (familySymbol != null)
                {
                    var instanceCreator = new Welvidor.RevitCommonUtils.CInstanceCreator(app, uiDoc, familySymbol);
                    instances = instanceCreator.placeInstances();
                    if (instances != null && instances.Count > 0)
                    {
                        SetInstanceParams(instances);
                    }
                }
                else
                {
                    statusMsg = "Family symbol is null.";
                }
            }
            catch (Exception)
            {
                // Any failure, including one from SetInstanceParams, is reported with this single
                // generic text.
                statusMsg = "Family instance creation failed.";
                instances = null;
            }

            return instances;
        }
    }
}
