namespace BelviLix.Plugins.Models
{
    /// <summary>
    /// One air system at a unit's connection: its flow, its pressure drop and its type.
    /// </summary>
    public class SystemData
    {
        public SystemData()
        {
            SystemID = string.Empty;
        }

        public double AirFlow_ls { get; set; }

        public double PressureDrop_pa { get; set; }

        public MagiDefines.EWA_SystemType SystemType { get; set; }

        public string SystemID { get; set; }
    }
}
