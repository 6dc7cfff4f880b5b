// Stand-in for netDxf's Entities.Spline (netDxf is not served here): a SPLINE entity given by its
// degree, knots, control points (world coordinates) and weights. ToPolyline evaluates the NURBS curve.
using System.Collections.Generic;

namespace netDxf.Entities
{
    public class Spline : EntityObject
    {
        internal int Degree { get; set; }

        internal List<double> Knots { get; } = new List<double>();

        internal List<Vector3> ControlPoints { get; } = new List<Vector3>();

        internal List<double> Weights { get; } = new List<double>();

        /// <summary>
        /// The curve as a polyline of <paramref name="precision"/> vertexes, evenly spaced in the
        /// parameter from the start to the end of the curve (both ends included).
        /// </summary>
        public Polyline ToPolyline(int precision)
        {
            Polyline polyline = new Polyline();
            int n = ControlPoints.Count;
            double start = Knots[Degree];
            double end = Knots[n];
            for (int i = 0; i < precision; i++)
            {
                double u = start + (end - start) * i / (precision - 1);
                polyline.Vertexes.Add(new PolylineVertex { Position = PointAt(u) });
            }
            return polyline;
        }

        // De Boor's algorithm in homogeneous coordinates (x*w, y*w, z*w, w).
        private Vector3 PointAt(double u)
        {
            int p = Degree;
            int n = ControlPoints.Count;
            int k = p;
            while (k < n - 1 && u >= Knots[k + 1])
            {
                k++;
            }
            double[,] d = new double[p + 1, 4];
            for (int j = 0; j <= p; j++)
            {
                Vector3 c = ControlPoints[j + k - p];
                double w = Weights.Count == n ? Weights[j + k - p] : 1.0;
                d[j, 0] = c.X * w;
                d[j, 1] = c.Y * w;
                d[j, 2] = c.Z * w;
                d[j, 3] = w;
            }
            for (int r = 1; r <= p; r++)
            {
                for (int j = p; j >= r; j--)
                {
                    double left = Knots[j + k - p];
                    double right = Knots[j + 1 + k - r];
                    double alpha = right == left ? 0 : (u - left) / (right - left);
                    for (int m = 0; m < 4; m++)
                    {
                        d[j, m] = (1 - alpha) * d[j - 1, m] + alpha * d[j, m];
                    }
                }
            }
            return new Vector3(d[p, 0] / d[p, 3], d[p, 1] / d[p, 3], d[p, 2] / d[p, 3]);
        }
    }
}
