/*
 * A HUD panel that belongs to a parent HUD and handles its own input and drawing.
 */
using Microsoft.Xna.Framework;

namespace Brimstone
{
    public interface IHudPanel
    {
        IHud Parent { get; }
        bool HandleInput(GameTime time);
        void Render(GameTime time);
    }
}
