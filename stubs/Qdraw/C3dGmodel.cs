// Stand-in for Qdraw's C3dGmodel (the Qdraw library is not available): a geometry model kept in memory
// as a list of nodes, written out by getGmModel as 28 bytes a node (as GmModel counts them).
//
// Node layout (little-endian, 28 bytes):
//   bytes  0-1   Int16  kind   1 = surface colour, 2 = polyline start, 3 = polyline point,
//                              4 = face start, 5 = face point
//   bytes  2-3   Int16  colour the colour the element was added with (for a surface colour node,
//                              its number)
//   bytes  4-11  Double x      (surface colour: red)
//   bytes 12-19  Double y      (surface colour: green)
//   bytes 20-27  Double z      (surface colour: blue)
// A polyline is one start node and a point node for each further vertex; a face (closed polygon) is
// one face start node and a face point node for each further corner. A circular face (ring) is stored
// as CircleSegments four-cornered faces.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Qdraw
{
    public class C3dGmodel
    {
        private const short SurfaceColor = 1;
        private const short PolyLineStart = 2;
        private const short PolyLinePoint = 3;
        private const short FaceStart = 4;
        private const short FacePoint = 5;
        private const int CircleSegments = 24;

        private struct Node
        {
            public short Kind;
            public short Color;
            public double X;
            public double Y;
            public double Z;
        }

        private readonly List<Node> nodes = new List<Node>();

        public int nmbOfNodes()
        {
            return nodes.Count;
        }

        public void reset()
        {
            nodes.Clear();
        }

        /// <summary>Writes the nodes to the stream, 28 bytes each (layout at the top of this file).</summary>
        public void getGmModel(ref MemoryStream ms)
        {
            using (BinaryWriter writer = new BinaryWriter(ms, Encoding.UTF8, true))
            {
                foreach (Node node in nodes)
                {
                    writer.Write(node.Kind);
                    writer.Write(node.Color);
                    writer.Write(node.X);
                    writer.Write(node.Y);
                    writer.Write(node.Z);
                }
            }
        }

        public void addSurfaceColor(int number, int red, int green, int blue)
        {
            nodes.Add(new Node { Kind = SurfaceColor, Color = (short)number, X = red, Y = green, Z = blue });
        }

        public void addPolyLine(C3dPoint[] points, short color)
        {
            for (int i = 0; i < points.Length; i++)
            {
                nodes.Add(new Node { Kind = i == 0 ? PolyLineStart : PolyLinePoint, Color = color, X = points[i].x, Y = points[i].y, Z = points[i].z });
            }
        }

        public void addPolyFace(C3dPoint[] points, short color)
        {
            for (int i = 0; i < points.Length; i++)
            {
                nodes.Add(new Node { Kind = i == 0 ? FaceStart : FacePoint, Color = color, X = points[i].x, Y = points[i].y, Z = points[i].z });
            }
        }

        /// <summary>
        /// A flat ring around the centre, perpendicular to the normal, from the inner to the outer
        /// radius, as CircleSegments four-cornered faces.
        /// </summary>
        public void addCircularFace(C3dPoint center, C3dVector normal, double innerRadius, double outerRadius, short color)
        {
            // Two unit axes in the plane of the ring: u = normal x (X or, for a normal near X, Y), v = n x u.
            double nl = normal.length();
            double nx = normal.dx / nl, ny = normal.dy / nl, nz = normal.dz / nl;
            double ux, uy, uz;
            if (Math.Abs(nx) > 0.9)
            {
                ux = -nz; uy = 0; uz = nx;
            }
            else
            {
                ux = 0; uy = nz; uz = -ny;
            }
            double ul = Math.Sqrt(ux * ux + uy * uy + uz * uz);
            ux /= ul; uy /= ul; uz /= ul;
            double vx = ny * uz - nz * uy, vy = nz * ux - nx * uz, vz = nx * uy - ny * ux;

            Func<double, int, C3dPoint> at = (radius, i) =>
            {
                double a = 2 * Math.PI * i / CircleSegments;
                double c = Math.Cos(a) * radius, s = Math.Sin(a) * radius;
                return new C3dPoint { x = center.x + c * ux + s * vx, y = center.y + c * uy + s * vy, z = center.z + c * uz + s * vz };
            };
            for (int i = 0; i < CircleSegments; i++)
            {
                addPolyFace(new[] { at(innerRadius, i), at(outerRadius, i), at(outerRadius, i + 1), at(innerRadius, i + 1) }, color);
            }
        }

        /// <summary>Scales every point about the origin.</summary>
        public void scale(double sx, double sy, double sz)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                Node node = nodes[i];
                if (node.Kind == SurfaceColor)
                    continue;
                node.X *= sx;
                node.Y *= sy;
                node.Z *= sz;
                nodes[i] = node;
            }
        }

        /// <summary>
        /// Moves every point from the frame (fromOrigin, fromX, fromZ) to the frame (toOrigin, toX, toZ):
        /// a point keeps its coordinates relative to the frame. Each frame's x axis is fromX/toX made
        /// perpendicular to its z axis; its y axis is z x x.
        /// </summary>
        public void moveAndRotate(C3dPoint fromOrigin, C3dVector fromX, C3dVector fromZ, C3dPoint toOrigin, C3dVector toX, C3dVector toZ)
        {
            double[] from = Frame(fromX, fromZ);
            double[] to = Frame(toX, toZ);
            for (int i = 0; i < nodes.Count; i++)
            {
                Node node = nodes[i];
                if (node.Kind == SurfaceColor)
                    continue;
                double px = node.X - fromOrigin.x, py = node.Y - fromOrigin.y, pz = node.Z - fromOrigin.z;
                double lx = px * from[0] + py * from[1] + pz * from[2];
                double ly = px * from[3] + py * from[4] + pz * from[5];
                double lz = px * from[6] + py * from[7] + pz * from[8];
                node.X = toOrigin.x + lx * to[0] + ly * to[3] + lz * to[6];
                node.Y = toOrigin.y + lx * to[1] + ly * to[4] + lz * to[7];
                node.Z = toOrigin.z + lx * to[2] + ly * to[5] + lz * to[8];
                nodes[i] = node;
            }
        }

        public void appendModeldataFrom(C3dGmodel other)
        {
            nodes.AddRange(other.nodes);
        }

        // The unit axes x, y, z of a frame, as { xx, xy, xz, yx, yy, yz, zx, zy, zz }.
        private static double[] Frame(C3dVector x, C3dVector z)
        {
            double zl = z.length();
            double zx = z.dx / zl, zy = z.dy / zl, zz = z.dz / zl;
            double d = x.dx * zx + x.dy * zy + x.dz * zz;
            double xx = x.dx - d * zx, xy = x.dy - d * zy, xz = x.dz - d * zz;
            double xl = Math.Sqrt(xx * xx + xy * xy + xz * xz);
            xx /= xl; xy /= xl; xz /= xl;
            return new[] { xx, xy, xz, zy * xz - zz * xy, zz * xx - zx * xz, zx * xy - zy * xx, zx, zy, zz };
        }
    }
}
