// Stand-in for Qdraw's C3dVector (the Qdraw library is not available): a direction with settable
// dx, dy, dz.
using System;

namespace Qdraw
{
    public class C3dVector
    {
        public double dx;
        public double dy;
        public double dz;

        public void set(double x, double y, double z)
        {
            dx = x;
            dy = y;
            dz = z;
        }

        /// <summary>The angle between the two directions, in radians (0 to pi).</summary>
        public double angleTo(C3dVector other)
        {
            double cos = (dx * other.dx + dy * other.dy + dz * other.dz) / (length() * other.length());
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
        }

        internal double length()
        {
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }
}
