/*
 * Connector and location queries on family instances that return false or null instead of
 * throwing.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Mechanical;

namespace BelviLix.Plugins.Revit
{
	public static class RevitFamilyInstanceExtensions
	{
		public static bool ContainsConnector( this FamilyInstance instance, Domain domain, PipeSystemType systemType, FlowDirectionType flowDirection )
		{
			try
			{
				// True when at least one connector matches domain, system type and direction
				// together; any exception while reading connectors also gives false.
				return instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Where( connector =>
					connector.Domain == domain && connector.PipeSystemType == systemType &&
					connector.Direction == flowDirection ).ToList().Any();
			}
			catch
			{
				return false;
			}
		}

		public static LocationPoint GetLocationPoint( this FamilyInstance instance )
		{
			try
			{
				var instanceLocation = instance.Location;
				if( instanceLocation != null )
				{
					// The as cast yields null for any location that is not a point, such as a
					// LocationCurve.
					return instanceLocation as LocationPoint;
				}
			}
			catch
			{
				// ignored
			}

			return null;
		}
	}
}
