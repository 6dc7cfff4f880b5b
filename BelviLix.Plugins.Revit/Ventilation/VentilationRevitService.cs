using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Application.Ventilation;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Extensions;
using BelviLix.Plugins.McRevClient;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Revit.Filters;
using BelviLix.Plugins.Revit.Selections;
using Welvidor;
using Welvidor.BelviLix.API.V1;
using Welvidor.RevitCommonUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static BelviLix.Plugins.Models.CustomerData;
using Exception = System.Exception;

namespace BelviLix.Plugins.Revit.Ventilation
{
    /// <summary>
    /// Bridges the shared ventilation workflow to Revit: uses the BelviLix API when it is loaded,
    /// otherwise the insert dialog or a silent insert through ProductToRevit.
    /// </summary>
    public class VentilationRevitService : VentilationService
    {
        /// <summary>
        /// BelviLix for Revit API session key.
        /// </summary>
        private static readonly string MagiRevitApiClientId = System.Guid.NewGuid().ToString();

        private UIDocument uiDocument;
        private QPDManager qpdManager;
        private VentilationConnectionModule connectionModule;

        /// <summary>
        /// Initialize must also be called before any insert or read, because uiDocument and
        /// RevitApp stay null until then.
        /// </summary>
        public VentilationRevitService(
            UIControlledApplication revitUiApplication,
            VentilationConnectionModule connModule)
        {
            // The client object is not kept; the loaded state and API access are read through
            // McRevApiClient's static members.
            var magiClient = new BelviLix.Plugins.McRevClient.McRevApiClient(MagiRevitApiClientId);
            magiClient.Initialize(revitUiApplication);
            connectionModule = connModule;
        }

        /// <summary>
        /// BelviLix for Revit ApiAccess object.
        /// </summary>
        public object MagiRevClient
        {
            get { return McRevApiClient.ApiAccess; }
        }

        /// <summary>
        /// Check if BelviLix is loaded to Revit.
        /// </summary>
        public bool BelviLixLoaded
        {
            get
            {
                return McRevApiClient.ApiAccessGranted;
            }
        }

        protected Autodesk.Revit.ApplicationServices.Application RevitApp { get; set; }

        /// <summary>
        /// Inserts a <see cref="AirDevice" /> to Revit/BelviLix project.
        /// </summary>
        /// <param name="airDevice">The air device.</param>
        /// <param name="showInsertView">If set to <c>true</c> show insert product view.</param>
        /// <returns>BelviLix supported product code for the air device. <c>null</c> if processing failed.</returns>
        public override string InsertAirDevice(AirDevice airDevice, bool showInsertView, PlatformSettings settings = null, object viewConfig = null)
        {
            var airDeviceProductCode = string.Empty;

            try
            {
                // Create a temp database.
                CreateTempDatabase(ref airDevice);

                // Check if database was registered successfully.
                if (airDevice.SizingMode > 2)
                    throw new Exception("Database error.");

                // Devices with an additional ventilation device in any variant always bypass the
                // BelviLix dataset, even when the customer allows adding to it.
                var addToMcDataOverride = CustomerSpecificData.AddToMCDataSet;
                // no hydronic or fan coil units to MC. override on both
                if (airDevice.Variants.ToList().Any(a => a.AdditionalVentilationDevice != null))
                    addToMcDataOverride = false;
                // Add product to BelviLix dataset when BelviLix is loaded and adding is allowed
                if (BelviLixLoaded & addToMcDataOverride)
                {
                    ProductToBelviLix(airDevice);
                }
                else if (showInsertView)
                {
                    // show insert product view before sending to Revit.
                    var products = new List<AirDevice>();
                    products.Add(airDevice);
                    List<BelviLixProjectSystem> systems = BelviLixMgr.GetVentilationSystems(uiDocument);
                    List<BelviLixProjectSystem> coolingAndHeatingSystems = BelviLixMgr.GetCoolingAndHeatingSystems(uiDocument);
                    // viewConfig must be null or an InsertProductsViewConfig, otherwise this cast
                    // throws and the insert is reported as failed.
                    var view = new InsertProductsView(new InsertProductsViewModel(products, systems, coolingAndHeatingSystems, false, null, settings, (InsertProductsViewConfig)viewConfig));
                    // Closing or cancelling the dialog gives false, so nothing is inserted, the
                    // temp database is deleted and null is returned.
                    var viewDialogResult = view.ShowDialog().GetValueOrDefault();

                    if (viewDialogResult == true)
                    {
                        var productToRevit = new ProductToRevit(
                            CustomerSpecificData.ApplicationName,
                            RevitApp,
                            uiDocument,
                            qpdManager.GetDatabaseStream(airDevice.QpdTempFileName), airDevice);

                        if (airDevice.Variants[airDevice.GetSelectedVariantIndex()].AdditionalVentilationDevice != null)
                        {
                            var extraDevice = airDevice.Variants[airDevice.GetSelectedVariantIndex()].AdditionalVentilationDevice;
                            // On failure the add methods write the error text into
                            // airDeviceProductCode, and that text becomes the exception message
                            // shown to the user.
                            if (!productToRevit.AddProductWithExtraDevice(airDevice, extraDevice, 789, 791, ref airDeviceProductCode))
                                throw new Exception(airDeviceProductCode);
                        }
                        else
                        {
                            // Add product to Revit project.
                            if (airDevice.AddAllVariants)
                            {
                                if (!productToRevit.AddProductWithAllVariants(airDevice, ref airDeviceProductCode))
                                    throw new Exception(airDeviceProductCode);
                            }
                            else if (!productToRevit.AddProduct(ref airDeviceProductCode))
                                throw new Exception(airDeviceProductCode);
                        }
                    }
                    else
                    {
                        DeleteTempDatabase(airDevice);
                        return null;
                    }
                }
                else // insert product silently to Revit
                {
                    // The silent insert only places the selected variant, so AddAllVariants and
                    // any additional device are ignored on this path.
                    var productToRevit = new ProductToRevit(
                        CustomerSpecificData.ApplicationName,
                        RevitApp,
                        uiDocument,
                        airDevice.GetProductCodeAll(),
                        airDevice.GetSelectedVariantId(),
                        airDevice.SizingMode,
                        airDevice.Class,
                        qpdManager.GetDatabaseStream(airDevice.QpdTempFileName),
                        airDevice.GetSelectedVariant().Offset,
                        airDevice.GetSelectedVariant().AirFlow,
                        airDevice.GetSelectedVariant().SystemId,
                        null);

                    if (!productToRevit.AddProduct(ref airDeviceProductCode))
                        throw new Exception(airDeviceProductCode);
                }

                // Remove temp db file.
                DeleteTempDatabase(airDevice);
                // The code returned comes from the selected variant, not from the code the add
                // calls wrote.
                return airDevice.GetSelectedVariantProductCodeAll();
            }
            catch (Exception ex)
            {
                // Every failure ends in a message box, the removal of the temp database and a null
                // return.
                string platform = BelviLixLoaded ? "BelviLix" : "Revit";
                MessageBox.Show(
                    $"Cannot insert device to {platform} project.{Environment.NewLine}{ex.Message}",
                    "Air device insert operation",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                DeleteTempDatabase(airDevice);
            }

            return null;
        }

        /// <summary>
        /// Gets the Air device in Revit project. Returns <see cref="AirDevice" />
        /// if device found from Revit project, else returns <c>null</c>.
        /// </summary>
        /// <returns></returns>
        public override AirDevice GetAirDevice()
        {
            // Only duct accessories, duct terminals and mechanical equipment are accepted as
            // placed products.
            var builtInCategories = new List<BuiltInCategory> { BuiltInCategory.OST_DuctAccessory, BuiltInCategory.OST_DuctTerminal, BuiltInCategory.OST_MechanicalEquipment };

            try
            {
                if (RevitUtils.SingleFamilyInstanceSelected(uiDocument, builtInCategories, out var terminals))
                {
                    // A preselection is used only when it is exactly one element; otherwise the
                    // result is null and the user is not prompted.
                    if (terminals == null || terminals.Count != 1)
                        return null;

                    var customerData = CustomerSpecificData;
                    var element = terminals.First();
                    var familyInstance = element as FamilyInstance;
                    var metaData = RevitUtils.GetElementMetaData(familyInstance?.Symbol.Family, CustomerSpecificData.XRecordVariableName);
                    // An empty XRecord means the family was not inserted by this plugin, so it is
                    // read from its BelviLix parameters when the customer supports that.
                    if (string.IsNullOrEmpty(metaData) && customerData.SupportMcDatabaseProducts)
                    {
                        return HandleMcDatabaseProduct(familyInstance);
                    }
                    else
                    {
                        return SerializeAndReadAirDevice(metaData, element);
                    }
                }
                else
                {
                    // Get element based on filter from user.
                    var customerData = CustomerSpecificData;
                    var selection = new DeviceSelection(uiDocument);
                    var filter = new AirDeviceFilter(customerData.XRecordVariableName, 2);

                    // Ask user to select Air device from Revit project.
                    var selectedElement = selection.SelectDevice("Select product:", filter);
                    var familyInstance = selectedElement as FamilyInstance;

                    var metaData = string.Empty;
                    metaData = RevitUtils.GetElementMetaData(familyInstance?.Symbol.Family, CustomerSpecificData.XRecordVariableName);
                    if (string.IsNullOrEmpty(metaData) && customerData.SupportMcDatabaseProducts)
                    {
                        return HandleMcDatabaseProduct(familyInstance);
                    }
                    else
                    {
                        return SerializeAndReadAirDevice(metaData, selectedElement);
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds an AirDevice from the BelviLix parameters of a family type, or returns null when
        /// the type, manufacturer or cloud article number is missing or unsupported.
        /// </summary>
        public AirDevice HandleMcDatabaseProduct(FamilyInstance familyInstance, bool readWorkingPoints = true)
        {
            var revitParams = new CElementParameters(familyInstance?.Symbol);

            string manufacturer = string.Empty;
            int magiPartTypeId = 0;

            AirDevice device = null;
            AirDeviceVariant variant = null;

            // Types without a magiPartTypeId are not BelviLix products, and null is returned.
            if (revitParams.tryGetValue("magiPartTypeId", ref magiPartTypeId))//check if belvilix revit product
            {
                string magiClass = QPDManager.MagiQpdSrvClassName(magiPartTypeId);

                CustomerData cd = Models.CustomerData.CustomerSpecificData;

                if (!revitParams.tryGetValue("Manufacturer", ref manufacturer))
                    return null;

                // Handle case where manufacture product
                if (Models.CustomerData.CustomerSpecificData.IsDBProductSupportedByPlugin(manufacturer, magiClass))
                {
                    string magiProductId = string.Empty;
                    revitParams.tryGetValue("magiProductId", ref magiProductId);

                    // The article number from Revit is mapped to the maker's own number through
                    // the cloud; an empty answer means the product is unknown.
                    var manufArticleNumber = connectionModule.CloudGetManufacturerArticleNumber(magiProductId, magiPartTypeId);
                    if (string.IsNullOrEmpty(manufArticleNumber))
                        return null;

                    //device type, base on the mag type id
                    //not all are supported at the moment
                    switch (magiClass)
                    {
                        case "dSupplyType"://supply
                        case "dExtractType"://exhaust
                        case "dExhaustType"://R&R exhauset
                        case "dOutdoorType"://fresh air
                            device = new AirDevice();
                            variant = new AirDeviceVariant();
                            break;
                        case "CoolingBeamType":
                        case "CoolingbeamType":
                            device = new ClimateBeam();
                            variant = new ClimateBeamVariant();
                            break;
                        case "dFlowDamperType":
                        case "dFlowdamperType":
                            device = new FlowDamper();
                            variant = new AirDeviceVariant();
                            break;
                    }

                    if (device != null)
                    {
                        device.Class = magiClass;
                        device.Manufacturer = manufacturer;
                        var productData = new CMagiProductData(familyInstance?.Symbol.Family);
                        device.ID = productData.productFamilyId;

                        // Setup variant
                        variant.ID = magiProductId;
                        variant.ManufArticleNumber = manufArticleNumber;
                        variant.ProductCodes = new List<ProductCode>();
                        // The family name is the fallback product code, and it is replaced when
                        // the type has a magiProductCode.
                        variant.ProductCodes.Add(new ProductCode() { Area = "ALL", Value = familyInstance?.Symbol.Family.Name });
                        string productCode = string.Empty;
                        if (revitParams.tryGetValue("magiProductCode", ref productCode))
                        {
                            variant.ProductCodes = new List<ProductCode>();
                            variant.ProductCodes.Add(new ProductCode() { Area = "ALL", Value = productCode });
                        }

                        if (readWorkingPoints)
                        {
                            ReadInstanceWorkingPointData(familyInstance, variant);
                        }

                        device.Variants.Add(variant);
                    }
                }
            }
            return device;
        }

        /// <summary>
        /// Init method to initialize BelviLix for Revit API.
        /// </summary>
        /// <param name="revitApplication">The revit application.</param>
        /// <param name="revitUiDocument">The revit UI document.</param>
        public void Initialize(Autodesk.Revit.ApplicationServices.Application revitApplication, UIDocument revitUiDocument)
        {
            RevitApp = revitApplication;
            uiDocument = revitUiDocument;
        }

        /// <summary>
        /// Gets the active variant. Returns <c>null</c> if not found.
        /// </summary>
        /// <param name="airDevice">The air device.</param>
        /// <param name="terminal">The Revit terminal element.</param>
        /// <returns></returns>
        public AirDeviceVariant GetActiveVariant(AirDevice airDevice, Element terminal)
        {
            var familyInstance = terminal as FamilyInstance;

            if (familyInstance == null)
                return null;
            var revitParams = new CElementParameters(familyInstance.Symbol);
            string variantId = string.Empty;
            revitParams.tryGetValue("magiProductId", ref variantId);

            // Variants are matched by the magiProductId of the placed type; with no match the
            // result is null.
            return airDevice.Variants.Find(variant => variant.ID == variantId);
        }

        /// <summary>
        /// Creates the temporary air device database.
        /// </summary>
        public void CreateTempDatabase(ref AirDevice airDevice)
        {
            qpdManager = new QPD.QPDManager();
            qpdManager.OpenTempDb(ref airDevice);
            try
            {
                // Records are created when existence is unknown or false, and copied only when it is
                // known to be true.
                if (!airDevice.DatabaseExistent.HasValue ||
                    airDevice.DatabaseExistent.HasValue && airDevice.DatabaseExistent.Value == false)
                {
                    qpdManager.CreateAirDeviceRecords(airDevice);
                }
                else
                {
                    qpdManager.CopyAirDeviceRecords(ref airDevice);
                }
                // The stream is loaded into the device before the database is closed, so the BelviLix
                // path can read it from QpdMemoryStream.
                qpdManager.GetDatabaseStream(ref airDevice);
            }
            finally
            {
                qpdManager.CloseDB();
            }
        }

        /// <summary>
        /// Metadata that cannot be deserialized gives null; it is not reported as an error.
        /// </summary>
        private AirDevice SerializeAndReadAirDevice(string metaData, Element element)
        {
            var airDevice = Utils.DeserializeToProduct(metaData);  // xml serialization here
            if (airDevice == null)
                return null;
            var variant = GetActiveVariant(airDevice, element);
            // If no variant matches the element, the variant passed here is null and the non-beam
            // branch throws; GetAirDevice's catch returns null.
            ReadInstanceWorkingPointData(element, variant);
            return airDevice;
        }

        /// <summary>
        /// Reads working point data to AirDevice working point.
        /// </summary>
        /// <param name="element">Revit element.</param>
        /// <param name="airDeviceVariant">AirDevice HVAC product.</param>
        private void ReadInstanceWorkingPointData(Element element, AirDeviceVariant airDeviceVariant)
        {
            // Climate beams take cooling, heating and air flow from the BelviLix parameters. Other
            // devices only read air flow, and the noAttrib flags are ignored.
            var climateBeamVariant = airDeviceVariant as ClimateBeamVariant;
            if (climateBeamVariant != null)
            {
                bool noAttrib;
                climateBeamVariant.CoolingPower = element.GetMcCoolingPower(out noAttrib);
                climateBeamVariant.HeatingPower = element.GetMcHeatingPower(out noAttrib);
                climateBeamVariant.AirFlow = (float)element.GetMcAirFlow(out noAttrib);
            }
            else
            {
                bool noAttrib;
                airDeviceVariant.AirFlow = (float)element.GetAirFlow(out noAttrib);
            }
        }

        private void ProductToBelviLix(AirDevice airDevice)
        {
            // Get class type by class name
            var classId = QPDManager.MagiQpdSrvClassId(airDevice.Class);

            // Call Add product to dataset
            // new guid appears if an exists in the database
            if (MagiRevClient is IApiAccess magiRevClient)
            {
                var variantId = airDevice.GetSelectedVariantId();
                if (airDevice.AddAllVariants)
                    variantId = airDevice.ID;
                var addProductResult = magiRevClient.Api.ProductManagement.AddProductToDataset(
                    airDevice.QpdMemoryStream,
                    classId, airDevice.DeviceType, ref variantId);

                if (VerifyBelviLixApiResult(addProductResult))
                {
                    // The updater is registered before installation starts so it can collect the
                    // elements BelviLix places for the class's category.
                    var updater = new DynamicModelUpdater(uiDocument.Application.ActiveAddInId);

                    try
                    {
                        updater.Register(uiDocument.Document, RevitUtils.GetBuiltInCategory(airDevice.Class));
                        var startCode = magiRevClient.Api.ProductManagement.StartProductInstallation(classId, variantId);
                        // Only an invalid class or an unknown status throws here; an invalid
                        // stream returns false and installation goes on.
                        VerifyBelviLixApiResult(startCode);

                        var collectedElements = updater.GetCollectedElements();

                        StoreProductElementData(airDevice, collectedElements);

                        var productToRevit = new ProductToRevit(CustomerSpecificData.ApplicationName, RevitApp, uiDocument, airDevice.QpdMemoryStream, airDevice);
                        foreach (FamilyInstance collectedElement in collectedElements)
                        {
                            var product = airDevice.Variants[airDevice.GetSelectedVariantIndex()];
                            productToRevit.AddAdditionalParameters(collectedElement.Symbol.Family, product.AdditionalProperties, product.AirFlow, product.PressureDrop);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                        throw;
                    }
                    finally
                    {
                        // The updater is unregistered even on failure, so later model changes are
                        // not collected.
                        updater.UnRegister();
                    }
                }
                else
                {
                    throw new Exception("The action was canceled. Product data is not valid for BelviLix.");
                }
            }
            else
            {
                throw new Exception("The action was canceled. Cannot access to BelviLix for Revit API.");
            }
        }

        /// <summary>
        /// Deletes the temp database.
        /// </summary>
        private void DeleteTempDatabase(AirDevice airDevice)
        {
            qpdManager.DeleteDB(airDevice.QpdTempFileName);
        }

        private bool VerifyBelviLixApiResult(ApiStatusCode magiResult)
        {
            switch (magiResult)
            {
                case ApiStatusCode.REG_ERROR_INVALID_CLASS_ID:
                    throw new Exception("The action was canceled. Product class not supported by BelviLix.");
                case ApiStatusCode.REG_ERROR_MEMORY_STREAM_NOT_VALID:
                    return false;
                case ApiStatusCode.REG_OK:
                    return true;
                default:
                    throw new Exception("The action was canceled. Unknown status from BelviLix.");
            }
        }

        private void StoreProductElementData(AirDevice airDevice, List<Element> installedElements)
        {
            if (CustomerSpecificData.StoreProductMetaData)
            {
                // One transaction covers all elements, and any failure rolls back the metadata for
                // all of them.
                var transaction = new Transaction(uiDocument.Document);

                try
                {
                    transaction.Start("Store additional properties");

                    foreach (var element in installedElements)
                    {
                        string serializedData = string.Empty;
                        switch (airDevice.Class)
                        {
                            // Classes not listed are stored as an empty string, which overwrites
                            // earlier metadata on the family.
                            case "dSupplyType":
                            case "dExtractType":
                            case "dExhaustType":
                            case "dOutdoorType":
                                serializedData = XmlSerializeUtils.SerializeObject(airDevice);
                                break;
                            case "dFlowDamperType":
                                // The class name decides the type used to serialize. A device
                                // whose runtime type does not match is cast to null and serialized
                                // as such.
                                serializedData = XmlSerializeUtils.SerializeObject<FlowDamper>(airDevice as FlowDamper);
                                break;
                            case "dFireDamperType":
                                serializedData = XmlSerializeUtils.SerializeObject<FireDamper>(airDevice as FireDamper);
                                break;
                            case "dSilencerType":
                                serializedData = XmlSerializeUtils.SerializeObject<Silencer>(airDevice as Silencer);
                                break;
                            case "CoolingBeamType":
                                serializedData = XmlSerializeUtils.SerializeObject<ClimateBeam>(airDevice as ClimateBeam);
                                break;
                            default:
                                break;
                        }
                        var familyInstance = (FamilyInstance)element;
                        // Metadata is stored on the Family, so every instance and type of that
                        // family shares it.
                        RevitUtils.SetElementMetaData(familyInstance.Symbol.Family, CustomerSpecificData.XRecordVariableName, serializedData);

                        // Variant additional parameters
                        var additionalParameters = airDevice.Variants[airDevice.GetSelectedVariantIndex()].AdditionalProperties;
                        if (additionalParameters != null && additionalParameters.Count > 0)
                        {
                            var convParamAsString = XmlSerializeUtils.SerializeObject(additionalParameters);
                            var storeDataKey = RevitUtils.GetElementDataKeyForAdditionalParams();
                            RevitUtils.SetElementMetaData(familyInstance.Symbol.Family, storeDataKey, convParamAsString);
                        }
                    }
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                    transaction.RollBack();
                }
            }
        }
    }
}
