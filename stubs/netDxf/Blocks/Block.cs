// Stand-in for netDxf's Blocks.Block (netDxf is not served here): a named block of the BLOCKS section
// and the entities it holds.
using System.Collections.Generic;
using netDxf.Entities;

namespace netDxf.Blocks
{
    public class Block
    {
        internal Block(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        public List<EntityObject> Entities { get; } = new List<EntityObject>();
    }
}
