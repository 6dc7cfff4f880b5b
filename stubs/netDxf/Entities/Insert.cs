// Stand-in for netDxf's Entities.Insert (netDxf is not served here): an INSERT entity, a block
// reference. Position is in world coordinates (the file gives it in the insert's object coordinate
// system); Block is null when the file defines no block of that name.
using netDxf.Blocks;

namespace netDxf.Entities
{
    public class Insert : EntityObject
    {
        internal string BlockName { get; set; }

        public Block Block { get; internal set; }

        public Vector3 Position { get; set; }

        public Vector3 Scale { get; set; } = new Vector3(1, 1, 1);

        /// <summary>Rotation about the normal, in degrees.</summary>
        public double Rotation { get; set; }

        public Vector3 Normal { get; set; } = new Vector3(0, 0, 1);
    }
}
