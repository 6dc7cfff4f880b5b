/*
 * Adapts the ventilation application to Revit. At add-in startup it installs Revit-specific
 * ventilation and space services. When a command runs, InitCommand captures the Revit application
 * and active document and passes them to those services. Product and design commands run only
 * after a check of the active Revit view. Room commands also validate RoomSelectionElements before
 * delegating to the base class. OnStartup must run before InitCommand, and CreateRibbonPanel
 * before the button helpers, because each later call reads state the earlier one sets.
 */
using System;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Application.Ventilation;
using System.Windows.Interop;
using BelviLix.Plugins.Revit.Common;
using BelviLix.Plugins.Revit.Spaces;
using BelviLix.Plugins.Models.CustomerData;

namespace BelviLix.Plugins.Revit.Ventilation
{
	public class VentilationRevitApplication : VentilationApplication
	{
		/// <summary>
		/// Stays null until InitCommand runs, so GetPlatformVersion and WriteLogComment rely on a
		/// command having been initialised.
		/// </summary>
		protected Autodesk.Revit.ApplicationServices.Application revitApp = null;
		protected UIDocument revitUiDoc = null;
		/// <summary>
		/// Assigned only in CreateRibbonPanel; both AddPluginButton helpers dereference it, so the
		/// panel must be created first.
		/// </summary>
		private RibbonApplication ribbonApplication = null;
		private VentilationRevitService revitService = null;
		private ExternalCommandData extCommandData = null;
		/// <summary>
		/// Set from outside this class; ValidateElements inspects it only for AREA selections.
		/// </summary>
		public List<Element> RoomSelectionElements { get; set; }

		public VentilationRevitApplication( string pluginName ) : base( pluginName ) { }

		public RibbonPanel CreateRibbonPanel( UIControlledApplication application, string panelName = "" )
		{
			// Each call replaces any earlier RibbonApplication instance.
			ribbonApplication = new RibbonApplication();
			return ribbonApplication.GetPluginRibbonPanel( application );
		}

		public void AddPluginButtonToPanel( Assembly assembly, RibbonPanel panel, string commandName, string className, Bitmap largeImage = null, Bitmap image = null, string toolTip = null, string longDescription = null, Bitmap toolTipImage = null )
		{
			// Each optional bitmap is converted through ToImageSource before the button is added;
			// AddPluginButtonToSplitButton does the same for a split button.
			ribbonApplication.AddPluginButton( assembly, panel, commandName, className, ribbonApplication.ToImageSource( largeImage ), ribbonApplication.ToImageSource( image ), toolTip, longDescription, ribbonApplication.ToImageSource( toolTipImage ) );
		}

		public void AddPluginButtonToSplitButton( Assembly assembly, SplitButton splitButton, string commandName, string className, Bitmap largeImage = null, Bitmap image = null, string toolTip = null, string longDescription = null, Bitmap toolTipImage = null )
		{
			ribbonApplication.AddPluginButton( assembly, splitButton, commandName, className, ribbonApplication.ToImageSource( largeImage ), ribbonApplication.ToImageSource( image ), toolTip, longDescription, ribbonApplication.ToImageSource( toolTipImage ) );
		}

		/// <summary>
		/// Runs at the start of a command to rebind the services to the currently active document;
		/// it always returns 0.
		/// </summary>
		public int InitCommand( ExternalCommandData commandData )
		{
			extCommandData = commandData;

			revitApp = commandData.Application.Application;
			revitUiDoc = commandData.Application.ActiveUIDocument;

			// The as-cast yields null when VentilationService is not a VentilationRevitService;
			// Initialize is then skipped, and GetPlatformName, which reads revitService, depends
			// on this cast succeeding.
			revitService = VentilationService as VentilationRevitService;
			if( revitService != null )
			{
				revitService.Initialize( revitApp, revitUiDoc );
			}

			if( VentilationApplication.SpaceService is SpaceRevitService )
			{
				( ( SpaceRevitService )VentilationApplication.SpaceService ).Initialize( extCommandData, this );
			}

			return 0;
		}

		public virtual Result OnStartup( UIControlledApplication application )
		{
			try
			{
				// The ventilation service is created first because SpaceRevitService is built from
				// it, and Initialize runs only once both services exist.
				VentilationService = new VentilationRevitService( application, VentilationConnModule );
				SpaceService = new SpaceRevitService( ( VentilationRevitService ) VentilationService );
				this.Initialize();
			}
			catch( Exception exception )
			{
				// Any startup exception is shown to the user and reported to Revit as a failed
				// startup instead of propagating.
				ShowException( exception, PluginName );
				return Result.Failed;
			}

			return Result.Succeeded;
		}

		public virtual Result OnShutdown( UIControlledApplication application )
		{
			base.CustomerData.ApplicationTempFilesClear();

			return Result.Succeeded;
		}

		public override void CommandInsert( Version pluginVersion, bool showInsertView = false, PlatformSettings settings = null, InsertProductsViewConfig viewConfig = null )
		{
			// When the view check fails, the command returns without calling the base
			// implementation.
			if( RevitUtils.CheckValidRevitView( CustomerSpecificData.ApplicationName, revitUiDoc ) )
			{
				base.CommandInsert( pluginVersion, showInsertView, settings, viewConfig );
			}
		}

		public override void CommandDesign( Version pluginVersion, InsertProductsViewConfig viewConfig )
		{
			if( RevitUtils.CheckValidRevitView( CustomerSpecificData.ApplicationName, revitUiDoc ) )
			{
				base.CommandDesign( pluginVersion, viewConfig );
			}
		}

		public override void EditRoom( Version pluginVersion, RoomSelectionType selType = RoomSelectionType.VOLUME, double roomHeight = 0, InsertProductsViewConfig viewConfig = null, Func<List<ProductInstance>, object[]> systemsSelectionAllowanceFunc = null, PlatformSettings settings = null )
		{
			if( RevitUtils.CheckValidRevitView( CustomerSpecificData.ApplicationName, revitUiDoc ) )
			{
				// A negative status from ValidateElements cancels the command after the error
				// message is shown.
				int status = ValidateElements( RoomSelectionElements, selType );

				if( status < 0 )
				{
					ShowRoomSelectionError( status );

					return;
				}

				base.EditRoom( pluginVersion, selType, roomHeight, viewConfig, systemsSelectionAllowanceFunc, settings );
			}
		}

		public override void ViewRoomAirDistribution( Version pluginVersion, RoomSelectionType selType, PlatformSettings settings, double roomHeight )
		{
			if( RevitUtils.CheckValidRevitView( CustomerSpecificData.ApplicationName, revitUiDoc ) )
			{
				int status = ValidateElements( RoomSelectionElements, selType );

				if( status < 0 )
				{
					ShowRoomSelectionError( status );
					return;
				}

				base.ViewRoomAirDistribution( pluginVersion, selType, settings, roomHeight );
			}
		}

		public override void ViewRoom( Version pluginVersion, RoomSelectionType selType, PlatformSettings settings, double roomHeight )
		{
			if( RevitUtils.CheckValidRevitView( CustomerSpecificData.ApplicationName, revitUiDoc ) )
			{
				int status = ValidateElements( RoomSelectionElements, selType );

				if( status < 0 )
				{
					ShowRoomSelectionError( status );

					return;
				}

				base.ViewRoom( pluginVersion, selType, settings, roomHeight );
			}
		}

		public override void ViewRoomSound( Version pluginVersion, RoomSelectionType selType, PlatformSettings settings, double roomHeight )
		{
			if( RevitUtils.CheckValidRevitView( CustomerSpecificData.ApplicationName, revitUiDoc ) )
			{
				int status = ValidateElements( RoomSelectionElements, selType );
				if( status < 0 )
				{
					ShowRoomSelectionError( status );

					return;
				}

				base.ViewRoomSound( pluginVersion, selType, settings, roomHeight );
			}
		}

		public override void ViewProduct( Version pluginVersion, PlatformSettings settings )
		{
			if( RevitUtils.CheckValidRevitView( CustomerSpecificData.ApplicationName, revitUiDoc ) )
			{
				base.ViewProduct( pluginVersion, settings );
			}
		}

		public override void ViewProductSoundData( Version pluginVersion, PlatformSettings settings )
		{
			if( RevitUtils.CheckValidRevitView( CustomerSpecificData.ApplicationName, revitUiDoc ) )
			{
				base.ViewProductSoundData( pluginVersion, settings );
			}
		}

		/// <summary>
		/// Reads the XML metadata stored on each element under the room-settings key, deserializes
		/// one RoomSettings per id, and lets Validate combine the list; any exception, such as an
		/// unknown id or malformed XML, makes the result null.
		/// </summary>
		public override RoomSettings GetRoomSettings( List<string> idList )
		{
			try
			{
				List<RoomSettings> roomSettings = new List<RoomSettings>();

				foreach( string id in idList )
				{
					Element curElement = revitUiDoc.Document.GetElement( id );
					string elementMetaData = RevitUtils.GetElementMetaData( curElement, RevitUtils.GetElementDataKeyForRoomSettings() );
					roomSettings.Add( XmlSerializeUtils.DeserializeObject<RoomSettings>( elementMetaData ) );
				}

				return new RoomSettings().Validate( roomSettings );
			}
			catch( Exception )
			{
				return null;
			}
		}

		public override string GetPlatformName()
		{
			// Returns "MCRevit" when the service reports BelviLixLoaded, otherwise "Revit".
			return !revitService.BelviLixLoaded ? "Revit" : "MCRevit";
		}

		public override string GetPlatformVersion()
		{
			return revitApp.VersionNumber;
		}

		public override void WriteLogComment( Exception e, string comment )
		{
			// Combines the application name, plugin version, caller comment, exception text and
			// stack trace into one entry.
			string text = "\n\r" + CustomerSpecificData.ApplicationName + " " + GetAssemblyPluginVersion() + ": " + comment + " exception:\n" + e + "\n" + e.StackTrace;
			// The same text goes to the Revit journal and to the diagnostics trace listeners.
			revitApp.WriteJournalComment( text, false );
			System.Diagnostics.Trace.WriteLine( text );
		}

		public override List<BelviLixProjectSystem> VentilationSystemsSelection( object[] values )
		{
			// values[0] must be a boolean, or the cast throws; values[1] is the list of
			// preselected system ids and may be null.
			var isApplicationValue = ( bool ) values[0];
			var defaultSelectedIds = values[1] as List<string>;
			var selectedSystems = new List<BelviLixProjectSystem>();
			// Candidates are the ventilation systems followed by the cooling and heating systems.
			var projectsystems = BelviLixMgr.GetVentilationSystems( revitUiDoc );
			projectsystems.AddRange( BelviLixMgr.GetCoolingAndHeatingSystems( revitUiDoc ) );
			if( isApplicationValue )
			{
				var viewModel = new VentilationSystemsSelectionViewModel( GetPlatformName(), defaultSelectedIds, projectsystems );
				var view = new VentilationSystemsSelectionView( viewModel );

				// ShowDialog returns a nullable bool, so only an explicit false counts as a
				// cancel; a cancel returns null, which callers can tell apart from an empty list.
				if( view.ShowDialog() == false )
				{
					return null;
				}
				
				// Always six entries in this fixed order: ventilation supply and extract, heating
				// supply and return, cooling supply and return.
				selectedSystems = new List<BelviLixProjectSystem>()
				{
					viewModel.SelectedVentilationSupplySystem,
					viewModel.SelectedVentilationExtractSystem,
					viewModel.SelectedHeatingSupplySystem,
					viewModel.SelectedHeatingReturnSystem,
					viewModel.SelectedCoolingSupplySystem,
					viewModel.SelectedCoolingReturnSystem
				};
			}
			else
			{
				// Without preselected ids the non-interactive path returns an empty list.
				if( defaultSelectedIds == null )
				{
					return selectedSystems;
				}
				foreach( var system in projectsystems )
				{
					// A system is added once per matching id, so a duplicated id adds the system
					// twice; the result follows the order of projectsystems.
					selectedSystems.AddRange( from defaultId in defaultSelectedIds where system.ID.Equals( defaultId ) select system );
				}
			}
			
			return selectedSystems;
		}

		/// <summary>
		/// Returns 1 when the selection is acceptable, -2 for wrong element types and -3 for an
		/// invalid outline; selection types other than AREA are not checked and always return 1.
		/// </summary>
		private int ValidateElements( List<Element> elements, RoomSelectionType selType )
		{
			if( selType == RoomSelectionType.AREA )
			{
				if( !RevitUtils.IsElementsTypeof<DetailLine>( elements ) )
				{
					return -2;
				}

				// Collects the curves and, through the out parameters, their start and end points
				// for the closed-loop test below.
				List<Curve> lines = RevitUtils.GetStartAndEndPointsFromLineElements( elements, out var startPoints, out var endPoints );
				foreach( XYZ startPoint in startPoints )
				{
					// Each start point must coincide with exactly one end point: three lines
					// forming a triangle pass, an open chain leaves its first start with zero
					// matches, and two lines ending at the same point give a count of 2; both
					// failures return -3.
					var count = 0;
					foreach( XYZ endPoint in endPoints )
					{
						// The tolerance is one ten-thousandth of a unit length, because the
						// origin-to-BasisX distance is 1; that is 0.0001 in Revit internal units.
						if( startPoint.DistanceTo( endPoint ) < XYZ.Zero.DistanceTo( XYZ.BasisX ) / 10000 )
						{
							count++;
						}
					}

					if( count != 1 )
					{
						return -3;
					}
				}

				// Check if lines are overlapping
				if( RevitUtils.LinesOverlapping( lines ) )
				{
					// Overlapping lines are reported with the same code as an unclosed outline.
					return -3;
				}
			}

			return 1;
		}

		private void ShowRoomSelectionError( int status )
		{
			const string caption = "Room area selection";
			string message = string.Empty;
			switch( status )
			{
				case -2:
				{
					message = "Wrong type of room definition.";
					break;
				}
				case -3:
				{
					message = "Invalid room area definition.";
					break;
				}
				// Status -1 and any unlisted code leave the message empty, so no dialog is shown.
				case -1:
				default:
				{
					break;
				}
			}

			if( message == string.Empty )
			{
				return;
			}

			const MessageBoxButton button = MessageBoxButton.OK;
			// The Hand icon shows the message as an error/stop box with a single OK button.
			MessageBox.Show( message, caption, button, MessageBoxImage.Hand );
		}
	}
}
