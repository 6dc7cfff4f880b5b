/*
 * Builds Revit families for ventilation products from a product data stream and places instances
 * of them in the active project. It then sets offsets, airflow, pressure-drop and connector
 * parameters, duct and pipe systems, and stored metadata on what was placed. The AddProduct
 * methods open a transaction group and call RenameRfa to settle the family name. CreateFamily or
 * CreateFamilyWithAllVariants builds the family inside the shared transaction field, which is then
 * committed before CreateFamilyInstance or CreateFamilyInstanceWithExtraDevice places instances
 * and sets them up in short transactions of their own. A failure thrown after the group starts
 * reaches the Add method's catch, which rolls the whole group back; on success the group merges
 * into one undo step. State passes between these calls through fields: newRfaName, familySymbol,
 * familySymbolOfSelectedVariant and usesMultipleVariants.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Application.ProgressBar;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.McRevClient;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Revit.Properties;
using Welvidor;
using Welvidor.RevitAPI;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.Unit.ForgeEmulate;
using Welvidor.RevitCommonUtils;
using UnitTypeId = Welvidor.RevitAPI.Unit.ForgeEmulate.UnitTypeId;
using UnitUtils = Welvidor.RevitAPI.Unit.ForgeEmulate.UnitUtils;

namespace BelviLix.Plugins.Revit
{
    public class ProductToRevit
    {
        private readonly string appName;
        private readonly Autodesk.Revit.ApplicationServices.Application app;
        private readonly UIDocument uiDoc;
        /// <summary>
        /// Product code with characters not allowed in family names removed; the base name that
        /// RenameRfa and ValidateRfaFileName compare against existing families.
        /// </summary>
        private string rfaName;
        /// <summary>
        /// Family name actually handed to the family creator; equals rfaName unless RenameRfa had
        /// to add a four-digit suffix.
        /// </summary>
        private string newRfaName;

        /// <summary>
        /// Passed as both product id and variant id to the family creator, and used to look up the
        /// variant whose additional properties and climate-beam values are written.
        /// </summary>
        private readonly string variantId;
        // V&O redesign - sizingMode is not needed anywhere else than when getting a symbol for product (family)
        private readonly short sizingMode;

        /// <summary>
        /// Numeric part class of qpdClassName; the rename checks compare it with the class id
        /// stored on existing family types to decide whether a same-named family may be reused.
        /// </summary>
        private readonly uint partClassId;
        /// <summary>
        /// Names of family parameters created in family documents and read back from instances by
        /// ValidateWorkingPoint; a renamed constant no longer matches families that were built with
        /// the old name.
        /// </summary>
        public const string AirflowParamName = "Flow";
        public const string DpParamName = "Ventilation Pressure Drop";
        public const string FlowWarningName = "Flow WARNING";
        public const string DataConnectorDesc = "Data Connector Description";

        /// <summary>
        /// Product data stream handed to the family creator as its source; the database-instance
        /// constructor leaves it null.
        /// </summary>
        private readonly MemoryStream qpdMemoryStream;

        /// <summary>
        /// Used by SetInstanceParams as the placed instance's offset and, converted from
        /// millimetres, as part of the height of extra connection instances.
        /// </summary>
        private readonly float offset;
        /// <summary>
        /// Airflow applied to placed instances, compared by ValidateWorkingPoint, and written to
        /// the flow family parameter as litres per second.
        /// </summary>
        private readonly float airFlow;

        /// <summary>
        /// Symbol of the most recently created family, filled through the ref argument of
        /// CFamilyCreator.CreateFamily and read by the placement methods and GetFamilySymbol.
        /// </summary>
        private FamilySymbol familySymbol;
        /// <summary>
        /// Symbol built for the variant marked as selected; placed instead of familySymbol when
        /// usesMultipleVariants is set.
        /// </summary>
        private FamilySymbol familySymbolOfSelectedVariant;

        private FamilyInstance mainDeviceInstance;
        /// <summary>
        /// Set only by AddProductWithAllVariants; decides which symbol the instance creator
        /// receives.
        /// </summary>
        private bool usesMultipleVariants = false;
        /// <summary>
        /// Shared between an Add method, which starts and commits it, and CreateFamily or
        /// CreateFamilyWithAllVariants, which hand it to the family creator and roll it back when
        /// nothing was created.
        /// </summary>
        private Transaction transaction;

        /// <summary>
        /// Unique id of the duct system that SetSystems moves matching connectors into; an empty
        /// value skips system assignment altogether.
        /// </summary>
        private readonly string systemId;

        /// <summary>
        /// Product class name; selects the flow direction and duct system used for system
        /// assignment and whether climate-beam piping systems are set.
        /// </summary>
        private readonly string qpdClassName;
        /// <summary>
        /// Symbol ids sent with the product settings; CreateFamily replaces both through
        /// RightV.GetDbSymbolId before use.
        /// </summary>
        private string symbolId = string.Empty;
        private string airflowArrowSymbolId = string.Empty;

        /// <summary>
        /// Product model whose selected variant supplies pressure drop, additional properties and
        /// connector description, and whose class decides how it is serialized into family
        /// metadata. It is null when the first constructor gets no device.
        /// </summary>
        private AirDevice device;

        /// <summary>
        /// Takes every value explicitly; the optional device, when given, only supplies the two
        /// symbol ids here.
        /// </summary>
        public ProductToRevit(string appName, Autodesk.Revit.ApplicationServices.Application revitApp, UIDocument revitUiDoc,
         string productCodeAll, string variantId, short sizingMode, string qpdClassName, MemoryStream qpdStream, float offset, float airFlow,
         string sysId = "", AirDevice airDevice = null)
        {
            this.appName = appName;
            app = revitApp;
            uiDoc = revitUiDoc;
            rfaName = productCodeAll;
            this.variantId = variantId;
            this.sizingMode = sizingMode;
            // partClassNameToId turns the class name into the numeric id that the rename checks
            // compare.
            partClassId = (uint)QpdUtils.partClassNameToId(qpdClassName);
            this.qpdClassName = qpdClassName;
            qpdMemoryStream = qpdStream;

            this.offset = offset;
            this.airFlow = airFlow;

            StaticUtils.RemoveIllegalRfaCharacters(ref rfaName);
            // RemoveIllegalRfaCharacters edits rfaName in place through ref, and the cleaned value
            // is both the base name and the first name tried.
            newRfaName = rfaName;

            systemId = sysId;
            device = airDevice;
            if (device != null)
            {
                symbolId = device.SymbolId;
                airflowArrowSymbolId = device.AirflowArrowSymbolId;
            }
        }

        /// <summary>
        /// Reads product code, variant, class, offset, airflow and system from the device's
        /// selected variant, so airDevice must be non-null and its selected index must lie within
        /// its variant list.
        /// </summary>
        public ProductToRevit(string appName, Autodesk.Revit.ApplicationServices.Application revitApp, UIDocument revitUiDoc, MemoryStream qpdStream, AirDevice airDevice)
        {
            this.appName = appName;
            app = revitApp;
            uiDoc = revitUiDoc;
            rfaName = airDevice.GetProductCodeAll();
            variantId = airDevice.GetSelectedVariantId();
            sizingMode = airDevice.SizingMode;
            partClassId = (uint)QpdUtils.partClassNameToId(airDevice.Class);
            qpdClassName = airDevice.Class;
            qpdMemoryStream = qpdStream;
            offset = airDevice.Variants[airDevice.GetSelectedVariantIndex()].Offset;
            airFlow = airDevice.Variants[airDevice.GetSelectedVariantIndex()].AirFlow;
            StaticUtils.RemoveIllegalRfaCharacters(ref rfaName);
            newRfaName = rfaName;
            systemId = airDevice.Variants[airDevice.GetSelectedVariantIndex()].SystemId;
            device = airDevice;
            symbolId = device.SymbolId;
            airflowArrowSymbolId = device.AirflowArrowSymbolId;
        }
        /// <summary>
        /// Constructor to place a family instances from database
        /// </summary>
        public ProductToRevit(string appName, Autodesk.Revit.ApplicationServices.Application revitApp, UIDocument revitUiDoc,
            AirDevice airDevice, AirDeviceInstance instance)
        {
            uiDoc = revitUiDoc;
            this.appName = appName;
            app = revitApp;
            device = airDevice;
            systemId = instance.SystemId;
            // The stored position's Z value serves as the offset.
            offset = (float)instance.Position.Z;
            airFlow = (float)instance.AirFlow;
            variantId = instance.VariantId;
            sizingMode = airDevice.SizingMode;
            partClassId = (uint)QpdUtils.partClassNameToId(airDevice.Class);
            qpdClassName = airDevice.Class;

            symbolId = device.SymbolId;
            airflowArrowSymbolId = device.AirflowArrowSymbolId;
        }

        /// <summary>
        /// Builds the family in its own transaction without placing anything. RenameRfa runs first
        /// so newRfaName is settled before CreateFamily reads it. Every failure, including
        /// CreateFamily returning false, is swallowed after rolling back what is still open. The
        /// caller learns of it only through statusMsg and the returned field value, which can be
        /// null.
        /// </summary>
        public FamilySymbol GetFamilySymbol(ref string statusMsg)
        {
            using (transaction = new Transaction(uiDoc.Document, "Create family"))
            {
                try
                {
                    transaction.Start();
                    RenameRfa();
                    if (!CreateFamily(ref statusMsg))
                    {
                        // An empty exception only routes control to the catch below.
                        throw new Exception();
                    }
                    transaction.Commit();
                }
                catch (Exception)
                {
                    // CreateFamily has already rolled back the transaction when it reports failure.
                    if (transaction.GetStatus() == TransactionStatus.Started)
                    {
                        transaction.RollBack();
                    }
                }
            }

            return familySymbol;
        }

        /// <summary>
        /// Creates the family and places it as one undoable group. The creation transaction is
        /// committed before AddAdditionalParameters, because EditFamily cannot run while the
        /// project document has an open transaction. The progress form is closed before placement
        /// begins. Returns the result of CreateFamilyInstance, or false when anything throws and
        /// the group is rolled back.
        /// </summary>
        public bool AddProduct(ref string statusMsg)
        {
            bool result = false;
            using (TransactionGroup transGroup = new TransactionGroup(uiDoc.Document, "Insert " + rfaName))
            {
                transGroup.Start();
                transaction = new Transaction(uiDoc.Document, "Create family");
                transaction.Start();

                Thread progressWindowThread = null;
                PluginProgressBarForm progressBar = null;
                // The form is shown modally on a separate thread so it stays up while this thread
                // builds the family; progressBar is assigned on that thread, which is why it is
                // closed with a null check.
                progressWindowThread = new Thread(delegate ()
                {
                    progressBar = new PluginProgressBarForm();
                    progressBar.ShowDialog();
                });

                try
                {
                    RenameRfa();
                    progressWindowThread.Start();

                    if (CreateFamily(ref statusMsg))
                    {
                        transaction.Commit();

                        // Additional parameters are written only for a device whose selected
                        // variant has a positive pressure drop; with no device or a zero drop, the
                        // family keeps only what the creator gave it.
                        AirDeviceVariant variant = device?.Variants[device.GetSelectedVariantIndex()];
                        if (variant != null && variant.PressureDrop > 0)
                        {
                            AddAdditionalParameters(familySymbol.Family, variant.AdditionalProperties, airFlow, variant.PressureDrop);
                        }
                        progressBar?.Close();
                        progressWindowThread.Abort();
                        // Placement and parameter setting run in their own transactions inside the
                        // still open group.
                        result = CreateFamilyInstance(ref statusMsg);
                    }
                    else
                    {
                        throw new Exception();
                    }

                    // Assimilate merges all inner transactions into one undo step, "Insert ...".
                    // A failure while setting up the placed instances is thrown and rolls the group
                    // back below.
                    transGroup.Assimilate();
                }
                catch (Exception)
                {
                    progressBar?.Close();
                    if (progressWindowThread != null && progressWindowThread.IsAlive)
                    {
                        progressWindowThread.Abort();
                    }

                    // Rolling back the group also undoes the creation transaction that was already
                    // committed inside it.
                    transGroup.RollBack();
                }
            }

            return result;
        }

        /// <summary>
        /// Works like AddProduct, but builds one family type per variant and places the type of the
        /// selected variant, without the additional-parameter step. CreateFamilyWithAllVariants
        /// reads the variants of the device field set by the constructor, not the device argument.
        /// </summary>
        public bool AddProductWithAllVariants(AirDevice device, ref string statusMsg)
        {
            usesMultipleVariants = true;
            bool result = false;
            using (TransactionGroup transGroup = new TransactionGroup(uiDoc.Document, "Insert " + rfaName))
            {
                transGroup.Start();
                transaction = new Transaction(uiDoc.Document, "Create family");
                transaction.Start();

                Thread progressWindowThread = null;
                PluginProgressBarForm progressBar = null;
                progressWindowThread = new Thread(delegate ()
                {
                    progressBar = new PluginProgressBarForm();
                    progressBar.ShowDialog();
                });

                try
                {
                    RenameRfa();
                    progressWindowThread.Start();

                    if (CreateFamilyWithAllVariants(ref statusMsg))
                    {
                        transaction.Commit();

                        progressBar?.Close();
                        progressWindowThread.Abort();
                        result = CreateFamilyInstance(ref statusMsg);
                    }
                    else
                    {
                        throw new Exception();
                    }

                    transGroup.Assimilate();
                }
                catch (Exception)
                {
                    progressBar?.Close();
                    if (progressWindowThread != null && progressWindowThread.IsAlive)
                    {
                        progressWindowThread.Abort();
                    }

                    transGroup.RollBack();
                }
            }

            return result;
        }

        /// <summary>
        /// Creates the main family, loads or reuses a connection-node family for the extra device,
        /// and places both, grouping each pair. minId and maxId bound, exclusively, the port ids
        /// searched on the main product's model for the connection point. All stages share one
        /// group, so a failed load or a thrown placement error also rolls back the created family.
        /// </summary>
        public bool AddProductWithExtraDevice(AirDevice mainDevice, AdditionalVentilationDevice extraDevice, 
            int minId, int maxId, ref string statusMsg)
        {
            bool result = false;
            using (TransactionGroup transGroup = new TransactionGroup(uiDoc.Document, "Insert " + rfaName))
            {
                transGroup.Start();
                transaction = new Transaction(uiDoc.Document, "Create family");
                transaction.Start();

                Thread progressWindowThread = null;
                PluginProgressBarForm progressBar = null;
                progressWindowThread = new Thread(delegate ()
                {
                    progressBar = new PluginProgressBarForm();
                    progressBar.ShowDialog();
                });

                try
                {
                    RenameRfa();

                    Family extraDeviceFamily = null;
                    progressWindowThread.Start();

                    if (CreateFamily(ref statusMsg))
                    {
                        transaction.Commit();
                    
                        progressBar?.Close();
                        progressWindowThread.Abort();
                    
                        // Loading needs a transaction of its own because the creation transaction
                        // is already committed; the rethrow carries the failure, with its status
                        // message already set, to the group rollback.
                        using (Transaction trans = new Transaction(uiDoc.Document, "Load from disk"))
                        {
                            try
                            {
                                trans.Start();

                                if (!LoadExtraDeviceFamilyFromDisk(extraDevice, ref extraDeviceFamily))
                                {
                                    statusMsg = "Could not load connection node rfa.";
                                    throw new Exception();
                                }

                                trans.Commit();
                            }
                            catch (Exception)
                            {
                                trans.RollBack();
                                throw;
                            }
                        }

                        result = CreateFamilyInstanceWithExtraDevice(mainDevice, extraDevice, extraDeviceFamily, minId, maxId, ref statusMsg);
                    }
                    else
                    {
                        throw new Exception();
                    }

                    transGroup.Assimilate();
                }
                catch (Exception)
                {
                    progressBar?.Close();
                    if (progressWindowThread != null && progressWindowThread.IsAlive)
                    {
                        progressWindowThread.Abort();
                    }

                    transGroup.RollBack();
                }
            }

            return result;
        }

        /// <summary>
        /// Chooses the connection-node file from the extra device's class and shape: a second
        /// dimension of zero means round, anything else rectangular. For example, a dSupplyType
        /// device with D2 = 0 gets the round supply file. Classes other than dSupplyType and
        /// dExtractType get an empty name.
        /// </summary>
        public string GetExtraDeviceRfaFileName(AdditionalVentilationDevice device)
        {
            string extraDeviceRfaName = "";
            bool isRound = false;

            if (device.AirDeviceDimData.D2 == 0)
            {
                isRound = true;
            }

            switch (device.Class)
            {
                case "dSupplyType":
                    extraDeviceRfaName = isRound ? "MC_ConnectionNode_Supply_Air_Round.rfa" : "MC_ConnectionNode_Supply_Air_Rectangular.rfa";
                    break;
                case "dExtractType":
                    extraDeviceRfaName = isRound ? "MC_ConnectionNode_Return_Air_Round.rfa" : "MC_ConnectionNode_Return_Air_Rectangular.rfa";
                    break;
            }

            return extraDeviceRfaName;
        }

        /// <summary>
        /// Opens the family for editing, writes parameters in a transaction of that family
        /// document, then loads the edited family back into the project. The family document is
        /// closed unsaved in every case. Visible additional properties become text parameters,
        /// created when missing and overwritten when present; hidden ones are skipped. Every error
        /// is swallowed, so a failure before the reload leaves the project's family unchanged.
        /// </summary>
        public void AddAdditionalParameters(Family family, List<KeyValueItem> additionalProperties, double airflow, double pressureDrop)
        {
            Document familyDoc = null;
            try
            {
                familyDoc = uiDoc.Document.EditFamily(family);
                using (Transaction trans = new Transaction(familyDoc, $"Set additional params for family {family.Name}"))
                {
                    trans.Start();

                    if (additionalProperties != null)
                    {
                        foreach (KeyValueItem item in additionalProperties)
                        {
                            if (item.Visible)
                            {
                                // get_Parameter returns null for an unknown name, so the parameter
                                // is added only the first time and reused afterwards.
                                FamilyParameter param = familyDoc.FamilyManager.get_Parameter(item.Item) ??
                                                    familyDoc.FamilyManager.AddPluginParameter(item.Item, ParameterExtensions.GroupInvalid, ParameterExtensions.TypeText, true);
                                familyDoc.FamilyManager.Set(param, item.Value);
                            }
                        }
                    }

                    // Flow, pressure-drop, warning and connector-description parameters are
                    // touched only when airflow or pressure drop is positive.
                    if (pressureDrop > 0 || airflow > 0)
                    {
                        HandleDpAndFlowParams(familyDoc, airflow, pressureDrop);

                        // show flowwarning parameter at family window only if no license
                        if (!McRevApiClient.ApiAccessGranted)
                        {
                            // The warning parameter is created in the airflow group and filled
                            // only when API access is not granted; with access, a warning
                            // parameter already in the family keeps its old value.
                            FamilyParameter familyParam = familyDoc.FamilyManager.get_Parameter(FlowWarningName) ?? 
                                familyDoc.FamilyManager.AddPluginParameter(FlowWarningName, ParameterExtensions.GroupMechanicalAirflow, ParameterExtensions.TypeText, true);
                            familyDoc.FamilyManager.Set(familyParam, Resources.FlowWarning);
                        }

                        if (device != null)
                        {
                            // The connector description comes from the selected variant of the
                            // device field, not from the additionalProperties argument.
                            string dataCnDesc = device.Variants[device.GetSelectedVariantIndex()].DataConnectorDescription;

                            if (!string.IsNullOrEmpty(dataCnDesc))
                            {
                                AddDataConnectionDescriptionParam(familyDoc, dataCnDesc);
                            }
                        }
                    }

                    trans.Commit();
                }

                familyDoc.LoadFamily(uiDoc.Document, new FamilyLoadOptions());
            }
            catch (Exception)
            {
                // These parameters are only nice to show and should not break anything
            }
            finally
            {
                familyDoc?.Close(false);
            }
        }

        /// <summary>
        /// Writes each property value to the first instance parameter with the same name and skips
        /// names that have no parameter. Any failure shows a message box instead of throwing, and
        /// the uncommitted transaction is then discarded when the using block disposes it.
        /// </summary>
        public void UpdateAdditionalParamsToInstance(FamilyInstance instance, List<KeyValueItem> additionalProperties)
        {
            try
            {
                using (Transaction trans = new Transaction(uiDoc.Document, "update additional parameters"))
                {
                    trans.Start();

                    CElementParameters parameterObject = new CElementParameters(instance);
                    foreach (KeyValueItem item in additionalProperties)
                    {
                        IList<Parameter> matchingParameters = instance.GetParameters(item.Item);
                        if (matchingParameters.Count > 0)
                        {
                            matchingParameters[0].Set(item.Value);
                        }
                    }
                    trans.Commit();
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Failed to update additional instance parameters.", CustomerSpecificData.ApplicationName);
            }
        }

        /// <summary>
        /// Builds the product family through CFamilyCreator inside the shared transaction. It uses
        /// the template folder and dictionary file beside the plug-in assembly and the configured
        /// symbol database path. Only a result of no products created counts as failure, so a
        /// partial result returns true. On failure the shared transaction is rolled back here, and
        /// one line per reported message, as "id: description", is appended to statusMsg.
        /// </summary>
        public bool CreateFamily(ref string statusMsg)
        {
            bool result = false;

            //Give the familyCreator the RXLib folder containing all family templates.
            string currentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // A null directory ends creation with false before the transaction is touched, leaving
            // it for the caller's catch to roll back.
            if (currentDir == null)
                return false;

            string templatesFolder = Path.Combine(currentDir, "FamilyTemplates");

            //Create an instance of the class handling all communications with the RX database
            CFamilyCreator familyCreator = new CFamilyCreator(app, uiDoc.Document, templatesFolder);

            /*
             *Check RightV
            */
            symbolId = RightV.GetDbSymbolId(symbolId);
            // Both ids are mapped and stored back in the fields, so later calls start from the
            // mapped values.
            airflowArrowSymbolId = RightV.GetDbSymbolId(airflowArrowSymbolId);

            //Setup data to define what should be created and parameter mapping
            CProductDataSettings productSettings = new CProductDataSettings
            {
                SourceQb = qpdMemoryStream,
                ProductID = variantId,
                VariantID = variantId,
                SizingMode = sizingMode,
                RfaName = newRfaName.TrimEnd(' '),
                Dictionary = Path.Combine(currentDir, "MagiMcs.ddq"),
                SymbolPath = CustomerSpecificData.SymbolDbPath,
                SymbolId = symbolId,
                AdditionalSymbolId = airflowArrowSymbolId,
            };

            //Command the DataLoader to begin creating the product(s). This creating will result in
            //a number of families being created, 1 for each product type e.g. round supply, INI etc.
            // ResultType codes are
            //  0: All  products were created correctly
            //  1: Some (not all) products were created correctly
            //  2: No products were created
            COperationResult res = familyCreator.CreateFamily(productSettings, transaction, ref familySymbol);
            if (res.result == COperationResult.ResultType.rtNoRxCreated)
            {
                // The shared transaction is rolled back here, and the caller then throws and rolls
                // back only what is still open.
                transaction.RollBack();
                foreach (COperationResultMessage msgItem in res)
                {
                    statusMsg += $"{msgItem.objectId}: {msgItem.description} {Environment.NewLine}";
                }
            }
            else
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Finds the connection-node family in the project by case-insensitive name, or else loads
        /// it as mechanical equipment from the ConnectionNodes folder beside the plug-in assembly.
        /// The name compared is the file name without its last four characters:
        /// "MC_ConnectionNode_Supply_Air_Round.rfa" becomes "MC_ConnectionNode_Supply_Air_Round".
        /// Returns false when neither step yields a family. Loading needs an open transaction,
        /// which the caller provides.
        /// </summary>
        public bool LoadExtraDeviceFamilyFromDisk(AdditionalVentilationDevice extraDevice, ref Family additionalDeviceFamily)
        {
            bool success = false;
            string extraDeviceRfaName = GetExtraDeviceRfaFileName(extraDevice);
            string additionalDeviceRfaNameWithoutExtension = extraDeviceRfaName.Substring(0, extraDeviceRfaName.Length - 4);
            string connectionNodesPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\ConnectionNodes";
            string extraDeviceFullPath = connectionNodesPath + "\\" + extraDeviceRfaName;

            List<Family> families = new FilteredElementCollector(uiDoc.Document)
                                    .WherePasses(new ElementClassFilter(typeof(Family)))
                                    .Cast<Family>()
                                    .Where(family => family.Name.ToLower().Equals(additionalDeviceRfaNameWithoutExtension.ToLower()))
                                    .ToList();

            if (families.Any())
            {
                // When several families match, the first one returned by the collector is used.
                additionalDeviceFamily = families.First();
            }
            else
            {
                additionalDeviceFamily = uiDoc.Document.loadFamilyFromDisk(BuiltInCategory.OST_MechanicalEquipment,
                                                        extraDeviceFullPath);
            }

            if (additionalDeviceFamily != null)
            {
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Calls the family creator once per variant of the device field, all in the shared
        /// transaction and all writing to familySymbol. Afterwards familySymbol holds the last
        /// variant's symbol and familySymbolOfSelectedVariant the symbol of the variant whose
        /// Selected value is "1". These settings carry no dictionary, symbol path or symbol ids.
        /// With no variants, res stays null and the method reports success.
        /// </summary>
        public bool CreateFamilyWithAllVariants(ref string statusMsg)
        {
            bool result = false;

            //Give the familyCreator the RXLib folder containing all family templates.
            string currentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (currentDir == null)
                return false;

            string templatesFolder = Path.Combine(currentDir, "FamilyTemplates");

            //Create an instance of the class handling all communications with the RX database
            CFamilyCreator familyCreator = new CFamilyCreator(app, uiDoc.Document, templatesFolder);
            COperationResult res = null;

            foreach (AirDeviceVariant variant in device.Variants)
            {
                CProductDataSettings productSettings = new CProductDataSettings
                {
                    SourceQb = qpdMemoryStream,
                    ProductID = variant.ID,
                    VariantID = variant.ID,
                    SizingMode = sizingMode,
                    RfaName = newRfaName.TrimEnd(' '),
                };

                res = familyCreator.CreateFamily(productSettings, transaction, ref familySymbol);

                if (res.result == COperationResult.ResultType.rtNoRxCreated)
                {
                    // The loop stops at the first variant for which nothing is created.
                    break;
                }

                // If more than one variant is marked "1", the last of them wins; if none is, the
                // selected symbol keeps its earlier value.
                if (variant.Selected.Equals("1"))
                {
                    familySymbolOfSelectedVariant = familySymbol;
                }
            }

            // A failure at any variant rolls back the whole shared transaction, discarding types
            // made for earlier variants, and lists only that variant's messages.
            if (res != null && res.result == COperationResult.ResultType.rtNoRxCreated)
            {
                transaction.RollBack();
                foreach (COperationResultMessage msgItem in res)
                {
                    statusMsg += $"{msgItem.objectId}: {msgItem.description} {Environment.NewLine}";
                }
            }
            else
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Sets offset, airflow, loss method and climate-beam values on each placed family instance
        /// in one transaction. It then writes the serialized device and its variant's additional
        /// properties as metadata on the instance's family. Elements that are not family instances
        /// are skipped. A thrown exception leaves the transaction uncommitted, and through
        /// CreateFamilyInstance it reaches the Add method's catch, which rolls back the group.
        /// beamInst decides where climate-beam power values come from.
        /// </summary>
        public void SetInstanceParams(List<Element> instances, AirDevice device, ClimateBeamInstance beamInst = null)
        {
            using (Transaction t = new Transaction(uiDoc.Document, "Set instance parameters"))
            {
                t.Start();

                foreach (FamilyInstance instance in instances.Where(e => e is FamilyInstance).Cast<FamilyInstance>())
                {
                    /* Offset inställningen sker med parameteren 'Offset from host layer' */
                    if (instance != null)
                    {
                        // ductConnectorCount counts every HVAC connector, while connectors keeps
                        // only those with an undefined, supply, return or exhaust duct system
                        // type.
                        int ductConnectorCount = 0;
                        List<Connector> connectors = new List<Connector>();
                        foreach (var connector in instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>())
                        {
                            if (connector.Domain == Domain.DomainHvac)
                            {
                                ductConnectorCount += 1;
                                if (connector.DuctSystemType == DuctSystemType.UndefinedSystemType ||
                                    connector.DuctSystemType == DuctSystemType.ReturnAir ||
                                    connector.DuctSystemType == DuctSystemType.SupplyAir ||
                                    connector.DuctSystemType == DuctSystemType.ExhaustAir)
                                {
                                    connectors.Add(connector);
                                }
                            }
                        }

                        // The offset is applied only while none of the collected connectors is
                        // connected, so an instance already joined to ducts keeps its height; with
                        // no collected connectors TrueForAll is true and the offset is applied. A
                        // failed SetOffset aborts the placement.
                        if (connectors.TrueForAll(c => !c.IsConnected) && !instance.SetOffset(offset))
                        {
                            throw new Exception();
                        }

                        /* Airflow inställningen sker med parametern 'Air Flow' */
                        if (ductConnectorCount > 0)
                        {
                            /* Sätt Air Flow */
                            if (!instance.SetAirFlow(airFlow))
                            {
                                throw new Exception();
                            }

                            /* Beräkna tryckfall */
                            if (ductConnectorCount >= 2)
                            {
                                // Revit won't use values set with parameter "CalcrulaResultat" unless "Loss method" is set to "User Defined Loss Method" [UserValue]
                                List<LossMethod> lossMethods = RevitUtils.GetLossMethods(ExternalServices.BuiltInExternalServices.DuctFittingAndAccessoryPressureDropService);
                                // The loss method is picked by position, index three of the list,
                                // so the choice depends on the order GetLossMethods returns; this
                                // runs only for instances with two or more HVAC connectors.
                                if (!instance.SetDuctFittingLossMethod(lossMethods[3].id.ToString()))
                                {
                                    throw new Exception();
                                }

                                // The working point is checked only when every collected connector
                                // is connected; one open end skips the check.
                                if (connectors.TrueForAll(c => c.IsConnected))
                                {
                                    ValidateWorkingPoint(instance);
                                }
                            }
                        }
                        else
                        {
                            // An instance with no HVAC connector at all is treated as an error.
                            throw new Exception();
                        }

                        /* MMG-27540 - some product classes need more to be set */
                        if (device != null)
                        {
                            if (device.Class.Equals("CoolingBeamType"))
                            {
                                if (beamInst == null) // is placed from database
                                {
                                    HandlePowerAndPipeFlowParams(instance, device);
                                }
                                else // is placed from instance
                                {
                                    HandlePowerAndPipeFlowParams(instance, beamInst);
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception();
                    }

                    // Metadata goes on the family, not the instance, so every instance of the
                    // family shares the last value written.
                    if (device != null)
                    {
                        string converted = string.Empty;
                        // Damper, silencer and beam classes are cast to their own types before
                        // serialization, and each cast requires the device to be of that type. The
                        // four air terminal classes serialize the device as it is, and any other
                        // class stores an empty string.
                        switch (device.Class)
                        {
                            case "dSupplyType":
                            case "dExtractType":
                            case "dExhaustType":
                            case "dOutdoorType":
                                converted = XmlSerializeUtils.SerializeObject(device);
                                break;
                            case "dFlowDamperType":
                                converted = XmlSerializeUtils.SerializeObject((FlowDamper)device);
                                break;
                            case "dFireDamperType":
                                converted = XmlSerializeUtils.SerializeObject((FireDamper)device);
                                break;
                            case "dSilencerType":
                                converted = XmlSerializeUtils.SerializeObject((Silencer)device);
                                break;
                            case "CoolingBeamType":
                                converted = XmlSerializeUtils.SerializeObject((ClimateBeam)device);
                                break;
                        }

                        RevitUtils.SetElementMetaData(instance.Symbol.Family, CustomerSpecificData.XRecordVariableName, converted);
                        string additionalParamsAsXmlString =
                            XmlSerializeUtils.SerializeObject(device.GetVariantById(variantId).AdditionalProperties);
                        string dataKey = RevitUtils.GetElementDataKeyForAdditionalParams();
                        RevitUtils.SetElementMetaData(instance.Symbol.Family, dataKey, additionalParamsAsXmlString);
                    }
                }

                t.Commit();
            }
        }

        /// <summary>
        /// Writes the serialized extra device as family metadata and sets the diameter parameter
        /// from D1 in whole millimetres, truncating, so 160.7 becomes 160. Classes other than the
        /// four air terminal ones store an empty string. A null device leaves every instance
        /// untouched, and the transaction is still committed.
        /// </summary>
        public void SetExtraDeviceInstanceParams(List<FamilyInstance> instances, AdditionalVentilationDevice device)
        {
            using (Transaction t = new Transaction(uiDoc.Document, "Set instance parameters"))
            {
                t.Start();

                foreach (FamilyInstance instance in instances)
                {
                    if (device != null)
                    {
                        string converted = string.Empty;
                        switch (device.Class)
                        {
                            case "dSupplyType":
                            case "dExtractType":
                            case "dExhaustType":
                            case "dOutdoorType":
                                converted = XmlSerializeUtils.SerializeObject(device);
                                break;
                        }

                        RevitUtils.SetElementMetaData(instance.Symbol.Family, CustomerSpecificData.XRecordVariableName, converted);

                        instance.SetNamedParameter(ParameterExtensions.ParamMcDiameter, (int)device.AirDeviceDimData.D1, UnitTypeId.Millimeters);
                    }
                }

                t.Commit();
            }
        }

        /// <summary>
        /// Makes sure the flow family parameter exists, and also the pressure-drop parameter when
        /// API access is not granted. It links them to the pressure and flow parameters of every
        /// air connector and sets their values. It must run inside an open transaction of the
        /// family document. The pressure drop is taken as pascals and the airflow as litres per
        /// second, each converted with UnitUtils before being set.
        /// </summary>
        private void HandleDpAndFlowParams(Document familyDocument, double airflow, double pressureDrop)
        {
            FamilyParameter dpFamilyParam = familyDocument.FamilyManager.get_Parameter(DpParamName);
            FamilyParameter flowFamilyParam = familyDocument.FamilyManager.get_Parameter(AirflowParamName);

            // if esbuild exists to make calculations no need for ventilation pressure drop parameter
            if (!McRevApiClient.ApiAccessGranted && dpFamilyParam == null)
            {
                // user wants that the Ventilation Pressure Drop is shown in the revit family window - so it can be seen afterwards
                // familyparameter "CalcrulaResultat" was not wanted in family window - introduced a new family parameter "Ventilation Pressure Drop"
                dpFamilyParam = familyDocument.FamilyManager.AddPluginParameter(DpParamName, ParameterExtensions.GroupMechanicalAirflow, ParameterExtensions.TypeHvacPressure, true);
            }

            if (flowFamilyParam == null)
            {
                flowFamilyParam = familyDocument.FamilyManager.AddPluginParameter(AirflowParamName, ParameterExtensions.GroupMechanicalAirflow, ParameterExtensions.TypeHvacAirflow, true);
            }

            // Only connectors of the five air-related classifications are linked; electrical and
            // piping connectors are left alone.
            foreach (ConnectorElement el in ElementIter.Elements(familyDocument, BuiltInCategory.OST_ConnectorElem))
            {
                if (el.SystemClassification == MEPSystemClassification.SupplyAir ||
                    el.SystemClassification == MEPSystemClassification.ReturnAir ||
                    el.SystemClassification == MEPSystemClassification.ExhaustAir ||
                    el.SystemClassification == MEPSystemClassification.PressureOutside ||
                    el.SystemClassification == MEPSystemClassification.Global)
                {
                    // Set loss method to default
                    el.get_Parameter(BuiltInParameter.RBS_DUCT_FITTING_LOSS_METHOD_PARAM).Set(4);

                    // The pressure link is made only without API access, as is the creation of
                    // dpFamilyParam above; with access, that parameter is non-null only if the
                    // family already had it.
                    if (!McRevApiClient.ApiAccessGranted)
                    {
                        Parameter dpParam = el.get_Parameter(BuiltInParameter.RBS_DUCT_PRESSURE_LOSS_PARAM);
                        familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(dpParam, dpFamilyParam);
                    }

                    Parameter flowParam = el.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_PARAM);
                    familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(flowParam, flowFamilyParam);
                }
            }

            double dPValue = 0d;
            if (!McRevApiClient.ApiAccessGranted)
            {
                // Revit internal unit for pressure is Pa
                dPValue = UnitUtils.ConvertToInternalUnits(pressureDrop, UnitTypeId.Pascals);
                familyDocument.FamilyManager.Set(dpFamilyParam, dPValue);
            }

            // Revit internal unit for flow is cubic meters per second
            double flowValue = UnitUtils.ConvertToInternalUnits(airflow, UnitTypeId.LitersPerSecond);
            familyDocument.FamilyManager.Set(flowFamilyParam, flowValue);
        }

        /// <summary>
        /// Computes cooling and heating water flows for a climate beam from the variant found by
        /// variantId in the device field, then sets them on the instance together with the powers.
        /// A flow stays 0 when its supply or return system is missing. Density comes from the
        /// supply system, and the temperature difference from the first temperatures of supply and
        /// return.
        /// </summary>
        private void HandlePowerAndPipeFlowParams(FamilyInstance familyInstance, AirDevice airDevice)
        {
            // The variant found must be a ClimateBeamVariant, or the cast throws.
            ClimateBeamVariant variant = (ClimateBeamVariant)device?.GetVariantById(variantId);
            double coolingFlow = 0;
            double heatingFlow = 0;

            if (variant.CoolingSystem != null && variant.CoolingRetSystem != null)
            {
                double density = variant.CoolingSystem.FluidDensity;

                coolingFlow = CalculateFlowFromPowerAndTemperaturesForWaterSystem(variant.CoolingPower, density,
                    variant.CoolingSystem.Temp1, variant.CoolingRetSystem.Temp1);
            }

            if (variant.HeatingSystem != null && variant.HeatingRetSystem != null)
            {
                double density = variant.HeatingSystem.FluidDensity;

                heatingFlow = CalculateFlowFromPowerAndTemperaturesForWaterSystem(variant.HeatingPower, density,
                    variant.HeatingSystem.Temp1, variant.HeatingRetSystem.Temp1);
            }

            familyInstance.SetPipingCoolingFlow(coolingFlow);
            familyInstance.SetPipingHeatingFlow(heatingFlow);

            familyInstance.SetPipingCoolingPower(variant.CoolingPower);
            familyInstance.SetPipingHeatingPower(variant.HeatingPower);
        }

        /// <summary>
        /// Same calculation as the overload above, but powers, systems and densities come from the
        /// stored beam instance.
        /// </summary>
        private void HandlePowerAndPipeFlowParams(FamilyInstance familyInstance, ClimateBeamInstance beamInst)
        {
            double coolingFlow = 0;
            double heatingFlow = 0;

            if (beamInst.CoolingSystem != null && beamInst.CoolinRetSystem != null)
            {
                double density = beamInst.CoolingSystem.FluidDensity;

                coolingFlow = CalculateFlowFromPowerAndTemperaturesForWaterSystem(beamInst.CoolingPower, density,
                    beamInst.CoolingSystem.Temp1, beamInst.CoolinRetSystem.Temp1);
            }

            if (beamInst.HeatingSystem != null && beamInst.HeatingRetSystem != null)
            {
                double density = beamInst.HeatingSystem.FluidDensity;

                heatingFlow = CalculateFlowFromPowerAndTemperaturesForWaterSystem(beamInst.HeatingPower, density,
                    beamInst.HeatingSystem.Temp1, beamInst.HeatingRetSystem.Temp1);
            }

            familyInstance.SetPipingCoolingFlow(coolingFlow);
            familyInstance.SetPipingHeatingFlow(heatingFlow);

            familyInstance.SetPipingCoolingPower(beamInst.CoolingPower);
            familyInstance.SetPipingHeatingPower(beamInst.HeatingPower);
        }

        /// <summary>
        /// Creates the connector-description text parameter in the electrical group when missing,
        /// links it to the description of every electrical and data connector, and sets its value.
        /// It must run in an open family-document transaction, which AddAdditionalParameters
        /// provides.
        /// </summary>
        public void AddDataConnectionDescriptionParam(Document familyDocument, string description)
        {
            FamilyParameter dataConnectionDescriptionParam = familyDocument.FamilyManager.get_Parameter(DataConnectorDesc);
            if (dataConnectionDescriptionParam == null)
            {
                dataConnectionDescriptionParam = familyDocument.FamilyManager.AddPluginParameter(DataConnectorDesc, ParameterExtensions.GroupElectrical, ParameterExtensions.TypeText, true);
            }

            foreach (ConnectorElement el in ElementIter.Elements(familyDocument, BuiltInCategory.OST_ConnectorElem))
            {
                if (el.SystemClassification == MEPSystemClassification.PowerBalanced ||
                    el.SystemClassification == MEPSystemClassification.PowerData ||
                    el.SystemClassification == MEPSystemClassification.PowerShortCircuit ||
                    el.SystemClassification == MEPSystemClassification.PowerUnBalanced ||
                    el.SystemClassification == MEPSystemClassification.ElectricalAlarm ||
                    el.SystemClassification == MEPSystemClassification.ElectricalCircuit ||
                    el.SystemClassification == MEPSystemClassification.ElectricalCommunication)
                {
                    Parameter dataConnDescriptionParam = el.get_Parameter(BuiltInParameter.RBS_CONNECTOR_DESCRIPTION);
                    familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(dataConnDescriptionParam, dataConnectionDescriptionParam);
                }
            }

            familyDocument.FamilyManager.Set(dataConnectionDescriptionParam, description);
        }

        // MMG -12194 - displays warning if the flow doesn't match the desired flow
        private void ValidateWorkingPoint(Element instance)
        {
            bool parameterExists;
            double dpValue = instance.GetNamedParameter(DpParamName, out parameterExists, UnitTypeId.Pascals);
            if (!parameterExists)  // no DP curve to validate then, OK
                return;

            double flowValue = instance.GetNamedParameter(AirflowParamName, out parameterExists, UnitTypeId.LitersPerSecond);

            // show warning if airflow doesn't match desired flow
            if (dpValue > 0 && parameterExists)
            {
                int flowMcsVersion = Convert.ToInt32(Math.Round(flowValue, 0));
                int actualFlow = Convert.ToInt32(Math.Round(airFlow, 0));

                if (flowMcsVersion != actualFlow)
                {
                    MessageBox.Show(Resources.WorkingPointWarning, Resources.WarningText, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }
            }
        }

        // MMG-3444 - returns family instances representing the products placed.
        // NOTE: This have to be kept updated as changes are made to CreateFamilyWithAllVariants, CreateFamily, LoadFamily and PlaceInstances in CInstanceCreator
        private bool CreateFamilyInstance(ref string statusMsg)
        {
            // Places instances of the created symbol, then sets their parameters, moves matching
            // duct connectors into the chosen system and sets climate-beam piping systems. Returns
            // false only when there is no symbol; placement returning null still gives true. Any
            // exception sets statusMsg and is rethrown, so the Add method rolls back the group.
            bool result = false;

            try
            {
                if (familySymbol != null)
                {
                    // The selected variant's symbol is placed when all variants were built,
                    // otherwise the single created symbol.
                    CInstanceCreator ic = usesMultipleVariants ? new CInstanceCreator(app, uiDoc, familySymbolOfSelectedVariant) : new CInstanceCreator(app, uiDoc, familySymbol);
                    List<Element> instances = ic.placeInstances();

                    if (instances != null)
                    {
                        SetInstanceParams(instances, device);

                        /*
                         * Set the System. OBS! If a new rfa is needed, make sure the system is included there as well.
                         */
                        if (!string.IsNullOrEmpty(systemId))
                        {
                            // Extract and exhaust classes map to connectors flowing out of an
                            // exhaust system; supply, outdoor and climate-beam classes map to
                            // connectors flowing into a supply system. Other classes stay
                            // bidirectional and undefined, so SetSystems then moves only
                            // connectors with exactly that direction and type.
                            FlowDirectionType flowDirectionType = FlowDirectionType.Bidirectional;
                            DuctSystemType ductSystemType = DuctSystemType.UndefinedSystemType;
                            switch (qpdClassName)
                            {
                                case "dExtractType":
                                case "dExhaustType":
                                    flowDirectionType = FlowDirectionType.Out;
                                    ductSystemType = DuctSystemType.ExhaustAir;
                                    break;

                                case "dSupplyType":
                                case "dOutdoorType":
                                    flowDirectionType = FlowDirectionType.In;
                                    ductSystemType = DuctSystemType.SupplyAir;
                                    break;

                                case "CoolingBeamType":
                                    flowDirectionType = FlowDirectionType.In;
                                    ductSystemType = DuctSystemType.SupplyAir; //MMG-20954
                                    break;
                            }
                            SetSystems(instances, ductSystemType, flowDirectionType);
                        }

                        if (qpdClassName == "CoolingBeamType")
                        {
                            // The cast requires the device field to be a ClimateBeam whenever the
                            // class is CoolingBeamType.
                            SetClimateBeamPipingSystems(instances, (ClimateBeam)device);
                        }
                    }

                    result = true;
                }
                else
                {
                    statusMsg = "Family symbol is null.";
                }
            }
            catch (Exception)
            {
                statusMsg = "Family instance creation failed.";
                throw;
            }

            return result;
        }

        /// <summary>
        /// Places the main instances and finds the extra connection point on the product model. For
        /// each main instance it creates a connection instance at that point, rotates it, sets its
        /// flow and system, and groups the pair as an assembly named after the main instance.
        /// Per-instance creation, rotation and flow failures only overwrite statusMsg and continue;
        /// other exceptions set statusMsg and are rethrown for the group rollback. Main and
        /// connection instances then get their parameters and systems.
        /// </summary>
        private bool CreateFamilyInstanceWithExtraDevice(AirDevice mainDevice, AdditionalVentilationDevice extraDevice, Family extraDeviceFamily, int minId, int maxId, ref string statusMsg)
        {
            bool result = false;
            try
            {
                if (familySymbol != null)
                {
                    CInstanceCreator ic = usesMultipleVariants ? new CInstanceCreator(app, uiDoc, familySymbolOfSelectedVariant) : new CInstanceCreator(app, uiDoc, familySymbol);
                    List<Element> instances = ic.placeInstances();

                    // The port position, direction and normal come from the product's model bytes
                    // together with the selected variant's geometry parameters.
                    int selectedIndex = mainDevice.GetSelectedVariantIndex();
                    string geomXml = mainDevice.Variants[selectedIndex].GeometryModelParams;

                    List<ConnectionPort> portList;
                    using (MemoryStream model = new MemoryStream(mainDevice.QModel))
                    {
                        portList = new QmodelService(model, geomXml).GetConnectionPorts();
                    }

                    BelviLixConnectionStub connectionInModel = new BelviLixConnectionStub();
                    // Only ports whose id lies strictly between minId and maxId are used, and when
                    // several do, the last one in the list wins.
                    foreach (ConnectionPort port in portList)
                    {
                        if (port.ID > minId && port.ID < maxId)
                        {
                            connectionInModel.Position = port.Position;
                            connectionInModel.Direction = port.Direction;
                            connectionInModel.Normal = port.Normal;
                        }
                    }

                    // create extra connection instances
                    FamilySymbol extraConnectionSymbol = extraDeviceFamily.LookupSymbol();
                    List<FamilyInstance> createdInstances = new List<FamilyInstance>();

                    foreach (FamilyInstance instance in instances)
                    {
                        // Each group holds one main instance and, if one was created, its
                        // connection instance.
                        List<ElementId> idsForGroup = new List<ElementId>();
                        idsForGroup.Add(instance.Id);

                        //3D location in model where new one should be placed
                        FamilyInstance extraConnectionInstance = null;

                        using (Transaction transaction = new Transaction(uiDoc.Document, "Add connection"))
                        {
                            transaction.Start();
                            try
                            {
                                Level level = uiDoc.Document.GetElement(instance.LevelId) as Level;
                                XYZ point = (instance.Location as LocationPoint).Point;

                                // The port position is in millimetres relative to the main
                                // instance's origin and is converted to internal units before
                                // being added.
                                XYZ vector = new XYZ(UnitUtils.ConvertToInternalUnits(connectionInModel.Position.X, UnitTypeId.Millimeters),
                                    UnitUtils.ConvertToInternalUnits(connectionInModel.Position.Y, UnitTypeId.Millimeters),
                                    UnitUtils.ConvertToInternalUnits(connectionInModel.Position.Z, UnitTypeId.Millimeters));
                                // Height is the main origin plus port height, minus the level's
                                // project elevation, plus the offset in millimetres; for example,
                                // an origin at 3000, a port at 200, a level at 3000 and an offset
                                // of 2700 give 2900.
                                XYZ mainConnectionPoint = new XYZ(point.X + vector.X,
                                    point.Y + vector.Y,
                                    //Offset calculation
                                    point.Z + vector.Z - level.ProjectElevation + UnitUtils.ConvertToInternalUnits(offset, UnitTypeId.Millimeters));
                                RevitFamilyInstanceLocation mainConnectionInstanceLocation = new RevitFamilyInstanceLocation(point, instance.FacingOrientation, instance.HandOrientation);

                                //create extra device connection
                                extraConnectionInstance = uiDoc.Document.NewFamilyInstance(mainConnectionPoint, extraConnectionSymbol,
                                    level, StructuralType.NonStructural);

                                idsForGroup.Add(extraConnectionInstance.Id);
                                createdInstances.Add(extraConnectionInstance);

                                transaction.Commit();
                            }
                            catch
                            {
                                // A failed creation rolls back only this instance's transaction;
                                // the loop goes on, and this main instance is left ungrouped.
                                transaction.RollBack();
                                statusMsg = "Extra connection creation failed.";
                            }
                        }

                        //rotate instance to match original family
                        if (extraConnectionInstance != null)
                        {
                            if (!RotateExtraConnection(instance, connectionInModel, extraConnectionInstance))
                            {
                                statusMsg = "Rotation failed.";
                            }

                            // flow type
                            FlowDirectionType flowDirectionExtra = FlowDirectionType.Bidirectional;
                            DuctSystemType ductSystemExtra = DuctSystemType.UndefinedSystemType;
                            // Only supply and extract extra devices get a direction and system;
                            // any other class stays bidirectional and undefined.
                            switch (extraDevice.Class)
                            {
                                case "dExtractType":
                                    flowDirectionExtra = FlowDirectionType.Out;
                                    ductSystemExtra = DuctSystemType.ExhaustAir;
                                    break;
                                case "dSupplyType":
                                    flowDirectionExtra = FlowDirectionType.In;
                                    ductSystemExtra = DuctSystemType.SupplyAir;
                                    break;
                            }
                            if (!SetExtraDeviceInstanceFlowAndSystem(extraConnectionInstance, flowDirectionExtra, ductSystemExtra, extraDevice))
                            {
                                statusMsg = "Extra connection flow setting failed.";
                            }

                            // create family group
                            string extraFamilyName = RevitAssembly.GetUniqueName(uiDoc, instance.Name);
                            ElementId categoryId = uiDoc.Document.GetElement(
                                                    idsForGroup.First()).Category.Id;
                            RevitAssembly.Create(uiDoc, idsForGroup, categoryId, extraFamilyName);
                        }

                    }

                    // SetInstanceParams uses the device field, while climate-beam piping uses
                    // mainDevice.
                    if (instances != null)
                    {
                        SetInstanceParams(instances, device);

                        /*
                         * Set the System. OBS! If a new rfa is needed, make sure the system is included there as well.
                         */
                        if (!string.IsNullOrEmpty(systemId))
                        {
                            FlowDirectionType flowDirectionType = FlowDirectionType.Bidirectional;
                            DuctSystemType ductSystemType = DuctSystemType.UndefinedSystemType;
                            switch (qpdClassName)
                            {
                                case "dExtractType":
                                case "dExhaustType":
                                    flowDirectionType = FlowDirectionType.Out;
                                    ductSystemType = DuctSystemType.ExhaustAir;
                                    break;

                                case "dSupplyType":
                                case "dOutdoorType":
                                    flowDirectionType = FlowDirectionType.In;
                                    ductSystemType = DuctSystemType.SupplyAir;
                                    break;

                                case "CoolingBeamType":
                                    flowDirectionType = FlowDirectionType.In;
                                    ductSystemType = DuctSystemType.SupplyAir; //MMG-20954
                                    break;
                            }
                            SetSystems(instances, ductSystemType, flowDirectionType);
                        }

                        if (qpdClassName == "CoolingBeamType")
                        {
                            SetClimateBeamPipingSystems(instances, (ClimateBeam)mainDevice);
                        }
                    }

                    if (createdInstances != null)
                    {
                        SetExtraDeviceInstanceParams(createdInstances, extraDevice);

                        // Connection instances join the same system as the main instances, chosen
                        // by the main product's class rather than the extra device's.
                        if (!string.IsNullOrEmpty(systemId))
                        {
                            FlowDirectionType flowDirectionType = FlowDirectionType.Bidirectional;
                            DuctSystemType ductSystemType = DuctSystemType.UndefinedSystemType;
                            switch (qpdClassName)
                            {
                                case "dExtractType":
                                case "dExhaustType":
                                    flowDirectionType = FlowDirectionType.Out;
                                    ductSystemType = DuctSystemType.ExhaustAir;
                                    break;

                                case "dSupplyType":
                                case "dOutdoorType":
                                    flowDirectionType = FlowDirectionType.In;
                                    ductSystemType = DuctSystemType.SupplyAir;
                                    break;

                                case "CoolingBeamType":
                                    flowDirectionType = FlowDirectionType.In;
                                    ductSystemType = DuctSystemType.SupplyAir; //MMG-20954
                                    break;
                            }

                            // SetSystems takes Elements, so the connection instances are copied
                            // into a list of that type.
                            List<Element> elementList = new List<Element>();
                            foreach (FamilyInstance instance in createdInstances)
                            {
                                elementList.Add(instance);
                            }
                            SetSystems(elementList, ductSystemType, flowDirectionType);
                        }
                    }

                    result = true;
                }
                else
                {
                    statusMsg = "Family symbol is null.";
                }
            }
            catch (Exception)
            {
                statusMsg = "Family instance creation failed.";
                throw;
            }

            return result;
        }

        /// <summary>
        /// Rotates the connection instance in its own transaction, first about Z and then about X
        /// by angles taken from the port direction. It then turns the instance about a vertical
        /// line through the main instance's origin by the main instance's rotation. Returns false
        /// and rolls back when any step throws.
        /// </summary>
        private bool RotateExtraConnection(FamilyInstance mainInstance, BelviLixConnectionStub connectionInModel, FamilyInstance extraConnectionInstance)
        {
            LocationPoint locationPoint = mainInstance.Location as LocationPoint;

            // Rotate and wait for commit
            using (Transaction transaction = new Transaction(uiDoc.Document, "Rotate extra connection"))
            {
                try
                {
                    transaction.Start();

                    XYZ connectionDirection = connectionInModel.Direction.ToXYZ();
                    // The two checks below flip the rotation by pi when the
                    // port direction lies more than 90 degrees from the reference axis, because
                    // AngleTo only returns angles from 0 to pi and so carries no sign.
                    const double rightAngle = Math.PI * 0.5; // Math.PI/2
                    // Example: for a port direction along +Y, the angle to X is pi/2 and to -Y is
                    // pi, so the Z rotation becomes 3pi/2, and the angle to +Y is 0, so there is
                    // no X rotation; along +X, the Z rotation is 0 and the X rotation pi/2.
                    double rotateAroundZAxis = connectionDirection.AngleTo(XYZ.BasisX);
                    if (connectionDirection.AngleTo(XYZ.BasisY * -1) > rightAngle)
                    {
                        rotateAroundZAxis += Math.PI;
                    }
                    CInstanceCreator.rotateInstance(extraConnectionInstance, XYZ.BasisZ, rotateAroundZAxis);
                    double rotateAroundXAxis = connectionDirection.AngleTo(XYZ.BasisY);
                    if (connectionDirection.AngleTo(XYZ.BasisY) > rightAngle)
                    {
                        rotateAroundXAxis += Math.PI;
                    }
                    CInstanceCreator.rotateInstance(extraConnectionInstance, XYZ.BasisX, rotateAroundXAxis);

                    if (locationPoint != null)
                    {
                        Line axis = Line.CreateUnbound(new XYZ(locationPoint.Point.X,
                                                                locationPoint.Point.Y, locationPoint.Point.Z),
                                                                XYZ.BasisZ);
                        // Runs only when the main instance has a point location, so the connection
                        // follows the main instance's turn about the vertical axis.
                        ElementTransformUtils.RotateElement(extraConnectionInstance.Document, extraConnectionInstance.Id, axis, locationPoint.Rotation);
                    }

                    transaction.Commit();
                }
                catch (Exception)
                {
                    transaction.RollBack();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// For each family instance, moves every HVAC connector with the given direction and duct
        /// system type out of its current system and into the system whose unique id is systemId,
        /// all in one transaction. Connectors with another direction or type are left where they
        /// are.
        /// </summary>
        public void SetSystems(IEnumerable<Element> instances, DuctSystemType sysType, FlowDirectionType flowDirection)
        {
            using (Transaction t = new Transaction(uiDoc.Document, "Set Systems"))
            {
                t.Start();
                foreach (FamilyInstance instance in instances.Where(i => i is FamilyInstance).Cast<FamilyInstance>())
                {
                    instance.MEPModel.ConnectorManager.Connectors
                        .Cast<Connector>()
                        .Where(connector => connector.Domain == Domain.DomainHvac
                        && connector.Direction == flowDirection
                        && connector.DuctSystemType == sysType)
                        .ToList()
                        .ForEach(connector =>
                        {
                            // The set wraps the single connector because the system Remove and Add
                            // calls take connector sets.
                            ConnectorSet removeConnector = new ConnectorSet();
                            removeConnector.Insert(connector);
                            
                            // NOTE: The Remove(removeConnector) - statement is needed to be able to detach the connector from the system.

                            if (connector.MEPSystem != null && connector.MEPSystem.UniqueId != string.Empty)
                            {
                                RevitUtils.GetMechanicalSystemWithUniqueId(uiDoc.Document, connector.MEPSystem.UniqueId).Remove(removeConnector);
                            }
                            // Add to the chosen cs system
                            RevitUtils.GetMechanicalSystemWithUniqueId(uiDoc.Document, systemId).Add(removeConnector);
                        });
                }
                t.Commit();
            }
        }

        /// <summary>
        /// Uses the variant at the device field's selected index from the beam's variant list, and
        /// sets systems only when that variant has all four supply and return systems; otherwise
        /// nothing changes.
        /// </summary>
        public void SetClimateBeamPipingSystems(IEnumerable<Element> instances, ClimateBeam climateBeamDevice)
        {
            ClimateBeamVariant variant = (ClimateBeamVariant)climateBeamDevice?.Variants[device.GetSelectedVariantIndex()];

            if (variant?.HeatingSystem != null && variant.CoolingSystem != null &&
                variant.HeatingRetSystem != null && variant.CoolingRetSystem != null)
            {
                SetBeamPipeSystems(instances, variant.CoolingSystem?.ID, variant.CoolingRetSystem?.ID, variant.HeatingSystem?.ID, variant.HeatingRetSystem?.ID);
            }
        }

        public void SetClimateBeamPipingSystems(IEnumerable<Element> instances, ClimateBeamInstance inst)
        {
            // The stored instance's four system ids are passed on as they are, with null where a
            // system is missing.
            SetBeamPipeSystems(instances, inst.CoolingSystem?.ID, inst.CoolinRetSystem?.ID, inst.HeatingSystem?.ID, inst.HeatingRetSystem?.ID);
        }

        /// <summary>
        /// Moves each piping connector into the system chosen by its Description, which is one of
        /// four fixed codes mapped to the heating and cooling supply and return ids. Connectors
        /// with any other description are skipped. Detaching from the current system comes before
        /// adding, and everything runs in one transaction.
        /// </summary>
        private void SetBeamPipeSystems(IEnumerable<Element> instances, string coolingSysId, string coolingRetSysId,
            string heatSysId, string heatRetSysId)
        {
            using (Transaction t = new Transaction(uiDoc.Document, "Set piping Systems"))
            {
                t.Start();
                foreach (FamilyInstance instance in instances.Where(i => i is FamilyInstance).Cast<FamilyInstance>())
                {
                    instance.MEPModel.ConnectorManager.Connectors
                        .Cast<Connector>()
                        .Where(connector => connector.Domain == Domain.DomainPiping)
                        .ToList()
                        .ForEach(connector =>
                        {
                            string parameterData = connector.Description; // contains BeamPipeInterfacePort CSID
                            string cSystemUniqueId = string.Empty;
                            switch (parameterData)
                            {
                                case "331":
                                    cSystemUniqueId = heatSysId;
                                    break;
                                case "341":
                                    cSystemUniqueId = coolingSysId;
                                    break;
                                case "361":
                                    cSystemUniqueId = heatRetSysId;
                                    break;
                                case "371":
                                    cSystemUniqueId = coolingRetSysId;
                                    break;
                                default:
                                    // skipping invalid parameter data
                                    break;
                            }

                            if (cSystemUniqueId != string.Empty)
                            {
                                ConnectorSet removeConnector = new ConnectorSet();
                                removeConnector.Insert(connector);

                                // NOTE: The Remove(removeConnector) - statement is needed to be able to detach the connector from the system.

                                if (connector.MEPSystem != null && connector.MEPSystem.UniqueId != string.Empty)
                                {
                                    RevitUtils.GetMepSystemWithUniqueId(uiDoc.Document, connector.MEPSystem.UniqueId).Remove(removeConnector);
                                }
                                // Add to the chosen cs system
                                RevitUtils.GetMepSystemWithUniqueId(uiDoc.Document, cSystemUniqueId).Add(removeConnector);
                            }
                        });
                }
                t.Commit();
            }
        }

        /// <summary>
        ///     Validates and renames family
        /// </summary>
        // ReSharper disable once InconsistentNaming
        private void RenameRfa()
        {
            // Only a clash with a family of another part class triggers renaming; when the name is
            // free or held by the same class, newRfaName stays equal to rfaName and that family is
            // reused.
            if (!ValidateRfaFileName())
            {
                bool keepSearching = true;
                int index = 1;
                string baseRfaName;

                while (keepSearching)
                {
                    baseRfaName = rfaName;
                    // The separator is chosen by looking at the base name. With rfaName "ABC", the
                    // tries are "ABC_0001", "ABC_0002" and so on; a base name "ABC_" gets only the
                    // number, so its tries are "ABC_0001", "ABC_0002" and so on as well.
                    if (baseRfaName.Substring(baseRfaName.Length - 1) == "_")
                    {
                        newRfaName = string.Format("{0}{1}", baseRfaName, index.ToString("0000"));
                    }
                    else
                    {
                        newRfaName = string.Format("{0}_{1}", baseRfaName, index.ToString("0000"));
                    }

                    // The index is zero-padded to four digits, so 12 gives "0012", while 10000
                    // gives five digits.
                    index++;

                    IEnumerable<Family> foundFamilies = new FilteredElementCollector(uiDoc.Document)
                        .WherePasses(new ElementClassFilter(typeof(Family)))
                        .Cast<Family>()
                        .Where(family => family.Name.ToLower().Equals(newRfaName.ToLower()));

                    // A suffixed name is accepted when no family has it, or when a family with it
                    // has a type of the same part class, which is then reused; otherwise the next
                    // index is tried.
                    if (foundFamilies != null && foundFamilies.Any())
                    {
                        foreach (Family family in foundFamilies)
                        {
                            foreach (ElementId id in family.GetFamilySymbolIds())
                            {
                                CElementParameters parameters = new CElementParameters(uiDoc.Document.GetElement(id));
                                int classId = 0;
                                // tryGetValue leaves classId at 0 when the type holds no such
                                // value.
                                parameters.tryGetValue(-103001, ref classId);
                                // If the class id is this, there is already a product with the same product code in
                                // a previous version of the same product class. Then it is ok to overwrite that product.
                                if (classId == partClassId)
                                {
                                    keepSearching = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        keepSearching = false;
                    }
                }
            }
        }

        /// <summary>
        ///     Validates file name. Codes with same product code has same filename.
        /// </summary>
        /// <returns>True if filename is okay and not already used</returns>
        private bool ValidateRfaFileName()
        {
            // Returns false as soon as any type of a same-named family, matched without regard to
            // case, has a class id other than partClassId. A type without a stored class id reads
            // as 0 and so counts as another class unless partClassId is 0. When no family has the
            // name, the result is true.
            IEnumerable<Family> fList = new FilteredElementCollector(uiDoc.Document)
                .WherePasses(new ElementClassFilter(typeof(Family)))
                .Cast<Family>()
                .Where(family => family.Name.ToLower().Equals(rfaName.ToLower()));

            if (fList != null && fList.Any())
            {
                foreach (Family f in fList)
                {
                    foreach (ElementId id in f.GetFamilySymbolIds())
                    {
                        CElementParameters parameters = new CElementParameters(uiDoc.Document.GetElement(id));
                        int classId = 0;
                        parameters.tryGetValue(-103001, ref classId);
                        // If the class id is not this, there is a product with the same product code in
                        // a different product class. Then it is not ok to overwrite that product or part class.
                        if (classId != partClassId)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Sets the extra device's airflow, converted from litres per second, on each HVAC
        /// connector that matches the given direction and system type and has a preset flow
        /// configuration. Returns false when the assignment throws InvalidOperationException or
        /// anything else throws. In both cases nothing is committed; the early return leaves the
        /// transaction to be discarded when the using block disposes it.
        /// </summary>
        private bool SetExtraDeviceInstanceFlowAndSystem(FamilyInstance instance,
            FlowDirectionType flowDirectionType,
            DuctSystemType ductSystemType,
            AdditionalVentilationDevice extraDevice)
        {
            using (Transaction tx = new Transaction(uiDoc.Document, "Set flow"))
            {
                try
                {
                    tx.Start();

                    // Retrieve elements from database
                    FilteredElementCollector systemCollector = new FilteredElementCollector(uiDoc.Document).OfClass(typeof(MechanicalSystem));

                    if (instance.MEPModel.ConnectorManager != null)
                    {
                        foreach (Connector connector in instance.MEPModel.ConnectorManager.Connectors)
                        {
                            if (connector.Domain == Domain.DomainHvac)
                            {
                                // Connectors whose flow is calculated or taken from the system are
                                // left untouched; only preset flow can be assigned.
                                if (connector.Direction == flowDirectionType && connector.DuctSystemType == ductSystemType && 
                                    connector.AssignedDuctFlowConfiguration == DuctFlowConfigurationType.Preset)
                                {
                                    // Set culture info: So we always get the decimal-separator "."
                                    Thread t = Thread.CurrentThread;
                                    CultureInfo currentCulture = t.CurrentCulture;
                                    t.CurrentCulture = new CultureInfo("en-US");

                                    try
                                    {
                                        connector.AssignedFlow = UnitUtils.ConvertToInternalUnits((double)extraDevice.AirFlow, UnitTypeId.LitersPerSecond);
                                    }
                                    catch (InvalidOperationException)
                                    {
                                        return false;
                                    }
                                    finally
                                    {
                                        // Restored in finally, so the caller's culture survives
                                        // the early return as well.
                                        t.CurrentCulture = currentCulture;
                                    }
                                }
                            }
                        }
                    }

                    tx.Commit();
                    return true;
                }
                catch
                {
                    tx.RollBack();
                    return false;
                }
            }
        }

        /// <summary>
        /// Computes water flow as power divided by density, specific heat and temperature
        /// difference, taking the absolute value so supply and return may come in either order.
        /// Example: power 2, density 1000 and temperatures 14 and 17 give 2 / (1000 × 4.2 × −3) ≈
        /// −0.000159, returned as 0.000159. Equal temperatures give a zero divisor and so positive
        /// infinity, or NaN when the power is also 0.
        /// </summary>
        private double CalculateFlowFromPowerAndTemperaturesForWaterSystem(double power, double density, double temperatureIn, double temperatureOut)
        {
            double deltaT = temperatureIn - temperatureOut;
            const double specificHeat = 4.2;    // [kJ/kgdegC];
            return Math.Abs(power / (density * specificHeat * deltaT));
        }
    }
}
