/*
 * Runs the ventilation plugin commands. Each asks the connection module for a device, package,
 * silencer or room result, hands it to the shared static VentilationService or SpaceService to
 * place or edit it, and records an insert statistic when a product code comes back. Room commands
 * select spaces and get a returned SpaceProject, which for edits is marked per instance as insert,
 * update or delete. The user confirms in the insert-products view, then PlaceDevices or
 * ExecutePostRoomOperations runs inside a progress dialog. Those callbacks read
 * SpaceProjectReturned and SpaceProjectIn, so the commands set them before the dialog opens.
 */
using BelviLix.Plugins.Application.Exceptions;
using BelviLix.Plugins.Application.Space;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.Common;
using static BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.DataAccess.ModelStatistics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;
using static BelviLix.Plugins.Application.ConnectionModule.BaseConnectionModule;

namespace BelviLix.Plugins.Application.Ventilation
{
    /// <summary>
    /// Derived applications supply the platform name and version, room settings and the
    /// systems-selection dialog; every command is virtual, so a platform can replace any of them.
    /// </summary>
    public abstract class VentilationApplication : BasePluginApplication
    {
        /// <summary>
        /// Every insert command calls through this module, and SpaceConnModule reads the same
        /// instance for room operations.
        /// </summary>
        protected VentilationConnectionModule VentilationConnModule;
        /// <summary>
        /// Static, so one service is shared by every instance of every derived application;
        /// CommandDesign and EditRoom return early while it is null.
        /// </summary>
        protected static SpaceService SpaceService;
        protected static VentilationService VentilationService;
        /// <summary>
        /// Room result from the connection module; PlaceDevices, ExecutePostRoomOperations and
        /// DuctComponentsToLast all read it, so it must be set before the progress dialog opens or
        /// the sort runs.
        /// </summary>
        public SpaceProject SpaceProjectReturned { get; set; }
        /// <summary>
        /// Input project of EditRoom, kept so ExecutePostRoomOperations can copy space levels and
        /// find the pre-edit instance for each update.
        /// </summary>
        public SpaceProject SpaceProjectIn { get; set; }

        /// <summary>
        /// Room commands need the connection module to be a SpaceConnectionModule; for any other
        /// module the as cast yields null.
        /// </summary>
        protected SpaceConnectionModule SpaceConnModule => VentilationConnModule as SpaceConnectionModule;

        public VentilationApplication(string pluginName) : base(pluginName) { }
        public abstract RoomSettings GetRoomSettings(List<string> idList);
        public abstract string GetPlatformName();
        public abstract string GetPlatformVersion();
        public abstract List<BelviLixProjectSystem> VentilationSystemsSelection(object[] values);
        
        /// <summary>
        /// Asks the connection module for a device, inserts it through VentilationService with the
        /// optional view, settings and view configuration, and records a statistic only when the
        /// returned product code is not null.
        /// </summary>
        public virtual void CommandInsert(Version pluginVersion, bool showInsertView = false, PlatformSettings settings = null, InsertProductsViewConfig viewConfig = null)
        {
            AirDevice device = VentilationConnModule.StartInsertOperation(GetPlatformIdForOperation(), pluginVersion, CustomerData.ApplicationName);
            if (device != null)
            {
                string productCode = VentilationService.InsertAirDevice(device, showInsertView, settings, viewConfig);
                if (productCode != null)
                {
                    AddStatistics(this, BelviLixPluginStatistics.Action.Insert, device.GetProductCodeAll(), productCode, GetPlatformName(), GetPlatformVersion(), device.StatisticsProductClass(), device.StatisticsCustomClass());
                }
            }
        }
        
        /// <summary>
        /// Same flow as CommandInsert for a climate beam, without settings or view configuration.
        /// </summary>
        public virtual void CommandInsertClimateBeam(Version pluginVersion, bool showInsertView = false)
        {
            ClimateBeam device = VentilationConnModule.StartInsertClimateBeamOperation(GetPlatformIdForOperation(), pluginVersion, CustomerData.ApplicationName);
            if (device != null)
            {
                string productCode = VentilationService.InsertAirDevice(device, showInsertView);
                if (productCode != null)
                {
                    AddStatistics(this, BelviLixPluginStatistics.Action.Insert, device.GetProductCodeAll(), productCode, GetPlatformName(), GetPlatformVersion(), device.StatisticsProductClass(), device.StatisticsCustomClass());
                }
            }
        }

        /// <summary>
        /// The package goes through an edit dialog before insertion; only a true dialog result
        /// inserts it, so both false and null count as cancel.
        /// </summary>
        public virtual void CommandInsertRoofHoodPackage(Version pluginVersion, List<BelviLixProjectSystem> systems)
        {
            AirDevicePackage devicePackage = VentilationConnModule.StartAirDevicePackageInsertOperation(GetPlatformIdForOperation(), pluginVersion, CustomerData.ApplicationName, GetBelviLixVersion());
            if (devicePackage == null)
            {
                return;
            }

            var viewModel = new AirDevicePackageViewModel(devicePackage, systems);
            var view = new Views.InsertAirDevicePackageView(viewModel, CustomerData);
            bool? result = view.ShowDialog();
            // Reads the package back from the view model after the dialog, so whatever instance
            // the view model holds then is the one inserted.
            devicePackage = viewModel.DevicePackage;

            if (result == true)
            {
                string productCode = VentilationService.InsertAirDevicePackage(devicePackage);
                // Only an exactly empty code skips the statistics. The first device stands for the
                // package, and an included roof inlet gets its own statistic built from its
                // variant's product codes.
                if (string.Empty != productCode)
                {
                    AddStatistics(this, BelviLixPluginStatistics.Action.Insert, devicePackage.Devices.First().GetProductCodeAll(), productCode, GetPlatformName(), GetPlatformVersion(), devicePackage.StatisticsProductClass(), devicePackage.StatisticsCustomClass());
                    if (devicePackage.IncludesRoofInlet)
                    {
                        RoofInlet roofInlet = devicePackage.Inlet;
                        AddStatistics(this, BelviLixPluginStatistics.Action.Insert, roofInlet.GetProductCodeAll(), roofInlet.GetVariant.GetProductCodeAll(), GetPlatformName(), GetPlatformVersion(), roofInlet.StatisticsProductClass(), roofInlet.StatisticsCustomClass());
                    }
                }
            }
        }

        public virtual void CommandInsertSilencer(Version pluginVersion)
        {
            // Duct data is read first, and the silencer operation is not started without it.
            DuctData ductData = VentilationService.ReadDuctData(CustomerData.ApplicationName);
            if (ductData == null)
            {
                return;
            }
            Silencer device = VentilationConnModule.StartInsertSilencerOperation(GetPlatformIdForOperation(), pluginVersion, CustomerData.ApplicationName, ductData);
            if (device != null)
            {
                string productCode = VentilationService.InsertSilencer(device);
                if (productCode != string.Empty)
                {
                    // Unlike the other inserts, the returned code is passed as the product code
                    // and the second code is empty.
                    AddStatistics(this, BelviLixPluginStatistics.Action.Insert, productCode, string.Empty, GetPlatformName(), GetPlatformVersion(), device.StatisticsProductClass(), device.StatisticsCustomClass());
                }
            }
        }

        public virtual void CommandDesign(Version pluginVersion, InsertProductsViewConfig viewConfig)
        {
            // Design needs the room service; without it the command does nothing.
            if (SpaceService == null)
            {
                return;
            }
            // The second argument is false here, while EditRoom, ViewRoom, ViewRoomSound and
            // ViewRoomAirDistribution pass true.
            SpaceProject spaceProject = SpaceService.SpaceSelection("Select spaces", false, RoomSelectionType.SelectByRoomOrArea);
            // Stops on no project, no space list or an empty list; for example, a selection with
            // zero spaces returns here before the connection module is called.
            if (spaceProject?.SpaceList == null || spaceProject.SpaceList?.Count == 0)
            {
                return;
            }
            SpaceProjectReturned = SpaceConnModule.StartDesignRoomsOperation(GetPlatformIdForOperation(), pluginVersion, CustomerData.ApplicationName, spaceProject);
            if (SpaceProjectReturned == null)
            {
                return;
            }
            foreach (BelviLix.Plugins.Models.Spaces.Space space in SpaceProjectReturned.SpaceList)
            {
                // Every returned instance is marked Insert, because PlaceDevices places only
                // Insert instances and merely counts the rest.
                space.ProductInstances.ForEach(instance => instance.Operation = ProductInstance.OperationType.Insert);
                try
                {
                    // Copies the level from the input space with the same Id; when none matches,
                    // Find returns null, the access throws and is swallowed, and the returned
                    // level stays.
                    space.Level = spaceProject.SpaceList.Find(room => room.Id == space.Id).Level;
                } catch (Exception) { }
            }

            // A false result from the insert-products view ends the command without placing
            // anything.
            if (!SpaceService.ShowInsertProductsView(SpaceProjectReturned, viewConfig))
            {
                return;
            }
            
            // The progress maximum is the instance count summed over all spaces; for example,
            // spaces with 3 and 2 instances give 5.
            int nproducts = 0;
            SpaceProjectReturned.SpaceList.ForEach(space => nproducts += space.ProductInstances.Count);
            // PlaceDevices is handed to the progress view as the work to run against it, and it
            // reads the SpaceProjectReturned set above.
            ProgressbarView progressbarView = new ProgressbarView(CustomerData.ApplicationName, Properties.Resources.ProgressbarInfoText, nproducts, PlaceDevices);
            progressbarView.ShowDialog();
        }

        /// <summary>
        /// Walks each space's executable instances in order, places each Insert one through
        /// SpaceService, advances progress by one per instance, then closes the view and returns
        /// true.
        /// </summary>
        public bool PlaceDevices(ProgressbarView view)
        {
            int progress = 0;
            foreach (BelviLix.Plugins.Models.Spaces.Space space in SpaceProjectReturned.SpaceList)
            {
                foreach (ProductInstance product in space.ProductInstances.FindAll(prod => prod.CanExecuteOperation))
                {
                    if (product.Operation != ProductInstance.OperationType.Insert)
                    {
                        progress++;
                        view.UpdateStatus(progress);
                        continue;
                    }

                    // The instance's FamilyId selects its AirDevice from the returned project's
                    // device list.
                    AirDevice device = SpaceProjectReturned.AirDevices.Find(d => d.ID == product.FamilyId);
                    string productCode = SpaceService.PlaceAirDevice(space, device, product, VentilationService);
                    // A null or empty code records no statistic.
                    if (productCode != null && !string.IsNullOrEmpty(productCode))
                    {
                        AddStatistics(this, BelviLixPluginStatistics.Action.Insert, device.GetProductCodeAll(), productCode, GetPlatformName(), GetPlatformVersion(), device.StatisticsProductClass(), device.StatisticsCustomClass());
                    }
                    progress++;
                    view.UpdateStatus(progress);
                }
            }
            view.Close();

            return true;
        }

        /// <summary>
        /// Edits the products of the selected rooms in this order: selection with the given type
        /// and height, optional systems choice, the connection module's edit, classification of
        /// changes, confirmation, then ExecutePostRoomOperations in a progress dialog.
        /// </summary>
        public virtual void EditRoom(Version pluginVersion, RoomSelectionType selType = RoomSelectionType.SelectByRoomOrArea, double roomHeight = 0, 
            InsertProductsViewConfig viewConfig = null, 
            Func<List<ProductInstance>, object[]> systemsSelectionAllowanceFunc = null,
            PlatformSettings settings = null)
        {
            if (SpaceService == null)
            {
                return;
            }
            SpaceProject spaceProject = SpaceService.SpaceSelection("Select spaces", true, selType, roomHeight);
            if (spaceProject?.SpaceList == null || spaceProject.SpaceList?.Count == 0)
            {
                return;
            }
            
            List<BelviLixProjectSystem> systems = null;
            if (systemsSelectionAllowanceFunc != null)
            {
                // Only the first space's instances feed the systems selection, and a null
                // selection result cancels the whole edit.
                object[] values = systemsSelectionAllowanceFunc(spaceProject.SpaceList.First().ProductInstances);
                systems = VentilationSystemsSelection(values);
                if (systems == null)
                {
                    return;
                }
            }
            
            var spaceProjectReturned = SpaceConnModule.StartEditRoomOperation(GetPlatformIdForOperation(), pluginVersion, CustomerData.ApplicationName, spaceProject, systems, settings);

            if (spaceProjectReturned != null)
            {
                // Marks each returned instance as Insert or Update against the input, and appends
                // removed ones as Delete, before anything is shown to the user.
                DefineOperationTypeProducts(ref spaceProject, ref spaceProjectReturned);

                // Both projects are stored before sorting, because DuctComponentsToLast looks
                // devices up in SpaceProjectReturned and ExecutePostRoomOperations reads both.
                SpaceProjectIn = spaceProject;
                SpaceProjectReturned = spaceProjectReturned;
                // Sort for impact on duct shaping (and in turn size of duct when air volume flow is adjusted).
                // Components that can change duct shape etc. should be last in process
                SpaceProjectReturned.SpaceList[0].ProductInstances.Sort(DuctComponentsToLast);
                
                // A false result from the view leaves both stored projects set but runs no
                // operation.
                if (!SpaceService.ShowInsertProductsView(SpaceProjectReturned, viewConfig, systems, settings))
                {
                    return;
                }
                int nproducts = 0;
                SpaceProjectReturned.SpaceList.ForEach(space => nproducts += space.ProductInstances.Count);
                ProgressbarView progressbarView = new ProgressbarView(CustomerData.ApplicationName, Properties.Resources.ProgressbarInfoText, nproducts, ExecutePostRoomOperations);
                progressbarView.ShowDialog();
            }
        }

        /// <summary>
        /// Shows the selection-type dialog seeded with the current height. Only an explicit false
        /// result returns NoType and leaves roomHeight unchanged; otherwise the chosen height is
        /// written back through the ref.
        /// </summary>
        public virtual RoomSelectionType RoomTypeSelection(ref double roomHeight)
        {
            var viewModel = new RoomSelectionTypeViewModel(GetPlatformName(), roomHeight);
            var view = new RoomSelectionTypeView(viewModel);
            if (view.ShowDialog() == false)
            {
                return RoomSelectionType.NoType;
            }
            roomHeight = viewModel.RoomHeightLevel;
            return viewModel.SelectedType.SelType;
        }

        /// <summary>
        /// Applies each executable instance's operation space by space, advances progress once per
        /// instance, then closes the view and returns true.
        /// </summary>
        public bool ExecutePostRoomOperations(ProgressbarView view)
        {
            int progress = 0;
            // Computed once here and compared against the platform constants for every space and
            // instance.
            var platformId = GetPlatformIdForOperation();
            foreach (BelviLix.Plugins.Models.Spaces.Space space in SpaceProjectReturned.SpaceList)
            {
                // A missing input space makes the level lookup throw; the catch shows a message,
                // and processing continues with that space's products.
                try
                {
                    // On platforms other than "MCACA", each returned space takes the level of the
                    // input space with the same Id.
                    if (platformId != AutoCad)
                    {
                        space.Level = SpaceProjectIn.SpaceList.Find(room => room.Id == space.Id).Level;
                    }

                }
                catch (Exception)
                {
                    MessageBox.Show("Could not find the space.");
                }
                foreach (ProductInstance product in space.ProductInstances.FindAll(prod => prod.CanExecuteOperation))
                {
                    AirDevice device = SpaceProjectReturned.AirDevices.Find(d => d.ID == product.FamilyId);
                    switch (product.Operation)
                    {
                        case ProductInstance.OperationType.Insert:
                            // On the AutoCad platform id, the progress view is hidden before a
                            // flow or fire damper is placed.
                            if (platformId == AutoCad)
                            {
                                if (device.Class == "dFlowDamperType" || device.Class == "dFireDamperType")
                                {
                                    view.Hide();
                                }
                            }
                            string productCode = SpaceService.PlaceAirDevice(space, device, product, VentilationService);
                            if (productCode != null && !string.IsNullOrEmpty(productCode))
                            {
                                AddStatistics(this, BelviLixPluginStatistics.Action.Insert, device.GetProductCodeAll(), productCode, GetPlatformName(), GetPlatformVersion(), device.StatisticsProductClass(), device.StatisticsCustomClass());
                            }
                            break;
                        case ProductInstance.OperationType.Update:
                            // The pre-edit instance is looked up only in the input project's first
                            // space, matching DefineOperationTypeProducts, which compares first
                            // spaces only.
                            ProductInstance preProduct = SpaceProjectIn.SpaceList[0].ProductInstances.Find(instance => instance.Id == product.Id);
                            // When Compare returns true, the existing device is updated from the
                            // pre and post instances; otherwise it is replaced, and a non-empty
                            // new code is recorded as an insert.
                            if (preProduct.Compare(product))
                            {
                                SpaceService.UpdateDevice((AirDeviceInstance)preProduct, (AirDeviceInstance)product, device, VentilationService, space);
                            }
                            else
                            {
                                string newProductCode = SpaceService.ReplaceDevice(space, preProduct, product, device, VentilationService);
                                if (newProductCode != null && !string.IsNullOrEmpty(newProductCode))
                                {
                                    AddStatistics(this, BelviLixPluginStatistics.Action.Insert, device.GetProductCodeAll(), newProductCode, GetPlatformName(), GetPlatformVersion(), device.StatisticsProductClass(), device.StatisticsCustomClass());
                                }
                            }
                            break;
                        case ProductInstance.OperationType.Delete:
                            // Delete instances are the pre-edit ones that
                            // DefineOperationTypeProducts appended; a failed delete only shows a
                            // message and the loop goes on.
                            if (!SpaceService.DeleteDevice(space, product))
                            {
                                MessageBox.Show("Failed to delete device with id: " + product.Id);
                            }
                            break;
                        case ProductInstance.OperationType.NoType:
                            // Reported without stopping, so later instances are still processed.
                            MessageBox.Show("Operation type could not be detected.");
                            break;
                    }
                    progress++;
                    view.UpdateStatus(progress);
                }
            }
            view.Close();

            return true;
        }
        /// <summary>
        /// Selects spaces with the given type and height and hands them to the module's air
        /// distribution view; an empty selection does nothing.
        /// </summary>
        public virtual void ViewRoomAirDistribution(Version pluginVersion, RoomSelectionType selType, PlatformSettings settings, double roomHeight)
        {
            SpaceProject spaceProject = SpaceService.SpaceSelection("Select spaces", true, selType, roomHeight);
            if (spaceProject?.SpaceList == null || spaceProject.SpaceList?.Count == 0)
            {
                return;
            }
            SpaceConnModule.ViewRoomAirDistribution(GetPlatformIdForOperation(), pluginVersion, CustomerData.ApplicationName, spaceProject, settings);
        }
        public virtual void ViewRoom(Version pluginVersion, RoomSelectionType selType, PlatformSettings settings, double roomHeight)
        {
            SpaceProject spaceProject = SpaceService.SpaceSelection("Select spaces", true, selType, roomHeight);
            if (spaceProject?.SpaceList == null || spaceProject.SpaceList?.Count == 0)
            {
                return;
            }
            // Room settings are built from the ids of the first space's instances only.
            var idList = spaceProject.SpaceList.First().ProductInstances.Select(instance => instance.Id).ToList();
            RoomSettings roomSettings = GetRoomSettings(idList);
            SpaceConnModule.ViewRoom(GetPlatformIdForOperation(), pluginVersion, CustomerData.ApplicationName, spaceProject, settings, roomSettings);
        }

        /// <summary>
        /// Same flow as ViewRoom, opening the module's room sound view instead.
        /// </summary>
        public virtual void ViewRoomSound(Version pluginVersion, RoomSelectionType selType, PlatformSettings settings, double roomHeight)
        {
            SpaceProject spaceProject = SpaceService.SpaceSelection("Select spaces", true, selType, roomHeight);
            if (spaceProject?.SpaceList == null || spaceProject.SpaceList?.Count == 0)
            {
                return;
            }
            var idList = spaceProject.SpaceList.First().ProductInstances.Select(instance => instance.Id).ToList();
            RoomSettings roomSettings = GetRoomSettings(idList);
            SpaceConnModule.ViewRoomSound(GetPlatformIdForOperation(), pluginVersion, CustomerData.ApplicationName, spaceProject, settings, roomSettings);
        }

        /// <summary>
        /// Gets a device from VentilationService and opens its view through the room module; a null
        /// device shows the invalid-product message instead.
        /// </summary>
        public virtual void ViewProduct(Version pluginVersion, PlatformSettings settings)
        {
            AirDevice device = VentilationService.GetAirDevice();
            if (device != null)
            {
                SpaceConnModule.ViewProduct(GetPlatformIdForOperation(), pluginVersion, CustomerData.ApplicationName, device, settings);
            }
            else
            {
                MessageBox.Show(Properties.Resources.InvalidProductText, CustomerSpecificData.ApplicationName);
            }
        }

        /// <summary>
        /// Same as ViewProduct, but opens the product sound view.
        /// </summary>
        public virtual void ViewProductSoundData(Version pluginVersion, PlatformSettings settings)
        {
            AirDevice device = VentilationService.GetAirDevice();
            if (device != null)
            {
                SpaceConnModule.ViewProductSound(GetPlatformIdForOperation(), pluginVersion, CustomerData.ApplicationName, device, settings);
            }
            else
            {
                MessageBox.Show(Properties.Resources.InvalidProductText, CustomerSpecificData.ApplicationName);
            }
        }

        /// <summary>
        /// Components that can change shape of ducts should last in the process of placing new air devices to a space.
        /// E.g.: flow damper width/height depends on duct size at the location where it is placed. If damper is placed
        /// before source that increases duct size, damper width/height is smaller than needed/calculated.
        /// </summary>
        private int DuctComponentsToLast(ProductInstance first, ProductInstance second)
        {
            // Null instances compare as equal.
            if (first == null || second == null)
            {
                return 0;
            }
            AirDevice firstDevice = SpaceProjectReturned.AirDevices.Find(dev => dev.ID == first.FamilyId);
            AirDevice secondDevice = SpaceProjectReturned.AirDevices.Find(dev => dev.ID == second.FamilyId);
            // A damper (flow or fire damper class) sorts after a non-damper: returning 1 puts
            // first later, so [damper, grille] becomes [grille, damper]. Two dampers compare as
            // equal.
            if (firstDevice.Class == "dFlowDamperType" || firstDevice.Class == "dFireDamperType")
            {
                if (secondDevice.Class != "dFlowDamperType" && secondDevice.Class != "dFireDamperType")
                {
                    return 1;
                }
                return 0;
            }
            // A non-damper first against a damper second returns -1, which keeps the non-damper
            // ahead. Any other pair is equal, and List.Sort is unstable, so order inside each
            // group may change.
            if (secondDevice.Class == "dFlowDamperType" || secondDevice.Class == "dFireDamperType")
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Classifies the first space's changes: pre is the selection sent to the connection
        /// module, post is what it returned. For example, pre ids A,B and post ids B,C give C as
        /// Insert, B as Update with SystemId and UserCode copied from pre, and A appended to post
        /// as Delete. Only the projects' contents change; the ref references are not reassigned.
        /// </summary>
        private void DefineOperationTypeProducts(ref SpaceProject preSpaceProject, ref SpaceProject postSpaceProject)
        {
            BelviLix.Plugins.Models.Spaces.Space preSpace = preSpaceProject.SpaceList[0];
            BelviLix.Plugins.Models.Spaces.Space postSpace = postSpaceProject.SpaceList[0];

            foreach (ProductInstance product in postSpace.ProductInstances)
            {
                ProductInstance preProduct = null;
                // With no pre instances, every returned instance becomes an Insert.
                if (preSpace.ProductInstances != null && preSpace.ProductInstances.Count > 0)
                {
                    preProduct = preSpace.ProductInstances.Find(prod => prod.Id == product.Id);
                }
                if (preProduct == null)
                {
                    product.Operation = ProductInstance.OperationType.Insert;
                }
                else
                {
                    product.Operation = ProductInstance.OperationType.Update;
                    // copy system information
                    product.SystemId = preProduct.SystemId;
                    product.UserCode = preProduct.UserCode;
                }
            }
            if (preSpace.ProductInstances != null)
            {
                foreach (ProductInstance existingProduct in preSpace.ProductInstances)
                {
                    // is product id found also from postspace, if not it is a deleted device and will be added
                    if (postSpace.ProductInstances.Find(prod => prod.Id == existingProduct.Id) == null)
                    {
                        existingProduct.Operation = ProductInstance.OperationType.Delete;
                        if (postSpace.ProductInstances == null)
                        {
                            postSpace.ProductInstances = new List<ProductInstance>();
                        }
                        // The deleted instance's device is copied over so
                        // ExecutePostRoomOperations can find it by FamilyId in the returned
                        // project.
                        postSpaceProject.AirDevices.Add(preSpaceProject.AirDevices.Find(prod => prod.ID == existingProduct.FamilyId));
                        postSpace.ProductInstances.Add(existingProduct);
                    }
                }
            }
        }
        /// <summary>
        /// Maps the platform name to the BaseConnectionModule platform constant that is passed to
        /// every connection module call; an unknown name yields an empty string.
        /// </summary>
        private string GetPlatformIdForOperation()
        {
            switch (GetPlatformName())
            {
                case "AutoCAD":
                    return AutoCad;
                case "Revit":
                    return Revit;
                case "MCRevit":
                    return McRevit;
                default:
                    return string.Empty;
            }
        }
    }
}
