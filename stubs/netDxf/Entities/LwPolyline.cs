// Stand-in for netDxf's Entities.LwPolyline and LwPolylineVertex (netDxf is not served here): an
// LWPOLYLINE entity; vertex positions stay 2D in the polyline's object coordinate system.
using System.Collections.Generic;

namespace netDxf.Entities
{
    public class LwPolyline : EntityObject
    {
        public List<LwPolylineVertex> Vertexes { get; } = new List<LwPolylineVertex>();

        public Vector3 Normal { get; set; } = new Vector3(0, 0, 1);

        public bool IsClosed { get; set; }
    }

    public class LwPolylineVertex
    {
        public Vector2 Position { get; set; }
    }
}
