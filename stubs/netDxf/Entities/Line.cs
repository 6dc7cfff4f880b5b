// Stand-in for netDxf's Entities.Line (netDxf is not served here): a LINE entity, in world coordinates.
namespace netDxf.Entities
{
    public class Line : EntityObject
    {
        public Vector3 StartPoint { get; set; }

        public Vector3 EndPoint { get; set; }
    }
}
