/*
 * Holds the string literals used for statistics, grouped by class: four discipline names, three
 * custom class names and a semicolon separator.
 */
namespace BelviLix.Plugins.Statistics
{
    public class Discipline
    {
        public const string Ventilation = "Ventilation";
        public const string Piping = "Piping";
        public const string Electrical = "Electrical";
        public const string Drainage = "Drainage";
    }

    public class Constants
    {
        public const string ClassSeparator = ";";
    }

    public class CustomClass
    {
        public const string KitchenHood = "kitchenHood";
        public const string RoofHood = "roofHood";
        public const string RoofDuct = "roofDuct";
    }
}
