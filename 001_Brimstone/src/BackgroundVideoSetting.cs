/*
 * Chooses the title or menu background video, or no video.
 */
namespace Brimstone
{
    public enum BackgroundVideoSetting
    {
        Title,
        Menu,
        None
    }
}
