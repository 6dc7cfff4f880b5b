/*
 * Creates a Revit assembly from a set of elements, names it, and picks an assembly name not yet
 * used in the document. Create uses two transactions in sequence, so if renaming fails the
 * assembly already created stays, under the name Revit gave it.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;

namespace BelviLix.Plugins.Revit
{
	public static class RevitAssembly
	{
		public static void Create( UIDocument revitUiDoc, System.Collections.Generic.List<ElementId> elementIds,
			ElementId namingCategoryId, string name )
		{


			var assemblyInstance = default( AssemblyInstance );

			using( var transaction = new Transaction( revitUiDoc.Document ) )
			{
				try
				{
					transaction.Start( "Create Revit assembly" );
					assemblyInstance = AssemblyInstance.Create( revitUiDoc.Document, elementIds, namingCategoryId );
					transaction.Commit();
				}
				catch( Exception )
				{
					transaction.RollBack();
					throw new Exception( "Revit assembly creation failed." );
				}
			}

			// A null result leaves nothing to rename, so the method returns quietly.
			if( assemblyInstance == null )
			{
				return;
			}

			using( var transaction = new Transaction( revitUiDoc.Document ) )
			{
				try
				{
					transaction.Start( "Rename Revit assembly" );
					assemblyInstance.AssemblyTypeName = name;
					transaction.Commit();
				}
				catch
				{
					transaction.RollBack();
					throw new Exception( "Revit assembly rename failed." );
				}
			}
		}

		public static string GetUniqueName( UIDocument revitUiDoc, string name )
		{
			if( string.IsNullOrEmpty( name ) )
			{
				return Guid.NewGuid().ToString();
			}

			var assemblies = new FilteredElementCollector( revitUiDoc.Document ).OfCategory( BuiltInCategory.OST_Assemblies ).ToElements();

			foreach( var element in assemblies )
			{
				if( !( element is AssemblyInstance assembly ) || ( assembly.Name != name ) )
				{
					continue;
				}

				// On the first clash, suffixes from 2 upward are tried and the lowest unused one
				// is taken: with "Rack" and "Rack_2" present the result is "Rack_3"; if 2 to 9998
				// are all used, the name with suffix _9999 is returned without a further check.
				var i = 2;
				while( i < 9999 )
				{
					var count = assemblies.Where( e => e is AssemblyInstance ).Cast<AssemblyInstance>()
						.Count( el => el.Name == $"{name}_{i}" );
					if( count == 0 )
					{
						break;
					}

					i++;
				}

				return $"{name}_{i}";
			}

			return name;
		}
	}
}
