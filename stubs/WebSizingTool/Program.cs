// Stands in for the web sizing tool's helper program (BelviLixWebUi.exe), which the plugin starts as
// "run <address> <application name> <""|Continue> <download URI> <download path>". In place of the
// web page it sizes one air-handling unit from the flows and pressure drops in the address's query,
// writes the project XML to the download path and the unit's DXF drawing beside it, and exits with
// code 1; a run whose input cannot be used (no flows) exits with code 2 and writes nothing.
using BelviLix.Plugins.Models.AHU;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using SystemType = MagiDefines.EWA_SystemType;

namespace WebSizingTool
{
    public static class Program
    {
        /// <summary>
        /// Air velocity the duct connections are sized for, m/s.
        /// </summary>
        private const double DuctVelocity = 4.0;

        /// <summary>
        /// Air velocity through the unit's cross-section, m/s.
        /// </summary>
        private const double FaceVelocity = 2.5;

        /// <summary>
        /// Round duct sizes, mm.
        /// </summary>
        private static readonly double[] DuctDiameters = { 100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250 };

        public static int Main(string[] args)
        {
            try
            {
                if (args.Length < 6 || args[0] != "run")
                {
                    return 2;
                }
                Dictionary<string, string> query = ReadQuery(args[1]);
                double supply = Number(query, "AirFlowSupply_ls");
                double extract = Number(query, "AirFlowExtract_ls");
                if (supply <= 0 && extract <= 0)
                {
                    return 2;
                }
                // A unit sized for one air side only gets the same flow on the other.
                supply = supply > 0 ? supply : extract;
                extract = extract > 0 ? extract : supply;

                bool edit = Value(query, "PostAction") == "open";
                string projectId = edit && Value(query, "ProjectID") != string.Empty ? Value(query, "ProjectID") : Guid.NewGuid().ToString();
                string ahuId = edit && Value(query, "AhuID") != string.Empty ? Value(query, "AhuID") : Guid.NewGuid().ToString();

                PluginAhu ahu = SizeUnit(supply, extract, out double length, out double width, out double height);
                ahu.ID = ahuId;
                ahu.ParentID = projectId;
                ahu.DxfFileName = ahuId + ".dxf";
                foreach (string id in new[] { "AirFlowSupply_ls", "AirFlowExtract_ls" })
                {
                    ahu.Properties.SetPropertyValue(id, id == "AirFlowSupply_ls" ? supply : extract, id, "l/s", "true");
                }
                foreach (string id in new[] { "PressureDropSupply_Pa", "PressureDropExtract_Pa", "PressureDropOutdoor_Pa", "PressureDropExhaust_Pa" })
                {
                    if (Value(query, id) != string.Empty)
                    {
                        ahu.Properties.SetPropertyValue(id, Number(query, id), id, "Pa", "true");
                    }
                }

                AhuProject project = new AhuProject(projectId) { Name = "Project " + projectId };
                project.Ahus.Add(ahu);
                string xml = string.Empty;
                AhuProject.SerializeAhusAndComponents(ref xml, project);

                string xmlPath = args[5];
                Directory.CreateDirectory(Path.GetDirectoryName(xmlPath));
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(xmlPath), ahu.DxfFileName), BoxDxf(length, width, height));
                File.WriteAllText(xmlPath, xml, Encoding.GetEncoding(1252));
                return 1;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 3;
            }
        }

        /// <summary>
        /// The unit: two air sections stacked along X, supply above and extract below, each a square
        /// of the side that gives FaceVelocity and leaves 100 mm around its largest duct (at least
        /// 400 mm, rounded up to 100 mm); the length is four sides. Outdoor air comes in and exhaust
        /// air goes out at the X = 0 end, supply air goes out and extract air comes in at the other.
        /// </summary>
        private static PluginAhu SizeUnit(double supply, double extract, out double length, out double width, out double height)
        {
            double supplyDuct = DuctDiameter(supply);
            double extractDuct = DuctDiameter(extract);
            double side = new[] { SectionSide(supply), SectionSide(extract), supplyDuct + 200, extractDuct + 200, 400 }.Max();
            side = Math.Ceiling(side / 100) * 100;
            width = side;
            height = 2 * side;
            length = 4 * side;

            PluginAhu ahu = new PluginAhu { Name = string.Format(CultureInfo.InvariantCulture, "AHU {0:0}/{1:0} l/s", supply, extract) };
            ahu.Connections.Add(Duct("Supply", SystemType.EWA_SUBSYSTEMTYPE_SUPPLY, supplyDuct, length, side / 2, side * 1.5, 1));
            ahu.Connections.Add(Duct("Outdoor", SystemType.EWA_SUBSYSTEMTYPE_OUTDOOR, supplyDuct, 0, side / 2, side * 1.5, -1));
            ahu.Connections.Add(Duct("Extract", SystemType.EWA_SUBSYSTEMTYPE_EXTRACT, extractDuct, length, side / 2, side / 2, 1));
            ahu.Connections.Add(Duct("Exhaust", SystemType.EWA_SUBSYSTEMTYPE_EXHAUST, extractDuct, 0, side / 2, side / 2, -1));
            return ahu;
        }

        private static AhuConnection Duct(string id, SystemType systemType, double diameter, double x, double y, double z, double directionX)
        {
            return new AhuConnection { ID = id, ConnectionType = "duct", SystemType = systemType, Diameter = diameter, X = x, Y = y, Z = z, DirectionX = directionX };
        }

        /// <summary>
        /// Smallest round duct in which the flow (l/s) stays at DuctVelocity or below, e.g. 250 l/s
        /// needs 282 mm and gets 315 mm; above the largest size, the need rounded up to 50 mm.
        /// </summary>
        private static double DuctDiameter(double flow)
        {
            double needed = Math.Sqrt(4 * flow / 1000 / (Math.PI * DuctVelocity)) * 1000;
            return DuctDiameters.Where(d => d >= needed).DefaultIfEmpty(Math.Ceiling(needed / 50) * 50).First();
        }

        private static double SectionSide(double flow)
        {
            return Math.Sqrt(flow / 1000 / FaceVelocity) * 1000;
        }

        /// <summary>
        /// ASCII DXF with the six sides of the box from (0,0,0) to (length,width,height) as 3DFACEs.
        /// </summary>
        private static string BoxDxf(double l, double w, double h)
        {
            double[][] c =
            {
                new double[] { 0, 0, 0 }, new double[] { l, 0, 0 }, new double[] { l, w, 0 }, new double[] { 0, w, 0 },
                new double[] { 0, 0, h }, new double[] { l, 0, h }, new double[] { l, w, h }, new double[] { 0, w, h }
            };
            int[][] faces = { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } };
            StringBuilder dxf = new StringBuilder("0\nSECTION\n2\nENTITIES\n");
            foreach (int[] face in faces)
            {
                dxf.Append("0\n3DFACE\n8\n0\n");
                for (int i = 0; i < 4; i++)
                {
                    for (int axis = 0; axis < 3; axis++)
                    {
                        dxf.AppendFormat(CultureInfo.InvariantCulture, "{0}\n{1}\n", 10 * (axis + 1) + i, c[face[i]][axis]);
                    }
                }
            }
            return dxf.Append("0\nENDSEC\n0\nEOF\n").ToString();
        }

        /// <summary>
        /// The unescaped name=value pairs after the address's "?".
        /// </summary>
        private static Dictionary<string, string> ReadQuery(string address)
        {
            Dictionary<string, string> query = new Dictionary<string, string>();
            int start = address.IndexOf('?');
            foreach (string pair in start < 0 ? new string[0] : address.Substring(start + 1).Split('&'))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                if (parts.Length == 2)
                {
                    query[Uri.UnescapeDataString(parts[0])] = Uri.UnescapeDataString(parts[1]);
                }
            }
            return query;
        }

        private static string Value(Dictionary<string, string> query, string name)
        {
            return query.TryGetValue(name, out string value) ? value : string.Empty;
        }

        /// <summary>
        /// The value as a number, 0 when it is absent or not a number.
        /// </summary>
        private static double Number(Dictionary<string, string> query, string name)
        {
            return double.TryParse(Value(query, name), NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number : 0;
        }
    }
}
