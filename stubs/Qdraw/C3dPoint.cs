// Stand-in for Qdraw's C3dPoint (the Qdraw library is not available): a point with settable x, y, z.
using System;

namespace Qdraw
{
    public class C3dPoint
    {
        public double x;
        public double y;
        public double z;

        public double distanceTo(C3dPoint other)
        {
            double dx = other.x - x, dy = other.y - y, dz = other.z - z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }
}
