using System.Collections.Generic;
using System.Xml.Serialization;
using BelviLix.Plugins.Statistics;

namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>
    /// An air terminal product with its sizes (variants). The variant marked Selected is the one
    /// the user chose.
    /// </summary>
    public class AirDevice : DBCommon, IStatistics
    {
        public AirDevice()
        {
            Variants = new List<AirDeviceVariant>();
        }

        [XmlArrayItem("Variant")]
        public List<AirDeviceVariant> Variants { get; set; }

        public string SymbolId { get; set; }

        public string AirflowArrowSymbolId { get; set; }

        /// <summary>
        /// Index of the first variant marked Selected; the first variant when none is.
        /// </summary>
        public int GetSelectedVariantIndex()
        {
            return System.Math.Max(0, Variants.FindIndex(v => v.Selected == AirDeviceVariant.SelectedValue));
        }

        public virtual string StatisticsProductClass()
        {
            return Class;
        }

        public virtual string StatisticsCustomClass()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// One size of an air device.
    /// </summary>
    [XmlInclude(typeof(ClimateBeamVariant))]
    public class AirDeviceVariant : DBCommon
    {
        /// <summary>
        /// Value of Selected on the chosen variant.
        /// </summary>
        public const string SelectedValue = "1";

        public string Selected { get; set; }

        /// <summary>
        /// Air flow in l/s.
        /// </summary>
        public float AirFlow { get; set; }

        public string UserCode { get; set; }

        /// <summary>
        /// Installation height.
        /// </summary>
        public float Offset { get; set; }

        /// <summary>
        /// ID of the ventilation system the device is connected to.
        /// </summary>
        public string SystemId { get; set; }
    }

    public class FlowDamper : AirDevice
    {
    }

    public class FireDamper : AirDevice
    {
    }

    public class Silencer : AirDevice
    {
    }

    /// <summary>
    /// A climate beam: an air device that also cools and heats with water.
    /// </summary>
    public class ClimateBeam : AirDevice
    {
    }

    /// <summary>
    /// One size of a climate beam with its powers and the pipe systems it is connected to. The
    /// systems are project objects and are not written.
    /// </summary>
    public class ClimateBeamVariant : AirDeviceVariant
    {
        public double CoolingPower { get; set; }

        public double HeatingPower { get; set; }

        [XmlIgnore]
        public BelviLixProjectSystem CoolingSystem { get; set; }

        [XmlIgnore]
        public BelviLixProjectSystem CoolingRetSystem { get; set; }

        [XmlIgnore]
        public BelviLixProjectSystem HeatingSystem { get; set; }

        [XmlIgnore]
        public BelviLixProjectSystem HeatingRetSystem { get; set; }
    }

    /// <summary>
    /// A roof inlet that belongs to a roof hood package.
    /// </summary>
    public class RoofInlet : AirDevice
    {
        /// <summary>
        /// The selected variant.
        /// </summary>
        [XmlIgnore]
        public AirDeviceVariant GetVariant
        {
            get { return Variants[GetSelectedVariantIndex()]; }
        }

        public override string StatisticsCustomClass()
        {
            return CustomClass.RoofDuct;
        }
    }

    /// <summary>
    /// Air devices inserted together as a roof hood, optionally with a roof inlet.
    /// </summary>
    public class AirDevicePackage : IStatistics
    {
        public AirDevicePackage()
        {
            Devices = new List<AirDevice>();
        }

        public List<AirDevice> Devices { get; set; }

        public bool IncludesRoofInlet { get; set; }

        public RoofInlet Inlet { get; set; }

        /// <summary>
        /// The classes of the package's devices, separated by Constants.ClassSeparator.
        /// </summary>
        public string StatisticsProductClass()
        {
            return string.Join(Constants.ClassSeparator, Devices.ConvertAll(d => d.Class));
        }

        public string StatisticsCustomClass()
        {
            return CustomClass.RoofHood;
        }
    }

    /// <summary>
    /// The duct a silencer is inserted into.
    /// </summary>
    public class DuctData
    {
    }

    /// <summary>
    /// Pressure drop of a device at a reference flow.
    /// </summary>
    public class DpCurve
    {
    }
}
