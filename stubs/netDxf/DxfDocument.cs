// Stand-in for netDxf's DxfDocument (netDxf is not served here): loads an ASCII DXF file and keeps the
// model-space entities of its ENTITIES section by kind, and the blocks of its BLOCKS section that
// INSERT entities refer to by name.
using System.Collections.Generic;
using netDxf.Entities;

namespace netDxf
{
    public class DxfDocument
    {
        internal DxfDocument()
        {
        }

        public List<Insert> Inserts { get; } = new List<Insert>();

        public List<Face3d> Faces3d { get; } = new List<Face3d>();

        public List<Line> Lines { get; } = new List<Line>();

        public List<Spline> Splines { get; } = new List<Spline>();

        public List<Circle> Circles { get; } = new List<Circle>();

        public List<LwPolyline> LwPolylines { get; } = new List<LwPolyline>();

        /// <summary>
        /// Reads an ASCII DXF file. Returns null when the text is not DXF (a group code that is not an
        /// integer, an odd number of lines, or no SECTION); a missing file throws.
        /// </summary>
        public static DxfDocument Load(string file)
        {
            return DxfReader.Read(System.IO.File.ReadAllLines(file));
        }

        internal void Add(EntityObject entity)
        {
            if (entity is Insert)
                Inserts.Add((Insert)entity);
            else if (entity is Face3d)
                Faces3d.Add((Face3d)entity);
            else if (entity is Line)
                Lines.Add((Line)entity);
            else if (entity is Spline)
                Splines.Add((Spline)entity);
            else if (entity is Circle)
                Circles.Add((Circle)entity);
            else if (entity is LwPolyline)
                LwPolylines.Add((LwPolyline)entity);
        }
    }
}
