/*
 * Converts between Revit geometry and WPF 3D points, between Revit internal lengths and
 * millimetres, and between Revit mechanical spaces and the plugin's Space model. ToPluginSpace
 * uses ConvertFeetToMillimeters and ToPoint3D to turn each boundary segment into a
 * millimetre-based SpaceCurve. ToMechanicalSpace finds the live Revit element again by its unique
 * id. Most methods catch every exception and return a default (origin point, empty Space or null),
 * so callers must treat those defaults as failure.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Models.Spaces;
using Welvidor.RevitAPI.Unit;
using Welvidor.RevitAPI.Unit.ForgeEmulate;
using Space = BelviLix.Plugins.Models.Spaces.Space;
using UnitTypeId = Welvidor.RevitAPI.Unit.ForgeEmulate.UnitTypeId;
using UnitUtils = Welvidor.RevitAPI.Unit.ForgeEmulate.UnitUtils;

namespace BelviLix.Plugins.Revit
{
    public static class Extensions
    {
        /// <summary>
        /// A null point throws inside the try and comes back as the default Point3D at the origin,
        /// which cannot be told apart from a real origin.
        /// </summary>
        public static System.Windows.Media.Media3D.Point3D ToPoint3D(this XYZ point)
        {
            try
            {
				return new System.Windows.Media.Media3D.Point3D{ X = point.X, Y = point.Y, Z = point.Z };
            }
            catch
            {
                return new System.Windows.Media.Media3D.Point3D();
            }
        }

        public static XYZ ToXYZ(this System.Windows.Media.Media3D.Point3D point)
        {
	        try
	        {
		        return new XYZ(point.X, point.Y, point.Z);
	        }
	        catch
	        {
		        return new XYZ();
	        }
        }

        public static XYZ ToXYZ(this System.Windows.Media.Media3D.Vector3D vector)
        {
	        try
	        {
				return new XYZ(vector.X, vector.Y, vector.Z);
	        }
	        catch
	        {
		        return new XYZ();
	        }
		}

        public static Space ToPluginSpace(this Autodesk.Revit.DB.Mechanical.Space mechanicalSpace)
        {
            try
            {
                // Height is converted to millimetres, but the airflows and loads are copied as
                // Revit reports them, without conversion.
                var space = new Space
                {
                    Id = mechanicalSpace.UniqueId,
                    Name = mechanicalSpace.Name,
                    SupplyAirFlow = mechanicalSpace.DesignSupplyAirflow,
                    ExtractAirflow = mechanicalSpace.DesignExhaustAirflow,
                    CoolingDemand = mechanicalSpace.DesignCoolingLoad,
                    HeatingDemand = mechanicalSpace.DesignHeatingLoad,
                    Height = UnitUtils.ConvertFromInternalUnits(mechanicalSpace.UnboundedHeight,
                        UnitTypeId.Millimeters),
                    Curves = new System.Collections.Generic.List<SpaceCurve>(),
                    Level = mechanicalSpace.Level
                };
                var spatialElementBoundaryOptions = new SpatialElementBoundaryOptions();
                // Segments arrive as one list per boundary loop; the nested loops flatten all
                // loops into one Curves list, so which loop a curve belonged to is not kept.
                var segments = mechanicalSpace.GetBoundarySegments(spatialElementBoundaryOptions);
                foreach (var boundaryList in segments)
                {
                    foreach (var boundarySegment in boundaryList)
                    {
                        var boundaryCurve = boundarySegment.GetCurve();
                        var startPointMillimeters = ConvertFeetToMillimeters(boundaryCurve.GetEndPoint(0));
                        var endPointMillimeters = ConvertFeetToMillimeters(boundaryCurve.GetEndPoint(1));
                        // Every segment is stored as a "Line" between its two millimetre end
                        // points whatever the Revit curve type, so an arc keeps only its ends.
                        var curve = new SpaceCurve
                        {
                            StartPoint = startPointMillimeters.ToPoint3D(),
                            EndPoint = endPointMillimeters.ToPoint3D(),
                            Type = "Line",
                        };
                        space.Curves.Add(curve);
                    }
                }

                return space;
            }
            catch
            {
                // Any failure, even partway through the loops, discards the partly built space and
                // returns an empty one.
                return new Space();
            }
        }

        public static Autodesk.Revit.DB.Mechanical.Space ToMechanicalSpace(this Space pluginSpace, UIDocument uiDocument)
        {
            try
            {
                // Single throws when zero or several elements share the id, and the catch turns
                // that into null; a match that is not a mechanical Space also ends as null.
                var mechanicalSpace = new FilteredElementCollector(uiDocument.Document)
                    .OfClass(typeof(SpatialElement))
                    .Single(s => s.UniqueId == pluginSpace.Id) as Autodesk.Revit.DB.Mechanical.Space;
                if (mechanicalSpace != null)
                {
                    return mechanicalSpace;
                }
            }
            catch (Exception)
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Converts each coordinate from internal feet to millimetres, e.g. (1, 2, 0) becomes
        /// (304.8, 609.6, 0); the result is still an XYZ but in millimetres, so it must go through
        /// ConvertMillimetersToFeet before Revit uses it as geometry.
        /// </summary>
        public static XYZ ConvertFeetToMillimeters(XYZ point)
        {
            var millimetersX =
                UnitUtils.ConvertFromInternalUnits(point.X, UnitTypeId.Millimeters);
            
            var millimetersY =
                UnitUtils.ConvertFromInternalUnits(point.Y, UnitTypeId.Millimeters);
            
            var millimetersZ =
                UnitUtils.ConvertFromInternalUnits(point.Z, UnitTypeId.Millimeters);
            
            return new XYZ(millimetersX, millimetersY, millimetersZ);

        }
        
        public static XYZ ConvertMillimetersToFeet(XYZ point)
        {
            var feetX =
                UnitUtils.ConvertToInternalUnits(point.X, UnitTypeId.Millimeters);
            
            var feetY =
                UnitUtils.ConvertToInternalUnits(point.Y, UnitTypeId.Millimeters);
            
            var feetZ =
                UnitUtils.ConvertToInternalUnits(point.Z, UnitTypeId.Millimeters);
            
            return new XYZ(feetX, feetY, feetZ);

        }
    }
}
