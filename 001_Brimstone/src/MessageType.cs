/*
 * Kind of HUD message passed to IHud.ShowMessage.
 */
namespace Brimstone
{
    public enum MessageType
    {
        UnlockContinue,
        Ok,
        Cancel,
        YesNo,
    }
}
