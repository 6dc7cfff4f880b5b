// Stands in for the unit types of the maker's Welvidor.RevitAPI library (Welvidor.RevitAPI.Unit.ForgeEmulate),
// which give older Revit versions the unit ids of later ones. Only the units and conversions that built code
// names are here, written from those callers. Revit keeps lengths in feet, air flows in cubic feet per
// second and pressures in kg/(ft·s²).
namespace Welvidor.RevitAPI.Unit.ForgeEmulate
{
    /// <summary>
    /// A unit, known by how many of it make one Revit internal unit.
    /// </summary>
    public class ForgeTypeId
    {
        internal ForgeTypeId(double perInternalUnit)
        {
            PerInternalUnit = perInternalUnit;
        }

        internal double PerInternalUnit { get; }
    }

    public static class UnitTypeId
    {
        /// <summary>
        /// 1 ft = 304.8 mm.
        /// </summary>
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId(304.8);

        /// <summary>
        /// 1 ft³/s = 28.316846592 l/s.
        /// </summary>
        public static ForgeTypeId LitersPerSecond { get; } = new ForgeTypeId(28.316846592);

        /// <summary>
        /// 1 kg/(ft·s²) = 1 / 0.3048 Pa.
        /// </summary>
        public static ForgeTypeId Pascals { get; } = new ForgeTypeId(1 / 0.3048);
    }

    public static class UnitUtils
    {
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unit)
        {
            return value * unit.PerInternalUnit;
        }

        public static double ConvertToInternalUnits(double value, ForgeTypeId unit)
        {
            return value / unit.PerInternalUnit;
        }
    }
}
