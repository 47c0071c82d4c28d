/*
 * Tracks which positions an observer currently sees and which were ever revealed, with tile types
 * that mark where sight is blocked, and renders both the view and the map.
 */
using Microsoft.Xna.Framework;

namespace Brimstone
{
    public interface IFieldOfViewGrid
    {
        void SetAreaToTileType(Rectangle area, FieldOfViewTileType tileType);
        bool FieldOfViewCoversPosition(Vector2 position);
        bool PositionHasBeenRevealed(Vector2 position);
        void Update(Vector2 observerPosition);
        void PrepareRender(bool forceReRender);
        void Render();
        void RenderMap();
    }
}
