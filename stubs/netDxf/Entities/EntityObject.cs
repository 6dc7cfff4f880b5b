// Stand-in for netDxf's Entities.EntityObject (netDxf is not served here): base of the entities read.
namespace netDxf.Entities
{
    public abstract class EntityObject
    {
    }
}
