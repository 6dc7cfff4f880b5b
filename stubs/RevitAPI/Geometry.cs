// Stands in for Autodesk Revit's API (Revit 2020): points, vectors, transforms and curves, with real
// vector math (lengths in feet, angles in radians, as Revit's internal units).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public class APIObject : IDisposable
    {
        /// <summary>
        /// IsReadOnly is always false and Dispose does nothing in this stub, unlike Revit, where an
        /// object can report itself read-only and Dispose frees its native object.
        /// </summary>
        public virtual bool IsReadOnly => false;

        public void Dispose()
        {
        }
    }

    public class XYZ
    {
        private const double Tolerance = 1.0e-9;

        public XYZ()
        {
        }

        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double this[int idx] => idx == 0 ? X : idx == 1 ? Y : idx == 2 ? Z : throw new Exceptions.ArgumentOutOfRangeException("idx");

        public XYZ Add(XYZ source) => new XYZ(X + source.X, Y + source.Y, Z + source.Z);
        public XYZ Subtract(XYZ source) => new XYZ(X - source.X, Y - source.Y, Z - source.Z);
        public XYZ Multiply(double value) => new XYZ(X * value, Y * value, Z * value);
        public XYZ Divide(double value) => new XYZ(X / value, Y / value, Z / value);
        public XYZ Negate() => new XYZ(-X, -Y, -Z);
        public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;
        public XYZ CrossProduct(XYZ source) => new XYZ(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X);
        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public bool IsZeroLength() => GetLength() < Tolerance;
        public double DistanceTo(XYZ source) => Subtract(source).GetLength();

        public XYZ Normalize()
        {
            var length = GetLength();
            return length < Tolerance ? Zero : Divide(length);
        }

        public double AngleTo(XYZ source)
        {
            var lengths = GetLength() * source.GetLength();
            if (lengths < Tolerance)
            {
                return 0;
            }
            var cos = DotProduct(source) / lengths;
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
        }

        public bool IsAlmostEqualTo(XYZ source) => IsAlmostEqualTo(source, Tolerance);

        public bool IsAlmostEqualTo(XYZ source, double tolerance)
        {
            return Math.Abs(X - source.X) <= tolerance && Math.Abs(Y - source.Y) <= tolerance && Math.Abs(Z - source.Z) <= tolerance;
        }

        public static XYZ operator +(XYZ left, XYZ right) => left.Add(right);
        public static XYZ operator -(XYZ left, XYZ right) => left.Subtract(right);
        public static XYZ operator -(XYZ source) => source.Negate();
        public static XYZ operator *(XYZ left, double value) => left.Multiply(value);
        public static XYZ operator *(double value, XYZ right) => right.Multiply(value);
        public static XYZ operator /(XYZ left, double value) => left.Divide(value);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F9}, {1:F9}, {2:F9})", X, Y, Z);
        }
    }

    public class UV
    {
        public UV()
        {
        }

        public UV(double u, double v)
        {
            U = u;
            V = v;
        }

        public double U { get; }
        public double V { get; }
    }

    public class Transform : APIObject
    {
        public Transform(Transform source)
        {
            Origin = source.Origin;
            BasisX = source.BasisX;
            BasisY = source.BasisY;
            BasisZ = source.BasisZ;
        }

        private Transform()
        {
        }

        public static Transform Identity => new Transform { Origin = XYZ.Zero, BasisX = XYZ.BasisX, BasisY = XYZ.BasisY, BasisZ = XYZ.BasisZ };

        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }

        public static Transform CreateTranslation(XYZ vector)
        {
            var transform = Identity;
            transform.Origin = vector;
            return transform;
        }

        public static Transform CreateRotation(XYZ axis, double angle) => CreateRotationAtPoint(axis, angle, XYZ.Zero);

        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            var transform = Identity;
            transform.BasisX = Rotate(XYZ.BasisX, axis, angle);
            transform.BasisY = Rotate(XYZ.BasisY, axis, angle);
            transform.BasisZ = Rotate(XYZ.BasisZ, axis, angle);
            transform.Origin = origin - transform.OfVector(origin);
            return transform;
        }

        public XYZ OfPoint(XYZ point) => Origin + OfVector(point);

        public XYZ OfVector(XYZ vector) => BasisX * vector.X + BasisY * vector.Y + BasisZ * vector.Z;

        public Transform Multiply(Transform right)
        {
            return new Transform
            {
                Origin = OfPoint(right.Origin),
                BasisX = OfVector(right.BasisX),
                BasisY = OfVector(right.BasisY),
                BasisZ = OfVector(right.BasisZ),
            };
        }

        /// <summary>
        /// Revit inverts any invertible transform, scaled ones included; this property gives the
        /// right inverse only when the basis is orthonormal.
        /// </summary>
        public Transform Inverse
        {
            get
            {
                // The basis is orthonormal here (rotations and translations only), so its inverse is
                // its transpose.
                var inverse = new Transform
                {
                    BasisX = new XYZ(BasisX.X, BasisY.X, BasisZ.X),
                    BasisY = new XYZ(BasisX.Y, BasisY.Y, BasisZ.Y),
                    BasisZ = new XYZ(BasisX.Z, BasisY.Z, BasisZ.Z),
                };
                inverse.Origin = inverse.OfVector(Origin).Negate();
                return inverse;
            }
        }

        internal static XYZ Rotate(XYZ vector, XYZ axis, double angle)
        {
            // Rodrigues' rotation formula.
            var k = axis.Normalize();
            var cos = Math.Cos(angle);
            var sin = Math.Sin(angle);
            return vector * cos + k.CrossProduct(vector) * sin + k * (k.DotProduct(vector) * (1 - cos));
        }
    }

    public abstract class GeometryObject : APIObject
    {
    }

    public abstract class Curve : GeometryObject
    {
        public abstract bool IsBound { get; }
        public abstract double Length { get; }

        public XYZ GetEndPoint(int index)
        {
            if (!IsBound)
            {
                throw new Exceptions.InvalidOperationException("The curve is unbound.");
            }
            if (index != 0 && index != 1)
            {
                throw new Exceptions.ArgumentOutOfRangeException("index");
            }
            return EndPoint(index);
        }

        public abstract Curve CreateTransformed(Transform transform);

        internal abstract XYZ EndPoint(int index);
    }

    public class Line : Curve
    {
        private readonly XYZ start;
        private readonly XYZ end;
        private readonly bool bound;

        private Line(XYZ origin, XYZ end, bool bound)
        {
            start = origin;
            this.end = end;
            this.bound = bound;
        }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            // This stub rejects only lines shorter than 1.0e-6 ft, whereas Revit rejects lines
            // shorter than Application.ShortCurveTolerance, about 0.0026 ft, so lines that Revit
            // refuses can still be made here.
            if (endpoint1.DistanceTo(endpoint2) < 1.0e-6)
            {
                throw new Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance (as identified by Application.ShortCurveTolerance).");
            }
            return new Line(endpoint1, endpoint2, true);
        }

        public static Line CreateUnbound(XYZ origin, XYZ direction)
        {
            return new Line(origin, origin + direction.Normalize(), false);
        }

        public XYZ Origin => start;
        public XYZ Direction => (end - start).Normalize();
        public override bool IsBound => bound;
        public override double Length => bound ? start.DistanceTo(end) : double.PositiveInfinity;

        public override Curve CreateTransformed(Transform transform)
        {
            return new Line(transform.OfPoint(start), transform.OfPoint(end), bound);
        }

        internal override XYZ EndPoint(int index) => index == 0 ? start : end;
    }

    public class Arc : Curve
    {
        private readonly double startAngle;
        private readonly double endAngle;

        private Arc(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
        {
            Center = center;
            Radius = radius;
            this.startAngle = startAngle;
            this.endAngle = endAngle;
            XDirection = xAxis.Normalize();
            YDirection = yAxis.Normalize();
        }

        public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
        {
            // Revit's Arc.Create also rejects X and Y axes that are not orthogonal; this stub does
            // not check that, and it normalizes both axes in the constructor. For example, axes
            // (2, 0, 0) and (0, 3, 0) give X and Y directions of length 1.
            if (radius <= 0 || endAngle <= startAngle)
            {
                throw new Exceptions.ArgumentException("The radius must be positive and the end angle greater than the start angle.");
            }
            return new Arc(center, radius, startAngle, endAngle, xAxis, yAxis);
        }

        public XYZ Center { get; }
        public double Radius { get; }
        public XYZ XDirection { get; }
        public XYZ YDirection { get; }
        public XYZ Normal => XDirection.CrossProduct(YDirection);
        public override bool IsBound => true;
        public override double Length => Radius * (endAngle - startAngle);

        public override Curve CreateTransformed(Transform transform)
        {
            return new Arc(transform.OfPoint(Center), Radius, startAngle, endAngle, transform.OfVector(XDirection), transform.OfVector(YDirection));
        }

        internal override XYZ EndPoint(int index) => PointAt(index == 0 ? startAngle : endAngle);

        internal XYZ PointAt(double angle) => Center + XDirection * (Radius * Math.Cos(angle)) + YDirection * (Radius * Math.Sin(angle));
    }

    public class Plane : GeometryObject
    {
        private Plane(XYZ normal, XYZ origin)
        {
            Normal = normal.Normalize();
            Origin = origin;
            // The X direction lies in the plane: along X for planes facing up or down, otherwise
            // horizontal, so that Y points up on vertical planes.
            XVec = Math.Abs(Normal.Z) > 0.9 ? (XYZ.BasisX - Normal * Normal.X).Normalize() : XYZ.BasisZ.CrossProduct(Normal).Normalize();
            YVec = Normal.CrossProduct(XVec).Normalize();
        }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            if (normal.IsZeroLength())
            {
                throw new Exceptions.ArgumentException("The normal is zero length.");
            }
            return new Plane(normal, origin);
        }

        public XYZ Normal { get; }
        public XYZ Origin { get; }
        public XYZ XVec { get; }
        public XYZ YVec { get; }
    }

    public class CurveArray : APIObject, IEnumerable
    {
        private readonly List<Curve> curves = new List<Curve>();

        public int Size => curves.Count;
        public bool IsEmpty => curves.Count == 0;

        public Curve get_Item(int index) => curves[index];

        public void Append(Curve item)
        {
            curves.Add(item);
        }

        public IEnumerator GetEnumerator() => curves.GetEnumerator();

        internal IList<Curve> Items => curves;
    }

    public class CurveArrArray : APIObject, IEnumerable
    {
        private readonly List<CurveArray> arrays = new List<CurveArray>();

        public int Size => arrays.Count;
        public bool IsEmpty => arrays.Count == 0;

        public CurveArray get_Item(int index) => arrays[index];

        public void Append(CurveArray item)
        {
            arrays.Add(item);
        }

        public IEnumerator GetEnumerator() => arrays.GetEnumerator();

        internal IList<CurveArray> Items => arrays;
    }

    public class BoundarySegment : IDisposable
    {
        private readonly Curve curve;

        internal BoundarySegment(Curve curve)
        {
            this.curve = curve;
        }

        public Curve GetCurve() => curve;

        public void Dispose()
        {
        }
    }

    public class SpatialElementBoundaryOptions : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
