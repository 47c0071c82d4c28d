/*
 * Keeps one rectangular segment of an area: the indices of the entities currently in it, the rooms
 * it holds and two render targets. Entity indices are looked up in the entity manager's
 * direct-access array on every use, and a null slot is skipped. Update forwards game time to those
 * entities at most once per distinct total game time. The map methods scale bounds down by
 * Area.AreaToMapScale and draw only what the owning area reports as revealed, filling unrevealed
 * rooms black.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Brimstone.Gameplay
{
    public class AreaSegment : IAreaSegment, IDisposable
    {
        /// <summary>
        /// Area queried for which positions have been revealed when the map is drawn.
        /// </summary>
        private IArea _owner;
        /// <summary>
        /// Total game milliseconds of the last Update that ran; a repeat call with the same value
        /// is ignored.
        /// </summary>
        private double _lastUpdateTime;

        public Point ArrayCoords { get; private set; }

        public Rectangle Bounds { get; set; }

        public RenderTarget2D Texture { get; set; }
        public RenderTarget2D ClippingTexture { get; set; }
        public List<IAreaRoom> Rooms { get; private set; }

        /// <summary>
        /// Indices into EntityDirectAccessArray rather than entity references, so a slot that has
        /// become null is skipped by Update and RenderMapEntities.
        /// </summary>
        public List<int> Entities { get; private set; }
        /// <summary>
        /// When lighting is executed, it gets the relevant references so it doesn't have to re-search
        /// it's bounds for lights for every light-render pass.
        /// This serves as a storage location
        /// </summary>
        public List<int> LightingEntities { get; private set; }

        /// <summary>
        /// Rooms is left null here and is created by the first AddRoom, so every reader checks it
        /// for null.
        /// </summary>
        public AreaSegment(IArea owner, byte tileSet, Point coords)
        {
            this.Entities = new List<int>(16);
            this.LightingEntities = new List<int>(16);

            this._owner = owner;
            this.ArrayCoords = coords;
        }

        /// <summary>
        /// Rooms may still be null if no room was ever added; the texture properties are nulled
        /// after disposal, so a second call skips them.
        /// </summary>
        public void Dispose()
        {
            this.Entities.Clear();
            if (this.Rooms != null)
            {
                this.Rooms.Clear();
            }
            if (this.Texture != null)
            {
                this.Texture.Dispose();
            }
            if (this.ClippingTexture != null)
            {
                this.ClippingTexture.Dispose();
            }
            this.ClippingTexture = null;
            this.Texture = null;
        }

        public void AddRoom(IAreaRoom room)
        {
            if (this.Rooms == null) this.Rooms = new List<IAreaRoom>();

            this.Rooms.Add(room);
        }

        public void Update(GameTime time)
        {
            // Only exact equality is checked, so a second call at the same game time returns
            // early, while a call at any other time updates all entities again.
            if (time.TotalGameTime.TotalMilliseconds == this._lastUpdateTime)
            {
                return;
            }

            foreach (var e in this.Entities)
            {
                var ent = GameLogic.SingletonReference.EntityManager.EntityDirectAccessArray[e];
                if (ent != null)
                    ent.Update(time);
            }

            this._lastUpdateTime = time.TotalGameTime.TotalMilliseconds;
        }

        public void RenderMapRooms()
        {
            if (this.Rooms != null)
            {
                foreach (var r in this.Rooms)
                {
                    var b = r.Bounds;
                    // Integer division truncates: with a scale of 8, a room at (100, 60) sized 50
                    // by 30 maps to (12, 7) sized 6 by 3.
                    b.X = b.X / Area.AreaToMapScale;
                    b.Y = b.Y / Area.AreaToMapScale;
                    b.Width = b.Width / Area.AreaToMapScale;
                    b.Height = b.Height / Area.AreaToMapScale;

                    var centerPoint = new Vector2(r.Bounds.X + r.Bounds.Width / 2, r.Bounds.Y + r.Bounds.Height / 2);
                    BrimstoneGame.SingletonReference.Renderer.RenderRectangle(b, 0, _owner.PositionHasBeenRevealed(centerPoint) ? BrimstoneConstants.MapFloorColor : Color.Black, Color.Transparent);
                }
            }
        }
        public void RenderMapWalls()
        {
            if (this.Rooms != null)
            {
                foreach (var r in this.Rooms)
                {
                    var centerPoint = new Vector2(r.Bounds.X + r.Bounds.Width / 2, r.Bounds.Y + r.Bounds.Height / 2);
                    if (_owner.PositionHasBeenRevealed(centerPoint))
                    {
                        var b = r.Bounds;
                        b.X = b.X / Area.AreaToMapScale;
                        b.Y = b.Y / Area.AreaToMapScale;
                        b.Width = b.Width / Area.AreaToMapScale;
                        b.Height = b.Height / Area.AreaToMapScale;
                        // Inflate grows the rectangle 2 map units on every side, so a 6 by 3 room
                        // gives a 10 by 7 wall rectangle reaching past the floor drawn by
                        // RenderMapRooms.
                        b.Inflate(2, 2);
                        BrimstoneGame.SingletonReference.Renderer.RenderRectangle(b, 0, BrimstoneConstants.MapWallColor, Color.Transparent);
                    }
                }
            }
        }


        public void RenderMapEntities()
        {
            foreach (var e in this.Entities)
            {
                var ent = GameLogic.SingletonReference.EntityManager.EntityDirectAccessArray[e];
                if (ent != null && _owner.PositionHasBeenRevealed(ent.Position))
                {
                    var globalRelativeBounds = new Rectangle(ent.RelativeBounds.X / Area.AreaToMapScale, ent.RelativeBounds.Y / Area.AreaToMapScale, ent.RelativeBounds.Width / Area.AreaToMapScale, ent.RelativeBounds.Height / Area.AreaToMapScale);
                    if (ent.IsPlayer)
                    {
                        // Players are drawn as a 2-wide outline with a transparent fill, colored
                        // by whether the player is local; entity types other than players and area
                        // transitions are not drawn.
                        BrimstoneGame.SingletonReference.Renderer.RenderRectangle(globalRelativeBounds, 2, Color.Transparent, ((IPlayerEntity)ent).IsLocal ? BrimstoneConstants.MapLocalPlayerColor : BrimstoneConstants.MapRemotePlayerColor);
                    }
                    else if (ent.EntityType == EntityTypeKey.AreaTransition)
                    {
                        BrimstoneGame.SingletonReference.Renderer.RenderRectangle(globalRelativeBounds, 2, Color.Transparent, BrimstoneConstants.MapExitColor);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first room in list order whose bounds contain p, or null when none does or
        /// no room has been added.
        /// </summary>
        public IAreaRoom GetRoomContainingPoint(Point p)
        {
            if (this.Rooms != null)
            {
                foreach (var r in this.Rooms)
                {
                    if (r.Bounds.Contains(p))
                        return r;
                }
            }
            return null;
        }
    }
}
