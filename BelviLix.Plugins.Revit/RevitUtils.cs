/*
 * Static helpers for a Revit plugin that check the active view and selection, find and delete
 * families, pick a free family name for a part class, and read element metadata from the plugin's
 * storage schema. They also gather family instances by category or by intersection with a solid,
 * order and test curves, and turn the document's display-unit settings into unit ids, short
 * symbols and labels. The class keeps no state between calls: each method works only on the
 * document or elements passed in, and the properties for empty lists hand out a new list on every
 * read. RenameRfa depends on ValidateRfaFileName, and GetLossMethods resolves each server through
 * GetServerById. Methods that delete elements change the document, so they must run inside an open
 * Revit transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Revit.Common.SyviRia.ExtraModels;
using Welvidor;
using Welvidor.Plugins.QuantityProviderCommon.SyviRia;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.ExtStorage;
using Welvidor.RevitAPI.Unit.ForgeEmulate;
using Welvidor.RevitCommonUtils;
using System.Windows;

namespace BelviLix.Plugins.Revit
{
    public static partial class RevitUtils
    {
        /// <summary>
        /// Builds a new list on every read, so a caller can fill or return it without changing what
        /// later callers get.
        /// </summary>
        private static List<Element> EmptyElementList
        {
            get { return new List<Element>(); }
        }

        /// <summary>
        /// Works like EmptyElementList: a new list of curves on every read, returned when
        /// collecting lines fails.
        /// </summary>
        private static List<Curve> EmptyLineList
        {
            get { return new List<Curve>(); }
        }

        /// <summary>
        /// Checks run in a fixed order and the first failing rule sets the message: a family
        /// document is rejected before the active view is looked at. Any other view type passes,
        /// not only floor plans. On failure a WPF error box titled with appName is shown before
        /// returning false, so callers only need to stop.
        /// </summary>
        public static bool CheckValidRevitView(string appName, UIDocument uiDoc)
        {
            var errorMessage = string.Empty;
            var success = false;

            if (uiDoc.Document.IsFamilyDocument)
                errorMessage = "Command is not allowed in Family document.";
            else if (uiDoc.ActiveView.ViewType == ViewType.ProjectBrowser)
                errorMessage = "Please select Floor plan view.";
            else if (uiDoc.ActiveView.ViewType == ViewType.Elevation ||
                     uiDoc.ActiveView.ViewType == ViewType.Section)
                errorMessage = "This type of component cannot be placed in Elevation or Section view.";
            else
                success = true;

            if (!success)
                MessageBox.Show(errorMessage, appName, MessageBoxButton.OK, MessageBoxImage.Error);

            return success;
        }

        public static void DeleteFamilyWithName(UIDocument uiDoc, string familyName)
        {
            // If several families carry the name, the last match in the collector's order is kept;
            // the name comparison is exact and case-sensitive.
            Family familyToDelete = null;

            FilteredElementCollector coll = new FilteredElementCollector(uiDoc.Document);
            coll.OfClass(typeof(Family));
            IList<Element> elements = coll.ToElements();

            foreach (Object o in elements)
            {
                var fam = o as Family;
                if (fam != null && fam.Name.Equals(familyName))
                {
                    familyToDelete = fam;
                }
            }

            // Nothing happens when no family matches. Deleting the family also removes its types
            // and instances, and like every Delete here it needs an open transaction.
            if (familyToDelete != null)
                uiDoc.Document.Delete(familyToDelete.Id);
        }

        public static void DeleteFamilyInstance(UIDocument uiDoc, ElementId elementId)
        {
            uiDoc.Document.Delete(elementId);
        }

        public static void DeleteFamilyInstances(UIDocument uiDoc, List<Element> elements)
        {
            foreach (Element element in elements)
                uiDoc.Document.Delete(element.Id);
        }

        /// <summary>
        /// Reads a value stored on the element through the ElementSettings schema. A null element
        /// and a missing or empty value both give string.Empty, so callers never see null.
        /// </summary>
        public static string GetElementMetaData(Element element, string dataKey)
        {
            if (element == null)
                return string.Empty;

            var elementSettings = new ElementSettings(element, CSchemaFactory.GetSchema(CSchemaFactory.SchemaId_ElementSettings));
            var value = elementSettings.GetValue(dataKey);

            return string.IsNullOrEmpty(value) ? string.Empty : value;
        }

        /// <summary>
        /// Keeps only the registered servers that implement the duct fitting and accessory
        /// pressure-drop interface and turns each into a LossMethod holding its id and display
        /// name. If the service is not a multi-server service the list comes back empty.
        /// </summary>
        public static List<LossMethod> GetLossMethods(ExternalServiceId serviceId)
        {
            var lossMethods = new List<LossMethod>();
            var lossServers = ExternalServiceRegistry.GetService(serviceId) as MultiServerService;
            if (lossServers != null)
            {
                foreach (Guid id in lossServers.GetRegisteredServerIds())
                {
                    // GetServerById looks the service up again for each id and returns null for an
                    // unknown server, which the cast check below then skips.
                    IDuctFittingAndAccessoryPressureDropServer dropServer = GetServerById(id, serviceId) as IDuctFittingAndAccessoryPressureDropServer;
                    if (dropServer != null)
                    {
                        var method = new LossMethod { id = id, name = dropServer.GetName() };
                        lossMethods.Add(method);
                    }
                }
            }
            return lossMethods;
        }

        /// <summary>
        /// Returns rfaName unchanged when ValidateRfaFileName accepts it. Otherwise it tries
        /// numbered names in turn: "Duct" becomes "Duct_0001", then "Duct_0002", and "Duct_"
        /// becomes "Duct_0001" rather than "Duct__0001". It stops at the first name that no family
        /// uses, or at a name whose family already has a type with the same part class id, so that
        /// family can be reused.
        /// </summary>
        public static string RenameRfa(UIDocument uiDoc, string rfaName, uint partClassId)
        {
            var fileName = rfaName;
            if (!ValidateRfaFileName(uiDoc, rfaName, partClassId))
            {
                var loop = true;
                var counter = 1;
                while (loop)
                {
                    // In some cases when dash char is last, dash is replaced by another char(unknown why) after adding counter digits
                    fileName = rfaName.Substring(rfaName.Length - 1) == "_" ? $"{rfaName}{counter:0000}" : $"{rfaName}_{counter:0000}";
                    counter++;

                    // name is lowercase
                    var rfaNameLowerCase = fileName.ToLower();
                    // The name match ignores case, like ValidateRfaFileName, so "duct_0001" blocks
                    // "Duct_0001".
                    var families = from Family family in new FilteredElementCollector(uiDoc.Document).WherePasses(new ElementClassFilter(typeof(Family)))
                                   where family.Name.ToLower().Equals(rfaNameLowerCase)
                                   select family;

                    var familiesArray = families as Family[] ?? families.ToArray();
                    if (familiesArray.Any())
                    {
                        foreach (var family in familiesArray)
                        {
                            foreach (var elementId in family.GetFamilySymbolIds())
                            {
                                var parameters = new CElementParameters(uiDoc.Document.GetElement(elementId));
                                var classId = 0;
                                parameters.tryGetValue(CSchemaFactory.ParamId_PartClassID, ref classId);
                                // Unlike ValidateRfaFileName, which needs every type to match, one
                                // matching type is enough to stop here; a family with no matching
                                // type sends the loop on to the next counter.
                                if (classId == partClassId)
                                    loop = false;
                            }
                        }
                    }
                    else
                    {
                        loop = false;
                    }
                }
            }

            return fileName;
        }

        /// <summary>
        /// Builds the storage key by adding a fixed suffix to the customer-specific record name, so
        /// the key changes with the customer data.
        /// </summary>
        public static string GetElementDataKeyForAdditionalParams()
        {
            return CustomerSpecificData.XRecordVariableName + "_additionalProps";
        }

        /// <summary>
        /// Same scheme as the key above, with the room-settings suffix.
        /// </summary>
        public static string GetElementDataKeyForRoomSettings()
        {
            return CustomerSpecificData.XRecordVariableName + "_roomSettings";
        }
        
        /// <summary>
        /// Collects FamilyInstance elements for each category in turn and appends them to one list.
        /// An empty category list, any exception, or a collector result that is not a
        /// List&lt;Element&gt; makes the whole call return an empty list, dropping whatever earlier
        /// categories had added.
        /// </summary>
        public static List<Element> GetFamilyInstancesFromRevit(UIDocument uiDoc, List<BuiltInCategory> categories)
        {
            var elements = EmptyElementList;

            try
            {
                if (categories.Count == 0)
                    return EmptyElementList;

                foreach (var category in categories)
                {
                    var docElements = ElementIterGeneric.ElementsCollector<FamilyInstance>(uiDoc.Document).OfCategory(category).ToElements() as List<Element>;
                    if (docElements == null)
                        return EmptyElementList;

                    elements.AddRange(docElements);
                }
            }
            catch
            {
                return EmptyElementList;
            }

            return elements;
        }

        /// <summary>
        /// Compares exact runtime types, so subclasses of T fail. An empty list returns true.
        /// </summary>
        public static bool IsElementsTypeof<T>(List<Element> elements)
        {
            foreach (var element in elements)
                if (element.GetType() != typeof(T))
                    return false;
            return true;
        }

        /// <summary>
        /// Finds the level by matching its name to the string value of the view's plan-level
        /// parameter, returning the first level with that name, or InvalidElementId when none
        /// matches.
        /// </summary>
        public static ElementId ActiveViewLevel(UIDocument uiDoc)
        {
            var activeLevelParameter = uiDoc.Document.ActiveView.get_Parameter(BuiltInParameter.PLAN_VIEW_LEVEL);

            foreach (Element element in new FilteredElementCollector(uiDoc.Document).OfClass(typeof(Level)).ToElements())
            {
                var level = element as Level;
                if (level?.Name == activeLevelParameter.AsString())
                    return level?.Id;
            }
            return ElementId.InvalidElementId;
        }

        /// <summary>
        /// Chains the curves end to start, beginning with the first one. For a rectangle given as A
        /// (0,0)-(1,0), C (1,1)-(0,1), B (1,0)-(1,1), D (0,1)-(0,0), the result is A, B, C, D. The
        /// input must not be empty, and each end point needs a curve whose start lies within
        /// tolerance of it.
        /// </summary>
        public static List<Curve> SortCurves(List<Curve> rectangleLines, double tolerance = 0.001)
        {
            var orderedLines = new List<Curve>(rectangleLines.Count) { rectangleLines.First() };
            for (var i = 1; i < rectangleLines.Count; i++)
            {
                // look for a line starting where the last one ended
                var endPoint = orderedLines[i - 1].GetEndPoint(1);
                // Find returns the first match in the original list, so when two curves start at
                // the same point, the one listed earlier is chosen.
                orderedLines.Add(rectangleLines.Find(line => line.GetEndPoint(0).DistanceTo(endPoint) < tolerance));
            }

            return orderedLines;
        }

        /// <summary>
        /// Returns the curves taken from the elements and fills the out lists with matching start
        /// and end points, index by index. If reading a point throws, an empty curve list is
        /// returned, but points added before the failure stay in the out lists.
        /// </summary>
        public static List<Curve> GetStartAndEndPointsFromLineElements(List<Element> elements, 
                                                                       out List<XYZ> startPoints, out List<XYZ> endPoints)
        {
            startPoints = new List<XYZ>();
            endPoints = new List<XYZ>();

            var lines = GetLinesFromElements(elements);

            try
            {
                foreach (var line in lines)
                {
                    startPoints.Add(line.GetEndPoint(0));
                    endPoints.Add(line.GetEndPoint(1));
                }
            }
            catch
            {
                return EmptyLineList;
            }

            return lines;
        }

        /// <summary>
        /// Revit stores lengths in feet internally, so each coordinate is multiplied out to
        /// millimetres: X = 1.0 becomes 304.8.
        /// </summary>
        public static XYZ PointToMillimeters(XYZ point)
        {
            return new XYZ(point.X.ConvertFromInternalUnits(UnitTypeId.Millimeters),
                           point.Y.ConvertFromInternalUnits(UnitTypeId.Millimeters),
                           point.Z.ConvertFromInternalUnits(UnitTypeId.Millimeters));
        }

        /// <summary>
        /// Checks every ordered pair, including a line with itself and each pair twice. It returns
        /// true only when Intersect reports Overlap and the first intersection point lies more than
        /// 0.0001 from all four end points of the two lines, so lines that only meet at an end do
        /// not count.
        /// </summary>
        public static bool LinesOverlapping(List<Curve> lines)
        {
            foreach (var line1 in lines)
            {
                foreach (var line2 in lines)
                {
                    var setComparisonResult = line1.Intersect(line2, out var intersectionResultArray);

                    if (intersectionResultArray != null)
                    {
                        // Only the first intersection point is tested; other points in the result
                        // array are ignored.
                        var intersectionPoint = intersectionResultArray[0].XYZPoint;

                        var endPoints = new List<XYZ>()
                        {
                            line1.GetEndPoint(0), line1.GetEndPoint(1), 
                            line2.GetEndPoint(0), line2.GetEndPoint(1)
                        };

                        if (setComparisonResult == SetComparisonResult.Overlap)
                        {
                            var atEndPoint = false;
                            foreach (var endPoint in endPoints)
                            {
                                if (endPoint.DistanceTo(intersectionPoint) < 0.0001)
                                {
                                    atEndPoint = true;
                                    break;
                                }
                            }

                            if (!atEndPoint)
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Keeps family instances in any of the given categories whose geometry intersects the
        /// solid. Any exception from building or running the filter is swallowed and gives an empty
        /// list.
        /// </summary>
        public static List<Element> GetElementsInsideSolid(UIDocument uiDoc, Solid solid, List<BuiltInCategory> categories)
        {
            var ret = new List<Element>();

            try
            {
                var fec = new FilteredElementCollector(uiDoc.Document);
                fec.OfClass(typeof(FamilyInstance));
                var filter = new LogicalAndFilter(new LogicalOrFilter(categories.Select(category => new ElementCategoryFilter(category)).Cast<ElementFilter>().ToList()), 
                                                  new ElementIntersectsSolidFilter(solid));
                fec.WherePasses(filter);
                return fec.ToElements().ToList();
            }
            catch
            {
            }

            return ret;
        }

        /// <summary>
        /// True only when exactly one element is selected and its runtime type is exactly T. In
        /// every other case, including an exception, it returns false with an empty out list.
        /// </summary>
        public static bool SingleElementSelected<T>(UIDocument uiDoc, out List<Element> elements)
        {
            elements = new List<Element>();

            try
            {
                var ids = uiDoc.Selection.GetElementIds().ToList();
                if (ids.Count != 1)
                    return false;

                var element = uiDoc.Document.GetElement(ids.First());
                if (element.GetType() == typeof(T))
                {
                    elements.Add(element);
                    return true;
                }

                return false;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Builds on SingleElementSelected&lt;FamilyInstance&gt; and then compares the element's
        /// category id with the integer value of each allowed BuiltInCategory.
        /// </summary>
        public static bool SingleFamilyInstanceSelected(UIDocument uiDoc, List<BuiltInCategory> categoryList, 
                                                        out List<Element> elements)
        {
            elements = new List<Element>();
            if (!SingleElementSelected<FamilyInstance>(uiDoc, out elements))
                return false;

            var categoryId = elements.First().Category.Id.IntegerValue;
            if (categoryList.Any(category => (int) category == categoryId))
                return true;

            // Emptied so that a false result never leaves an element in the out list.
            elements.Clear();
            return false;
        }

        /// <summary>
        /// Maps Revit's UI language to a two-letter code: both English variants give "en", both
        /// Chinese variants give "zh", and Brazilian Portuguese gives "pt". Any language not listed
        /// falls back to "en".
        /// </summary>
        public static string GetRevitLanguageCode(Autodesk.Revit.ApplicationServices.Application revitApp)
        {
            switch (revitApp.Language)
            {
                case Autodesk.Revit.ApplicationServices.LanguageType.English_USA:
                case Autodesk.Revit.ApplicationServices.LanguageType.English_GB: return "en";

                case Autodesk.Revit.ApplicationServices.LanguageType.German: return "de";
                case Autodesk.Revit.ApplicationServices.LanguageType.Spanish: return "es";
                case Autodesk.Revit.ApplicationServices.LanguageType.French: return "fr";
                case Autodesk.Revit.ApplicationServices.LanguageType.Italian: return "it";
                case Autodesk.Revit.ApplicationServices.LanguageType.Dutch: return "nl";

                case Autodesk.Revit.ApplicationServices.LanguageType.Chinese_Simplified:
                case Autodesk.Revit.ApplicationServices.LanguageType.Chinese_Traditional: return "zh";

                case Autodesk.Revit.ApplicationServices.LanguageType.Japanese: return "ja";
                case Autodesk.Revit.ApplicationServices.LanguageType.Korean: return "ko";
                case Autodesk.Revit.ApplicationServices.LanguageType.Russian: return "ru";
                case Autodesk.Revit.ApplicationServices.LanguageType.Czech: return "cs";
                case Autodesk.Revit.ApplicationServices.LanguageType.Polish: return "pl";
                case Autodesk.Revit.ApplicationServices.LanguageType.Hungarian: return "hu";
                case Autodesk.Revit.ApplicationServices.LanguageType.Brazilian_Portuguese: return "pt";

                default: return "en";
            }
        }

        /// <summary>
        /// Reads the display unit the document uses for this unit type and returns the matching
        /// unit id. A display unit not listed falls back to litres per second.
        /// </summary>
        public static ForgeTypeId GetRevitFlowUnitType(UIDocument doc, UnitType unitType) {
            DisplayUnitType displayUnit = doc.Document.GetUnits().GetFormatOptions(unitType).DisplayUnits;
            switch (displayUnit)
            {
                case DisplayUnitType.DUT_LITERS_PER_SECOND:
                    return UnitTypeId.LitersPerSecond;
                case DisplayUnitType.DUT_LITERS_PER_MINUTE:
                    return UnitTypeId.LitersPerMinute;
                case DisplayUnitType.DUT_CUBIC_METERS_PER_SECOND:
                    return UnitTypeId.CubicMetersPerSecond;
                case DisplayUnitType.DUT_CUBIC_METERS_PER_HOUR:
                    return UnitTypeId.CubicMetersPerHour;
                case DisplayUnitType.DUT_CUBIC_FEET_PER_MINUTE:
                    return UnitTypeId.CubicFeetPerMinute;
                case DisplayUnitType.DUT_GALLONS_US_PER_MINUTE:
                    return UnitTypeId.UsGallonsPerMinute;
                case DisplayUnitType.DUT_GALLONS_US_PER_HOUR:
                    return UnitTypeId.UsGallonsPerHour;
                default:
                    return UnitTypeId.LitersPerSecond;
            }
        }

        /// <summary>
        /// Gives a short symbol, such as "l/s", and Revit's own label for the document's flow
        /// display unit. The label is looked up only for a recognised unit, so an unknown unit or a
        /// thrown exception leaves both outputs empty.
        /// </summary>
        public static void GetFlowUnitAndLabel(UIDocument doc, UnitType unitType, out string unit, out string label)
        {
            unit = string.Empty;
            label = string.Empty;

            try
            {
                FormatOptions formatOptions = doc.Document.GetUnits().GetFormatOptions(unitType);
                DisplayUnitType displayUnit = formatOptions.DisplayUnits;
                switch (displayUnit)
                {
                    case DisplayUnitType.DUT_LITERS_PER_SECOND:
                        unit = "l/s";
                        break;
                    case DisplayUnitType.DUT_LITERS_PER_MINUTE:
                        unit = "l/min";
                        break;
                    case DisplayUnitType.DUT_CUBIC_METERS_PER_SECOND:
                        unit = "m3/s";
                        break;
                    case DisplayUnitType.DUT_CUBIC_METERS_PER_HOUR:
                        unit = "m3/h";
                        break;
                    case DisplayUnitType.DUT_CUBIC_FEET_PER_MINUTE:
                        unit = "ft3/min";
                        break;
                    case DisplayUnitType.DUT_GALLONS_US_PER_MINUTE:
                        unit = "gal/min";
                        break;
                    case DisplayUnitType.DUT_GALLONS_US_PER_HOUR:
                        unit = "gal/h";
                        break;
                }

                if (!String.IsNullOrEmpty(unit))
                {
                    label = LabelUtils.GetLabelFor(formatOptions.DisplayUnits);
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Same pattern as the flow mapping, for pressure display units, with pascals as the
        /// fallback. The water and mercury units map to ids tied to a reference temperature.
        /// </summary>
        public static ForgeTypeId GetRevitPressureUnitType(Document document, UnitType unitType) {
            DisplayUnitType displayUnit = document.GetUnits().GetFormatOptions(unitType).DisplayUnits;
            switch (displayUnit)
            {
                case DisplayUnitType.DUT_ATMOSPHERES:
                    return UnitTypeId.Atmospheres;
                case DisplayUnitType.DUT_BARS:
                    return UnitTypeId.Bars;
                case DisplayUnitType.DUT_FEET_OF_WATER:
                    return UnitTypeId.FeetOfWater39_2DegreesFahrenheit;
                case DisplayUnitType.DUT_INCHES_OF_MERCURY:
                    return UnitTypeId.InchesOfMercury32DegreesFahrenheit;
                case DisplayUnitType.DUT_INCHES_OF_WATER:
                    return UnitTypeId.InchesOfWater60DegreesFahrenheit;
                case DisplayUnitType.DUT_KILOPASCALS:
                    return UnitTypeId.Kilopascals;
                case DisplayUnitType.DUT_MEGAPASCALS:
                    return UnitTypeId.Megapascals;
                case DisplayUnitType.DUT_MILLIMETERS_OF_MERCURY:
                    return UnitTypeId.MillimetersOfMercury;
                case DisplayUnitType.DUT_PASCALS:
                    return UnitTypeId.Pascals;
                case DisplayUnitType.DUT_POUNDS_FORCE_PER_SQUARE_INCH:
                    return UnitTypeId.PoundsForcePerSquareInch;
                default:
                    return UnitTypeId.Pascals;
            }
        }

        /// <summary>
        /// Pressure version of GetFlowUnitAndLabel: feet of water gives the symbol "Feet", and an
        /// unlisted unit or an exception leaves both outputs empty.
        /// </summary>
        public static void GetPressureUnitAndLabel(UIDocument doc, UnitType unitType, out string unit, out string label)
        {
            unit = String.Empty;
            label = String.Empty;

            try
            {
                FormatOptions formatOptions = doc.Document.GetUnits().GetFormatOptions(unitType);
                DisplayUnitType displayUnit = formatOptions.DisplayUnits;
                switch (displayUnit)
                {
                    case DisplayUnitType.DUT_ATMOSPHERES:
                        unit = "atm";
                        break;
                    case DisplayUnitType.DUT_BARS:
                        unit = "bar";
                        break;
                    case DisplayUnitType.DUT_FEET_OF_WATER:
                        unit = "Feet";
                        break;
                    case DisplayUnitType.DUT_INCHES_OF_MERCURY:
                        unit = "inHg";
                        break;
                    case DisplayUnitType.DUT_INCHES_OF_WATER:
                        unit = "inH2O";
                        break;
                    case DisplayUnitType.DUT_KILOPASCALS:
                        unit = "kPa";
                        break;
                    case DisplayUnitType.DUT_MEGAPASCALS:
                        unit = "MPa";
                        break;
                    case DisplayUnitType.DUT_MILLIMETERS_OF_MERCURY:
                        unit = "mmHg";
                        break;
                    case DisplayUnitType.DUT_PASCALS:
                        unit = "Pa";
                        break;
                    case DisplayUnitType.DUT_POUNDS_FORCE_PER_SQUARE_INCH:
                        unit = "psi";
                        break;
                }

                if (!String.IsNullOrEmpty(unit))
                {
                    label = LabelUtils.GetLabelFor(formatOptions.DisplayUnits);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Maps the four temperature display units, falling back to Celsius.
        /// </summary>
        public static ForgeTypeId GetRevitTemperatureUnitType(Document document, UnitType unitType)
        {
            DisplayUnitType displayUnit = document.GetUnits().GetFormatOptions(unitType).DisplayUnits;
            switch (displayUnit)
            {
                case DisplayUnitType.DUT_CELSIUS:
                    return UnitTypeId.Celsius;
                case DisplayUnitType.DUT_FAHRENHEIT:
                    return UnitTypeId.Fahrenheit;
                case DisplayUnitType.DUT_KELVIN:
                    return UnitTypeId.Kelvin;
                case DisplayUnitType.DUT_RANKINE:
                    return UnitTypeId.Rankine;
                default:
                    return UnitTypeId.Celsius;
            }
        }

        /// <summary>
        /// Gives single-letter symbols C, F, K or R. As with the other unit helpers, the label is
        /// filled only when the unit is recognised.
        /// </summary>
        public static void GetTemperatureUnitAndLabel(UIDocument doc, UnitType unitType, out string unit, out string label)
        {
            unit = String.Empty;
            label = String.Empty;

            try
            {
                FormatOptions formatOptions = doc.Document.GetUnits().GetFormatOptions(unitType);
                DisplayUnitType displayUnit = formatOptions.DisplayUnits;
                switch (displayUnit)
                {
                    case DisplayUnitType.DUT_CELSIUS:
                        unit = "C";
                        break;
                    case DisplayUnitType.DUT_FAHRENHEIT:
                        unit = "F";
                        break;
                    case DisplayUnitType.DUT_KELVIN:
                        unit = "K";
                        break;
                    case DisplayUnitType.DUT_RANKINE:
                        unit = "R";
                        break;
                }

                if (!String.IsNullOrEmpty(unit))
                {
                    label = LabelUtils.GetLabelFor(formatOptions.DisplayUnits);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Covers three density display units, falling back to kilograms per cubic metre.
        /// </summary>
        public static ForgeTypeId GetRevitDensityUnitType(Document document, UnitType unitType)
        {
            DisplayUnitType displayUnit = document.GetUnits().GetFormatOptions(unitType).DisplayUnits;
            switch (displayUnit)
            {
                case DisplayUnitType.DUT_KILOGRAMS_PER_CUBIC_METER:
                    return UnitTypeId.KilogramsPerCubicMeter;
                case DisplayUnitType.DUT_POUNDS_MASS_PER_CUBIC_FOOT:
                    return UnitTypeId.PoundsMassPerCubicFoot;
                case DisplayUnitType.DUT_POUNDS_MASS_PER_CUBIC_INCH:
                    return UnitTypeId.PoundsMassPerCubicInch;
                default:
                    return UnitTypeId.KilogramsPerCubicMeter;
            }
        }

        /// <summary>
        /// Maps the plugin's component class names to the Revit category their families use. An
        /// unknown name gives BuiltInCategory.INVALID, which callers must check.
        /// </summary>
        public static BuiltInCategory GetBuiltInCategory(string className)
        {
            switch (className)
            {
                case "dSupplyType":
                case "dExtractType":
                case "dExhaustType":
                case "dOutdoorType":
                    return BuiltInCategory.OST_DuctTerminal;
                case "dFlowDamperType":
                case "dFireDamperType":
                case "dSilencerType":
                    return BuiltInCategory.OST_DuctAccessory;
                case "CoolingBeamType":
                case "hPumpType":
                    return BuiltInCategory.OST_MechanicalEquipment;
                default:
                    return BuiltInCategory.INVALID;
            }
        }

        /// <summary>
        /// Returns Family elements whose name matches case-insensitively. The query is lazy, so it
        /// runs again on each enumeration.
        /// </summary>
        public static IEnumerable<Family> GetFamiliesWithName(Document document, string familyName)
        {
            return from Family family in new FilteredElementCollector(document).WherePasses(new ElementClassFilter(typeof(Family)))
                   where family.Name.ToLower().Equals(familyName.ToLower())
                   select family;
        }

        /// <summary>
        /// Single throws unless exactly one mechanical system has this unique id, so a missing or
        /// duplicate id surfaces as an exception. The id comparison is exact and case-sensitive.
        /// </summary>
        public static MechanicalSystem GetMechanicalSystemWithUniqueId(Document document, string systemId)
        {
            return (from MechanicalSystem system in new FilteredElementCollector(document).WherePasses(new ElementClassFilter(typeof(MechanicalSystem))).ToElements()
                    where system.UniqueId.Equals(systemId)
                    select system).Single();
        }

        /// <summary>
        /// Same lookup over all MEP systems, with the same exactly-one rule.
        /// </summary>
        public static MEPSystem GetMepSystemWithUniqueId(Document document, string systemId)
        {
            return (from MEPSystem system in new FilteredElementCollector(document).WherePasses(new ElementClassFilter(typeof(MEPSystem))).ToElements()
                    where system.UniqueId.Equals(systemId)
                    select system).Single();
        }

        /// <summary>
        /// Matches by ElementId instead of unique id; Single again throws unless exactly one system
        /// matches.
        /// </summary>
        public static MEPSystem GetMepSystemWithId(Document document, ElementId systemId)
        {
            return (from MEPSystem system in new FilteredElementCollector(document).WherePasses(new ElementClassFilter(typeof(MEPSystem))).ToElements()
                    where system.Id == systemId
                    select system).Single();
        }

        /// <summary>
        /// The four piping wrappers fix the unit type to its piping variant and delegate to the
        /// general mappings.
        /// </summary>
        public static ForgeTypeId GetRevitPipingPressureUnit(Document document)
        {
            return GetRevitPressureUnitType(document, UnitType.UT_Piping_Pressure);
        }

        public static ForgeTypeId GetRevitPipingFlowUnit(Document document)
        {
            // GetRevitFlowUnitType takes a UIDocument, so the document is wrapped here only to
            // reach its units.
            return GetRevitFlowUnitType(new UIDocument(document), UnitType.UT_Piping_Flow);

        }

        public static ForgeTypeId GetRevitPipingTemperatureUnit(Document document)
        {
            return GetRevitTemperatureUnitType(document, UnitType.UT_Piping_Temperature);
        }

        public static ForgeTypeId GetRevitPipingDensityUnit(Document document)
        {
            return GetRevitDensityUnitType(document, UnitType.UT_Piping_Density);
        }

        #region Private methods

        /// <summary>
        /// Accepts the name when no family has it (ignoring case) or when every type of every such
        /// family carries the given part class id. The first type with a different id rejects it.
        /// </summary>
        private static bool ValidateRfaFileName(UIDocument uiDoc, string rfaName, uint partClassId)
        {
            var families = from Family family in new FilteredElementCollector(uiDoc.Document).WherePasses(new ElementClassFilter(typeof(Family)))
                           where family.Name.ToLower().Equals(rfaName.ToLower())
                           select family;

            var familiesArray = families as Family[] ?? families.ToArray();
            if (familiesArray.Any())
            {
                foreach (var family in familiesArray)
                {
                    foreach (var elementId in family.GetFamilySymbolIds())
                    {
                        var parameters = new CElementParameters(uiDoc.Document.GetElement(elementId));
                        var classId = 0;
                        // classId starts at 0 before the lookup and is compared after it.
                        parameters.tryGetValue(CSchemaFactory.ParamId_PartClassID, ref classId);
                        if (classId != partClassId)
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns null when the service is not a multi-server service or has no server with this
        /// id.
        /// </summary>
        private static IExternalServer GetServerById(Guid serverGuid, ExternalServiceId serviceId)
        {
            var externalService = ExternalServiceRegistry.GetService(serviceId) as MultiServerService;
            if (externalService != null)
            {
                var server = externalService.GetServer(serverGuid);
                if (server != null)
                    return server;
            }
            return null;
        }

        #endregion
    }
}
