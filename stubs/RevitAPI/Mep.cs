// Stands in for Autodesk Revit's API (Revit 2020): connectors, MEP systems, ducts and spaces.
// Connectors keep their connections (ConnectTo / DisconnectFrom, AllRefs) and their system; a connector
// without a system that is connected to one with a system joins it, and two duct systems of the same
// kind that get connected become one. Flow, pressure drop and static pressure are values Revit works
// out; here they are read-only parameters that the host sets (RevitStandIn.StandIn.SetCalculatedValue).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Mechanical;

namespace Autodesk.Revit.DB
{
    public class Connector : APIObject
    {
        private readonly FamilyInstance instance;
        private readonly ConnectorDefinition definition;
        private readonly MEPCurve curve;
        private readonly List<Connector> links = new List<Connector>();

        internal Connector(FamilyInstance instance, int id, ConnectorDefinition definition)
        {
            this.instance = instance;
            this.definition = definition;
            Id = id;
        }

        internal Connector(MEPCurve curve, int id)
        {
            this.curve = curve;
            Id = id;
        }

        public int Id { get; }
        public Element Owner => (Element)instance ?? curve;
        public ConnectorManager ConnectorManager => instance != null ? instance.MEPModel?.ConnectorManager : curve.ConnectorManager;
        /// <summary>
        /// Every connector reports End in this stub; in Revit a connector's ConnectorType can also
        /// be another value, such as Curve for a connector on the side of a duct.
        /// </summary>
        public ConnectorType ConnectorType => ConnectorType.End;
        public Domain Domain => definition?.Domain ?? Domain.DomainHvac;
        public ConnectorProfileType Shape => definition?.Shape ?? curve.Shape;
        public FlowDirectionType Direction => definition?.Direction ?? FlowDirectionType.Bidirectional;
        public string Description => definition?.Description ?? string.Empty;
        public MEPSystem MEPSystem { get; internal set; }
        public ConnectorSet AllRefs => new ConnectorSet(links);
        public bool IsConnected => links.Count > 0;

        public Transform CoordinateSystem
        {
            get
            {
                if (instance != null)
                {
                    return instance.GetTransform().Multiply(definition.Frame);
                }
                var start = curve.StartPoint;
                var end = curve.EndPoint;
                var frame = Transform.Identity;
                frame.Origin = Id == 0 ? start : end;
                frame.BasisZ = (Id == 0 ? start - end : end - start).Normalize();
                var across = XYZ.BasisZ.CrossProduct(frame.BasisZ);
                frame.BasisX = across.IsZeroLength() ? XYZ.BasisX : across.Normalize();
                frame.BasisY = frame.BasisZ.CrossProduct(frame.BasisX);
                return frame;
            }
        }

        public XYZ Origin
        {
            get => CoordinateSystem.Origin;
            set
            {
                if (curve == null)
                {
                    throw new Exceptions.InvalidOperationException("The origin of a family instance connector cannot be set.");
                }
                curve.SetEnds(Id == 0 ? value : curve.StartPoint, Id == 0 ? curve.EndPoint : value);
            }
        }

        public double Width
        {
            get => Size(ConnectorProfileType.Rectangular, definition?.Width, BuiltInParameter.RBS_CURVE_WIDTH_PARAM, 1);
            set => SetSize(ConnectorProfileType.Rectangular, BuiltInParameter.RBS_CURVE_WIDTH_PARAM, value, 1);
        }

        public double Height
        {
            get => Size(ConnectorProfileType.Rectangular, definition?.Height, BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, 1);
            set => SetSize(ConnectorProfileType.Rectangular, BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, value, 1);
        }

        public double Radius
        {
            get => Size(ConnectorProfileType.Round, definition?.Radius, BuiltInParameter.RBS_CURVE_DIAMETER_PARAM, 0.5);
            set => SetSize(ConnectorProfileType.Round, BuiltInParameter.RBS_CURVE_DIAMETER_PARAM, value, 2);
        }

        public DuctSystemType DuctSystemType
        {
            get
            {
                if (Domain != Domain.DomainHvac)
                {
                    throw new Exceptions.InvalidOperationException("The connector is not in the HVAC domain.");
                }
                if (definition != null)
                {
                    return definition.SystemType;
                }
                return (MEPSystem as MechanicalSystem)?.SystemType ?? DuctSystemType.UndefinedSystemType;
            }
        }

        public PipeSystemType PipeSystemType
        {
            get
            {
                if (Domain != Domain.DomainPiping)
                {
                    throw new Exceptions.InvalidOperationException("The connector is not in the piping domain.");
                }
                // A piping connector always reports UndefinedSystemType in this stub, while Revit
                // reports the pipe system type that belongs to the connector or its system.
                return PipeSystemType.UndefinedSystemType;
            }
        }

        public bool IsConnectedTo(Connector connector) => links.Contains(connector);

        public void ConnectTo(Connector connector)
        {
            if (connector == null)
            {
                throw new Exceptions.ArgumentNullException("connector");
            }
            if (connector == this || connector.Domain != Domain)
            {
                throw new Exceptions.ArgumentException("The connectors cannot be connected.", "connector");
            }
            if (links.Contains(connector))
            {
                return;
            }
            Owner.Document.Change(() =>
            {
                links.Add(connector);
                connector.links.Add(this);
            }, () =>
            {
                links.Remove(connector);
                connector.links.Remove(this);
            });

            if (MEPSystem == null && connector.MEPSystem != null)
            {
                connector.MEPSystem.AddConnector(this);
            }
            else if (MEPSystem != null && connector.MEPSystem == null)
            {
                MEPSystem.AddConnector(connector);
            }
            else if (MEPSystem is MechanicalSystem mine && connector.MEPSystem is MechanicalSystem theirs && mine != theirs && mine.SystemType == theirs.SystemType)
            {
                // Connected networks of the same kind form one system.
                foreach (var member in theirs.Members.ToList())
                {
                    theirs.RemoveConnector(member);
                    mine.AddConnector(member);
                }
                Owner.Document.Delete(theirs.Id);
            }
        }

        public void DisconnectFrom(Connector connector)
        {
            if (!links.Contains(connector))
            {
                throw new Exceptions.ArgumentException("The connectors are not connected.", "connector");
            }
            Owner.Document.Change(() =>
            {
                links.Remove(connector);
                connector.links.Remove(this);
            }, () =>
            {
                links.Add(connector);
                connector.links.Add(this);
            });
        }

        internal IEnumerable<Connector> Links => links;

        private double Size(ConnectorProfileType needed, double? definitionSize, BuiltInParameter curveParameter, double factor)
        {
            CheckShape(needed);
            if (definition != null)
            {
                return definitionSize.Value;
            }
            return curve.get_Parameter(curveParameter).AsDouble() * factor;
        }

        private void SetSize(ConnectorProfileType needed, BuiltInParameter curveParameter, double value, double factor)
        {
            CheckShape(needed);
            if (curve == null)
            {
                throw new Exceptions.InvalidOperationException("The size of a family instance connector is set by its family.");
            }
            curve.get_Parameter(curveParameter).Set(value * factor);
        }

        private void CheckShape(ConnectorProfileType needed)
        {
            var round = Shape == ConnectorProfileType.Round;
            if (round != (needed == ConnectorProfileType.Round))
            {
                throw new Exceptions.InvalidOperationException(round ? "The connector is round." : "The connector is not round.");
            }
        }
    }

    public class ConnectorSet : APIObject, IEnumerable
    {
        private readonly List<Connector> items;

        public ConnectorSet()
        {
            items = new List<Connector>();
        }

        internal ConnectorSet(IEnumerable<Connector> connectors)
        {
            items = connectors.ToList();
        }

        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;

        public bool Insert(Connector item)
        {
            if (items.Contains(item))
            {
                return false;
            }
            items.Add(item);
            return true;
        }

        public int Erase(Connector item) => items.Remove(item) ? 1 : 0;

        public bool Contains(Connector item) => items.Contains(item);

        public void Clear() => items.Clear();

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class ConnectorManager : APIObject
    {
        private readonly List<Connector> connectors;

        internal ConnectorManager(Element owner, List<Connector> connectors)
        {
            Owner = owner;
            this.connectors = connectors;
        }

        public Element Owner { get; }
        public ConnectorSet Connectors => new ConnectorSet(connectors);
        public ConnectorSet UnusedConnectors => new ConnectorSet(connectors.Where(c => !c.IsConnected));

        public Connector Lookup(int index)
        {
            var connector = connectors.FirstOrDefault(c => c.Id == index);
            if (connector == null)
            {
                throw new Exceptions.ArgumentOutOfRangeException("index");
            }
            return connector;
        }
    }

    public abstract class MEPModel : APIObject
    {
        internal MEPModel(ConnectorManager connectorManager)
        {
            ConnectorManager = connectorManager;
        }

        public ConnectorManager ConnectorManager { get; }
    }

    public abstract class MEPSystemType : ElementType
    {
        internal MEPSystemType(Document document, MEPSystemClassification classification) : base(document)
        {
            SystemClassification = classification;
        }

        public MEPSystemClassification SystemClassification { get; }
    }

    public abstract class MEPSystem : Element
    {
        private readonly ElementId typeId;
        private readonly List<Connector> members = new List<Connector>();

        internal MEPSystem(Document document, MEPSystemType type, string name) : base(document)
        {
            typeId = type.Id;
            InitName(name);
        }

        public bool IsEmpty => members.Count == 0;

        public ElementSet Elements
        {
            get
            {
                var set = new ElementSet();
                foreach (var connector in members)
                {
                    set.Insert(connector.Owner);
                }
                return set;
            }
        }

        public void Add(ConnectorSet connectors)
        {
            foreach (Connector connector in connectors)
            {
                if (connector.MEPSystem != null && connector.MEPSystem != this)
                {
                    throw new Exceptions.ArgumentException("A connector already belongs to another system.", "connectors");
                }
            }
            foreach (Connector connector in connectors)
            {
                if (connector.MEPSystem == null)
                {
                    AddConnector(connector);
                }
            }
        }

        public void Remove(ConnectorSet connectors)
        {
            foreach (Connector connector in connectors)
            {
                if (connector.MEPSystem == this)
                {
                    RemoveConnector(connector);
                }
            }
        }

        public override ElementId GetTypeId() => typeId;

        internal IEnumerable<Connector> Members => members;

        internal void AddConnector(Connector connector)
        {
            Document.Change(() =>
            {
                members.Add(connector);
                connector.MEPSystem = this;
            }, () =>
            {
                members.Remove(connector);
                connector.MEPSystem = null;
            });
        }

        internal void RemoveConnector(Connector connector)
        {
            Document.Change(() =>
            {
                members.Remove(connector);
                connector.MEPSystem = null;
            }, () =>
            {
                members.Add(connector);
                connector.MEPSystem = this;
            });
        }
    }

    public abstract class MEPCurveType : ElementType
    {
        internal MEPCurveType(Document document, ConnectorProfileType shape) : base(document)
        {
            Shape = shape;
        }

        public ConnectorProfileType Shape { get; }
    }

    public abstract class MEPCurve : Element
    {
        private readonly ElementId levelId;
        private readonly List<Connector> ends;

        internal MEPCurve(Document document, ElementId levelId, XYZ start, XYZ end) : base(document)
        {
            this.levelId = levelId;
            StartPoint = start;
            EndPoint = end;
            ends = new List<Connector> { new Connector(this, 0), new Connector(this, 1) };
            ConnectorManager = new ConnectorManager(this, ends);
        }

        public ConnectorManager ConnectorManager { get; }
        public MEPSystem MEPSystem => ends.Select(c => c.MEPSystem).FirstOrDefault(s => s != null);
        public Level ReferenceLevel => Document.GetElement(levelId) as Level;
        public override ElementId LevelId => levelId;
        public override Location Location => new LocationCurve(this);

        public double Width
        {
            get => ShapeParameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM).AsDouble();
            set => ShapeParameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM).Set(value);
        }

        public double Height
        {
            get => ShapeParameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM).AsDouble();
            set => ShapeParameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM).Set(value);
        }

        public double Diameter
        {
            get => ShapeParameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM).AsDouble();
            set => ShapeParameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM).Set(value);
        }

        internal XYZ StartPoint { get; private set; }
        internal XYZ EndPoint { get; private set; }
        internal abstract ConnectorProfileType Shape { get; }

        internal void SetEnds(XYZ start, XYZ end)
        {
            var oldStart = StartPoint;
            var oldEnd = EndPoint;
            Document.Change(() =>
            {
                StartPoint = start;
                EndPoint = end;
            }, () =>
            {
                StartPoint = oldStart;
                EndPoint = oldEnd;
            });
        }

        internal override IEnumerable<Connector> GetOwnConnectors() => ends;

        private Parameter ShapeParameter(BuiltInParameter parameterId)
        {
            return get_Parameter(parameterId) ?? throw new Exceptions.InvalidOperationException("The curve has no such size for its shape.");
        }
    }

    public abstract class SpatialElement : Element, IPointLocated
    {
        private readonly ElementId levelId;
        private XYZ point;
        private string number;

        internal SpatialElement(Document document, Level level, XYZ point, string number) : base(document)
        {
            levelId = level.Id;
            this.point = point;
            this.number = number;
        }

        public Level Level => Document.GetElement(levelId) as Level;
        public override ElementId LevelId => levelId;
        public override Location Location => new LocationPoint(this);

        public string Number
        {
            get => number;
            set
            {
                var old = number;
                Document.Change(() => number = value, () => number = old);
            }
        }

        /// <summary>No room-bounding elements exist in the stand-in, so a spatial element has no boundary.</summary>
        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) => new List<IList<BoundarySegment>>();

        XYZ IPointLocated.Point => point;

        double IPointLocated.Rotation => 0;

        void IPointLocated.SetPlacement(XYZ newPoint, double rotation)
        {
            var old = point;
            Document.Change(() => point = newPoint, () => point = old);
        }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class MechanicalEquipment : MEPModel
    {
        internal MechanicalEquipment(ConnectorManager connectorManager) : base(connectorManager)
        {
        }
    }

    public class MechanicalSystemType : MEPSystemType
    {
        internal MechanicalSystemType(Document document, MEPSystemClassification classification) : base(document, classification)
        {
            Category = document.GetCategory(BuiltInCategory.OST_DuctSystem);
        }

        public static MechanicalSystemType Create(Document ADocument, DuctSystemType systemType, string name)
        {
            ADocument.CheckModifiable();
            if (string.IsNullOrEmpty(name) || new FilteredElementCollector(ADocument).OfClass(typeof(MechanicalSystemType)).Any(t => t.Name == name))
            {
                throw new Exceptions.ArgumentException("The name is empty or already in use.", "name");
            }
            var type = new MechanicalSystemType(ADocument, ConnectorElement.Classification(systemType));
            type.InitName(name);
            return ADocument.AddElement(type);
        }
    }

    public class MechanicalSystem : MEPSystem
    {
        internal MechanicalSystem(Document document, MechanicalSystemType type, string name) : base(document, type, name)
        {
            Category = document.GetCategory(BuiltInCategory.OST_DuctSystem);
            SystemType = ConnectorElement.DuctType(type.SystemClassification);
            AddBuiltIn(BuiltInParameter.RBS_DUCT_FLOW_PARAM, "Flow", StorageType.Double, true).SetInternal(0.0);
            AddBuiltIn(BuiltInParameter.RBS_DUCT_STATIC_PRESSURE, "Static Pressure", StorageType.Double, true).SetInternal(0.0);
            AddBuiltIn(BuiltInParameter.RBS_SYSTEM_NAME_PARAM, "System Name", StorageType.String, true, () => Name);
            AddBuiltIn(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM, "System Classification", StorageType.String, true, () => type.SystemClassification.ToString());
        }

        public DuctSystemType SystemType { get; }

        public ElementSet DuctNetwork
        {
            get
            {
                var set = new ElementSet();
                foreach (Element element in Elements)
                {
                    if (element is MEPCurve)
                    {
                        set.Insert(element);
                    }
                }
                return set;
            }
        }

        public static MechanicalSystem Create(Document document, ElementId typeId, string name)
        {
            document.CheckModifiable();
            if (!(document.GetElement(typeId) is MechanicalSystemType type))
            {
                throw new Exceptions.ArgumentException("The type is not a mechanical system type.", "typeId");
            }
            if (string.IsNullOrEmpty(name))
            {
                name = NextName(document, type);
            }
            else if (new FilteredElementCollector(document).OfClass(typeof(MEPSystem)).Any(s => s.Name == name))
            {
                throw new Exceptions.ArgumentException("The system name is already in use.", "name");
            }
            return document.AddElement(new MechanicalSystem(document, type, name));
        }

        internal static string NextName(Document document, MechanicalSystemType type)
        {
            var names = new HashSet<string>(new FilteredElementCollector(document).OfClass(typeof(MEPSystem)).Select(s => s.Name));
            var number = 1;
            while (names.Contains(type.Name + " " + number))
            {
                number++;
            }
            return type.Name + " " + number;
        }
    }

    public class DuctType : MEPCurveType
    {
        private readonly string familyName;

        internal DuctType(Document document, ConnectorProfileType shape, string familyName, string name) : base(document, shape)
        {
            this.familyName = familyName;
            Category = document.GetCategory(BuiltInCategory.OST_DuctCurves);
            InitName(name);
        }

        public override string FamilyName => familyName;
    }

    public class Duct : MEPCurve
    {
        /// <summary>Size of a new duct: 300 mm, in feet.</summary>
        private const double DefaultSize = 300 / 304.8;

        private Duct(Document document, DuctType type, ElementId levelId, XYZ start, XYZ end) : base(document, levelId, start, end)
        {
            DuctType = type;
            Category = document.GetCategory(BuiltInCategory.OST_DuctCurves);
            InitName(type.Name);
            if (type.Shape == ConnectorProfileType.Round)
            {
                AddBuiltIn(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM, "Diameter", StorageType.Double, false).SetInternal(DefaultSize);
            }
            else
            {
                AddBuiltIn(BuiltInParameter.RBS_CURVE_WIDTH_PARAM, "Width", StorageType.Double, false).SetInternal(DefaultSize);
                AddBuiltIn(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, "Height", StorageType.Double, false).SetInternal(DefaultSize);
            }
            AddBuiltIn(BuiltInParameter.RBS_DUCT_FLOW_PARAM, "Flow", StorageType.Double, true).SetInternal(0.0);
            AddBuiltIn(BuiltInParameter.RBS_PRESSURE_DROP, "Pressure Drop", StorageType.Double, true).SetInternal(0.0);
            AddBuiltIn(BuiltInParameter.RBS_SYSTEM_NAME_PARAM, "System Name", StorageType.String, true, () => MEPSystem?.Name);
            AddBuiltIn(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM, "System Classification", StorageType.String, true,
                () => (MEPSystem?.Document.GetElement(MEPSystem.GetTypeId()) as MEPSystemType)?.SystemClassification.ToString());
            AddBuiltIn(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM, "System Type", StorageType.ElementId, true, () => MEPSystem?.GetTypeId());
            AddBuiltIn(BuiltInParameter.CURVE_ELEM_LENGTH, "Length", StorageType.Double, true, () => StartPoint.DistanceTo(EndPoint));
        }

        public DuctType DuctType { get; }

        internal override ConnectorProfileType Shape => DuctType.Shape;

        public override ElementId GetTypeId() => DuctType.Id;

        /// <summary>Creates a duct between two points; it starts in a new system of the given system type.</summary>
        public static Duct Create(Document document, ElementId systemTypeId, ElementId ductTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
        {
            document.CheckModifiable();
            if (!(document.GetElement(systemTypeId) is MechanicalSystemType systemType))
            {
                throw new Exceptions.ArgumentException("The system type is not a mechanical system type.", "systemTypeId");
            }
            if (!(document.GetElement(ductTypeId) is DuctType ductType))
            {
                throw new Exceptions.ArgumentException("The duct type is not a duct type.", "ductTypeId");
            }
            if (!(document.GetElement(levelId) is Level))
            {
                throw new Exceptions.ArgumentException("The level is not a level.", "levelId");
            }
            if (startPoint.DistanceTo(endPoint) < 1.0e-6)
            {
                throw new Exceptions.ArgumentsInconsistentException("The start and end points are too close.");
            }
            var duct = document.AddElement(new Duct(document, ductType, levelId, startPoint, endPoint));
            var system = document.AddElement(new MechanicalSystem(document, systemType, MechanicalSystem.NextName(document, systemType)));
            system.Add(duct.ConnectorManager.Connectors);
            return duct;
        }
    }

    public class Space : SpatialElement
    {
        private readonly Dictionary<string, double> values = new Dictionary<string, double>
        {
            { nameof(DesignSupplyAirflow), 0 },
            { nameof(DesignExhaustAirflow), 0 },
            { nameof(DesignCoolingLoad), 0 },
            { nameof(DesignHeatingLoad), 0 },
            { nameof(LimitOffset), 8.0 },
        };

        internal Space(Document document, Level level, XYZ point, string number) : base(document, level, point, number)
        {
            Category = document.GetCategory(BuiltInCategory.OST_MEPSpaces);
            InitName("Space");
        }

        public override string Name
        {
            get => base.Name + " " + Number;
            set => base.Name = value;
        }

        public double DesignSupplyAirflow { get => values[nameof(DesignSupplyAirflow)]; set => SetValue(nameof(DesignSupplyAirflow), value); }
        public double DesignExhaustAirflow { get => values[nameof(DesignExhaustAirflow)]; set => SetValue(nameof(DesignExhaustAirflow), value); }
        public double DesignCoolingLoad { get => values[nameof(DesignCoolingLoad)]; set => SetValue(nameof(DesignCoolingLoad), value); }
        public double DesignHeatingLoad { get => values[nameof(DesignHeatingLoad)]; set => SetValue(nameof(DesignHeatingLoad), value); }
        public double LimitOffset { get => values[nameof(LimitOffset)]; set => SetValue(nameof(LimitOffset), value); }

        /// <summary>Height from the level to the upper limit (the space's own level) plus the limit offset.</summary>
        public double UnboundedHeight => LimitOffset;

        private void SetValue(string key, double value)
        {
            var old = values[key];
            Document.Change(() => values[key] = value, () => values[key] = old);
        }
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    /// <summary>Only here so that the namespace that built files import exists; no pipes are made.</summary>
    public class PipingSystem : MEPSystem
    {
        internal PipingSystem(Document document, MEPSystemType type, string name, PipeSystemType systemType) : base(document, type, name)
        {
            SystemType = systemType;
        }

        public PipeSystemType SystemType { get; }
    }
}
