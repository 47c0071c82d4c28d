/*
 * Sets the current game state and exposes calls to update and render it.
 */
using Microsoft.Xna.Framework;

namespace Brimstone
{
    public interface IGameStateManager
    {
        void SetState(IGameState state);
        void Update(GameTime time);
        void Render(GameTime time);
    }
}
