// Stands in for Autodesk Revit's API (Revit 2020): the geometry a family document is given.
// A mesh model goes in through TessellatedShapeBuilder and DirectShape; an extrusion
// (FamilyItemFactory.NewExtrusion) has a solid whose faces carry references when
// Options.ComputeReferences is set, and a planar face reference is where
// ConnectorElement.CreateDuctConnector puts a connector (at the centre of the face, facing out).
// Nothing is rendered: faces keep only their plane, centre and reference.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Builds simplified geometry for family elements. TessellatedShapeBuilder gathers face sets
    /// between OpenConnectedFaceSet and CloseConnectedFaceSet, and Build turns each set into a
    /// Solid of planar faces when every edge is shared by exactly two polygons, or otherwise into a
    /// fan-triangulated Mesh, depending on Target and Fallback. Extrusion derives its cap and side
    /// faces from its loops and offsets on each BuildGeometry call, and gives them references only
    /// when ComputeReferences is set. Setters on Extrusion and DirectShape go through
    /// Document.Change with an undo action.
    /// </summary>
    public class Options : APIObject
    {
        public bool ComputeReferences { get; set; }
    }

    public class Reference : APIObject
    {
        public Reference(Element element)
        {
            ElementId = element.Id;
        }

        internal Reference(Element element, Face face) : this(element)
        {
            Face = face;
        }

        public ElementId ElementId { get; }

        internal Face Face { get; }
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> objects;

        internal GeometryElement(IEnumerable<GeometryObject> objects)
        {
            this.objects = objects.ToList();
        }

        public IEnumerator<GeometryObject> GetEnumerator() => objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Face : GeometryObject
    {
        public Reference Reference { get; internal set; }
    }

    public class PlanarFace : Face
    {
        internal PlanarFace(XYZ normal, XYZ center, XYZ xVector)
        {
            FaceNormal = normal.Normalize();
            Origin = center;
            Center = center;
            XVector = xVector.Normalize();
            YVector = FaceNormal.CrossProduct(XVector);
        }

        public XYZ FaceNormal { get; }
        public XYZ Origin { get; }
        public XYZ XVector { get; }
        public XYZ YVector { get; }

        internal XYZ Center { get; }
    }

    public class CylindricalFace : Face
    {
        internal CylindricalFace(XYZ origin, XYZ axis)
        {
            Origin = origin;
            Axis = axis;
        }

        public XYZ Origin { get; }
        public XYZ Axis { get; }
    }

    public class FaceArray : APIObject, IEnumerable
    {
        private readonly List<Face> faces;

        internal FaceArray(IEnumerable<Face> faces)
        {
            this.faces = faces.ToList();
        }

        public int Size => faces.Count;
        public bool IsEmpty => faces.Count == 0;

        public Face get_Item(int index) => faces[index];

        public IEnumerator GetEnumerator() => faces.GetEnumerator();
    }

    public class Solid : GeometryObject
    {
        private readonly List<Face> faces;

        internal Solid(IEnumerable<Face> faces)
        {
            this.faces = faces.ToList();
        }

        public FaceArray Faces => new FaceArray(faces);
    }

    public class MeshTriangle : APIObject
    {
        private readonly Mesh mesh;
        private readonly int[] indices;

        internal MeshTriangle(Mesh mesh, int[] indices)
        {
            this.mesh = mesh;
            this.indices = indices;
        }

        public XYZ get_Vertex(int idx) => mesh.Vertices[indices[idx]];

        public uint get_Index(int idx) => (uint)indices[idx];
    }

    public class Mesh : GeometryObject
    {
        private readonly List<int[]> triangles;

        internal Mesh(IList<XYZ> vertices, List<int[]> triangles)
        {
            Vertices = vertices;
            this.triangles = triangles;
        }

        public IList<XYZ> Vertices { get; }
        public int NumTriangles => triangles.Count;

        public MeshTriangle get_Triangle(int idx) => new MeshTriangle(this, triangles[idx]);
    }

    public class TessellatedFace
    {
        public TessellatedFace(IList<XYZ> outerLoopVertices, ElementId materialId)
            : this(new List<IList<XYZ>> { outerLoopVertices }, materialId)
        {
        }

        public TessellatedFace(IList<IList<XYZ>> loops, ElementId materialId)
        {
            Loops = loops.Select(l => (IList<XYZ>)l.ToList()).ToList();
            MaterialId = materialId;
        }

        public ElementId MaterialId { get; }

        internal IList<IList<XYZ>> Loops { get; }
    }

    public class TessellatedShapeBuilderResult
    {
        private readonly List<GeometryObject> objects;

        internal TessellatedShapeBuilderResult(TessellatedShapeBuilderOutcome outcome, List<GeometryObject> objects)
        {
            Outcome = outcome;
            this.objects = objects;
        }

        public TessellatedShapeBuilderOutcome Outcome { get; }

        public IList<GeometryObject> GetGeometricalObjects() => objects.ToList();
    }

    public class TessellatedShapeBuilder
    {
        private readonly List<List<TessellatedFace>> faceSets = new List<List<TessellatedFace>>();
        private List<TessellatedFace> openSet;
        private TessellatedShapeBuilderResult result;

        public TessellatedShapeBuilderTarget Target { get; set; } = TessellatedShapeBuilderTarget.Solid;
        public TessellatedShapeBuilderFallback Fallback { get; set; } = TessellatedShapeBuilderFallback.Mesh;
        public ElementId GraphicsStyleId { get; set; } = ElementId.InvalidElementId;

        /// <summary>
        /// This stub ignores isSolid: Build checks every set for closure regardless. In Revit the
        /// flag says whether the set is meant to bound a solid.
        /// </summary>
        public void OpenConnectedFaceSet(bool isSolid)
        {
            if (openSet != null)
            {
                throw new Exceptions.InvalidOperationException("A face set is already open.");
            }
            openSet = new List<TessellatedFace>();
        }

        public void AddFace(TessellatedFace face)
        {
            if (openSet == null)
            {
                throw new Exceptions.InvalidOperationException("No face set is open.");
            }
            openSet.Add(face);
        }

        public void CloseConnectedFaceSet()
        {
            if (openSet == null)
            {
                throw new Exceptions.InvalidOperationException("No face set is open.");
            }
            faceSets.Add(openSet);
            openSet = null;
        }

        public void Build()
        {
            if (openSet != null)
            {
                throw new Exceptions.InvalidOperationException("A face set is still open.");
            }
            var objects = new List<GeometryObject>();
            var outcome = TessellatedShapeBuilderOutcome.Nothing;
            foreach (var set in faceSets)
            {
                // Only the first loop of each face is used, so inner loops are dropped, although
                // Revit treats them as holes. The faces' MaterialId and the builder's
                // GraphicsStyleId are not carried into the built geometry, whereas Revit keeps
                // them.
                var polygons = set.Select(f => Distinct(f.Loops[0])).Where(p => p.Count >= 3).ToList();
                if (polygons.Count == 0)
                {
                    continue;
                }
                if (Target != TessellatedShapeBuilderTarget.Mesh && IsClosed(polygons))
                {
                    objects.Add(new Solid(polygons.Select(ToFace)));
                    outcome = TessellatedShapeBuilderOutcome.Solid;
                }
                else if (Target == TessellatedShapeBuilderTarget.Solid && Fallback == TessellatedShapeBuilderFallback.Abort)
                {
                    objects.Clear();
                    outcome = TessellatedShapeBuilderOutcome.Nothing;
                    break;
                }
                else
                {
                    objects.Add(ToMesh(polygons));
                    if (outcome == TessellatedShapeBuilderOutcome.Nothing)
                    {
                        outcome = TessellatedShapeBuilderOutcome.Sheet;
                    }
                }
            }
            result = new TessellatedShapeBuilderResult(outcome, objects);
        }

        public TessellatedShapeBuilderResult GetBuildResult()
        {
            return result ?? throw new Exceptions.InvalidOperationException("Build has not been called.");
        }

        private static List<XYZ> Distinct(IList<XYZ> loop)
        {
            var points = new List<XYZ>();
            foreach (var point in loop)
            {
                if (points.Count == 0 || !points[points.Count - 1].IsAlmostEqualTo(point, 1.0e-6))
                {
                    points.Add(point);
                }
            }
            if (points.Count > 1 && points[0].IsAlmostEqualTo(points[points.Count - 1], 1.0e-6))
            {
                points.RemoveAt(points.Count - 1);
            }
            return points;
        }

        /// <summary>A face set is closed when each of its edges is shared by exactly two faces.</summary>
        private static bool IsClosed(List<List<XYZ>> polygons)
        {
            var edges = new Dictionary<string, int>();
            foreach (var polygon in polygons)
            {
                for (var i = 0; i < polygon.Count; i++)
                {
                    var a = Key(polygon[i]);
                    var b = Key(polygon[(i + 1) % polygon.Count]);
                    var edge = string.CompareOrdinal(a, b) < 0 ? a + "|" + b : b + "|" + a;
                    edges[edge] = edges.TryGetValue(edge, out var count) ? count + 1 : 1;
                }
            }
            return edges.Values.All(c => c == 2);
        }

        private static string Key(XYZ point) => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F6};{1:F6};{2:F6}", point.X, point.Y, point.Z);

        private static Face ToFace(List<XYZ> polygon)
        {
            // Newell's method gives the normal of a planar polygon.
            var normal = XYZ.Zero;
            for (var i = 0; i < polygon.Count; i++)
            {
                var a = polygon[i];
                var b = polygon[(i + 1) % polygon.Count];
                normal += new XYZ((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
            }
            var center = polygon.Aggregate(XYZ.Zero, (sum, p) => sum + p) / polygon.Count;
            return new PlanarFace(normal, center, polygon[1] - polygon[0]);
        }

        private static Mesh ToMesh(List<List<XYZ>> polygons)
        {
            var vertices = new List<XYZ>();
            var indexOf = new Dictionary<string, int>();
            var triangles = new List<int[]>();
            foreach (var polygon in polygons)
            {
                var indices = polygon.Select(p =>
                {
                    var key = Key(p);
                    if (!indexOf.TryGetValue(key, out var index))
                    {
                        index = vertices.Count;
                        vertices.Add(p);
                        indexOf[key] = index;
                    }
                    return index;
                }).ToList();
                for (var i = 1; i + 1 < indices.Count; i++)
                {
                    triangles.Add(new[] { indices[0], indices[i], indices[i + 1] });
                }
            }
            return new Mesh(vertices, triangles);
        }
    }

    public class SketchPlane : Element
    {
        private readonly Plane plane;

        private SketchPlane(Document document, Plane plane) : base(document)
        {
            this.plane = plane;
        }

        public static SketchPlane Create(Document document, Plane plane)
        {
            document.CheckModifiable();
            return document.AddElement(new SketchPlane(document, plane));
        }

        public Plane GetPlane() => plane;
    }

    public abstract class GenericForm : Element
    {
        internal GenericForm(Document document, bool isSolid) : base(document)
        {
            IsSolid = isSolid;
        }

        public bool IsSolid { get; }
    }

    public class Extrusion : GenericForm
    {
        private readonly List<List<Curve>> loops;
        private readonly Plane plane;
        private double startOffset;
        private double endOffset;

        internal Extrusion(Document document, bool isSolid, List<List<Curve>> loops, Plane plane, double end) : base(document, isSolid)
        {
            this.loops = loops;
            this.plane = plane;
            endOffset = end;
            Category = document.OwnerFamily?.FamilyCategory;
        }

        public double StartOffset
        {
            get => startOffset;
            set
            {
                var old = startOffset;
                Document.Change(() => startOffset = value, () => startOffset = old);
            }
        }

        public double EndOffset
        {
            get => endOffset;
            set
            {
                var old = endOffset;
                Document.Change(() => endOffset = value, () => endOffset = old);
            }
        }

        internal static bool IsClosedLoop(List<Curve> loop)
        {
            for (var i = 0; i < loop.Count; i++)
            {
                var next = loop[(i + 1) % loop.Count];
                if (!loop[i].GetEndPoint(1).IsAlmostEqualTo(next.GetEndPoint(0), 1.0e-6))
                {
                    return false;
                }
            }
            return true;
        }

        internal override IList<GeometryObject> BuildGeometry(Options options)
        {
            var normal = plane.Normal;
            var up = endOffset >= startOffset ? normal : normal.Negate();
            var outer = loops[0];
            var center = LoopCenter(outer);
            var faces = new List<Face>
            {
                new PlanarFace(up.Negate(), center + normal * startOffset, plane.XVec),
                new PlanarFace(up, center + normal * endOffset, plane.XVec),
            };
            var middle = (startOffset + endOffset) / 2;
            foreach (var curve in loops.SelectMany(l => l))
            {
                if (curve is Arc arc)
                {
                    faces.Add(new CylindricalFace(arc.Center + normal * startOffset, normal));
                    continue;
                }
                var start = curve.GetEndPoint(0);
                var end = curve.GetEndPoint(1);
                var midpoint = (start + end) / 2;
                var outward = (end - start).CrossProduct(normal).Normalize();
                if (outward.DotProduct(midpoint - center) < 0)
                {
                    outward = outward.Negate();
                }
                faces.Add(new PlanarFace(outward, midpoint + normal * middle, (end - start).Normalize()));
            }
            if (options.ComputeReferences)
            {
                foreach (var face in faces)
                {
                    face.Reference = new Reference(this, face);
                }
            }
            return new List<GeometryObject> { new Solid(faces) };
        }

        /// <summary>Centre of the loop's extent in its plane (the centre of a rectangle or a circle).</summary>
        private XYZ LoopCenter(List<Curve> loop)
        {
            var points = new List<XYZ>();
            foreach (var curve in loop)
            {
                points.Add(curve.GetEndPoint(0));
                if (curve is Arc arc)
                {
                    for (var i = 0; i < 4; i++)
                    {
                        var angle = i * Math.PI / 2;
                        var direction = plane.XVec * Math.Cos(angle) + plane.YVec * Math.Sin(angle);
                        points.Add(arc.Center + direction * arc.Radius);
                    }
                }
            }
            var us = points.Select(p => (p - plane.Origin).DotProduct(plane.XVec)).ToList();
            var vs = points.Select(p => (p - plane.Origin).DotProduct(plane.YVec)).ToList();
            return plane.Origin + plane.XVec * ((us.Min() + us.Max()) / 2) + plane.YVec * ((vs.Min() + vs.Max()) / 2);
        }
    }

    public class DirectShape : Element
    {
        private List<GeometryObject> shape = new List<GeometryObject>();

        private DirectShape(Document document, Category category) : base(document)
        {
            Category = category;
        }

        public string ApplicationId { get; set; }
        public string ApplicationDataId { get; set; }

        public static DirectShape CreateElement(Document document, ElementId categoryId)
        {
            document.CheckModifiable();
            var category = categoryId == null ? null : document.GetCategory((BuiltInCategory)categoryId.IntegerValue);
            if (category == null)
            {
                throw new Exceptions.ArgumentException("The category cannot be used for a DirectShape.", "categoryId");
            }
            return document.AddElement(new DirectShape(document, category));
        }

        public void SetShape(IList<GeometryObject> shape)
        {
            if (shape == null || shape.Any(g => !(g is Solid || g is Mesh || g is Curve)))
            {
                throw new Exceptions.ArgumentException("The shape holds geometry that a DirectShape cannot take.", "shape");
            }
            var old = this.shape;
            var geometry = shape.ToList();
            Document.Change(() => this.shape = geometry, () => this.shape = old);
        }

        internal override IList<GeometryObject> BuildGeometry(Options options) => shape.ToList();
    }
}
