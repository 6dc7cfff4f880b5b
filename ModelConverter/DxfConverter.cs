/*
 * Reads a DXF drawing with netDxf and rebuilds its geometry as a C3dGmodel, which is then written
 * into a caller's memory stream. ConvertToGmModel goes through ToGmModel, which fills a fresh
 * model in GetModel and swaps it in for the caller's. GetModel walks the document's entity
 * collections, gated by the constructor flags, and hands each entity to a Draw method. An insert
 * is expanded by converting its block's entities into a separate model, scaling it and moving it
 * into the insert's frame before appending it; nested inserts recurse the same way. Lines,
 * splines, faces and circles become polylines, polyfaces or circular faces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Qdraw;
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using DxfFile = netDxf.DxfDocument;
using DxfEntity = netDxf.Entities.EntityObject;
using DxfVector = netDxf.Vector3;


namespace ModelConverter
{
    public class DxfConverter
    {
        /// <summary>
        /// The path is only read when a conversion runs; a null or empty value makes ToGmModel stop
        /// before loading.
        /// </summary>
        private readonly string dxfFileName;
        /// <summary>
        /// These flags choose which top-level entity kinds GetModel draws; entities inside blocks
        /// are drawn regardless of them.
        /// </summary>
        private bool DrawInserts;
        private bool DrawFace3d;
        private bool DrawSplines;
        private bool DrawLines;
        private bool DrawCircles;

        public DxfConverter(string fileNameForDxf, bool drawInserts, bool draw3dFaces, bool drawSplines, bool drawLines, bool drawCircles)
        {
            dxfFileName = fileNameForDxf;
            DrawInserts = drawInserts;
            DrawFace3d = draw3dFaces;
            DrawSplines = drawSplines;
            DrawLines = drawLines;
            DrawCircles = drawCircles;
        }



        /// <summary>
        /// The status from ToGmModel is ignored: on an empty file name or a null load the empty
        /// model created here is serialized, and its node count is returned.
        /// </summary>
        public int ConvertToGmModel(ref MemoryStream ms)
        {
            C3dGmodel model = new C3dGmodel();
            ToGmModel(ref model);
            model.getGmModel(ref ms);
            return model.nmbOfNodes();
        }

        /// <summary>
        /// Loads dxf file and converts it into GModel
        /// </summary>
        /// <param name="model">C3dGModel to convert into</param>
        private int ToGmModel(ref C3dGmodel model)
        {
            if (string.IsNullOrEmpty(dxfFileName))
                return -1;
            DxfFile fileDxf = DxfFile.Load(dxfFileName);
            if (fileDxf == null)
                return -2;
            // Geometry is built in a separate model and swapped in only after GetModel finishes,
            // so the caller's model is replaced rather than added to.
            C3dGmodel tempModel = new C3dGmodel();

            tempModel.addSurfaceColor(100, 169, 172, 182);

            GetModel(tempModel, fileDxf);
            // The old model is reset before the ref parameter is pointed at the new one, so the
            // caller's variable ends up referring to tempModel.
            model.reset();
            model = tempModel;

            return 0;            
        }

        private void GetModel(C3dGmodel model, DxfFile dxfFile)
        {
            if (DrawInserts) {
                foreach (Insert entity in dxfFile.Inserts) {
                    DrawInsert(model, entity);
                }
            }
            if (DrawFace3d) {
                foreach (Face3d face in dxfFile.Faces3d) {
                    DrawFace3D(model, face);
                }
            }
            if (DrawLines) {
                foreach (Line line in dxfFile.Lines) {
                    DrawLine(model, line);
                }
            }
            if (DrawSplines) {
                foreach (Spline spline in dxfFile.Splines) {
                    DrawSpline(model, spline);
                }
            }
            if (DrawCircles) {
                foreach(Circle circle in dxfFile.Circles) {
                    DrawCircle(model, circle);
                }
            }


            // LwPolylines are drawn whatever the flags say, while top-level Polyline entities are
            // not read at all.
            foreach (LwPolyline pLine in dxfFile.LwPolylines) {
                DrawPolyLine(model, pLine);
            }
        }

        /// <summary>
        /// Draws a block's entities at the block's own origin; nested inserts recurse through
        /// DrawInsert, and any entity kind not tested here, such as a spline, is skipped.
        /// </summary>
        private static void ConvertToGModel(C3dGmodel model, Block block)
        {
            foreach (DxfEntity entity in block.Entities) {
                if (entity is Insert) {
                    DrawInsert(model, entity as Insert);
                } else if (entity is LwPolyline) {
                    DrawPolyLine(model, entity as LwPolyline);
                } else if (entity is Circle) {
                    DrawCircle(model, entity);
                } else if (entity is Face3d) {
                    DrawFace3D(model, entity);
                } else if (entity is Line) {
                    DrawLine(model, entity);
                }
            }
        }

        private static void DrawInsert(C3dGmodel model, Insert insert) 
        {
            // The block is built in its own model so that the scale and move below act on the
            // block's geometry alone before it joins the main model.
            var tmpModel = new C3dGmodel();
            if (insert.Block != null)
            {
                ConvertToGModel(tmpModel, insert.Block);
                // The cleaned normal is written back onto the insert entity, so the DXF document
                // itself is changed.
                insert.Normal = MakeVerySmallValueToZero(insert.Normal);
                DxfVector scale = insert.Scale;

                C3dPoint location = new C3dPoint
                {
                    x = insert.Position.X,
                    y = insert.Position.Y,
                    z = insert.Position.Z
                };

                // The starting x axis runs along X, flipped when the Y scale is negative, so a Y
                // scale of -2 starts it at (-1, 0, 0).
                C3dVector x = new C3dVector {dx = scale.Y < 0 ? -1 : 1};
                C3dVector z = new C3dVector { dx = insert.Normal.X, dy = insert.Normal.Y, dz = insert.Normal.Z };
                
                bool xIsParallelToNormal = IsSameOrOppositeDirection(x, z);
                
                // A normal along the X axis would leave x and z with no plane between them, so x
                // is replaced by a Z direction whose sign depends on the normal's direction and
                // the Y scale's sign.
                if (xIsParallelToNormal)
                {
                    if (z.dx > 0)
                    {
                        x.set(0, 0, ((scale.Y < 0) ? 1 : -1));
                    }
                    else
                    {
                        x.set(0, 0, ((scale.Y < 0) ? -1 : 1));
                    }
                }
                // The insert's rotation (degrees) turns the x axis about the normal:
                // x cos(r) + (n x x) sin(r), with n the unit normal.
                double angle = insert.Rotation * Math.PI / 180, n = Math.Sqrt(z.dx * z.dx + z.dy * z.dy + z.dz * z.dz);
                // For example, rotation 90 with normal (0, 0, 1) and x (1, 0, 0) gives angle pi/2
                // and n 1, so x becomes (0, 1, 0).
                x.set(x.dx * Math.Cos(angle) + (z.dy * x.dz - z.dz * x.dy) / n * Math.Sin(angle),
                      x.dy * Math.Cos(angle) + (z.dz * x.dx - z.dx * x.dz) / n * Math.Sin(angle),
                      x.dz * Math.Cos(angle) + (z.dx * x.dy - z.dy * x.dx) / n * Math.Sin(angle));
                // Scaling happens before the move so it acts along the block's own axes about its
                // origin.
                tmpModel.scale(scale.X, scale.Y, scale.Z);

                // Maps the frame at the origin with x axis (1, 0, 0) and z axis (0, 0, 1) onto the
                // insert position with the computed x axis and the normal as z axis.
                tmpModel.moveAndRotate(new C3dPoint(), new C3dVector{dx = 1}, new C3dVector{dz = 1}, location, x, z);

                model.appendModeldataFrom(tmpModel);
            }
        }

        private static bool IsSameOrOppositeDirection(C3dVector vectorA, C3dVector vectorB)
        {
            // The angle is compared to 0 and to pi with a tolerance of 1e-8 radians.
            double angle = vectorA.angleTo(vectorB);
            if (Math.Abs(angle) < 0.00000001)
            {
                return true;
            }
            else if (Math.Abs(angle - Math.PI) < 0.00000001)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Some vectors has a little wrong direction because of # issues. Fix it here
        /// </summary>
        private static DxfVector MakeVerySmallValueToZero(DxfVector vector)
        {
            // Each component is cleaned separately, and the caller must assign the returned vector
            // back to keep the result.
            vector.X = MakeVerySmallValueToZero(vector.X);
            vector.Y = MakeVerySmallValueToZero(vector.Y);
            vector.Z = MakeVerySmallValueToZero(vector.Z);
            return vector;
        }

        private static double MakeVerySmallValueToZero(double value)
        {
            // For example, 5e-7 becomes 0, while -2e-6 is kept as it is.
            if (Math.Abs(value) < 0.000001)
            {
                value = 0;
            }
            return value;
        }

        private static void DrawPolyLine(C3dGmodel model, LwPolyline line) 
        {
            List<C3dPoint> vertexes = new List<C3dPoint>();

            foreach (LwPolylineVertex vertex in line.Vertexes) {
                // The 2D vertices are placed in the plane the normal points to: a Y component
                // above 0.001 puts them in XZ, else an X component above 0.001 puts them in YZ,
                // else in XY. Y is tested first, so a normal of (0.7, 0.7, 0) goes to XZ. The
                // polyline's elevation is not used.
                if (Math.Abs(line.Normal.Y) > 0.001)
                    vertexes.Add(new C3dPoint { x = vertex.Position.X,  z = vertex.Position.Y });
                else if (Math.Abs(line.Normal.X) > 0.001)
                    vertexes.Add(new C3dPoint { y = vertex.Position.X,  z = vertex.Position.Y });
                else
                    vertexes.Add(new C3dPoint { x = vertex.Position.X, y = vertex.Position.Y } );
            }
            if (line.IsClosed) {
                // A closed polyline is drawn open with a new copy of the first point appended, so
                // the outline returns to its start.
                vertexes.Add(new C3dPoint { x = vertexes[0].x, y = vertexes[0].y, z = vertexes[0].z});
            }
            
            model.addPolyLine(vertexes.ToArray(), (short)1);
        }

        /// <summary>
        /// Keeps each vertex's full 3D position; DrawSpline uses it for the polyline it gets from a
        /// spline.
        /// </summary>
        private static void DrawPolyLine(C3dGmodel model, Polyline line) 
        {
            List<C3dPoint> vertexes = new List<C3dPoint>();

            foreach (PolylineVertex vertex in line.Vertexes) {
                vertexes.Add(new C3dPoint { x = vertex.Position.X, y = vertex.Position.Y, z = vertex.Position.Z });
            }
            model.addPolyLine(vertexes.ToArray(), (short)1);
        }

        private static void DrawLine(C3dGmodel model, DxfEntity entity) 
        {
            List<C3dPoint> vertexes = new List<C3dPoint>();

            Line line = entity as Line;
            if (line == null) return;
            vertexes.Add(new C3dPoint { x = line.StartPoint.X, y = line.StartPoint.Y, z = line.StartPoint.Z});
            vertexes.Add(new C3dPoint { x = line.EndPoint.X, y = line.EndPoint.Y, z = line.EndPoint.Z});

            model.addPolyLine(vertexes.ToArray(), (short)1);
        }

        private static void DrawSpline(C3dGmodel model, DxfEntity entity) 
        {
            Spline spline = entity as Spline;
            if (spline == null) return;

            // The spline is drawn as the polyline the library builds from it with a precision
            // argument of 3, not as a curve.
            DrawPolyLine(model, spline.ToPolyline(3));

        }
        
        private static void DrawFace3D(C3dGmodel model, DxfEntity entity) 
        {
            List<C3dPoint> vertexes = new List<C3dPoint>();

            Face3d face = entity as Face3d;
            if (face == null) return;

            C3dPoint vertex1 = new C3dPoint { x = face.FirstVertex.X, y = face.FirstVertex.Y, z = face.FirstVertex.Z };
            C3dPoint vertex2 = new C3dPoint { x = face.SecondVertex.X, y = face.SecondVertex.Y, z = face.SecondVertex.Z };
            C3dPoint vertex3 = new C3dPoint { x = face.ThirdVertex.X, y = face.ThirdVertex.Y, z = face.ThirdVertex.Z };
            C3dPoint vertex4 = new C3dPoint { x = face.FourthVertex.X, y = face.FourthVertex.Y, z = face.FourthVertex.Z };

            vertexes.Add(vertex1);
            vertexes.Add(vertex2);
            vertexes.Add(vertex3);
            // A fourth vertex within 1e-7 of the third is dropped, so a face whose last two
            // corners coincide is added as a triangle.
            if (vertex3.distanceTo(vertex4) > 0.0000001) {
                vertexes.Add(vertex4);
            }

            model.addPolyFace(vertexes.ToArray(), (short)1);
        }

        private static void DrawCircle(C3dGmodel model, DxfEntity entity)
        {
            Circle circle = entity as Circle;
            if (circle != null) {
                circle.Center = MakeVerySmallValueToZero(circle.Center);
                circle.Normal = MakeVerySmallValueToZero(circle.Normal);
                C3dPoint position = new C3dPoint { x = circle.Center.X, y = circle.Center.Y, z = circle.Center.Z };
                C3dVector normal = new C3dVector { dx = circle.Normal.X, dy = circle.Normal.Y, dz = circle.Normal.Z };
                // Passes the radius and a value 2.5% larger, so a radius of 10 gives 10 and 10.25.
                model.addCircularFace(position, normal, circle.Radius, circle.Radius* 1.025, (short)1);
            }
        }

    }
}
