namespace BelviLix.Plugins
{
    /// <summary>
    /// A system of the platform's project, e.g. a ventilation or a pipe system.
    /// </summary>
    public class BelviLixProjectSystem : IBelviLixProjectSystem
    {
        public BelviLixProjectSystem(string id, string title, MagiDefines.EWA_SystemType systemTypeID, string abbreviation)
        {
            ID = id;
            Title = title;
            SystemTypeID = systemTypeID;
            PipeSystemType = Utils.PipeSystemType.NONE;
        }

        public string ID { get; }

        public string Title { get; }

        public MagiDefines.EWA_SystemType SystemTypeID { get; }

        public Utils.PipeSystemType PipeSystemType { get; set; }

        /// <summary>
        /// Lists show a system by its title.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }
    }
}
