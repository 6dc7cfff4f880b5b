// Stands in for Autodesk Revit's API (Revit 2020): the enums that the built code and the add-in's own
// Revit code use, with Revit's member names. BuiltInCategory members carry Revit's category ids (code
// compares Category.Id.IntegerValue with them; OST_ConnectorElem's id could not be checked here). The
// values of the other enums are never compared as numbers by the code; they follow Revit's order where
// it is known and could not be checked against Revit here.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Lines = -2000051,
        OST_GenericModel = -2000151,
        OST_Levels = -2000240,
        OST_Assemblies = -2000267,
        OST_Views = -2000279,
        OST_ConnectorElem = -2001120,
        OST_MechanicalEquipment = -2001140,
        OST_MEPSpaces = -2003600,
        OST_DuctCurves = -2008000,
        OST_DuctFitting = -2008010,
        OST_DuctTerminal = -2008013,
        OST_DuctSystem = -2008015,
        OST_DuctAccessory = -2008016,
        OST_FlexDuctCurves = -2008020,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_INSTANCE_COMMENTS = -1010106,
        ALL_MODEL_MARK = -1001203,
        CURVE_ELEM_LENGTH = -1004005,
        RBS_DUCT_FLOW_PARAM = -1114131,
        RBS_CURVE_WIDTH_PARAM = -1114132,
        RBS_CURVE_HEIGHT_PARAM = -1114133,
        RBS_CURVE_DIAMETER_PARAM = -1114134,
        RBS_PRESSURE_DROP = -1114202,
        RBS_DUCT_STATIC_PRESSURE = -1114211,
        RBS_DUCT_FLOW_DIRECTION_PARAM = -1140309,
        RBS_SYSTEM_CLASSIFICATION_PARAM = -1140324,
        RBS_SYSTEM_NAME_PARAM = -1140325,
        RBS_DUCT_SYSTEM_TYPE_PARAM = -1140326,
        RBS_CONNECTOR_DESCRIPTION = -1140338,
    }

    public enum BuiltInParameterGroup
    {
        INVALID = -1,
        PG_GEOMETRY = -5000107,
        PG_IDENTITY_DATA = -5000106,
        PG_MECHANICAL = -5000104,
        PG_MECHANICAL_AIRFLOW = -5000175,
        PG_DATA = -5000100,
        PG_TEXT = -5000101,
        PG_GENERAL = -5000102,
        PG_CONSTRAINTS = -5000000,
    }

    public enum ParameterType
    {
        Invalid = 0,
        Text = 1,
        Integer = 2,
        Number = 3,
        Length = 4,
        Area = 5,
        Volume = 6,
        Angle = 7,
        URL = 8,
        Material = 9,
        YesNo = 10,
        HVACPressure = 19,
        HVACAirflow = 22,
    }

    public enum StorageType
    {
        None = 0,
        Integer = 1,
        Double = 2,
        String = 3,
        ElementId = 4,
    }

    public enum Domain
    {
        DomainUndefined = 0,
        DomainHvac = 1,
        DomainElectrical = 2,
        DomainPiping = 3,
        DomainCableTrayConduit = 4,
    }

    public enum ConnectorType
    {
        Invalid = 0,
        End = 1,
        Curve = 2,
        Physical = 3,
        Reference = 4,
        Logical = 8,
    }

    public enum ConnectorProfileType
    {
        Invalid = -1,
        Round = 0,
        Rectangular = 1,
        Oval = 2,
    }

    public enum FlowDirectionType
    {
        Bidirectional = 0,
        In = 1,
        Out = 2,
    }

    public enum DuctSystemType
    {
        UndefinedSystemType = 0,
        SupplyAir = 1,
        ReturnAir = 2,
        ExhaustAir = 3,
        Fitting = 4,
        Global = 5,
        OtherAir = 6,
    }

    public enum PipeSystemType
    {
        UndefinedSystemType = 0,
        SupplyHydronic = 1,
        ReturnHydronic = 2,
        Sanitary = 3,
        Vent = 4,
        OtherPipe = 5,
        DomesticHotWater = 6,
        DomesticColdWater = 7,
        FireProtectWet = 8,
        FireProtectDry = 9,
        FireProtectPreaction = 10,
        FireProtectOther = 11,
        Fitting = 12,
        Global = 13,
    }

    public enum MEPSystemClassification
    {
        UndefinedSystemClassification = 0,
        SupplyAir = 1,
        ReturnAir = 2,
        ExhaustAir = 3,
        OtherAir = 4,
        SupplyHydronic = 7,
        ReturnHydronic = 8,
        DomesticHotWater = 10,
        DomesticColdWater = 11,
        Sanitary = 12,
        FireProtectWet = 19,
        Fitting = 25,
        Global = 26,
    }

    public enum ViewType
    {
        Undefined = 0,
        FloorPlan = 1,
        CeilingPlan = 2,
        Elevation = 3,
        ThreeD = 4,
        Schedule = 5,
        DrawingSheet = 6,
        ProjectBrowser = 7,
        Report = 8,
        DraftingView = 10,
        Legend = 11,
        SystemBrowser = 12,
        EngineeringPlan = 115,
        AreaPlan = 116,
        Section = 117,
        Detail = 118,
    }

    public enum TransactionStatus
    {
        Uninitialized = 0,
        Started = 1,
        RolledBack = 2,
        Committed = 3,
        Pending = 4,
        Error = 5,
        Proceed = 6,
    }

    public enum ChangePriority
    {
        FloorsRoofsStructuralWalls = 0,
        GridsLevelsReferencePlanes = 1,
        Annotations = 2,
        Views = 3,
        DoorsOpeningsWindows = 4,
        FreeStandingComponents = 5,
        InteriorWalls = 6,
        MEPAccessoriesFittingsSegmentsWires = 7,
        MEPCalculations = 8,
        MEPFixtures = 9,
        MEPSystems = 10,
        Structure = 11,
        RoomsSpacesZones = 12,
        Rebar = 13,
        DetailComponents = 14,
    }

    public enum TessellatedShapeBuilderTarget
    {
        AnyGeometry = 0,
        Solid = 1,
        Mesh = 2,
    }

    public enum TessellatedShapeBuilderFallback
    {
        Mesh = 0,
        Abort = 1,
        Salvage = 2,
    }

    public enum TessellatedShapeBuilderOutcome
    {
        Nothing = 0,
        Sheet = 1,
        Solid = 2,
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType
    {
        NonStructural = 0,
        Beam = 1,
        Brace = 2,
        Column = 3,
        Footing = 4,
        UnknownFraming = 5,
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public enum LanguageType
    {
        Unknown = -1,
        English_USA = 0,
        German = 1,
        Spanish = 2,
        French = 3,
        Italian = 4,
        Dutch = 5,
        Chinese_Simplified = 6,
        Chinese_Traditional = 7,
        Japanese = 8,
        Korean = 9,
        Russian = 10,
        Czech = 11,
        Polish = 12,
        Hungarian = 13,
        Brazilian_Portuguese = 14,
        English_GB = 15,
    }
}
