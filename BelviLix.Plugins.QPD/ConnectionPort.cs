/*
 * Wraps either a model connection port or a connection point and exposes its geometry and size as
 * WPF 3D values. Each constructor sets only one of the two fields, and every property reads from
 * whichever is set. Port sizes come from a connection-size record with a shape, while point sizes
 * come from raw width, height and depth values.
 */
using System;
using System.Windows.Media.Media3D;
using Qdraw;

namespace BelviLix.Plugins.QPD
{
	public class ConnectionPort
	{
		private readonly CQmdConnectionPort connPort;
		private readonly CQmdConnectionPoint connPoint;

		public ConnectionPort(CQmdConnectionPort connPort)
		{
			this.connPort = connPort;
		}

		public ConnectionPort(CQmdConnectionPoint point)
		{
			connPoint = point;
		}

		/// <summary>
		/// Both calls fill the same struct, so only the wrapped object's values end up in the
		/// result.
		/// </summary>
		public Point3D Position
		{
			get
			{
				var position = new C3dPoint();
				connPort?.getPosition(ref position);
				connPoint?.getPosition(ref position);
				return new Point3D(position.x, position.y, position.z);
			}
		}

		public Vector3D Direction
		{
			get
			{
				var direction = new C3dVector();
				connPort?.getDirection(ref direction);
				connPoint?.getDirection(ref direction);
				return new Vector3D(direction.dx, direction.dy, direction.dz);
			}
		}

		public Vector3D Normal
		{
			get
			{
				var normal = new C3dVector();
				connPort?.getNormal(ref normal);
				connPoint?.getNormal(ref normal);
				return new Vector3D(normal.dx, normal.dy, normal.dz);
			}
		}

		/// <summary>
		/// A port counts only if its size is circular; a rectangular port falls through and returns
		/// 0. A point width of 25.04 rounds to 25.0.
		/// </summary>
		public double Diameter
		{
			get
			{
				if (connPort != null)
				{
					var size = new MagiQpdSrv.CConnectionSize();
					connPort.getConnectionSize(ref size);
					if (size.isCircular())
						return size.width;
				}

				if (connPoint != null)
				{
					double w = 0, h = 0, d = 0;
					connPoint.getSize(ref w, ref h, ref d);
					return Math.Round(w, 1);
				}

				return 0;
			}
		}

		/// <summary>
		/// Returns the port's height only when it is rectangular; otherwise it falls through, as
		/// Width does.
		/// </summary>
		public double Height
		{
			get
			{
				if (connPort != null)
				{
					var size = new MagiQpdSrv.CConnectionSize();
					connPort.getConnectionSize(ref size);
					if (size.isRectangular())
						return size.height;
				}

				if (connPoint != null)
				{
					double w = 0, h = 0, d = 0;
					connPoint.getSize(ref w, ref h, ref d);
					return h;
				}

				return 0;
			}
		}

		public double Width
		{
			get
			{
				if (connPort != null)
				{
					var size = new MagiQpdSrv.CConnectionSize();
					connPort.getConnectionSize(ref size);
					if (size.isRectangular())
						return size.width;
				}

				if (connPoint != null)
				{
					double w = 0, h = 0, d = 0;
					connPoint.getSize(ref w, ref h, ref d);
					return w;
				}

				return 0;
			}
		}

		/// <summary>
		/// For points, a height below 0.0001 gives shape 0, otherwise 1. The value -1 means neither
		/// field is set.
		/// </summary>
		public short Shape
		{
			get
			{
				if (connPort != null)
				{
					var size = new MagiQpdSrv.CConnectionSize();
					connPort.getConnectionSize(ref size);
					return size.shape;
				}

				if (connPoint != null)
				{
					double w = 0, h = 0, d = 0;
					connPoint.getSize(ref w, ref h, ref d);
					if (h < 0.0001)
						return 0;
					return 1;
				}

				return -1;
			}
		}

		/// <summary>
		/// Falls back to the point without a null check.
		/// </summary>
		public short ID
		{
			get
			{
				if (connPort != null)
					return connPort.connectionId();

				return connPoint.connectionId();
			}
		}
	}
}
