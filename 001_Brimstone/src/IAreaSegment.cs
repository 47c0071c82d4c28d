/*
 * Describes one cell of an area held in an array by its coordinates. Each cell keeps the rooms
 * added to it, the int IDs of the entities and lighting entities inside it, and render targets for
 * its texture and clipping, and it can draw its rooms, walls and entities onto the map.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;

namespace Brimstone
{
    public interface IAreaSegment : IDisposable
    {
        Point ArrayCoords { get; }
        Rectangle Bounds { get; set; }
        RenderTarget2D Texture { get; set; }
        RenderTarget2D ClippingTexture { get; set; }
        List<IAreaRoom> Rooms { get; }
        List<int> Entities { get; }
        List<int> LightingEntities { get; }
        void Update(GameTime time);
        void RenderMapRooms();
        void RenderMapWalls();
        void RenderMapEntities();
        void AddRoom(IAreaRoom room);
    }
}
