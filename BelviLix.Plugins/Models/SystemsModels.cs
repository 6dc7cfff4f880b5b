/*
 * Collects air systems per air side and answers flow, pressure-drop and lookup queries over them.
 * AirSide.AddSystem puts supply and extract entries into SystemsIn and outdoor and exhaust entries
 * into SystemsOut, and the lookups search SystemsIn before SystemsOut. AirSides sends supply and
 * outdoor systems to SupplyAirSide and extract and exhaust systems to ExtractAirSide, so a side
 * filled through it holds one type in each list. The type getters return the first matching entry
 * or 0.0. The combined pressure drops take the largest absolute value in each list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelviLix.Plugins.Models
{
    public class AirSide
    {
        public AirSide()
        {
            SystemsIn = new List<SystemData>();
            SystemsOut = new List<SystemData>();
        }

        public List<SystemData> SystemsIn { get; set; }

        public List<SystemData> SystemsOut { get; set; }

        /// <summary>
        /// IDs are not checked, so a duplicate ID is kept as a second entry; a type not named in
        /// the switch builds the entry and then stores it nowhere.
        /// </summary>
        public void AddSystem(string systemID, MagiDefines.EWA_SystemType systemTypeID, double airFlow_ls, double pressureDrop_Pa)
        {
            var sys = new SystemData()
            {
                AirFlow_ls = airFlow_ls,
                PressureDrop_pa = pressureDrop_Pa,
                SystemType = systemTypeID,
                SystemID = systemID
            };

            switch (systemTypeID)
            {
                case MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_SUPPLY:
                case MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_EXTRACT:
                    SystemsIn.Add(sys);
                    break;
                case MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_OUTDOOR:
                case MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_EXHAUST:
                    SystemsOut.Add(sys);
                    break;
            }
        }

        /// <summary>
        /// Adds the signed flows of SystemsIn only; flows in SystemsOut are not counted, and an
        /// empty list gives 0.
        /// </summary>
        public double SumAirFlowValues()
        {
            double res = 0;
            foreach (SystemData sys in SystemsIn)
            {
                res += sys.AirFlow_ls;
            }
            return res;
        }

        /// <summary>
        /// Worked example: SystemsIn drops of 50 and -70 and a SystemsOut drop of 30 give 70 + 30 =
        /// 100 Pa.
        /// </summary>
        public double SumPressureDropValues()
        {
            double dpIn = GetMaxDP(SystemsIn);
            double dpOut = GetMaxDP(SystemsOut);
            return dpIn + dpOut;
        }

        /// <summary>
        /// True when any entry in either list has that type.
        /// </summary>
        public bool SystemFound(MagiDefines.EWA_SystemType systemTypeId)
        {
            if ((SystemsIn.Find(delegate (SystemData sys) { return sys.SystemType == systemTypeId; }) == null) &&
                (SystemsOut.Find(delegate (SystemData sys) { return sys.SystemType == systemTypeId; }) == null))
                return false;
            return true;
        }

        /// <summary>
        /// Returns the ID of the first entry of that type, in insertion order, or an empty string
        /// when neither list has one.
        /// </summary>
        public string GetFirstSystemID(MagiDefines.EWA_SystemType systemTypeID)
        {
            var sys = SystemsIn.Find(delegate (SystemData sys1) { return sys1.SystemType == systemTypeID; });
            if (sys != null) return sys.SystemID;
            sys = SystemsOut.Find(delegate (SystemData sys2) { return sys2.SystemType == systemTypeID; });
            if (sys != null) return sys.SystemID;
            return string.Empty;
        }

        /// <summary>
        /// IDs are compared with == on strings, so the match is ordinal and case-sensitive.
        /// </summary>
        public bool ContainsSystem(string systemID)
        {
            if ((SystemsIn.Find(delegate (SystemData sys) { return sys.SystemID == systemID; }) == null) &&
                (SystemsOut.Find(delegate (SystemData sys) { return sys.SystemID == systemID; }) == null))
                return false;
            return true;
        }

        /// <summary>
        /// Largest absolute drop over all of SystemsIn, whatever the type, while
        /// GetSupplySystemPressureDrop returns the signed drop of the first supply entry only.
        /// </summary>
        public double GetSupplyPressureDrop()
        {
            return GetMaxDP(this.SystemsIn);
        }

        public double GetSupplySystemPressureDrop()
        {
            foreach (SystemData currentSystem in this.SystemsIn)
            {
                if (currentSystem.SystemType == MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_SUPPLY)
                {
                    return currentSystem.PressureDrop_pa;
                }
            }
            return 0.0;
        }

        /// <summary>
        /// Flow of the first supply entry in SystemsIn, or 0.0 when there is none.
        /// </summary>
        public double GetSupplyObreVelFlow()
        {
            foreach (SystemData sys in SystemsIn)
            {
                if (sys.SystemType == MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_SUPPLY)
                {
                    return sys.AirFlow_ls;
                }
            }
            return 0.0;
        }

        public double GetExtractSystemPressureDrop()
        {
            foreach (SystemData sys in SystemsIn)
            {
                if (sys.SystemType == MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_EXTRACT)
                {
                    return sys.PressureDrop_pa;
                }
            }
            return 0.0;
        }

        public double GetExtractObreVelFlow()
        {
            foreach (SystemData sys in SystemsIn)
            {
                if (sys.SystemType == MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_EXTRACT)
                {
                    return sys.AirFlow_ls;
                }
            }
            return 0.0;
        }

        public double GetOutdoorSystemPressureDrop()
        {
            foreach (SystemData sys in SystemsOut)
            {
                if (sys.SystemType == MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_OUTDOOR)
                {
                    return sys.PressureDrop_pa;
                }
            }
            return 0.0;

        }

        public double GetExhaustSystemPressureDrop()
        {
            foreach (SystemData sys in SystemsOut)
            {
                if (sys.SystemType == MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_EXHAUST)
                {
                    return sys.PressureDrop_pa;
                }
            }
            return 0.0;
        }

        /// <summary>
        /// GetOutDoorPressureDrop and GetExhaustPressureDrop both return the largest absolute drop
        /// of every entry in SystemsOut, not only entries of their own type.
        /// </summary>
        public double GetOutDoorPressureDrop()
        {
            return this.GetMaxDP(this.SystemsOut);
        }

        public double GetExtractPressureDrop()
        {
            return this.GetMaxDP(this.SystemsIn);
        }

        public double GetExhaustPressureDrop()
        {
            return this.GetMaxDP(this.SystemsOut);
        }

        public void ClearSystems()
        {
            SystemsIn.Clear();
            SystemsOut.Clear();
        }

        /// <summary>
        /// Returns the largest absolute pressure drop in the list, or 0 for an empty list; the
        /// maxDP == 0 branch only seeds the value, so the result equals the plain maximum of the
        /// absolute values, e.g. -120 and 80 give 120.
        /// </summary>
        private double GetMaxDP(List<SystemData> systems)
        {
            double maxDP = 0;
            foreach (SystemData sys in systems)
            {
                if (maxDP == 0)
                {
                    maxDP = Math.Abs(sys.PressureDrop_pa);
                }
                else
                {
                    maxDP = Math.Max(maxDP, Math.Abs(sys.PressureDrop_pa));
                }
            }
            return maxDP;
        }
    }

    public class AirSides
    {
        public AirSides()
        {
            SupplyAirSide = new AirSide();
            ExtractAirSide = new AirSide();
        }

        public AirSide SupplyAirSide { get; }
        public AirSide ExtractAirSide { get; }

        /// <summary>
        /// Types outside the two case pairs are ignored, so nothing is stored for them.
        /// </summary>
        public void AddSystem(string systemID, MagiDefines.EWA_SystemType systemTypeId, double airFlowLs, double pressureDropPa)
        {
            switch (systemTypeId)
            {
                case MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_SUPPLY:
                case MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_OUTDOOR:
                    SupplyAirSide.AddSystem(systemID, systemTypeId, airFlowLs, pressureDropPa);
                    break;
                case MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_EXTRACT:
                case MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_EXHAUST:
                    ExtractAirSide.AddSystem(systemID, systemTypeId, airFlowLs, pressureDropPa);
                    break;
            }
        }

        /// <summary>
        /// True when either side holds an entry with that exact ID.
        /// </summary>
        public bool ContainsSystem(string systemId)
        {
            if (SupplyAirSide.ContainsSystem(systemId) || ExtractAirSide.ContainsSystem(systemId))
                return true;
            else
                return false;
        }
    }
}
