// Part of the netDxf stand-in (netDxf is not served here): the ASCII DXF reader behind
// DxfDocument.Load. A DXF file is a list of group code / value line pairs; "0" pairs start a section,
// a block or an entity. Read here: the BLOCKS section (BLOCK ... ENDBLK) and the ENTITIES section,
// with the entity kinds INSERT, 3DFACE, LINE, SPLINE, CIRCLE and LWPOLYLINE; other entities and
// sections are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using netDxf.Blocks;
using netDxf.Entities;

namespace netDxf
{
    internal class DxfReader
    {
        private readonly List<int> codes = new List<int>();
        private readonly List<string> values = new List<string>();
        private int pos;

        /// <summary>
        /// Only ASCII text is read. netDxf also loads binary DXF, whose sentinel first line is not
        /// an integer group code, so such a file gives null here.
        /// </summary>
        internal static DxfDocument Read(string[] lines)
        {
            DxfReader reader = new DxfReader();
            if (lines.Length % 2 != 0)
                return null;
            for (int i = 0; i < lines.Length; i += 2)
            {
                int code;
                if (!int.TryParse(lines[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
                    return null;
                reader.codes.Add(code);
                reader.values.Add(lines[i + 1].Trim());
            }
            if (!reader.values.Contains("SECTION"))
                return null;
            return reader.ReadDocument();
        }

        private bool At(string value)
        {
            return pos < codes.Count && codes[pos] == 0 && values[pos] == value;
        }

        private DxfDocument ReadDocument()
        {
            DxfDocument document = new DxfDocument();
            Dictionary<string, Block> blocks = new Dictionary<string, Block>(StringComparer.OrdinalIgnoreCase);
            List<Insert> inserts = new List<Insert>();

            while (pos < codes.Count)
            {
                if (!At("SECTION"))
                {
                    pos++;
                    continue;
                }
                pos++;
                string name = pos < codes.Count && codes[pos] == 2 ? values[pos] : "";
                while (pos < codes.Count && codes[pos] != 0)
                    pos++;
                while (pos < codes.Count && !At("ENDSEC"))
                {
                    if (name == "ENTITIES")
                    {
                        EntityObject entity = ReadEntity(inserts);
                        if (entity != null)
                            document.Add(entity);
                    }
                    else if (name == "BLOCKS" && At("BLOCK"))
                    {
                        Block block = ReadBlock(inserts);
                        blocks[block.Name] = block;
                    }
                    else
                    {
                        pos++;
                    }
                }
            }

            foreach (Insert insert in inserts)
            {
                Block block;
                if (blocks.TryGetValue(insert.BlockName, out block))
                    insert.Block = block;
            }
            return document;
        }

        private Block ReadBlock(List<Insert> inserts)
        {
            string name = "";
            pos++;
            while (pos < codes.Count && codes[pos] != 0)
            {
                if (codes[pos] == 2)
                    name = values[pos];
                pos++;
            }
            Block block = new Block(name);
            while (pos < codes.Count && !At("ENDBLK") && !At("ENDSEC"))
            {
                EntityObject entity = ReadEntity(inserts);
                if (entity != null)
                    block.Entities.Add(entity);
            }
            if (At("ENDBLK"))
            {
                pos++;
                while (pos < codes.Count && codes[pos] != 0)
                    pos++;
            }
            return block;
        }

        /// <summary>
        /// Reads the entity at the current "0" pair up to the next "0" pair; null for kinds not read.
        /// </summary>
        private EntityObject ReadEntity(List<Insert> inserts)
        {
            string kind = values[pos];
            int start = ++pos;
            while (pos < codes.Count && codes[pos] != 0)
                pos++;
            int end = pos;

            // Only six entity kinds are built. netDxf also reads arcs, ellipses, old-style
            // polylines, texts, hatches and more; here those give null and are dropped from the
            // document and from blocks.
            switch (kind)
            {
                case "LINE":
                    return new Line { StartPoint = Point(start, end, 10), EndPoint = Point(start, end, 11) };
                case "3DFACE":
                    Vector3 third = Point(start, end, 12);
                    return new Face3d
                    {
                        FirstVertex = Point(start, end, 10),
                        SecondVertex = Point(start, end, 11),
                        ThirdVertex = third,
                        FourthVertex = Has(start, end, 13) ? Point(start, end, 13) : third
                    };
                case "CIRCLE":
                    Vector3 circleNormal = Normal(start, end);
                    return new Circle
                    {
                        Center = ToWorld(Point(start, end, 10), circleNormal),
                        Normal = circleNormal,
                        Radius = Number(start, end, 40, 0)
                    };
                case "INSERT":
                    Vector3 insertNormal = Normal(start, end);
                    Insert insert = new Insert
                    {
                        BlockName = Text(start, end, 2),
                        Position = ToWorld(Point(start, end, 10), insertNormal),
                        Scale = new Vector3(Number(start, end, 41, 1), Number(start, end, 42, 1), Number(start, end, 43, 1)),
                        Rotation = Number(start, end, 50, 0),
                        Normal = insertNormal
                    };
                    inserts.Add(insert);
                    return insert;
                case "LWPOLYLINE":
                    LwPolyline polyline = new LwPolyline
                    {
                        Normal = Normal(start, end),
                        IsClosed = ((int)Number(start, end, 70, 0) & 1) != 0
                    };
                    // Bulges (code 42) and widths are not read here, so every segment comes out
                    // straight, whereas netDxf keeps them on each LwPolylineVertex.
                    for (int i = start; i < end; i++)
                    {
                        if (codes[i] == 10)
                            polyline.Vertexes.Add(new LwPolylineVertex { Position = new Vector2(Parse(values[i]), 0) });
                        else if (codes[i] == 20 && polyline.Vertexes.Count > 0)
                        {
                            LwPolylineVertex last = polyline.Vertexes[polyline.Vertexes.Count - 1];
                            last.Position = new Vector2(last.Position.X, Parse(values[i]));
                        }
                    }
                    return polyline;
                case "SPLINE":
                    Spline spline = new Spline { Degree = (int)Number(start, end, 71, 3) };
                    // Fit points (codes 11/21/31) are not read here, unlike netDxf, whose Spline
                    // keeps them in FitPoints.
                    for (int i = start; i < end; i++)
                    {
                        if (codes[i] == 40)
                            spline.Knots.Add(Parse(values[i]));
                        else if (codes[i] == 41)
                            spline.Weights.Add(Parse(values[i]));
                        else if (codes[i] == 10)
                            spline.ControlPoints.Add(new Vector3(Parse(values[i]), 0, 0));
                        else if ((codes[i] == 20 || codes[i] == 30) && spline.ControlPoints.Count > 0)
                        {
                            Vector3 p = spline.ControlPoints[spline.ControlPoints.Count - 1];
                            if (codes[i] == 20)
                                p.Y = Parse(values[i]);
                            else
                                p.Z = Parse(values[i]);
                            spline.ControlPoints[spline.ControlPoints.Count - 1] = p;
                        }
                    }
                    return spline;
                default:
                    return null;
            }
        }

        private static double Parse(string value)
        {
            return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private bool Has(int start, int end, int code)
        {
            return codes.IndexOf(code, start, end - start) >= 0;
        }

        private string Text(int start, int end, int code)
        {
            int i = codes.IndexOf(code, start, end - start);
            return i >= 0 ? values[i] : "";
        }

        private double Number(int start, int end, int code, double missing)
        {
            int i = codes.IndexOf(code, start, end - start);
            return i >= 0 ? Parse(values[i]) : missing;
        }

        /// <summary>The point of group codes xCode, xCode + 10, xCode + 20 (e.g. 10/20/30).</summary>
        private Vector3 Point(int start, int end, int xCode)
        {
            return new Vector3(Number(start, end, xCode, 0), Number(start, end, xCode + 10, 0), Number(start, end, xCode + 20, 0));
        }

        /// <summary>The extrusion direction (210/220/230), (0, 0, 1) when not given.</summary>
        private Vector3 Normal(int start, int end)
        {
            return new Vector3(Number(start, end, 210, 0), Number(start, end, 220, 0), Number(start, end, 230, 1));
        }

        /// <summary>
        /// From the object coordinate system of an entity with this normal to world coordinates, by the
        /// DXF arbitrary axis rule.
        /// </summary>
        private static Vector3 ToWorld(Vector3 p, Vector3 normal)
        {
            double nl = Math.Sqrt(normal.X * normal.X + normal.Y * normal.Y + normal.Z * normal.Z);
            double nx = normal.X / nl, ny = normal.Y / nl, nz = normal.Z / nl;
            double ax, ay, az;
            if (Math.Abs(nx) < 1.0 / 64 && Math.Abs(ny) < 1.0 / 64)
            {
                // (0, 1, 0) x N
                ax = nz; ay = 0; az = -nx;
            }
            else
            {
                // (0, 0, 1) x N
                ax = -ny; ay = nx; az = 0;
            }
            double al = Math.Sqrt(ax * ax + ay * ay + az * az);
            ax /= al; ay /= al; az /= al;
            // Ay = N x Ax
            double bx = ny * az - nz * ay, by = nz * ax - nx * az, bz = nx * ay - ny * ax;
            return new Vector3(
                p.X * ax + p.Y * bx + p.Z * nx,
                p.X * ay + p.Y * by + p.Z * ny,
                p.X * az + p.Y * bz + p.Z * nz);
        }
    }
}
