// Stand-in for the system-type definitions of the outside MagiDefines library. Only the members that
// the built code names are declared, written from those callers.
namespace MagiDefines
{
    /// <summary>
    /// Type of a building-services system. The air subsystem types sort air-handling-unit
    /// connections into supply, extract, outdoor and exhaust sides; the VST_ types are the air and
    /// chilled-beam pipe systems a ventilation device is connected to; the system types tell the
    /// liquid systems apart. The TYPE_ names are the same liquid system types under the names the
    /// pump pipework view reads them by.
    /// </summary>
    public enum EWA_SystemType
    {
        EWA_SUBSYSTEMTYPE_SUPPLY = 1,
        EWA_SUBSYSTEMTYPE_EXTRACT = 2,
        EWA_SUBSYSTEMTYPE_OUTDOOR = 3,
        EWA_SUBSYSTEMTYPE_EXHAUST = 4,

        EWA_SYSTEMTYPE_HEAT = 11,
        EWA_SYSTEMTYPE_HEATINGWATER = 12,
        EWA_SYSTEMTYPE_COOLINGWATER = 13,
        EWA_SYSTEMTYPE_SPRINKLER = 14,

        VST_SUPPLY = 21,
        VST_EXHAUST = 22,
        VST_WASTE = 23,
        VST_OUTDOOR = 24,
        VST_COOLING_SUP_DUCT = 25,
        VST_COOLING_RET_DUCT = 26,

        TYPE_HEAT = EWA_SYSTEMTYPE_HEAT,
        TYPE_HOT_WATER = EWA_SYSTEMTYPE_HEATINGWATER,
        TYPE_COLD_WATER = EWA_SYSTEMTYPE_COOLINGWATER,
        TYPE_SPRINKLER = EWA_SYSTEMTYPE_SPRINKLER
    }
}
