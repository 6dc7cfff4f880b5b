/*
 * Device shape IDs, also used by connector stubs; numbering starts at 1.
 */
namespace BelviLix.Plugins.Models.Device
{
    public enum DeviceShape
    {
        CircularStraight = 1,
        RectangularStraight = 2,
        RectangularElbow = 3
    }
}
