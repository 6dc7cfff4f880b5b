// Stand-in for netDxf's Vector3 (netDxf is not served here): a point or direction with settable X, Y, Z.
namespace netDxf
{
    public struct Vector3
    {
        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }
    }
}
