// Stand-in for netDxf's Vector2 (netDxf is not served here): a 2D point of a lightweight polyline vertex.
namespace netDxf
{
    public struct Vector2
    {
        public Vector2(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }
}
