using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using ModelConverter;
using Welvidor.RevitAPI.Unit.ForgeEmulate;
using OperationCanceledException = Autodesk.Revit.Exceptions.OperationCanceledException;

namespace BelviLix.Plugins.Revit.AHU
{
    /// <summary>
    /// An air-handling unit in Revit: installed as a family of its own, made from the unit's drawing
    /// and connections, and placed as one instance that keeps the unit's XML.
    /// </summary>
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class BaseBelviLixAhu : PluginAhu
    {
        /// <summary>
        /// The instance parameter that holds the unit's XML.
        /// </summary>
        public const string XmlParameterName = "BelviLix unit data";

        private const string FamilyTemplateName = "Metric Mechanical Equipment.rft";

        /// <summary>
        /// Depth of the stub a duct connector sits on, mm: an extrusion of the connection's size that
        /// goes into the unit from the connection, whose outer face is the connection.
        /// </summary>
        private const double ConnectionStubDepth = 50;

        // GM model nodes: 28 bytes each, an Int16 kind, an Int16 colour and the point's x, y and z as
        // Doubles (mm). A face or polyline is its start node and a node for each further point.
        private const int GmNodeSize = 28;
        private const short SurfaceColor = 1;
        private const short PolyLineStart = 2;
        private const short FaceStart = 4;

        public BaseBelviLixAhu()
        {
        }

        /// <summary>
        /// Takes over the source unit's data, lists and properties included; the connection systems
        /// are copied.
        /// </summary>
        public BaseBelviLixAhu(PluginAhu source)
        {
            Url = source.Url;
            Description = source.Description;
            Manufacturer = source.Manufacturer;
            ID = source.ID;
            Name = source.Name;
            Weight = source.Weight;
            ModelParameters = source.ModelParameters;
            Properties = source.Properties;
            ProductCode = source.ProductCode;
            CustomerData = source.CustomerData;
            Vendor = source.Vendor;
            ParentID = source.ParentID;
            DxfFileName = source.DxfFileName;
            Connections = source.Connections;
            Childs = source.Childs;
            Documents = source.Documents;
            CopyConnectionSystems(source);
        }

        [XmlIgnore]
        public FamilyInstance Instance { get; set; }

        /// <summary>
        /// The unit's drawing as a GM model, made when the unit is installed.
        /// </summary>
        [XmlIgnore]
        public GmModel GmModel { get; set; }

        public static new List<Type> GetKnownTypes()
        {
            List<Type> knownTypes = PluginAhu.GetKnownTypes();
            knownTypes.Add(typeof(BaseBelviLixAhu));

            return knownTypes;
        }

        /// <summary>
        /// Installs the unit: its drawing (DxfFileName, in the application's temp folder) goes
        /// through DxfConverter with the customer's DXF settings into GmModel; a mechanical
        /// equipment family is made with that geometry, a duct connector for each duct connection
        /// that is not plugged and an instance text parameter for each property and for the XML; the
        /// family is saved as &lt;ID&gt;.rfa in the temp folder, loaded, and placed at the location
        /// or, when it is null, at the point the user picks; the instance gets the property values
        /// and the unit's XML. Gives the instance, also set as Instance, or null when the user
        /// cancels the pick.
        /// </summary>
        public FamilyInstance Install(UIDocument uiDoc, XYZ location = null)
        {
            if (location == null)
            {
                try
                {
                    location = uiDoc.Selection.PickPoint("Pick the location of the air handling unit");
                }
                catch (OperationCanceledException)
                {
                    return null;
                }
            }

            DxfConverterSettings settings = CustomerData.DxfConverterSettings;
            string tempPath = Utils.GetApplicationTempPath(CustomerData.ApplicationName);
            MemoryStream model = new MemoryStream();
            new DxfConverter(DxfFileName == string.Empty ? string.Empty : tempPath + DxfFileName, settings.DrawInserts, settings.Draw3DFaces, settings.DrawSplines, settings.DrawLines, settings.DrawCircles).ConvertToGmModel(ref model);
            GmModel = new GmModel(model.ToArray());

            Autodesk.Revit.ApplicationServices.Application app = uiDoc.Document.Application;
            Document familyDoc = app.NewFamilyDocument(Path.Combine(app.FamilyTemplatePath, FamilyTemplateName));
            // A property that comes twice is written once, with its first value as GetPropertyValue reads it.
            List<ModelProperty> properties = Properties.Where(p => Properties.GetProperty(p.ID) == p).ToList();
            using (Transaction transaction = new Transaction(familyDoc, "Create unit family"))
            {
                transaction.Start();
                AddGeometry(familyDoc);
                foreach (AhuConnection connection in Connections.Where(c => c.ConnectionType.ToLower() == "duct" && !c.IsPlug()))
                {
                    AddDuctConnector(familyDoc, connection);
                }
                foreach (string name in properties.Select(p => p.ID).Concat(new[] { XmlParameterName }))
                {
                    familyDoc.FamilyManager.AddParameter(name, BuiltInParameterGroup.PG_DATA, ParameterType.Text, true);
                }
                transaction.Commit();
            }

            // The family takes its name from the file; Revit does not save over an existing file.
            string familyFile = tempPath + ID + ".rfa";
            File.Delete(familyFile);
            familyDoc.SaveAs(familyFile);
            Family family = familyDoc.LoadFamily(uiDoc.Document);
            familyDoc.Close(false);

            using (Transaction transaction = new Transaction(uiDoc.Document, "Place unit"))
            {
                transaction.Start();
                FamilySymbol symbol = (FamilySymbol)uiDoc.Document.GetElement(family.GetFamilySymbolIds().First());
                symbol.Activate();
                Instance = uiDoc.Document.Create.NewFamilyInstance(location, symbol, StructuralType.NonStructural);
                foreach (ModelProperty property in properties)
                {
                    Instance.LookupParameter(property.ID).Set(property.Value);
                }
                Instance.LookupParameter(XmlParameterName).Set(SerializeToXml());
                transaction.Commit();
            }
            return Instance;
        }

        /// <summary>
        /// The unit's XML, as it is stored on the instance.
        /// </summary>
        protected virtual string SerializeToXml()
        {
            return XmlSerializeUtils.SerializeObject(this, GetKnownTypes().ToArray());
        }

        private static double ToFeet(double millimeters)
        {
            return UnitUtils.ConvertToInternalUnits(millimeters, UnitTypeId.Millimeters);
        }

        /// <summary>
        /// Gives the family the GM model's faces (as one tessellated shape) and its polylines, in a
        /// DirectShape of the family's category.
        /// </summary>
        private void AddGeometry(Document familyDoc)
        {
            byte[] nodes = Convert.FromBase64String(GmModel.Model);
            List<List<XYZ>> faces = new List<List<XYZ>>();
            List<List<XYZ>> polyLines = new List<List<XYZ>>();
            List<XYZ> figure = null;
            for (int offset = 0; offset < GmModel.nNodes * GmNodeSize; offset += GmNodeSize)
            {
                short kind = BitConverter.ToInt16(nodes, offset);
                if (kind == FaceStart || kind == PolyLineStart)
                {
                    figure = new List<XYZ>();
                    (kind == FaceStart ? faces : polyLines).Add(figure);
                }
                if (kind != SurfaceColor)
                {
                    figure.Add(Extensions.ConvertMillimetersToFeet(new XYZ(BitConverter.ToDouble(nodes, offset + 4), BitConverter.ToDouble(nodes, offset + 12), BitConverter.ToDouble(nodes, offset + 20))));
                }
            }

            List<GeometryObject> shape = new List<GeometryObject>();
            if (faces.Count > 0)
            {
                TessellatedShapeBuilder builder = new TessellatedShapeBuilder { Target = TessellatedShapeBuilderTarget.AnyGeometry, Fallback = TessellatedShapeBuilderFallback.Mesh };
                builder.OpenConnectedFaceSet(false);
                faces.ForEach(face => builder.AddFace(new TessellatedFace(face, ElementId.InvalidElementId)));
                builder.CloseConnectedFaceSet();
                builder.Build();
                shape.AddRange(builder.GetBuildResult().GetGeometricalObjects());
            }
            foreach (List<XYZ> polyLine in polyLines)
            {
                for (int i = 1; i < polyLine.Count; i++)
                {
                    shape.Add(Line.CreateBound(polyLine[i - 1], polyLine[i]));
                }
            }
            DirectShape.CreateElement(familyDoc, familyDoc.OwnerFamily.FamilyCategory.Id).SetShape(shape);
        }

        /// <summary>
        /// Puts a duct connector of the connection's air side, shape and size at the connection,
        /// facing along its direction, on the outer face of a stub made for it. Supply and exhaust
        /// air leave the unit, extract and outdoor air come in.
        /// </summary>
        private static void AddDuctConnector(Document familyDoc, AhuConnection connection)
        {
            XYZ direction = new XYZ(connection.DirectionX, connection.DirectionY, connection.DirectionZ).Normalize();
            Plane plane = Plane.CreateByNormalAndOrigin(direction, Extensions.ConvertMillimetersToFeet(new XYZ(connection.X, connection.Y, connection.Z)));
            bool round = connection.Diameter > 0;
            CurveArray loop = new CurveArray();
            if (round)
            {
                loop.Append(Arc.Create(plane.Origin, ToFeet(connection.Diameter / 2), 0, Math.PI, plane.XVec, plane.YVec));
                loop.Append(Arc.Create(plane.Origin, ToFeet(connection.Diameter / 2), Math.PI, 2 * Math.PI, plane.XVec, plane.YVec));
            }
            else
            {
                XYZ x = plane.XVec * ToFeet(connection.Width / 2);
                XYZ y = plane.YVec * ToFeet(connection.Height / 2);
                XYZ[] corners = { plane.Origin - x - y, plane.Origin + x - y, plane.Origin + x + y, plane.Origin - x + y };
                for (int i = 0; i < corners.Length; i++)
                {
                    loop.Append(Line.CreateBound(corners[i], corners[(i + 1) % corners.Length]));
                }
            }
            CurveArrArray profile = new CurveArrArray();
            profile.Append(loop);
            Extrusion stub = familyDoc.FamilyCreate.NewExtrusion(true, profile, SketchPlane.Create(familyDoc, plane), -ToFeet(ConnectionStubDepth));
            familyDoc.Regenerate();

            PlanarFace face = stub.get_Geometry(new Options { ComputeReferences = true }).OfType<Solid>()
                .SelectMany(solid => solid.Faces.Cast<Face>()).OfType<PlanarFace>().First(f => f.FaceNormal.IsAlmostEqualTo(direction));
            ConnectorElement connector = ConnectorElement.CreateDuctConnector(familyDoc, BelviLixMgr.DuctSystemTypes[connection.SystemType], round ? ConnectorProfileType.Round : ConnectorProfileType.Rectangular, face.Reference);
            if (round)
            {
                connector.Radius = ToFeet(connection.Diameter / 2);
            }
            else
            {
                connector.Width = ToFeet(connection.Width);
                connector.Height = ToFeet(connection.Height);
            }
            bool leaves = connection.SystemType == MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_SUPPLY || connection.SystemType == MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_EXHAUST;
            connector.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM).Set((int)(leaves ? FlowDirectionType.Out : FlowDirectionType.In));
        }
    }
}
