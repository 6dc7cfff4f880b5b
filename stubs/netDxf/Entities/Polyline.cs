// Stand-in for netDxf's Entities.Polyline and PolylineVertex (netDxf is not served here): a 3D
// polyline, as Spline.ToPolyline makes it.
using System.Collections.Generic;

namespace netDxf.Entities
{
    public class Polyline : EntityObject
    {
        public List<PolylineVertex> Vertexes { get; } = new List<PolylineVertex>();
    }

    public class PolylineVertex
    {
        public Vector3 Position { get; set; }
    }
}
