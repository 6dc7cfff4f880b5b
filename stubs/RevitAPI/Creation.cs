// Stands in for Autodesk Revit's API (Revit 2020): the creation factories of a document
// (Document.Create and, in a family document, Document.FamilyCreate).
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public abstract class ItemFactoryBase : APIObject
    {
        internal ItemFactoryBase(DB.Document document)
        {
            Owner = document;
        }

        internal DB.Document Owner { get; }

        /// <summary>
        /// The structuralType argument is ignored in this stub; in Revit it decides whether the new
        /// instance is a beam, column, brace, footing or non-structural.
        /// </summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType)
        {
            // Without a level the instance goes on the level of the active view, else the lowest one.
            var level = Owner.ActiveView?.GenLevel ?? new FilteredElementCollector(Owner).OfClass(typeof(Level)).Cast<Level>().OrderBy(l => l.Elevation).FirstOrDefault();
            return Place(location, symbol, level);
        }

        /// <summary>
        /// Here too structuralType is ignored, unlike Revit, which applies it to the new instance.
        /// </summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            if (level == null || level.Document != Owner)
            {
                throw new Exceptions.ArgumentException("The level is not a level of this document.", "level");
            }
            return Place(location, symbol, level);
        }

        private FamilyInstance Place(XYZ location, FamilySymbol symbol, Level level)
        {
            Owner.CheckModifiable();
            if (symbol == null || symbol.Document != Owner || !symbol.IsValidObject)
            {
                throw new Exceptions.ArgumentException("The symbol is not a family symbol of this document.", "symbol");
            }
            if (!symbol.IsActive)
            {
                throw new Exceptions.ArgumentException("The symbol is not active.", "symbol");
            }
            return Owner.AddElement(new FamilyInstance(Owner, symbol, location, level?.Id ?? ElementId.InvalidElementId));
        }
    }

    public class Document : ItemFactoryBase
    {
        internal Document(DB.Document document) : base(document)
        {
        }

        public Space NewSpace(Level level, UV point)
        {
            Owner.CheckModifiable();
            if (Owner.IsFamilyDocument || level == null || level.Document != Owner)
            {
                throw new Exceptions.ArgumentException("A space needs a level of a project document.", "level");
            }
            var number = new FilteredElementCollector(Owner).OfClass(typeof(Space)).GetElementCount() + 1;
            return Owner.AddElement(new Space(Owner, level, new XYZ(point.U, point.V, level.Elevation), number.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }
    }

    public class FamilyItemFactory : ItemFactoryBase
    {
        internal FamilyItemFactory(DB.Document document) : base(document)
        {
        }

        public Extrusion NewExtrusion(bool isSolid, CurveArrArray profile, SketchPlane sketchPlane, double end)
        {
            Owner.CheckModifiable();
            if (sketchPlane == null || sketchPlane.Document != Owner)
            {
                throw new Exceptions.ArgumentException("The sketch plane is not in this document.", "sketchPlane");
            }
            var loops = profile?.Items.Select(a => a.Items.ToList()).Where(l => l.Count > 0).ToList();
            if (loops == null || loops.Count == 0 || loops.Any(l => !Extrusion.IsClosedLoop(l)) || System.Math.Abs(end) < 1.0e-9)
            {
                throw new Exceptions.ArgumentException("The input curve loops cannot compose a valid extrusion.", "profile");
            }
            return Owner.AddElement(new Extrusion(Owner, isSolid, loops, sketchPlane.GetPlane(), end));
        }
    }
}
