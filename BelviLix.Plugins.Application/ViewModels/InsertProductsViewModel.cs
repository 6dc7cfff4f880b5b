using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;
using System.Collections.Generic;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// The rows of the insert products view and which of its column groups are needed.
    /// </summary>
    public class InsertProductsViewModel
    {
        /// <summary>
        /// Without a space project there is one row per product. With one, there is one row per
        /// product instance of each space, showing the product whose ID is the instance's
        /// FamilyId. Missing system lists count as empty, and a missing config as all options off.
        /// </summary>
        public InsertProductsViewModel(List<AirDevice> products, List<BelviLixProjectSystem> systems, List<BelviLixProjectSystem> coolingAndHeatingSystems, bool isAutoCad,
            SpaceProject spaceProject, PlatformSettings settings, InsertProductsViewConfig viewConfig)
        {
            IsAutoCad = isAutoCad;
            ViewConfig = viewConfig ?? new InsertProductsViewConfig();
            systems = systems ?? new List<BelviLixProjectSystem>();
            coolingAndHeatingSystems = coolingAndHeatingSystems ?? new List<BelviLixProjectSystem>();
            ProductModels = new List<ProductModel>();

            if (spaceProject == null)
            {
                foreach (AirDevice product in products)
                {
                    ProductModels.Add(new ProductModel { Settings = settings, Product = product, Systems = systems, PipingSystems = coolingAndHeatingSystems, SystemsComboEnabled = true });
                }
            }
            else
            {
                foreach (BelviLix.Plugins.Models.Spaces.Space space in spaceProject.SpaceList)
                {
                    foreach (ProductInstance instance in space.ProductInstances)
                    {
                        // No system is chosen for a device that is to be deleted.
                        ProductModels.Add(new ProductModel
                        {
                            Settings = settings,
                            Instance = instance,
                            Product = products.Find(product => product.ID == instance.FamilyId),
                            Systems = systems,
                            PipingSystems = coolingAndHeatingSystems,
                            SystemsComboEnabled = instance.Operation != ProductInstance.OperationType.Delete
                        });
                    }
                }
            }

            VisibilityRoomColumns = spaceProject != null;
            VisibilitySupplyBeamColumns = ProductModels.Exists(model => model.IsCoolingDevice || model.IsHeatingDevice);
            VisibilityRetSysColumns = VisibilitySupplyBeamColumns && coolingAndHeatingSystems.Exists(sys => sys.SystemTypeID == MagiDefines.EWA_SystemType.VST_COOLING_RET_DUCT);
        }

        public List<ProductModel> ProductModels { get; private set; }

        /// <summary>
        /// True when the rows are product instances of spaces
        /// </summary>
        public bool VisibilityRoomColumns { get; private set; }

        /// <summary>
        /// True when a row is a climate beam with cooling or heating power
        /// </summary>
        public bool VisibilitySupplyBeamColumns { get; private set; }

        /// <summary>
        /// True when the beam columns are shown and there are return pipe systems to choose from
        /// </summary>
        public bool VisibilityRetSysColumns { get; private set; }

        public bool IsAutoCad { get; private set; }

        public InsertProductsViewConfig ViewConfig { get; private set; }
    }
}
