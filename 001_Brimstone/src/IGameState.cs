/*
 * A game screen or mode run by a state manager, which is set as its Owner.
 */
using System;
using Microsoft.Xna.Framework;

namespace Brimstone
{
    public interface IGameState : IDisposable
    {
        IGameStateManager Owner { get; set; }
        void Update(GameTime time);
        void Render(GameTime time);
    }
}
