/*
 * Loads a model stream into a geometry object, applies a parameter string, and lists its
 * connection ports or points wrapped as ConnectionPort. The constructor's order sets the model,
 * switches to the original picture origin, then applies the parameters. Both constructors do the
 * same work and differ only in how the stream is passed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Qdraw;

namespace BelviLix.Plugins.QPD
{
	public class QmodelService
	{
		private readonly C3dGeometry geometry;

		public QmodelService(ref MemoryStream modelStream, string parameters)
		{
			geometry = new C3dGeometry();
			geometry.setQModel(ref modelStream);
			geometry.useOriginalPictureOrigin();
			geometry.setQmodelParameterSetValues(parameters);
		}

		public QmodelService(MemoryStream modelStream, string parameters)
		{
			geometry = new C3dGeometry();
			geometry.setQModel(ref modelStream);
			geometry.useOriginalPictureOrigin();
			geometry.setQmodelParameterSetValues(parameters);
		}

		public List<ConnectionPort> GetConnectionPorts() => GetAllConnectionPorts();

		public List<ConnectionPort> GetConnectionPoints() => GetAllConnectionPoints();

		/// <summary>
		/// Both filters query the point list, not the port list, and keep inclusive ID ranges of
		/// 421 to 440 and 601 to 699.
		/// </summary>
		public List<ConnectionPort> GetConnectionPortsDomesticColdWater()
			=> GetAllConnectionPoints().Where(port => port.ID >= 421 && port.ID <= 440).ToList();

		public List<ConnectionPort> GetConnectionPortsSewer()
			=> GetAllConnectionPoints().Where(port => port.ID >= 601 && port.ID <= 699).ToList();

		private List<ConnectionPort> GetAllConnectionPorts()
		{
			// The 32-slot array is passed by reference, and every element of the array that comes
			// back is wrapped.
			var ports = new CQmdConnectionPort[32];
			geometry.getConnectionPorts(ref ports);
			return ports.Select(port => new ConnectionPort(port)).ToList();
		}

		private List<ConnectionPort> GetAllConnectionPoints()
		{
			var points = new CQmdConnectionPoint[32];
			// Passes the bounds 200 and 799 to the geometry with a 32-slot array, then wraps each
			// returned element.
			geometry.getConnectionPoints(200, 799, ref points);
			return points.Select(point => new ConnectionPort(point)).ToList();
		}
	}
}
