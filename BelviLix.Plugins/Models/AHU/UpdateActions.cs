/*
 * Lists the update actions of the AHU models: none, manual, replace and automatic.
 */
namespace BelviLix.Plugins.Models.AHU
{
    public enum UpdateActions
    {
        UpdateActionNone,
        UpdateActionManual,
        UpdateActionReplace,
        UpdateActionAuto
    }
}
