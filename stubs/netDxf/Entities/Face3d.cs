// Stand-in for netDxf's Entities.Face3d (netDxf is not served here): a 3DFACE entity, in world
// coordinates. A face given with three corners has its fourth vertex equal to the third.
namespace netDxf.Entities
{
    public class Face3d : EntityObject
    {
        public Vector3 FirstVertex { get; set; }

        public Vector3 SecondVertex { get; set; }

        public Vector3 ThirdVertex { get; set; }

        public Vector3 FourthVertex { get; set; }
    }
}
