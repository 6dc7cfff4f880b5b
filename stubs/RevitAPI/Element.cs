// Stands in for Autodesk Revit's API (Revit 2020): ElementId, Category, Element and its parameters.
// An element lives in the in-memory store of its Document; every change goes through the document,
// which requires an open transaction and records how to undo the change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementId : IComparable<ElementId>, IEquatable<ElementId>
    {
        public ElementId(int id)
        {
            IntegerValue = id;
        }

        public ElementId(BuiltInCategory id) : this((int)id)
        {
        }

        public ElementId(BuiltInParameter id) : this((int)id)
        {
        }

        public static ElementId InvalidElementId => new ElementId(-1);

        public int IntegerValue { get; }

        public int Compare(ElementId id) => IntegerValue.CompareTo(id.IntegerValue);

        public int CompareTo(ElementId other) => Compare(other);

        public bool Equals(ElementId other) => !(other is null) && other.IntegerValue == IntegerValue;

        public override bool Equals(object obj) => Equals(obj as ElementId);

        public override int GetHashCode() => IntegerValue;

        public override string ToString() => IntegerValue.ToString(System.Globalization.CultureInfo.InvariantCulture);

        public static bool operator ==(ElementId left, ElementId right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(ElementId left, ElementId right) => !(left == right);
    }

    public class Category : APIObject
    {
        private static readonly Dictionary<BuiltInCategory, string> Names = new Dictionary<BuiltInCategory, string>
        {
            { BuiltInCategory.OST_Lines, "Lines" },
            { BuiltInCategory.OST_GenericModel, "Generic Models" },
            { BuiltInCategory.OST_Levels, "Levels" },
            { BuiltInCategory.OST_Assemblies, "Assemblies" },
            { BuiltInCategory.OST_Views, "Views" },
            { BuiltInCategory.OST_ConnectorElem, "Connectors" },
            { BuiltInCategory.OST_MechanicalEquipment, "Mechanical Equipment" },
            { BuiltInCategory.OST_MEPSpaces, "Spaces" },
            { BuiltInCategory.OST_DuctCurves, "Ducts" },
            { BuiltInCategory.OST_DuctFitting, "Duct Fittings" },
            { BuiltInCategory.OST_DuctTerminal, "Air Terminals" },
            { BuiltInCategory.OST_DuctSystem, "Duct Systems" },
            { BuiltInCategory.OST_DuctAccessory, "Duct Accessories" },
            { BuiltInCategory.OST_FlexDuctCurves, "Flex Ducts" },
        };

        private Category(BuiltInCategory category)
        {
            Id = new ElementId(category);
            Name = Names[category];
        }

        public ElementId Id { get; }
        public string Name { get; }

        public static Category GetCategory(Document document, BuiltInCategory categoryId)
        {
            return document.GetCategory(categoryId);
        }

        internal static Category Create(BuiltInCategory category)
        {
            // A category outside the table gives null in this stub, whereas Revit returns a
            // Category for a built-in category that the document has, such as walls.
            return Names.ContainsKey(category) ? new Category(category) : null;
        }
    }

    public class Element : IDisposable
    {
        private readonly Document document;
        private string name;
        internal readonly List<Parameter> parameters = new List<Parameter>();

        internal Element(Document document)
        {
            this.document = document;
        }

        public ElementId Id { get; internal set; }
        public string UniqueId { get; internal set; }
        public Document Document => document;
        public Category Category { get; internal set; }
        public bool IsValidObject { get; internal set; }

        public virtual string Name
        {
            get => name;
            set
            {
                var old = name;
                document.Change(() => name = value, () => name = old);
            }
        }

        public virtual Location Location => null;

        public virtual ElementId LevelId => ElementId.InvalidElementId;

        public ParameterSet Parameters => new ParameterSet(parameters);

        public static ChangeType GetChangeTypeElementAddition() => ChangeType.ElementAddition;

        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            return parameters.FirstOrDefault(p => (p.Definition as InternalDefinition)?.BuiltInParameter == parameterId && parameterId != BuiltInParameter.INVALID);
        }

        public Parameter LookupParameter(string name)
        {
            return parameters.FirstOrDefault(p => p.Definition.Name == name);
        }

        public IList<Parameter> GetParameters(string name)
        {
            return parameters.Where(p => p.Definition.Name == name).ToList();
        }

        public virtual ElementId GetTypeId() => ElementId.InvalidElementId;

        public GeometryElement get_Geometry(Options options)
        {
            var objects = BuildGeometry(options ?? new Options());
            return objects == null ? null : new GeometryElement(objects);
        }

        public void Dispose()
        {
        }

        /// <summary>Sets the name when the element is built, before it is in the store.</summary>
        internal void InitName(string value) => name = value;

        internal Parameter AddBuiltIn(BuiltInParameter parameterId, string parameterName, StorageType storageType, bool readOnly, Func<object> computed = null)
        {
            var parameter = new Parameter(this, new InternalDefinition(parameterName, parameterId), storageType, readOnly, new ElementId(parameterId), computed);
            parameters.Add(parameter);
            return parameter;
        }

        /// <summary>Elements that go with this one when it is deleted.</summary>
        internal virtual IEnumerable<Element> GetDependents() => Enumerable.Empty<Element>();

        /// <summary>Connectors of the element, for deletion (their connections and systems end).</summary>
        internal virtual IEnumerable<Connector> GetOwnConnectors() => Enumerable.Empty<Connector>();

        internal virtual IList<GeometryObject> BuildGeometry(Options options) => null;
    }

    public abstract class ElementType : Element
    {
        internal ElementType(Document document) : base(document)
        {
        }

        public virtual string FamilyName => string.Empty;
    }

    public abstract class Definition : APIObject
    {
        internal Definition(string name, ParameterType parameterType, BuiltInParameterGroup parameterGroup)
        {
            Name = name;
            ParameterType = parameterType;
            ParameterGroup = parameterGroup;
        }

        public string Name { get; }
        public ParameterType ParameterType { get; }
        public BuiltInParameterGroup ParameterGroup { get; }
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, BuiltInParameter builtInParameter, ParameterType parameterType = ParameterType.Invalid, BuiltInParameterGroup parameterGroup = BuiltInParameterGroup.INVALID)
            : base(name, parameterType, parameterGroup)
        {
            BuiltInParameter = builtInParameter;
        }

        public BuiltInParameter BuiltInParameter { get; }
    }

    public class Parameter : APIObject
    {
        private readonly Func<object> computed;
        private object value;

        internal Parameter(Element element, Definition definition, StorageType storageType, bool readOnly, ElementId id, Func<object> computed = null, object value = null)
        {
            Element = element;
            Definition = definition;
            StorageType = storageType;
            IsReadOnly = readOnly;
            Id = id;
            this.computed = computed;
            this.value = value;
        }

        public Element Element { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public override bool IsReadOnly { get; }
        public ElementId Id { get; }
        /// <summary>
        /// Always false in this stub; in Revit it is true for a parameter that comes from a shared
        /// parameter file.
        /// </summary>
        public bool IsShared => false;
        /// <summary>
        /// Tied to IsReadOnly here; in Revit UserModifiable is a separate flag for whether the user
        /// may edit the value in the interface, so the two can differ.
        /// </summary>
        public bool UserModifiable => !IsReadOnly;
        public bool HasValue => Current != null;

        private object Current => computed != null ? computed() : value;

        public bool Set(string value) => SetValue(StorageType.String, value);
        public bool Set(double value) => SetValue(StorageType.Double, value);
        public bool Set(int value) => SetValue(StorageType.Integer, value);
        public bool Set(ElementId value) => SetValue(StorageType.ElementId, value);

        public string AsString() => StorageType == StorageType.String ? (string)Current : null;
        public double AsDouble() => StorageType == StorageType.Double && Current != null ? (double)Current : 0.0;
        public int AsInteger() => StorageType == StorageType.Integer && Current != null ? (int)Current : 0;
        public ElementId AsElementId() => StorageType == StorageType.ElementId && Current != null ? (ElementId)Current : ElementId.InvalidElementId;

        /// <summary>Stores a value without a transaction: for values the model itself works out.</summary>
        internal void SetInternal(object newValue) => value = newValue;

        internal object Value => Current;

        internal bool IsComputed => computed != null;

        private bool SetValue(StorageType storageType, object newValue)
        {
            if (IsReadOnly)
            {
                throw new Exceptions.InvalidOperationException("The parameter is read-only.");
            }
            if (storageType != StorageType)
            {
                return false;
            }
            var old = value;
            Element.Document.Change(() => value = newValue, () => value = old);
            return true;
        }
    }

    public class ParameterSet : APIObject, IEnumerable
    {
        private readonly List<Parameter> items;

        internal ParameterSet(IEnumerable<Parameter> parameters)
        {
            items = parameters.ToList();
        }

        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class ElementSet : APIObject, IEnumerable
    {
        private readonly List<Element> items = new List<Element>();

        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;

        public bool Insert(Element element)
        {
            if (items.Contains(element))
            {
                return false;
            }
            items.Add(element);
            return true;
        }

        public int Erase(Element element) => items.Remove(element) ? 1 : 0;

        public bool Contains(Element element) => items.Contains(element);

        public void Clear() => items.Clear();

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class Level : Element
    {
        private double elevation;

        internal Level(Document document, double elevation) : base(document)
        {
            this.elevation = elevation;
            Category = document.GetCategory(BuiltInCategory.OST_Levels);
        }

        public double Elevation
        {
            get => elevation;
            set
            {
                var old = elevation;
                Document.Change(() => elevation = value, () => elevation = old);
            }
        }

        /// <summary>
        /// Same as Elevation in this stub; in Revit ProjectElevation is measured from the project
        /// base point and Elevation from the level's elevation base, so the two can differ.
        /// </summary>
        public double ProjectElevation => elevation;

        public static Level Create(Document document, double elevation)
        {
            document.CheckModifiable();
            var level = new Level(document, elevation);
            level.InitName("Level " + (new FilteredElementCollector(document).OfClass(typeof(Level)).GetElementCount() + 1));
            return document.AddElement(level);
        }

        internal override IEnumerable<Element> GetDependents()
        {
            return Document.AllElements().Where(e => e != this && (e.LevelId == Id || (e as View)?.GenLevel == this));
        }
    }

    public class View : Element
    {
        internal View(Document document, ViewType viewType, Level level) : base(document)
        {
            ViewType = viewType;
            GenLevel = level;
            Category = document.GetCategory(BuiltInCategory.OST_Views);
        }

        public ViewType ViewType { get; }
        public Level GenLevel { get; }
    }

    public class ViewPlan : View
    {
        internal ViewPlan(Document document, ViewType viewType, Level level) : base(document, viewType, level)
        {
        }
    }

    public class ViewSection : View
    {
        internal ViewSection(Document document, ViewType viewType) : base(document, viewType, null)
        {
        }
    }

    public abstract class Location : APIObject
    {
        public virtual bool Move(XYZ translation) => false;

        public virtual bool Rotate(Line axis, double angle) => false;
    }

    public class LocationPoint : Location
    {
        private readonly IPointLocated owner;

        internal LocationPoint(IPointLocated owner)
        {
            this.owner = owner;
        }

        public XYZ Point
        {
            get => owner.Point;
            set => owner.SetPlacement(value, owner.Rotation);
        }

        public double Rotation => owner.Rotation;

        public override bool Move(XYZ translation)
        {
            owner.SetPlacement(owner.Point + translation, owner.Rotation);
            return true;
        }

        public override bool Rotate(Line axis, double angle)
        {
            // Point-based elements turn about vertical axes only.
            if (!axis.Direction.CrossProduct(XYZ.BasisZ).IsZeroLength())
            {
                throw new Exceptions.ArgumentException("The axis must be vertical to rotate this element.", "axis");
            }
            var rotation = Transform.CreateRotationAtPoint(XYZ.BasisZ, angle, axis.Origin);
            owner.SetPlacement(rotation.OfPoint(owner.Point), owner.Rotation + angle);
            return true;
        }
    }

    /// <summary>Stand-in plumbing: an element placed at a point with a rotation about Z.</summary>
    internal interface IPointLocated
    {
        XYZ Point { get; }
        double Rotation { get; }
        void SetPlacement(XYZ point, double rotation);
    }

    public class LocationCurve : Location
    {
        private readonly MEPCurve owner;

        internal LocationCurve(MEPCurve owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Only a getter here; in Revit the curve of a LocationCurve can also be set, which moves
        /// or reshapes the element.
        /// </summary>
        public Curve Curve => Line.CreateBound(owner.StartPoint, owner.EndPoint);

        public override bool Move(XYZ translation)
        {
            owner.SetEnds(owner.StartPoint + translation, owner.EndPoint + translation);
            return true;
        }

        public override bool Rotate(Line axis, double angle)
        {
            var rotation = Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin);
            owner.SetEnds(rotation.OfPoint(owner.StartPoint), rotation.OfPoint(owner.EndPoint));
            return true;
        }
    }

    public static class ElementTransformUtils
    {
        /// <summary>
        /// A false result from Location.Move is ignored here, and only an element with no location
        /// throws; in Revit MoveElement throws when the element cannot be moved.
        /// </summary>
        public static void MoveElement(Document document, ElementId elementToMove, XYZ translation)
        {
            Located(document, elementToMove).Move(translation);
        }

        public static void RotateElement(Document document, ElementId elementToRotate, Line axis, double angle)
        {
            Located(document, elementToRotate).Rotate(axis, angle);
        }

        private static Location Located(Document document, ElementId id)
        {
            var location = document.GetElement(id)?.Location;
            if (location == null)
            {
                throw new Exceptions.ArgumentException("The element cannot be moved.", "elementId");
            }
            return location;
        }
    }

    public class AssemblyInstance : Element
    {
        private readonly List<ElementId> memberIds;
        private string typeName;

        private AssemblyInstance(Document document, List<ElementId> memberIds, string typeName) : base(document)
        {
            this.memberIds = memberIds;
            this.typeName = typeName;
            Category = document.GetCategory(BuiltInCategory.OST_Assemblies);
        }

        /// <summary>
        /// namingCategoryId is ignored in this stub, where the name is always "Assembly" plus a
        /// count; Revit uses that category to name the new assembly type.
        /// </summary>
        public static AssemblyInstance Create(Document document, ICollection<ElementId> assemblyMemberIds, ElementId namingCategoryId)
        {
            document.CheckModifiable();
            if (assemblyMemberIds == null || assemblyMemberIds.Count == 0 || assemblyMemberIds.Any(id => document.GetElement(id) == null))
            {
                throw new Exceptions.ArgumentException("The assembly members must be elements of the document.", "assemblyMemberIds");
            }
            var count = new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Assemblies).GetElementCount();
            return document.AddElement(new AssemblyInstance(document, assemblyMemberIds.ToList(), "Assembly " + (count + 1)));
        }

        public string AssemblyTypeName
        {
            get => typeName;
            set
            {
                var old = typeName;
                Document.Change(() => typeName = value, () => typeName = old);
            }
        }

        public override string Name
        {
            get => typeName;
            set => AssemblyTypeName = value;
        }

        public ICollection<ElementId> GetMemberIds() => memberIds.Where(id => Document.GetElement(id) != null).ToList();
    }
}
