/*
 * Resolves the full path of a connection node family file (.rfa) for a chosen MEP system type. The
 * constructor first builds the ConnectionNodes folder path next to the executing assembly. It then
 * maps the connector type to one of the fixed file names, or to a caller-supplied name for Extra,
 * and joins the two into ConnectorFamilyFileName. Both properties stay null when the assembly
 * location gives no directory. Both have public setters, so callers can overwrite them after
 * construction.
 */
using System;
using System.IO;
using System.Reflection;

namespace BelviLix.Plugins.Revit
{
    /// <summary>
    /// Connector Family Class defines the connection node Family for supported systems.
    /// </summary>
    public class ConnectorFamily
    {
        #region Type definitions

        /// <summary>
        /// Connector type describes different mep system types available in BelviLix.
        /// </summary>
        public enum ConnectorType
        {
            /// <summary>
            /// Explicit numbers fix each member's integer value regardless of declaration order; an
            /// int outside 1..18 cast to this enum matches no case in the constructor's switch and
            /// leaves the file name empty.
            /// </summary>
            SupplyAirRectangular = 1,
            SupplyAirCircular = 2,
            ReturnAirRectangular = 3,
            ReturnAirCircular = 4,
            OutdoorExhaustAirRectangular = 5,
            OutdoorExhaustAirCircular = 6,
            OutdoorSupplyAirRectangular = 7,
            OutdoorSupplyAirCircular = 8,
            Fluid = 9,
            ColdWater = 10,
            HotWater = 11,
            HotSupplyFluid = 12,
            Sprinkler = 13,
            Gas = 14,
            Sewer = 15,
            Electrical = 16,
            TeleData = 17,
            Extra = 18
        }

        #endregion Type definitions

        #region Constant definitions

        /// <summary>
        /// Folder where connection node families are located
        /// </summary>
        public const string ConnectionNodesFolder = "ConnectionNodes";

        // Connection node Family names for all BelviLix supported mep system types
        public const string FamilyNameSupplyAirRectangular = "Plugin_ConnectionNode_Supply_Air_Rectangular.rfa";
        /// <summary>
        /// The constructor only joins these names onto the ConnectionNodes folder path; it does not
        /// check that a file with the name exists there.
        /// </summary>
        public const string FamilyNameSupplyAirCircular = "Plugin_ConnectionNode_Supply_Air_Round.rfa";
        /// <summary>
        /// ReturnAirRectangular and ReturnAirCircular resolve to this constant and the next one.
        /// </summary>
        public const string FamilyNameOutdoorReturnAirRectangular = "Plugin_ConnectionNode_Return_Air_Rectangular.rfa";
        public const string FamilyNameOutdoorReturnAirCircular = "Plugin_ConnectionNode_Return_Air_Round.rfa";
        public const string FamilyNameOutdoorSupplyAirRectangular = "Plugin_ConnectionNode_Outdoor_Supply_Air_Rectangular.rfa";
        public const string FamilyNameOutdoorSupplyAirCircular = "Plugin_ConnectionNode_Outdoor_Supply_Air_Round.rfa";
        public const string FamilyNameOutdoorExhaustAirRectangular = "Plugin_ConnectionNode_Outdoor_Exhaust_Air_Rectangular.rfa";
        public const string FamilyNameOutdoorExhaustAirCircular = "Plugin_ConnectionNode_Outdoor_Exhaust_Air_Round.rfa";
        public const string FamilyNameDomesticWaterCold = "Plugin_ConnectionNode_Domestic_Cold.rfa";
        public const string FamilyNameDomesticWaterHot = "Plugin_ConnectionNode_Domestic_Hot.rfa";
        public const string FamilyNameGas = "Plugin_ConnectionNode_Gas.rfa";
        public const string FamilyNameSewer = "Plugin_ConnectionNode_Sewer.rfa";
        /// <summary>
        /// Shared by both Fluid and HotSupplyFluid, so those two types resolve to the same file.
        /// </summary>
        public const string FamilyNameHydronic = "Plugin_ConnectionNode_Hydronic.rfa";
        /// <summary>
        /// Used only by the Sprinkler type.
        /// </summary>
        public const string FamilyNamePipeOther = "Plugin_ConnectionNode_Pipe_Other.rfa";

        #endregion Constant definitions

        #region Constructor.

        /// <summary>
        /// Constructs connector family based on connector type
        /// </summary>
        /// <param name="connectorType">Type of connector family for construction</param>
        /// <param name="extraFamilyName">Used only when type of connector is Extra.</param>
        public ConnectorFamily(ConnectorType connectorType, string extraFamilyName = "")
        {
            // Get dll's path
            var assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // Path for the connector family is ConnectionNodes folder which is in the same path as dll
            if (!string.IsNullOrEmpty(assemblyFolder))
            {
                // If the DLL is loaded from folder X, this yields X\ConnectionNodes; otherwise
                // FamilyPath keeps its default null.
                this.FamilyPath = Path.Combine(assemblyFolder, ConnectionNodesFolder);
            }

            // Starts empty so that types without a family file, and enum values not listed in the
            // switch, end up with an empty name rather than an unassigned variable.
            string systemSymbolName = string.Empty;

            // Connection node family name depends on selected system type
            switch (connectorType)
            {
                case ConnectorType.SupplyAirRectangular:
                    systemSymbolName = FamilyNameSupplyAirRectangular;
                    break;
                case ConnectorType.SupplyAirCircular:
                    systemSymbolName = FamilyNameSupplyAirCircular;
                    break;
                case ConnectorType.ReturnAirRectangular:
                    systemSymbolName = FamilyNameOutdoorReturnAirRectangular;
                    break;
                case ConnectorType.ReturnAirCircular:
                    systemSymbolName = FamilyNameOutdoorReturnAirCircular;
                    break;
                case ConnectorType.OutdoorSupplyAirRectangular:
                    systemSymbolName = FamilyNameOutdoorSupplyAirRectangular;
                    break;
                case ConnectorType.OutdoorSupplyAirCircular:
                    systemSymbolName = FamilyNameOutdoorSupplyAirCircular;
                    break;
                case ConnectorType.OutdoorExhaustAirRectangular:
                    systemSymbolName = FamilyNameOutdoorExhaustAirRectangular;
                    break;
                case ConnectorType.OutdoorExhaustAirCircular:
                    systemSymbolName = FamilyNameOutdoorExhaustAirCircular;
                    break;
                case ConnectorType.ColdWater:
                    systemSymbolName = FamilyNameDomesticWaterCold;
                    break;
                case ConnectorType.HotWater:
                    systemSymbolName = FamilyNameDomesticWaterHot;
                    break;
                case ConnectorType.Gas:
                    systemSymbolName = FamilyNameGas;
                    break;
                case ConnectorType.Sewer:
                    systemSymbolName = FamilyNameSewer;
                    break;
                // Fluid and HotSupplyFluid both fall back on the hydronic family file.
                case ConnectorType.Fluid:
                    systemSymbolName = FamilyNameHydronic;
                    break;
                case ConnectorType.HotSupplyFluid:
                    systemSymbolName = FamilyNameHydronic;
                    break;
                case ConnectorType.Sprinkler:
                    systemSymbolName = FamilyNamePipeOther;
                    break;
                // This is the only case that reads extraFamilyName; with its default empty value,
                // Extra behaves like Electrical below.
                case ConnectorType.Extra:
                    systemSymbolName = extraFamilyName;
                    break;
                // These types have no family file; combined with an empty name, Path.Combine
                // returns the folder alone, so ConnectorFamilyFileName becomes the ConnectionNodes
                // folder path and not a file path.
                case ConnectorType.Electrical:
                case ConnectorType.TeleData:
                    systemSymbolName = string.Empty;
                    break;
            }

            // Checking FamilyPath here means a missing assembly directory leaves
            // ConnectorFamilyFileName null rather than a bare file name with no folder.
            if (!string.IsNullOrEmpty(this.FamilyPath))
            {
                // For SupplyAirCircular with the DLL in folder X this gives
                // X\ConnectionNodes\Plugin_ConnectionNode_Supply_Air_Round.rfa.
                this.ConnectorFamilyFileName = Path.Combine(this.FamilyPath, systemSymbolName);
            }
        }

        #endregion Constructor.

        #region Public properties

        /// <summary>
        /// Connection node family name
        /// </summary>
        public string ConnectorFamilyFileName { get; set; }

        /// <summary>
        /// Connection node family file path
        /// </summary>
        public string FamilyPath { get; set; }

        #endregion Public properties
    }
}
