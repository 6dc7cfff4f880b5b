// Stand-in for netDxf's Entities.Circle (netDxf is not served here): a CIRCLE entity. Center is in
// world coordinates (the file gives it in the circle's object coordinate system).
namespace netDxf.Entities
{
    public class Circle : EntityObject
    {
        public Vector3 Center { get; set; }

        public Vector3 Normal { get; set; } = new Vector3(0, 0, 1);

        public double Radius { get; set; }
    }
}
