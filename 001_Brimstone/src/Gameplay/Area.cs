/*
 * Holds one generated level and runs its per-frame work. From a seed, a room generator produces
 * rooms. These rooms are linked, scaled to pixels, and used to build three things: a collision
 * grid, a field-of-view grid, and a grid of fixed-size segments that each track the entity IDs
 * inside them. Think and Update scan segments near each player, queue entity thinking, update
 * segments and move pooled projectiles, then apply segment moves deferred by
 * HandleEntityDimensionsChanged. While a local player is present, segment textures are baked once,
 * and PrepareMap/RenderMap and PrepareRender/Render draw through static render targets shared by
 * every instance. Generate must run before any per-frame call, because segments and grids exist
 * only after it.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Content;

using Simian.Core;

namespace Brimstone.Gameplay
{
    /// <summary>
    /// The seed that WriteSeedToPacket sends and ReadSeedFromPacket receives is the value Generate
    /// passes to both generators. Reading it before Generate is what gives two peers the same
    /// input.
    /// </summary>
    public class Area : IArea, IDisposable
    {
        #region Static

        /// <summary>
        /// Pixels per room-generator unit. ScaleRooms multiplies room bounds by it, and
        /// CreateFovRectangle divides pixel rectangles by it, so one room unit becomes one
        /// field-of-view cell.
        /// </summary>
        public static int AreaScale { get { return 32; } }
        /// <summary>
        /// The map is drawn at a quarter of world scale. PrepareMap divides the focus position by
        /// it and multiplies its segment range by it, and RenderMap divides the player's drift by
        /// it.
        /// </summary>
        public static int AreaToMapScale { get { return 4; } }

        #endregion

        #region Events

        /// <summary>
        /// Segment moves are queued here by HandleEntityDimensionsChanged instead of being applied
        /// at once. They are applied by HandlePendingSegmentChanges at the end of Think and Update,
        /// in Initialize and at the start of RemoveEntity. This keeps segment entity collections
        /// unchanged while the loops above are enumerating them.
        /// </summary>
        private List<SegmentChange> _pendingSegmentChanges = new List<SegmentChange>(128);
        /// <summary>
        /// One queued move of an entity ID from one segment to another. A null NewSegment makes
        /// HandlePendingSegmentChanges strip the ID from every segment.
        /// </summary>
        private struct SegmentChange
        {
            public SegmentChange(int entityID, IAreaSegment oldSegment, IAreaSegment newSegment) : this()
            {
                EntityID = entityID;
                OldSegment = oldSegment;
                NewSegment = newSegment;
            }
            public int EntityID { get; private set; }
            public IAreaSegment OldSegment { get; private set; }
            public IAreaSegment NewSegment { get; private set; }
        }

        #endregion

        #region Fields

        public byte ID { get; private set; }
		public string Name { get; private set; }

		/// <summary>
		/// Linear scan of the area's players. It gates every render path and the baking and dumping
		/// of segment textures.
		/// </summary>
		public bool ContainsLocalPlayers
		{
			get
			{
				foreach (IPlayerEntity player in _playerEntities)
				{
					if (player.IsLocal)
						return true;
				}

				return false;
			}
		}

        /// <summary>
        /// Shadows are built at half resolution. With a 256-pixel segment and a 50-pixel inset on
        /// each side, the shadow and blur targets are (256 + 100) / 2 = 178 pixels square.
        /// </summary>
        private readonly int _shadowScale = 2;

        /// <summary>
        /// Segments are 256-pixel squares laid out from the top-left corner of _areaBounds.
        /// GetSegmentContainingPoint and all texture placement rely on this size.
        /// </summary>
        private readonly int _segmentSize = 256;
        /// <summary>
        /// Pixel union of all room bounds, inflated by 64 pixels on every side. Its top-left corner
        /// is the origin of the collision grid, the field-of-view grid and the segment grid.
        /// </summary>
        private Rectangle _areaBounds;
        /// <summary>
        /// Indexed [x][y] in segment units. GetWorkingRectangle clamps every range used to index
        /// it.
        /// </summary>
        private IAreaSegment[][] _areaSegments;
        private int _segmentsAcross;
        private int _segmentsDown;

        /// <summary>
        /// After generation this holds half the largest room span measured in segments. For
        /// example, a room 1024 pixels wide gives 1024 / 256 / 2 = 2. GetRoomRange adds it so a
        /// room can still be found from a segment far from the room's centre.
        /// </summary>
        private Point _largestRoomSize = Point.Zero;

        /// <summary>
        /// Ranges are in segments around a focus segment. GetWorkingRectangle turns a range of n
        /// into the inclusive span focus-n..focus+n, so think covers up to 7 segments per axis and
        /// update up to 9.
        /// </summary>
        private readonly int _rangeEntityThink = 3;
        private readonly int _rangeEntityRenderX = 3;
        private readonly int _rangeEntityRenderY = 2;
        private readonly int _rangeEntityUpdate = 4;
        private readonly int _rangeEntityLocal = 1;

        /// <summary>
        /// Minimum seconds between map redraws, so PrepareMap redraws at most 20 times a second.
        /// </summary>
        private readonly double _mapUpdateInterval = 0.05;

        private List<IPlayerEntity> _playerEntities = new List<IPlayerEntity>(8);

        /// <summary>
        /// CollisionCount counts cells holding anything other than the checker's own value, walls
        /// included. MaxCount counts the cells examined. The fast walk test compares their ratio.
        /// </summary>
        private struct CollisionCheckResult
        {
            public CollisionCheckResult(int collisionCount, int maxCount, bool containsWalls, bool containsDoors) : this()
            {
                ContainsWalls = containsWalls;
                ContainsDoors = containsDoors;
                CollisionCount = collisionCount;
                MaxCount = maxCount;
            }
            public bool ContainsWalls { get; set; }
            public bool ContainsDoors { get; set; }
            public int CollisionCount { get; set; }
            public int MaxCount { get; set; }
        }
        /// <summary>
        /// Collision cells are 8 pixels square. Every pixel-to-cell conversion below first shifts
        /// by half a cell (4 pixels) and then divides by this value.
        /// </summary>
        private readonly int _collisionTileSize = 8;
        /// <summary>
        /// Cell markers. Any value of 0 or more in the grid is an entity ID and is used directly as
        /// an index into EntityDirectAccessArray.
        /// </summary>
        private readonly int _collisionGridWallValue = -2;
        private readonly int _collisionGridUnoccupiedValue = -1;
        /// <summary>
        /// Row-major storage: cell (x, y) lives at x + y * _collisionGridWidth.
        /// </summary>
        private int[] _collisionGrid;
        private int _collisionGridWidth;
        private int _collisionGridHeight;

        private Texture2D _tilesetTexture;
        private Texture2D _detailsetTexture;

        /// <summary>
        /// Size in pixels of one detail tile in the detail set. Source coordinates of a detail are
        /// multiplied by it.
        /// </summary>
        private readonly int _detailDimension = 96;

        private Effect _maskEffect;
        private Effect _mapOverlayEffect;
        private Effect _gaussianBlurEffect;

        /// <summary>
        /// Used for the entity clipping pass. Colour keeps the destination (source weight zero,
        /// destination weight one). Alpha takes the minimum of source and destination, so entities
        /// can only lower the mask's alpha, never raise it.
        /// </summary>
        private BlendState _clippingState = new BlendState()
        {
            AlphaBlendFunction = BlendFunction.Min,
            AlphaDestinationBlend = Blend.One,
            AlphaSourceBlend = Blend.One,
            ColorBlendFunction = BlendFunction.Add,
            ColorSourceBlend = Blend.Zero,
            ColorDestinationBlend = Blend.One
        };

        private static BlendState _doubleMultiplicativeBlendState;

        private Effect _clippingEffect;

        /// <summary>
        /// Built in GenerateRoomAssociatedData with every room marked Free. It is updated and drawn
        /// by PrepareRender and Render.
        /// </summary>
        private IFieldOfViewGrid _fieldOfView;
        /// <summary>
        /// Both flags are set by entity or area changes. They are consumed and reset together in
        /// PrepareRender.
        /// </summary>
        private bool _updateFieldOfViewOnNextRender;
        private bool _forceFieldOfViewReRender;

        /// <summary>
        /// These render targets are static, so all areas share them and they are created only by
        /// the first constructor. Their contents are valid only within a single bake or render
        /// call.
        /// </summary>
        private static RenderTarget2D _clippingMask;
        private static RenderTarget2D _roomShadowBuffer;
        private static RenderTarget2D _gaussianBlurWorkingTexture;
        private static RenderTarget2D _overlayBuffer;

        private static RenderTarget2D _mapBuffer;

        /// <summary>
        /// Margin drawn around a segment while baking. The blur and the room context then include
        /// what lies just past the segment edge.
        /// </summary>
        private Vector2 _renderInset = new Vector2(50f, 50f);

        /// <summary>
        /// Game time in seconds after which PrepareMap may redraw.
        /// </summary>
        private double _nextMapUpdate;

        /// <summary>
        /// Projectile pool. A projectile that hits something moves from the active list to the
        /// inactive list, and SpawnProjectile reuses inactive ones before allocating new ones.
        /// </summary>
        private List<Projectile> _activeProjectiles = new List<Projectile>(16);
        private List<Projectile> _inactiveProjectiles = new List<Projectile>(16);
        /// <summary>
        /// The animation chosen is the integer value of ProjectileType. The enum values must
        /// therefore match the animation areas 0, 1 and 2 that the constructor sets up.
        /// </summary>
        private class Projectile
        {
            /// <summary>
            /// Chains to the parameterless constructor first, so Sprite exists before the
            /// ProjectileType setter calls SetAnimation on it.
            /// </summary>
            public Projectile(IEntity owner, ProjectileType projectileType, Vector2 position, Vector2 direction) : this()
            {
                Owner = owner;
                ProjectileType = projectileType;
                Position = position;
                Direction = direction;
            }
            /// <summary>
            /// Every new projectile loads its own sprite over 96 by 96 frames and registers three
            /// animation areas.
            /// </summary>
            public Projectile()
            {
                Sprite = new AnimatedSprite(BrimstoneGame.SingletonReference.Content.Load<Texture2D>("effectset"), new Point(96, 96));
                Sprite.SetAnimationArea(0, new Rectangle(0, 7, 4, 1));
                Sprite.SetAnimationArea(1, new Rectangle(0, 6, 4, 1));
                Sprite.SetAnimationArea(2, new Rectangle(6, 6, 1, 1));
            }
            public AnimatedSprite Sprite { get; private set; }
            private ProjectileType _projectileType;
            public ProjectileType ProjectileType
            {
                get
                {
                    return _projectileType;
                }
                set
                {
                    _projectileType = value;
                    Sprite.SetAnimation((int)_projectileType, 30, AnimationType.LoopOneWay);
                }
            }
            public Vector2 Position { get; set; }
            public Vector2 Direction { get; set; }
            public float Rotation { get; set; }
            public IEntity Owner { get; set; }

            private AudioEmitter _emitter = new AudioEmitter();

            /// <summary>
            /// Moves the emitter to the current position before playing, so the cue comes from
            /// where the hit happened.
            /// </summary>
            public void TriggerSound(string soundName)
            {
                _emitter.Position = new Vector3(Position, 0f);
                BrimstoneGame.SingletonReference.Audio.PlayCue(soundName, _emitter, 1f);
            }
        }
        
        /// <summary>
        /// Cached copy of Name with its measured draw position. RenderAreaInformation measures
        /// again only when Name differs from the cache.
        /// </summary>
        private string _areaName = string.Empty;
        private Vector2 _areaNamePosition = Vector2.Zero;

        private string _difficultyTitle = string.Empty;
        private Vector2 _difficultyTitlePosition = Vector2.Zero;

        private int _seed;
        /// <summary>
        /// Set once GenerateSegmentTextures has baked every segment. DumpSegmentTextures clears it
        /// so a later local player triggers a fresh bake.
        /// </summary>
        private bool _textureGenerationCompleted;
        /// <summary>
        /// Selects the 128-pixel column of the wall tile in the tileset (source X = 128 *
        /// _tileSet).
        /// </summary>
        private byte _tileSet;

        private IRoomGenerator _roomGenerator;
        private IEntityGenerator _entityGenerator;

        /// <summary>
        /// Shared by all areas. It is created and loaded by the first constructor only.
        /// </summary>
        private static LightSystem _lighting;

        #endregion

        #region Constructors

        /// <summary>
        /// Picks a fresh random seed, creates the shared targets on first use and loads this
        /// instance's effects and textures. The single null check on _clippingMask guards every
        /// shared target and the blend state.
        /// </summary>
        private Area()
        {
            _seed = BrimstoneGame.SingletonReference.Random.Next();

            if (_clippingMask == null)
            {
                _clippingMask = new RenderTarget2D(BrimstoneGame.SingletonReference.Renderer.GraphicsDevice, 1280, 720, false, SurfaceFormat.Color, DepthFormat.None);
                _overlayBuffer = new RenderTarget2D(BrimstoneGame.SingletonReference.Renderer.GraphicsDevice, 1280, 720, false, SurfaceFormat.Color, DepthFormat.None);
                
                _mapBuffer = new RenderTarget2D(BrimstoneGame.SingletonReference.Renderer.GraphicsDevice, 1280, 720, false, SurfaceFormat.Color, DepthFormat.None);

                // The shadow and blur targets come out the same size (178 pixels), so the two blur
                // passes copy between them one-to-one.
                _roomShadowBuffer = new RenderTarget2D(BrimstoneGame.SingletonReference.Renderer.GraphicsDevice, (_segmentSize + 100) / _shadowScale, (_segmentSize + 100) / _shadowScale, false, SurfaceFormat.Color, DepthFormat.None);
                _gaussianBlurWorkingTexture = new RenderTarget2D(BrimstoneGame.SingletonReference.Renderer.GraphicsDevice, (int)((_segmentSize + _renderInset.X * 2) / _shadowScale), (int)((_segmentSize + _renderInset.Y * 2) / _shadowScale), false, SurfaceFormat.Color, DepthFormat.None);
                
                _doubleMultiplicativeBlendState = new BlendState()
                {
                    AlphaBlendFunction = BlendFunction.Add,
                    AlphaDestinationBlend = Blend.SourceColor,
                    AlphaSourceBlend = Blend.DestinationColor,
                    BlendFactor = Color.White,
                    ColorBlendFunction = BlendFunction.Add,
                    ColorDestinationBlend = Blend.SourceColor,
                    ColorSourceBlend = Blend.DestinationColor
                };
            }

            _maskEffect = BrimstoneGame.SingletonReference.Content.Load<Effect>("clippingMask");
            _mapOverlayEffect = BrimstoneGame.SingletonReference.Content.Load<Effect>("mapoverlay");
            _gaussianBlurEffect = BrimstoneGame.SingletonReference.Content.Load<Effect>("gaussianBlur");
            _clippingEffect = BrimstoneGame.SingletonReference.Content.Load<Effect>("clippingEffect");

            _tilesetTexture = BrimstoneGame.SingletonReference.Content.Load<Texture2D>("tileset");
            _detailsetTexture = BrimstoneGame.SingletonReference.Content.Load<Texture2D>("detailset");

            if (_lighting == null)
            {
                _lighting = new LightSystem(BrimstoneGame.SingletonReference.Renderer.GraphicsDevice, LightSystem.LightTextureSize.Size128, 50, new Color(0.55f, 0.55f, 0.5f, 1f), 2);
                _lighting.LoadContent(BrimstoneGame.SingletonReference.Content);
            }
        }

        /// <summary>
        /// Chains to the private constructor for seed and content. Rooms, grids and segments still
        /// do not exist until Generate is called.
        /// </summary>
        public Area(byte areaID, string name, byte wallTileSet, IRoomGenerator roomGenerator, IEntityGenerator entityGenerator) : this()
        {
            Name = name;
            ID = areaID;
            _tileSet = wallTileSet;
            _roomGenerator = roomGenerator;
            _entityGenerator = entityGenerator;
        }

        /// <summary>
        /// Applies any segment moves queued before the first Think or Update.
        /// </summary>
        public void Initialize()
        {
            HandlePendingSegmentChanges();
        }

        #endregion

        #region Methods

		/// <summary>
		/// Rooms must be produced before entities, because the entity generator receives the
		/// finished, pixel-scaled room list.
		/// </summary>
		public void Generate()
		{
			GenerateEntities(GenerateRooms());
		}

        /// <summary>
        /// Order matters here. Navigation links are computed in room units before ScaleRooms, and
        /// the link points scale themselves. GenerateRoomAssociatedData needs bounds already in
        /// pixels.
        /// </summary>
        private List<IAreaRoom> GenerateRooms()
        {
            DisposeSegments();

            List<IAreaRoom> rooms = _roomGenerator.GenerateRooms(_seed);
            BuildNavigationData(ref rooms);
            ScaleRooms(ref rooms);
            GenerateRoomAssociatedData(ref rooms);

            return rooms;
        }

        /// <summary>
        /// Each entity goes through AddEntity, which registers it in a segment and stamps it into
        /// the collision grid. The grid must already exist at this point.
        /// </summary>
        private void GenerateEntities(List<IAreaRoom> rooms)
        {
            List<IEntity> allEntities = _entityGenerator.GenerateEntities(rooms, _seed);

			foreach (IEntity entity in allEntities)
				AddEntity(entity);
        }

        /// <summary>
        /// For each player, non-player entities in segments within three of that player's segment
        /// are offered to the think queue if they request it.
        /// </summary>
        public void Think(GameTime time)
        {
            if (_playerEntities.Count > 0)
            {
                foreach (IPlayerEntity playerEntity in _playerEntities)
                {
                    // The segment lookup clamps to the grid, so a player slightly outside the area
                    // bounds still gets an edge segment.
                    IAreaSegment playerSegment = GetSegmentContainingPoint(new Point((int)playerEntity.Position.X, (int)playerEntity.Position.Y));

                    Rectangle range = GetWorkingRectangle(playerSegment.ArrayCoords, _rangeEntityThink, _rangeEntityThink);
                    for (int i = range.Left; i <= range.Right; i++)
                    {
                        for (int j = range.Top; j <= range.Bottom; j++)
                        {
                            foreach (int e in _areaSegments[i][j].Entities)
                            {
                                IEntity entity = GameLogic.SingletonReference.EntityManager.EntityDirectAccessArray[e];
                                if (entity != null && entity.IsPlayer == false && entity.RequiresThink(time))
                                    GameLogic.SingletonReference.EntityManager.QueueEntityForThink(entity);
                            }
                        }
                    }
                }
            }

			// Applies segment moves that entity thinking queued while the segment collections
			// above were being enumerated.
			HandlePendingSegmentChanges();
        }

        /// <summary>
        /// Updates segments near players and then advances projectiles. Projectiles move only while
        /// at least one player is in the area.
        /// </summary>
        public void Update(GameTime time)
        {
			if (_playerEntities.Count > 0)
			{
                foreach (IPlayerEntity playerEntity in _playerEntities)
                {
                    IAreaSegment playerSegment = GetSegmentContainingPoint(new Point((int)playerEntity.Position.X, (int)playerEntity.Position.Y));

                    Rectangle range = GetWorkingRectangle(playerSegment.ArrayCoords, _rangeEntityUpdate, _rangeEntityUpdate);
                    for (int i = range.Left; i <= range.Right; i++)
                    {
                        for (int j = range.Top; j <= range.Bottom; j++)
                            _areaSegments[i][j].Update(time);
                    }
                }

                // The index advances only when a projectile survives. RemoveAt shifts the next
                // projectile into slot i.
                for (int i = 0; i < _activeProjectiles.Count; )
                {
                    Projectile projectile = _activeProjectiles[i];
                    projectile.Sprite.Update(time);

                    // Hit radius padding in pixels by type: 14 for physical creature shots, 6 for
                    // player shots, 10 otherwise.
                    int projectileMinimumClearance = 10;
                    if (projectile.ProjectileType == ProjectileType.CreaturePhysical)
                    {
                        projectileMinimumClearance = 14;
                    }
                    else if (projectile.ProjectileType == ProjectileType.Player)
                    {
                        projectileMinimumClearance = 6;
                    }

                    // Speed in pixels per second. At 1/60 s per frame a 450 speed moves 7.5
                    // pixels, and a magical shot moves about 3.3.
                    int projectileSpeed = projectile.ProjectileType == ProjectileType.CreatureMagical ? 200 : 450;
                    projectile.Position += projectile.Direction * (float)(time.ElapsedGameTime.TotalSeconds * projectileSpeed);

                    bool projectileHasCollided = false;
                    // Player shots hit living creatures in segments within one of the projectile.
                    // A hit requires squared distance below (padding + half width)². For example,
                    // padding 6 on a 32-wide creature gives 22² = 484.
                    if (projectile.ProjectileType == ProjectileType.Player)
                    {
                        IAreaSegment playerSegment = GetSegmentContainingPoint(new Point((int)projectile.Position.X, (int)projectile.Position.Y));

                        Rectangle range = GetWorkingRectangle(playerSegment.ArrayCoords, _rangeEntityLocal, _rangeEntityLocal);
                        // Both loop conditions test the hit flag, because the break below only
                        // leaves the innermost foreach.
                        for (int rangeX = range.Left; projectileHasCollided == false && rangeX <= range.Right; rangeX++)
                        {
                            for (int rangeY = range.Top; projectileHasCollided == false && rangeY <= range.Bottom; rangeY++)
                            {
                                foreach (int e in _areaSegments[rangeX][rangeY].Entities)
                                {
                                    IEntity entity = GameLogic.SingletonReference.EntityManager.EntityDirectAccessArray[e];
                                    if (entity != null && entity.IsCreature && entity.IsDead == false)
                                    {
                                        if ((entity.Position - projectile.Position).LengthSquared() < ((projectileMinimumClearance + entity.RelativeBounds.Width / 2) * (projectileMinimumClearance + entity.RelativeBounds.Width / 2)))
                                        {
											// Sound plays only on a machine that shows this area
											// to a local player.
											if (ContainsLocalPlayers)
												projectile.TriggerSound("swordhit");

                                            entity.TakeDamage(BrimstoneGameRules.CalculateRangedDamage(projectile.Owner, entity, GameLogic.SingletonReference.PlayerCount));
                                            projectileHasCollided = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Creature shots test every living player in the area. Damage is applied
                        // only to local players, but the projectile is retired on every machine
                        // that sees the hit.
                        foreach (IPlayerEntity player in _playerEntities)
                        {
                            if (player.IsDead == false)
                            {
                                if ((player.Position - projectile.Position).LengthSquared() < ((projectileMinimumClearance + player.RelativeBounds.Width / 2) * (projectileMinimumClearance + player.RelativeBounds.Width / 2)))
                                {
                                    if (ContainsLocalPlayers)
                                    {
										if (projectile.ProjectileType == ProjectileType.CreatureMagical)
											projectile.TriggerSound("magichit1");
										else
											projectile.TriggerSound("swordhit");
                                    }

                                    // Magical shots use the magical damage rule and all other
                                    // creature shots use the physical one. Both are scaled by the
                                    // game's player count.
                                    if (player.IsLocal)
                                    {
                                        if (projectile.ProjectileType == ProjectileType.CreatureMagical)
                                            player.TakeDamage(BrimstoneGameRules.CalculateMagicalDamage(projectile.Owner, player, GameLogic.SingletonReference.PlayerCount));
                                        else
                                            player.TakeDamage(BrimstoneGameRules.CalculatePhysicalDamage(projectile.Owner, player, GameLogic.SingletonReference.PlayerCount));
                                    }

                                    projectileHasCollided = true;
                                    break;
                                }
                            }
                        }
                    }

                    // Without a hit, the projectile is tested against the grid as a square of side
                    // twice its padding. Any wall or door cell ends it, and walls end the scan
                    // early.
                    if (projectileHasCollided == false)
                    {
                        Rectangle projectileRectangle = new Rectangle((int)projectile.Position.X, (int)projectile.Position.Y, 0, 0);
                        projectileRectangle.Inflate(projectileMinimumClearance, projectileMinimumClearance);
                        CollisionCheckResult result = CheckCollisionsInArea(projectileRectangle, -500, true);

                        if (result.ContainsWalls || result.ContainsDoors)
                        {
                            projectileHasCollided = true;
                        }
                    }

                    if (projectileHasCollided)
                    {
                        _activeProjectiles.RemoveAt(i);
                        _inactiveProjectiles.Add(projectile);
                    }
                    else
                    {
                        i++;
                    }
                }
			}

            HandlePendingSegmentChanges();
        }

        /// <summary>
        /// Redraws the quarter-scale map into _mapBuffer at most once per interval. It makes three
        /// passes over every segment in range, walls then rooms then entities, so each layer covers
        /// the previous one.
        /// </summary>
        public void PrepareMap(GameTime time, Vector2 focusPosition)
        {
			if (ContainsLocalPlayers == false)
				return;
			
			if (time.TotalGameTime.TotalSeconds > _nextMapUpdate)
            {
				
				// Remembered so RenderMap can shift the cached map by how far the focus has moved
				// since this redraw.
				_lastMapGenerationPosition = focusPosition;
				
                _nextMapUpdate = time.TotalGameTime.TotalSeconds + _mapUpdateInterval;

                IAreaSegment segment = GetSegmentContainingPoint(new Point((int)focusPosition.X, (int)focusPosition.Y));
                
                Point range = GetRoomRange();
                // The room range is multiplied by the map scale because a quarter-scale screen
                // shows four times as many segments.
                Rectangle r = GetWorkingRectangle(segment.ArrayCoords, range.X * AreaToMapScale, range.Y * AreaToMapScale);

                BrimstoneGame.SingletonReference.Renderer.GraphicsDevice.SetRenderTarget(_mapBuffer);
                // Centres the focus on screen at map scale: screen centre minus focus / 4.
                BrimstoneGame.SingletonReference.Renderer.DefaultRenderOffset = BrimstoneGame.SingletonReference.Renderer.ScreenDimensions / 2f - focusPosition / AreaToMapScale;

                BrimstoneGame.SingletonReference.Renderer.BeginRender();
                BrimstoneGame.SingletonReference.Renderer.GraphicsDevice.Clear(Color.Black);

                for (int i = r.Left; i <= r.Right; i++)
                {
                    for (int j = r.Top; j <= r.Bottom; j++)
                        _areaSegments[i][j].RenderMapWalls();
                }

                for (int i = r.Left; i <= r.Right; i++)
                {
                    for (int j = r.Top; j <= r.Bottom; j++)
                        _areaSegments[i][j].RenderMapRooms();
                }

                for (int i = r.Left; i <= r.Right; i++)
                {
                    for (int j = r.Top; j <= r.Bottom; j++)
                        _areaSegments[i][j].RenderMapEntities();
                }

                BrimstoneGame.SingletonReference.Renderer.FinishRender();
            }
        }

        private Vector2 _lastMapGenerationPosition;

        /// <summary>
        /// Draws the cached map shifted by the focus drift since the last redraw, then the area
        /// name. For example, moving 40 pixels right since the redraw draws the map 10 pixels
        /// further left.
        /// </summary>
        public void RenderMap(GameTime time, Vector2 focusPosition)
        {
			if (ContainsLocalPlayers == false)
				return;

			Vector2 renderOffset = (_lastMapGenerationPosition - focusPosition) / AreaToMapScale;

			BrimstoneGame.SingletonReference.Renderer.AlphaBlendSpriteBatch.Begin
				(SpriteSortMode.Deferred,
		    	BlendState.NonPremultiplied,
				SamplerState.LinearClamp,
				DepthStencilState.None,
				RasterizerState.CullNone,
				_mapOverlayEffect);

			BrimstoneGame.SingletonReference.Renderer.RenderTextureAlphaBlend
				(_mapBuffer,
				 Vector2.Zero,
				 null,
				 Color.White,
				 0.0f,
				 Vector2.Zero,
				 Vector2.One,
				 SpriteEffects.None,
				 renderOffset);

			BrimstoneGame.SingletonReference.Renderer.AlphaBlendSpriteBatch.End();

			BrimstoneGame.SingletonReference.Renderer.BeginRender();
			RenderAreaInformation(time);
			BrimstoneGame.SingletonReference.Renderer.FinishRender();
        }

        /// <summary>
        /// Right-aligns the area name against the top of the title-safe area, measuring it only
        /// when the name changes.
        /// </summary>
        private void RenderAreaInformation(GameTime time)
        {
            if (_areaName != Name)
            {
                _areaName = Name;
                _areaNamePosition = new Vector2(BrimstoneGame.SingletonReference.Renderer.TitleSafeArea.Right - BrimstoneGame.SingletonReference.Renderer.DefaultFont.MeasureString(_areaName).X, BrimstoneGame.SingletonReference.Renderer.TitleSafeArea.Top);
            }

            BrimstoneGame.SingletonReference.Renderer.RenderText(_areaName, _areaNamePosition, BrimstoneConstants.PanelBodyTitleTextColor, Vector2.Zero);
        }


        /// <summary>
        /// Reused every frame to avoid allocation. PrepareRender clears it at both start and end.
        /// </summary>
        private List<IEntity> _visibileEntityList = new List<IEntity>(64);
        /// <summary>
        /// Builds the frame's off-screen inputs. It collects and sorts drawable entities, refreshes
        /// field of view, draws entities and projectiles into _overlayBuffer, composes
        /// _clippingMask from segment clipping textures and entity clipping shapes, and hands
        /// lights to the lighting system. Render depends on all of this running first in the same
        /// frame.
        /// </summary>
        public void PrepareRender(GameTime time, IEntity focusEntity)
        {
			if (ContainsLocalPlayers == false)
				return;

            Renderer2D renderer = BrimstoneGame.SingletonReference.Renderer;

            IAreaSegment segment = GetSegmentContainingPoint(new Point((int)focusEntity.Position.X, (int)focusEntity.Position.Y));
            Rectangle entityRange = GetWorkingRectangle(segment.ArrayCoords, _rangeEntityRenderX, _rangeEntityRenderY);

            _visibileEntityList.Clear();

            for (int i = entityRange.Left; i <= entityRange.Right; i++)
            {
                for (int j = entityRange.Top; j <= entityRange.Bottom; j++)
                {
                    foreach (int e in _areaSegments[i][j].Entities)
                    {
                        IEntity renderEntity = GameLogic.SingletonReference.EntityManager.EntityDirectAccessArray[e];

                        // An entity is kept if it is dead, always visible, or at a position for
                        // which FieldOfViewCoversPosition returns false.
                        if (renderEntity != null && (renderEntity.IsDead || renderEntity.AlwaysVisible || FieldOfViewCoversPosition(renderEntity.Position) == false))
                            _visibileEntityList.Add(renderEntity);
                    }
                }
            }

            // Ascending RenderSortValue, so entities with lower values are drawn first and end up
            // underneath.
            _visibileEntityList.Sort(delegate(IEntity x, IEntity y)
            {
                return x.RenderSortValue.CompareTo(y.RenderSortValue);
            });

            renderer.BeginRender();

			// Field of view is recomputed only when flagged and the focus is alive. A dead focus
			// keeps the last computed view.
			if (_updateFieldOfViewOnNextRender && focusEntity.IsDead == false)
				_fieldOfView.Update(focusEntity.Position);
            
			_fieldOfView.PrepareRender(_forceFieldOfViewReRender);
            _updateFieldOfViewOnNextRender = false;
            _forceFieldOfViewReRender = false;

            renderer.FinishRender();

            renderer.GraphicsDevice.SetRenderTarget(_overlayBuffer);

            renderer.BeginRender();
            renderer.GraphicsDevice.Clear(Color.Transparent);

            //create background
            for (RenderPass pass = RenderPass.ShadowsAndDead; (int)pass < 4; pass++)
            {
                foreach (IEntity renderEntity in _visibileEntityList)
                    renderEntity.Render(time, pass);
            }

            //create projectiles
            foreach (Projectile projectile in _activeProjectiles)
                projectile.Sprite.Render(time, projectile.Position, new Vector2(48f, 48f), projectile.Rotation, Vector2.One, Color.White);

            renderer.FinishRender();

            renderer.GraphicsDevice.SetRenderTarget(_clippingMask);
            renderer.AlphaBlendSpriteBatch.Begin();

            //clear clipping mask
            renderer.Clear(Color.Transparent);

            // Same range as the entity scan. Each segment's baked clipping texture is placed at
            // its world position.
            entityRange = GetWorkingRectangle(segment.ArrayCoords, _rangeEntityRenderX, _rangeEntityRenderY);
            //intersect clipping mask
            for (int i = entityRange.Left; i <= entityRange.Right; i++)
            {
                for (int j = entityRange.Top; j <= entityRange.Bottom; j++)
                {
                    if (_areaSegments[i][j].ClippingTexture != null)
                        BrimstoneGame.SingletonReference.Renderer.RenderTextureAlphaBlend(_areaSegments[i][j].ClippingTexture, new Vector2(_segmentSize * i + _areaBounds.X, _segmentSize * j + _areaBounds.Y));
                }
            }

            renderer.AlphaBlendSpriteBatch.End();
            // The second batch uses _clippingState, so each living entity's clipping shape can
            // only reduce mask alpha.
            renderer.AlphaBlendSpriteBatch.Begin(SpriteSortMode.Deferred, _clippingState, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, _clippingEffect);

            // Render the clipping texture to the screen, sorting out what to clip out
            foreach (IEntity renderEntity in _visibileEntityList)
            {
                if (renderEntity.IsDead == false)
                    renderEntity.Render(time, RenderPass.Clipping);
            }

            renderer.AlphaBlendSpriteBatch.End();

			// Lights are gathered one segment further out than rendering, so lights just off
			// screen still reach into view.
			entityRange = GetWorkingRectangle(segment.ArrayCoords, _rangeEntityRenderX + 1, _rangeEntityRenderY + 1);

            int lightCount = 0;
            for (int i = entityRange.Left; i <= entityRange.Right; i++)
            {
                for (int j = entityRange.Top; j <= entityRange.Bottom; j++)
                {
                    foreach (int e in _areaSegments[i][j].LightingEntities)
                    {
                        // At most Lights.Length - 1 slots are filled. Once the cap is hit, every
                        // inner loop breaks at once.
                        if (lightCount >= _lighting.Lights.Length - 1)
                            break;

                        IEntity lightEntity = GameLogic.SingletonReference.EntityManager.EntityDirectAccessArray[e];
                        // A light counts only if (R + G + B) * A is positive, so black or fully
                        // transparent lights are skipped.
                        if ((lightEntity.Light.R + lightEntity.Light.G + lightEntity.Light.B) * lightEntity.Light.A > 0)
                        {
                            // Non-creature lights always count. Creature lights count only where
                            // FieldOfViewCoversPosition is false.
                            if (lightEntity.IsCreature == false || FieldOfViewCoversPosition(lightEntity.Position) == false)
                            {
                                // Light positions are converted from world to screen by adding the
                                // renderer's current offset.
                                _lighting.Lights[lightCount].Position = lightEntity.Position + renderer.DefaultRenderOffset;
                                _lighting.Lights[lightCount].Color = lightEntity.Light;

                                lightCount++;
                            }
                        }
                    }
                }
            }

            foreach (IPlayerEntity player in _playerEntities)
            {
                if (lightCount >= _lighting.Lights.Length - 1)
                    break;

                if ((player.Light.R + player.Light.G + player.Light.B) * player.Light.A > 0)
                {
                    if (player.IsCreature == false || FieldOfViewCoversPosition(player.Position) == false)
                    {
                        _lighting.Lights[lightCount].Position = player.Position + renderer.DefaultRenderOffset;
                        _lighting.Lights[lightCount].Color = player.Light;

                        lightCount++;
                    }
                }
            }

            // Passes only the filled count, together with the mask just built, which the lighting
            // system receives as input.
            _lighting.PrepareRender(lightCount, _clippingMask);
            _visibileEntityList.Clear();
        }

        /// <summary>
        /// Composes the frame. It draws baked segment textures, then lighting, then the overlay
        /// buffer masked through _clippingMask, then the field of view on top.
        /// </summary>
        public void Render(GameTime time, IEntity focusEntity)
        {
			if (ContainsLocalPlayers == false)
				return;

			IAreaSegment segment = GetSegmentContainingPoint(new Point((int)focusEntity.Position.X, (int)focusEntity.Position.Y));

            Rectangle entityRange = GetWorkingRectangle(segment.ArrayCoords, _rangeEntityRenderX, _rangeEntityRenderY);

            Renderer2D renderer = BrimstoneGame.SingletonReference.Renderer;
            renderer.BeginRender();

            for (int i = entityRange.Left; i <= entityRange.Right; i++)
            {
                for (int j = entityRange.Top; j <= entityRange.Bottom; j++)
                {
                    if (_areaSegments[i][j].Texture != null)
                        BrimstoneGame.SingletonReference.Renderer.RenderTextureAlphaBlend(_areaSegments[i][j].Texture, new Vector2(_segmentSize * i + _areaBounds.X, _segmentSize * j + _areaBounds.Y));
                }
            }

            renderer.FinishRender();

            _lighting.Render(time);

            renderer.AlphaBlendSpriteBatch.Begin
                (SpriteSortMode.Immediate,
                BlendState.NonPremultiplied,
                SamplerState.LinearClamp,
                DepthStencilState.Default,
                RasterizerState.CullNone,
                _maskEffect);
            // The mask goes in texture slot 1 because slot 0 is taken by the sprite batch's own
            // texture.
            renderer.GraphicsDevice.Textures[1] = _clippingMask;
            renderer.GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;

            // Technique 1 is used for the overlay here and during baking. Technique 0 is used only
            // for baked shadows.
            _maskEffect.CurrentTechnique = _maskEffect.Techniques[1];
            _maskEffect.Parameters["textureSize"].SetValue(new Vector2(_overlayBuffer.Width, _overlayBuffer.Height));
            _maskEffect.Parameters["maskSize"].SetValue(new Vector2(_clippingMask.Width, _clippingMask.Height));

            renderer.RenderTextureAlphaBlend(_overlayBuffer, Vector2.Zero, null, Vector2.Zero);
            renderer.AlphaBlendSpriteBatch.End();

            renderer.BeginRender();
            _fieldOfView.Render();
            renderer.FinishRender();
        }

        /// <summary>
        /// Converts a pixel rectangle to field-of-view cells and flags both a recompute and a
        /// forced re-render for the next PrepareRender.
        /// </summary>
        public void SetFieldOfViewTileTypeInArea(Rectangle area, FieldOfViewTileType type)
        {
            Rectangle fovArea = CreateFovRectangle(area);
            _fieldOfView.SetAreaToTileType(fovArea, type);
            _updateFieldOfViewOnNextRender = true;
            _forceFieldOfViewReRender = true;
        }

        public bool FieldOfViewCoversPosition(Vector2 position)
        {
            return _fieldOfView.FieldOfViewCoversPosition(position);
        }

        public bool PositionHasBeenRevealed(Vector2 position)
        {
            return _fieldOfView.PositionHasBeenRevealed(position);
        }

        /// <summary>
        /// Always clears the path first. It searches rooms in segments within the room range of the
        /// entity and stops once both the entity's room and the destination's room are found. If
        /// either point lies in no room found, the path stays empty. If both are in the same room,
        /// the path is just the destination.
        /// </summary>
        public void GetPathToPosition(IEntity entity, Vector2 destination, ref List<Vector2> path)
        {
            path.Clear();

            Point entityPoint = new Point((int)entity.Position.X, (int)entity.Position.Y);
            Point destinationPoint = new Point((int)destination.X, (int)destination.Y);

            IAreaSegment currentSegment = GetSegmentContainingPoint(entityPoint);

            Point range = GetRoomRange();
            Rectangle r = GetWorkingRectangle(currentSegment.ArrayCoords, range.X, range.Y);

            IAreaRoom entityRoom = null;
            IAreaRoom destinationRoom = null;
            for (int i = r.Left; i <= r.Right && (entityRoom == null || destinationRoom == null); i++)
            {
                for (int j = r.Top; j <= r.Bottom && (entityRoom == null || destinationRoom == null); j++)
                {
                    IAreaSegment segment = _areaSegments[i][j];

                    foreach (var room in segment.Rooms)
                    {
                        if (room.Bounds.Contains(entityPoint))
                            entityRoom = room;

                        if (room.Bounds.Contains(destinationPoint))
                            destinationRoom = room;
                    }
                }
            }

            if (entityRoom == null || destinationRoom == null)
                return;

            if (entityRoom == destinationRoom)
            {
                path.Add(destination);
            }
        }

        /// <summary>
        /// Calls action on every non-null entity in segments within one of the checking entity's
        /// segment, skipping the checker itself.
        /// </summary>
        public void ForEachLocalEntity(IEntity checkingEntity, Action<IEntity> action)
        {
            IAreaSegment segment = GetSegmentContainingPoint(new Point((int)checkingEntity.Position.X, (int)checkingEntity.Position.Y));

            Rectangle entityRange = GetWorkingRectangle(segment.ArrayCoords, _rangeEntityLocal, _rangeEntityLocal);
            for (int i = entityRange.Left; i <= entityRange.Right; i++)
            {
                for (int j = entityRange.Top; j <= entityRange.Bottom; j++)
                {
                    foreach (int e in _areaSegments[i][j].Entities)
                    {
                        if (GameLogic.SingletonReference.EntityManager.EntityDirectAccessArray[e] != null)
                        {
                            IEntity entity = GameLogic.SingletonReference.EntityManager.EntityDirectAccessArray[e];
                            if (checkingEntity != entity)
                            {
                                action(entity);
                            }
                            
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Splits the total evenly over all players in the area but grants it only to local ones,
		/// truncating each share. For example, 100 across 3 players gives 33 each. With no players
		/// the loop never runs.
		/// </summary>
		public void DistributeExperience(uint experience)
		{
			float expPerPlayer = ((float)experience)/_playerEntities.Count;

			foreach(IPlayerEntity player in _playerEntities)
			{
				if (player.IsLocal)
					player.GainEXP((uint)expPerPlayer);
			}
		}

		#region Line of Sight

		/// <summary>
		/// Walks from A toward B in 8-pixel steps, sampling checkRange / 8 + 1 cells. It fails on a
		/// wall cell or on a cell whose entity blocks line of sight. For example, at 100 pixels
		/// apart it samples 13 points from 0 to 96. Two entities at the same position give NaN on
		/// normalising and return true.
		/// </summary>
		public bool CheckLineOfSight(IEntity entityA, IEntity entityB)
		{
			if (entityA == null || entityB == null)
				return false;

			Vector2 diff = entityB.Position - entityA.Position;
			int checkRange = (int)(diff.Length());

			if (diff.LengthSquared() != 1.0f)
				diff.Normalize();

			if (Single.IsNaN(diff.X) || Single.IsNaN(diff.Y))
				return true;
			
			diff = diff * _collisionTileSize;
			checkRange = checkRange / _collisionTileSize;

			for(int i = 0; i < checkRange + 1; ++i)
			{
				Vector2 currentPosition = entityA.Position + diff * i;

				int gridLocationX = (int)((currentPosition.X - _areaBounds.X) / _collisionTileSize);
				int gridLocationY = (int)((currentPosition.Y - _areaBounds.Y) / _collisionTileSize);

				// A sample beyond the end of the grid ends the walk as visible.
				if (gridLocationX + gridLocationY * _collisionGridWidth >= _collisionGrid.Length)
					break;

				int value = _collisionGrid[gridLocationX + gridLocationY * _collisionGridWidth];

				if (value != _collisionGridUnoccupiedValue)
				{
					if (value == _collisionGridWallValue || GameLogic.SingletonReference.EntityManager.EntityDirectAccessArray[value].BlocksLineOfSight)
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns origin for a zero direction, a non-positive range or a null entity. Otherwise
		/// players use the room-and-entity test in 4-pixel steps and everything else uses the
		/// coarser collision-grid walk.
		/// </summary>
		public Vector2 FindLastWalkablePositionInDirection(IEntity entity, Vector2 origin, Vector2 direction, int checkRange)
		{
			if (direction == Vector2.Zero)
				return origin;

			if (checkRange <= 0)
				return origin;

			if (entity == null)
				return origin;

			if (direction.LengthSquared() != 1.0f)
				direction.Normalize();

			if (Single.IsNaN(direction.X) || Single.IsNaN(direction.Y))
				return origin;
			
			if (entity.IsPlayer)
			{
				return AccurateFindLastWalkablePositionInDirection(entity, origin, direction, checkRange);
			}
			else
			{
				return FastFindLastWalkablePositionInDirection(entity, origin, direction, checkRange);
			}
		}

		/// <summary>
		/// Step length in pixels for the accurate walk.
		/// </summary>
		private readonly int _walkCheckIncrement = 4;
		/// <summary>
		/// Steps 4 pixels at a time while each position passes PositionIsWalkable and returns the
		/// last one that passed. For example, a range of 10 checks 4 and 8. If 4 fails, origin is
		/// returned.
		/// </summary>
		private Vector2 AccurateFindLastWalkablePositionInDirection(IEntity entity, Vector2 origin, Vector2 direction, int checkRange)
		{
			Vector2 lastWalkablePosition = origin;

			int checkStep = _walkCheckIncrement;
			while (checkStep <= checkRange)
			{
				Vector2 checkPosition = origin + direction * checkStep;

				if (PositionIsWalkable(entity, checkPosition))
				{
					lastWalkablePosition = checkPosition;
				}
				else
				{
					return lastWalkablePosition;
				}

				checkStep += _walkCheckIncrement;
			}

			return lastWalkablePosition;
		}

		/// <summary>
		/// Walks the collision grid in strides of 8 * checkRate pixels, starting at 24 and
		/// shrinking to 16 and then 8 on overshoot or blockage. A position is accepted unless it
		/// touches a wall, is fully occupied, or has a higher occupied fraction than the last
		/// accepted one. For example, with a range of 40: 24 is accepted, 48 overshoots, 40 at rate
		/// 2 is accepted, 56 and then 48 overshoot, and the walk stops at 40.
		/// </summary>
		private Vector2 FastFindLastWalkablePositionInDirection(IEntity entity, Vector2 origin, Vector2 direction, int checkRange)
		{
			Vector2 lastWalkablePosition = origin;

			// The starting fraction comes from the entity's current bounds with its own ID
			// excluded. Cells it already shares with others do not block it from moving away.
			CollisionCheckResult startPositionResult = CheckCollisionsInArea(entity.RelativeBounds, entity.ID, false);
			float lastPercentCollision = (float)startPositionResult.CollisionCount / (float)startPositionResult.MaxCount;
			
			bool proceedWithCheck = true;

			int checkStep = 0;

			int checkRate = 3;

			while (proceedWithCheck)
			{
				int currentStep = checkStep + _collisionTileSize * checkRate;
				if (currentStep > checkRange)
				{
					if (checkRate > 1)
					{
						checkRate--;
						continue;
					}
					else
					{
						proceedWithCheck = false;
						break;
					}
				}

				Vector2 checkPosition = origin + direction * currentStep;
				// Positions are truncated to whole pixels before building the test rectangle, so
				// returned positions are integral.
				checkPosition.X = (int)checkPosition.X;
				checkPosition.Y = (int)checkPosition.Y;

				Rectangle checkRectangle = new Rectangle((int)checkPosition.X - entity.RelativeBounds.Width / 2, (int)checkPosition.Y - entity.RelativeBounds.Height / 2, entity.RelativeBounds.Width, entity.RelativeBounds.Height);
				CollisionCheckResult result = CheckCollisionsInArea(checkRectangle, entity.ID, true);
				float resultPercentCollision = (float)result.CollisionCount / (float)result.MaxCount;

				// The comparison parses as (last >= result) == false, which rejects any step whose
				// occupied fraction rose compared with the previous accepted step.
				if (result.ContainsWalls || result.CollisionCount >= result.MaxCount || lastPercentCollision >= resultPercentCollision == false)
				{
					if (checkRate > 1)
					{
						checkRate--;
					}
					else
					{
						proceedWithCheck = false;
						break;
					}
				}
				else
				{
					lastWalkablePosition = checkPosition;
					lastPercentCollision = resultPercentCollision;
					checkStep = currentStep;
				}
			}

			return lastWalkablePosition;
		}

		/// <summary>
		/// First moves the entity's bounds to the candidate position. The position is walkable if
		/// one room contains the moved bounds, or if overlaps summed across rooms cover its area,
		/// as when straddling two touching rooms. It then fails if the move increases overlap with
		/// any solid other entity.
		/// </summary>
		private bool PositionIsWalkable(IEntity entity, Vector2 position)
		{
			Rectangle entityRectangle = entity.RelativeBounds;
			entityRectangle.Offset((int)position.X - (int)entity.Position.X, (int)position.Y - (int)entity.Position.Y);
			float entityArea = (entityRectangle.Width * entityRectangle.Height);

			float overlapArea = 0f;
			bool isWalkable = false;

			IAreaSegment segment = GetSegmentContainingPoint(new Point((int)position.X, (int)position.Y));

			Point range = GetRoomRange();
			Rectangle area = GetWorkingRectangle(segment.ArrayCoords, range.X, range.Y);

			for (int i = area.Left; i <= area.Right && isWalkable == false; i++)
			{
				for (int j = area.Top; j <= area.Bottom && isWalkable == false; j++)
				{
					IAreaSegment nearbySegment = _areaSegments[i][j];

					// Segments without rooms are skipped. Rooms are attached only to the segment
					// holding their centre.
					if(nearbySegment.Rooms != null)
					{
						//Room Check
						foreach (IAreaRoom room in nearbySegment.Rooms)
						{
							if (room.Bounds.Contains(entityRectangle))
							{
								isWalkable = true;
								break;
							}
							else if (room.Bounds.Intersects(entityRectangle))
							{
								Rectangle intersect = Rectangle.Intersect(room.Bounds, entityRectangle);
								overlapArea += (intersect.Width * intersect.Height);

								if (overlapArea >= entityArea)
								{
									isWalkable = true;
									break;
								}
							}
						}
					}
				}
			}

			//Entity Check
			if (isWalkable)
			{
				// Only entities within one segment are tested, and the loops stop as soon as the
				// position is ruled out.
				area = GetWorkingRectangle(segment.ArrayCoords, _rangeEntityLocal, _rangeEntityLocal);
				for (int i = area.Left; i <= area.Right && isWalkable; i++)
				{
					for (int j = area.Top; j <= area.Bottom && isWalkable; j++)
					{
						IAreaSegment nearbySegment = _areaSegments[i][j];

						foreach (int e in nearbySegment.Entities)
						{
							IEntity otherEntity = GameLogic.SingletonReference.EntityManager.EntityDirectAccessArray[e];

							// Flat bounds never block. Dead entities stop blocking, except the
							// final boss.
							if (otherEntity != null && entity != otherEntity && otherEntity.RelativeBounds.IsFlat() == false && (otherEntity.IsDead == false || otherEntity.EntityType == EntityTypeKey.FinalBoss))
							{
								Rectangle intersect = Rectangle.Intersect(entity.RelativeBounds, otherEntity.RelativeBounds);
								int oldIntersectArea = intersect.Width * intersect.Height;

								Rectangle newIntersect = Rectangle.Intersect(entityRectangle, otherEntity.RelativeBounds);
								int newIntersectArea = newIntersect.Width * newIntersect.Height;

								// The other entity's exception area is subtracted from both
								// overlaps, so moving into its exception area is not counted.
								if (otherEntity.RelativeBoundsException.IsFlat() == false)
								{
									Rectangle oldException = Rectangle.Intersect(entity.RelativeBounds, otherEntity.RelativeBoundsException);
									oldIntersectArea -= oldException.Width * oldException.Height;

									Rectangle newException = Rectangle.Intersect(entityRectangle, otherEntity.RelativeBoundsException);
									newIntersectArea -= newException.Width * newException.Height;
								}

								// Blocking needs a positive overlap that grows. Entities already
								// overlapping can still move apart or sideways.
								if (newIntersectArea > 0 && newIntersectArea > oldIntersectArea)
								{
									isWalkable = false;
									break;
								}
							}
						}
					}
				}
			}

			return isWalkable;
		}

		/// <summary>
		/// True if any cell under the rectangle holds a wall or an entity other than checkerID.
		/// </summary>
		public bool AreaIsOccupied(Rectangle checkRectangle, int checkerID)
		{
			return CheckCollisionsInArea(checkRectangle, checkerID, false).CollisionCount > 0;
		}

		#endregion

		/// <summary>
		/// Normalises the direction. A zero direction yields NaN and the shot is dropped. Otherwise
		/// an inactive projectile is reused when available.
		/// </summary>
		public void SpawnProjectile(IEntity owner, ProjectileType projectileType, Vector2 startPosition, Vector2 direction)
        {
            if (direction.LengthSquared() != 1.0f)
                direction.Normalize();

            if (Single.IsNaN(direction.X) || Single.IsNaN(direction.Y))
                return;

            Projectile projectile;

            if (_inactiveProjectiles.Count > 0)
            {
                projectile = _inactiveProjectiles[0];
                _inactiveProjectiles.RemoveAt(0);

                projectile.Owner = owner;
                // Setting ProjectileType on a reused projectile also switches its animation
                // through the setter.
                projectile.ProjectileType = projectileType;
                projectile.Position = startPosition;
                projectile.Direction = direction;
            }
            else
            {
                projectile = new Projectile(owner, projectileType, startPosition, direction);
            }

            // Only player shots are rotated, to atan2 of the direction plus 90 degrees. For
            // example, direction (0, -1) gives -90 + 90 = 0.
            projectile.Rotation = projectileType == ProjectileType.Player ? (float)Math.Atan2(direction.Y, direction.X) + MathHelper.ToRadians(90) : 0.0f;
            _activeProjectiles.Add(projectile);
        }

        /// <summary>
        /// Returns the nearest living player strictly within range, or null. Line of sight is
        /// checked only for candidates closer than the current best, so distant players cost no
        /// line-of-sight walk.
        /// </summary>
        public IEntity GetClosestLivingPlayerEntityInRange(IEntity originEntity, float range, bool checkLineOfSight)
        {
            IEntity closestEntity = null;

            float closestDistanceSquared = range * range;
            float entityDistanceSquared;

            foreach (IPlayerEntity entity in _playerEntities)
            {
                if (entity.IsDead == false)
                {
                    entityDistanceSquared = (entity.Position - originEntity.Position).LengthSquared();

                    if (entityDistanceSquared < closestDistanceSquared)
                    {
						if (checkLineOfSight == false || CheckLineOfSight(originEntity, entity))
						{
							closestDistanceSquared = entityDistanceSquared;
							closestEntity = entity;
						}
                    }
                }
            }

            return closestEntity;
        }

		/// <summary>
		/// Detaches the entity from its current area, places it, sets its target to the same point
		/// so it does not move off, and registers it here.
		/// </summary>
		public void AddEntity(IEntity entity, Vector2 position)
		{
			if (entity.AreaID != null)
			{
				if (GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[entity.AreaID.Value] != null)
					GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[entity.AreaID.Value].RemoveEntity(entity);
			}

			entity.Position = position;
			entity.TargetPosition = entity.Position;
			
			AddEntity(entity);
		}

        /// <summary>
        /// Registers the entity's ID in the segment under its position, and in that segment's light
        /// list if its light has alpha. It stamps the entity's bounds into the collision grid and
        /// records this area's ID on the entity. A player arrival also bakes textures once a local
        /// player is present and flags field of view.
        /// </summary>
        public void AddEntity(IEntity entity)
        {
            if (entity.AreaID != null)
            {
                if (GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[entity.AreaID.Value] != null)
                    GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[entity.AreaID.Value].RemoveEntity(entity);
            }

            IAreaSegment segment = GetSegmentContainingPoint(new Point((int)entity.Position.X, (int)entity.Position.Y));
            segment.Entities.Add(entity.ID);

            if (entity.Light.A > 0)
                segment.LightingEntities.Add(entity.ID);

            if (entity.IsPlayer)
            {
                _playerEntities.Add((IPlayerEntity)entity);
	            if (ContainsLocalPlayers)
		            GenerateSegmentTextures();

                _updateFieldOfViewOnNextRender = true;
            }

            SetCollisionValueInArea(entity.RelativeBounds, entity.ID);
            entity.AreaID = ID;
        }

        /// <summary>
        /// Removal here acts only on players; any other entity returns at once. For a player,
        /// pending moves are flushed first so membership is current, and then the ID is removed
        /// from every segment and from the collision grid. The last local player leaving releases
        /// the baked textures.
        /// </summary>
        public void RemoveEntity(IEntity entity)
        {
            if (entity.IsPlayer)
            {
                _playerEntities.Remove((IPlayerEntity)entity);
			    if (ContainsLocalPlayers == false)
				    DumpSegmentTextures();
            }
            else
            {
                return;
            }

            HandlePendingSegmentChanges();
            RemoveFromSegments(entity);
            ClearCollisionValueFromArea(entity.RelativeBounds, entity.ID);
            entity.AreaID = null;
        }

        /// <summary>
        /// Scans every segment, since after deferred moves the ID might be in any of them.
        /// </summary>
        private void RemoveFromSegments(IEntity entity)
        {
            for (int i = 0; i < _segmentsAcross; i++)
            {
                for (int j = 0; j < _segmentsDown; j++)
                {
                    _areaSegments[i][j].Entities.Remove(entity.ID);
					if (entity.Light.A > 0)
						_areaSegments[i][j].LightingEntities.Remove(entity.ID);
                }
            }
        }

        /// <summary>
        /// The segment move is deferred, but the collision grid is updated at once from old and new
        /// bounds. This lets collision queries later in the same frame see the new footprint.
        /// </summary>
        public void HandleEntityDimensionsChanged(IEntity entity, DimensionsChangedEventArgs e)
        {
            IAreaSegment oldSegment = GetSegmentContainingPoint(new Point((int)e.OldPosition.X, (int)e.OldPosition.Y));
            IAreaSegment newSegment = GetSegmentContainingPoint(new Point((int)e.NewPosition.X, (int)e.NewPosition.Y));
            if (oldSegment != newSegment)
                _pendingSegmentChanges.Add(new SegmentChange(entity.ID, oldSegment, newSegment));

            ClearCollisionValueFromArea(e.OldRelativeBounds, entity.ID);
            SetCollisionValueInArea(e.NewRelativeBounds, entity.ID);

            if (entity.IsPlayer && ((IPlayerEntity)entity).IsLocal)
            {
                _updateFieldOfViewOnNextRender = true;
            }
        }

        /// <summary>
        /// Frees the dead entity's cells so its body no longer blocks movement or line of sight.
        /// </summary>
        public void HandleEntityDeath(IEntity entity)
        {
            ClearCollisionValueFromArea(entity.RelativeBounds, entity.ID);
        }

        //this method relays notices of entity changes to the segments, so progress can be made while the collection is enumerated in Update()
        private void HandlePendingSegmentChanges()
        {
            // Skips moves for entities whose AreaID is no longer this area's ID.
            foreach (var change in _pendingSegmentChanges)
            {
                // This block handles the case where the IEntity instance was removed from the Area, and was added to a different one before the segment change could be spread out
                if (GameLogic.SingletonReference.EntityManager.EntityDirectAccessArray[change.EntityID].AreaID != ID)
                    continue;

                if (change.OldSegment != null)
				{
                    change.OldSegment.Entities.Remove(change.EntityID);
					// The light list mirrors the entity list only for entities whose light has
					// alpha, matching AddEntity.
					if (GameLogic.SingletonReference.EntityManager.EntityDirectAccessArray[change.EntityID].Light.A > 0)
						change.OldSegment.LightingEntities.Remove(change.EntityID);
				}

                if (change.NewSegment == null)
                {
                    RemoveFromSegments(GameLogic.SingletonReference.EntityManager.EntityDirectAccessArray[change.EntityID]);
                }
                else
                {
                    change.NewSegment.Entities.Add(change.EntityID);
                    if (GameLogic.SingletonReference.EntityManager.EntityDirectAccessArray[change.EntityID].Light.A > 0)
                        change.NewSegment.LightingEntities.Add(change.EntityID);
                }
            }

            _pendingSegmentChanges.Clear();
        }

        /// <summary>
        /// Stamps value into cells under a pixel rectangle: subtract the area origin, shift by half
        /// a cell, divide by 8, and loop inclusively to Right and Bottom. For example, with origin
        /// (0, 0), the rectangle (20, 20, 16, 16) becomes cells 2..4 on each axis, 9 cells in all.
        /// Only unoccupied cells are written, except that a door overwrites any non-wall cell.
        /// </summary>
        private void SetCollisionValueInArea(Rectangle area, int value)
        {
            area.Offset(-_areaBounds.X, -_areaBounds.Y);
            area.Offset(-_collisionTileSize / 2, -_collisionTileSize / 2);
            area.X = area.X / _collisionTileSize;
            area.Y = area.Y / _collisionTileSize;
            area.Width = area.Width / _collisionTileSize;
            area.Height = area.Height / _collisionTileSize;

            for (int x = area.X; x <= area.Right; x++)
            {
                for (int y = area.Y; y <= area.Bottom; y++)
                {
                    // This checks only the flattened index against the grid length and breaks just
                    // the inner loop.
                    if (x + y * _collisionGridWidth >= _collisionGrid.Length)
                        break;

                    if (_collisionGrid[x + y * _collisionGridWidth] == _collisionGridUnoccupiedValue)
                    {
                        _collisionGrid[x + y * _collisionGridWidth] = value;
                    }
					else if (_collisionGrid[x + y * _collisionGridWidth] != _collisionGridWallValue && GameLogic.SingletonReference.EntityManager.EntityDirectAccessArray[value].EntityType == EntityTypeKey.Door)
					{
						_collisionGrid[x + y * _collisionGridWidth] = value;
					}

                }
            }
        }

        /// <summary>
        /// Clears this entity's ID from cells around a pixel rectangle. The rectangle is first made
        /// square by inflating its shorter side, so 32 by 16 becomes 32 by 32. It is then converted
        /// like SetCollisionValueInArea, grown by one cell on each side and clamped to the grid.
        /// Only cells still holding value are reset, so walls and other entities stay.
        /// </summary>
        private void ClearCollisionValueFromArea(Rectangle area, int value)
        {
            if (area.Width > area.Height)
            {
                area.Inflate(0, (area.Width - area.Height) / 2);
            }
            else if (area.Height > area.Width)
            {
                area.Inflate((area.Height - area.Width) / 2, 0);
            }

            area.Offset(-_areaBounds.X, -_areaBounds.Y);
            area.Offset(-_collisionTileSize / 2, -_collisionTileSize / 2);
            area.X = area.X / _collisionTileSize;
            area.Y = area.Y / _collisionTileSize;
            area.Width = area.Width / _collisionTileSize;
            area.Height = area.Height / _collisionTileSize;
           

            area.Inflate(1, 1);
            area = Rectangle.Intersect(new Rectangle(0, 0, _collisionGridWidth, _collisionGridHeight), area);

            for (int x = area.X; x <= area.Right; x++)
            {
                for (int y = area.Y; y <= area.Bottom; y++)
                {
                    if (x + y * _collisionGridWidth >= _collisionGrid.Length)
                        break;

                    if (_collisionGrid[x + y * _collisionGridWidth] == value)
                    {
                        _collisionGrid[x + y * _collisionGridWidth] = _collisionGridUnoccupiedValue;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same pixel-to-cell conversion as SetCollisionValueInArea. Every examined cell
        /// adds to MaxCount. With returnOnWallCollision set, the first wall cell returns at once,
        /// leaving the counts partial.
        /// </summary>
        private CollisionCheckResult CheckCollisionsInArea(Rectangle area, int value, bool returnOnWallCollision)
        {
			CollisionCheckResult result = new CollisionCheckResult();
            area.Offset(-_areaBounds.X, -_areaBounds.Y);
            area.Offset(-_collisionTileSize / 2, -_collisionTileSize / 2);
            area.X = area.X / _collisionTileSize;
            area.Y = area.Y / _collisionTileSize;
            area.Width = area.Width / _collisionTileSize;
            area.Height = area.Height / _collisionTileSize;

            result.MaxCount = 0;
            result.CollisionCount = 0;
            for (int x = area.X; x <= area.Right; x++)
            {
                for (int y = area.Y; y <= area.Bottom; y++)
                {
                    if (x + y * _collisionGridWidth >= _collisionGrid.Length)
                        break;

                    result.MaxCount++;

                    int containedValue = _collisionGrid[x + y * _collisionGridWidth];
                    if (containedValue != _collisionGridUnoccupiedValue)
                    {
                        if (containedValue != value)
                            result.CollisionCount++;
                        
                        if (containedValue == _collisionGridWallValue)
                        {
                            result.ContainsWalls = true;
                            if (returnOnWallCollision)
                                return result;
                        }
						else if (GameLogic.SingletonReference.EntityManager.EntityDirectAccessArray[containedValue].EntityType == EntityTypeKey.Door)
						{
							result.ContainsDoors = true;
						}
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Bakes every segment once. Later calls return until DumpSegmentTextures resets the flag.
        /// </summary>
        private void GenerateSegmentTextures()
        {
            if (_textureGenerationCompleted)
                return;

            for (int x = 0; x < _segmentsAcross; x++)
            {
                for (int y = 0; y < _segmentsDown; y++)
                {
                    GenerateTextureForSegment(x, y);
                }
            }

            _textureGenerationCompleted = true;
        }

        /// <summary>
        /// Disposes and nulls both textures of every segment, so a later bake recreates them and
        /// renders skip null textures.
        /// </summary>
        private void DumpSegmentTextures()
        {
            _textureGenerationCompleted = false;

            for (int x = 0; x < _segmentsAcross; x++)
            {
                for (int y = 0; y < _segmentsDown; y++)
                {
                    if (_areaSegments[x][y].Texture != null)
                    {
                        _areaSegments[x][y].Texture.Dispose();
                        _areaSegments[x][y].Texture = null;
                    }

                    if (_areaSegments[x][y].ClippingTexture != null)
                    {
                        _areaSegments[x][y].ClippingTexture.Dispose();
                        _areaSegments[x][y].ClippingTexture = null;
                    }
                }
            }
        }

        /// <summary>
        /// Bakes one segment. It draws nearby rooms into the shared mask as white rectangles, draws
        /// room details into the overlay, and builds a blurred half-resolution shadow from the
        /// mask. Wall and floor tiles go into the segment texture, with the masked overlay and the
        /// shadow composited on top, and the segment's slice of the mask is copied into its
        /// clipping texture. The renderer offset is restored at the end.
        /// </summary>
        private void GenerateTextureForSegment(int x, int y)
        {
            Renderer2D renderer = BrimstoneGame.SingletonReference.Renderer;
            Vector2 previousOffset = renderer.DefaultRenderOffset;
            
            Point range = GetRoomRange();
            Rectangle r = GetWorkingRectangle(new Point(x, y), range.X, range.Y);

            IAreaSegment segment = _areaSegments[x][y];

            // Maps the world so the point 50 pixels up and left of the segment's corner lands at
            // (0, 0). The shared targets therefore hold a 356-pixel square around the segment.
            renderer.DefaultRenderOffset = new Vector2(-_areaBounds.X - _segmentSize * x, -_areaBounds.Y - _segmentSize * y) + _renderInset;

            // Clipping buffer
            renderer.GraphicsDevice.SetRenderTarget(_clippingMask);
            renderer.BeginRender();
            renderer.GraphicsDevice.Clear(Color.Transparent);
            for (int i = r.Left; i <= r.Right; i++)
            {
                for (int j = r.Top; j <= r.Bottom; j++)
                {
                    if (_areaSegments[i][j].Rooms != null)
                    {
                        foreach (IAreaRoom room in _areaSegments[i][j].Rooms)
                        {
                            Rectangle contextArea = room.Bounds;
                            contextArea.Inflate((int)_renderInset.X * 2, (int)_renderInset.Y * 2);

                            // A room is drawn into the mask if it comes within 100 pixels of the
                            // segment on each side. The later blur then feels rooms just beyond
                            // the edge.
                            if (segment.Bounds.Intersects(contextArea))
                                BrimstoneGame.SingletonReference.Renderer.RenderRectangle(room.Bounds, 0, Color.White, Color.Transparent);

                            // The segment gets a 256-pixel Alpha8 clipping texture only if a room
                            // actually overlaps it.
                            if (segment.ClippingTexture == null)
                            {
                                if (segment.Bounds.Intersects(room.Bounds))
                                    segment.ClippingTexture = new RenderTarget2D(BrimstoneGame.SingletonReference.Renderer.GraphicsDevice, _segmentSize, _segmentSize, false, SurfaceFormat.Alpha8, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
                            }
                        }
                    }
                }
            }
            renderer.FinishRender();

            // Overlay buffer
            renderer.GraphicsDevice.SetRenderTarget(_overlayBuffer);
            renderer.Clear(Color.Transparent);
            renderer.BeginRender();
            {
                for (int i = r.Left; i <= r.Right; i++)
                {
                    for (int j = r.Top; j <= r.Bottom; j++)
                    {
                        if (_areaSegments[i][j].Rooms != null)
                        {
                            foreach (IAreaRoom room in _areaSegments[i][j].Rooms)
                            {
                                if (room.Details != null)
                                {
                                    foreach (AreaSegmentDetail detail in room.Details)
                                        BrimstoneGame.SingletonReference.Renderer.RenderTextureAlphaBlend(_detailsetTexture, new Vector2(room.Bounds.X, room.Bounds.Y) + detail.Position, new Rectangle(detail.SourceCoords.X * _detailDimension, detail.SourceCoords.Y * _detailDimension, _detailDimension, _detailDimension), Color.White, detail.Rotation);
                                }
                            }
                        }
                    }
                }
                renderer.FinishRender();

                // Gaussian blur x pass
                renderer.GraphicsDevice.SetRenderTarget(_roomShadowBuffer);
                renderer.BeginRender();
                renderer.RenderTextureAlphaBlend(_clippingMask, Vector2.Zero, null, Color.White, 0.0f, Vector2.Zero, new Vector2((1.0f / _shadowScale), (1.0f / _shadowScale)), SpriteEffects.None, Vector2.Zero);
                renderer.FinishRender();

                // The blur is separable: a horizontal pass goes into the working texture, then a
                // vertical pass goes back into the shadow buffer. Opaque blending makes each pass
                // overwrite its target.
                renderer.GraphicsDevice.SetRenderTarget(_gaussianBlurWorkingTexture);
                SetBlurEffectParameters(1.0f / _roomShadowBuffer.Width, 0);
                renderer.AlphaBlendSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, _gaussianBlurEffect);
                renderer.RenderTextureAlphaBlend(_roomShadowBuffer, Vector2.Zero, null, Vector2.Zero);
                renderer.AlphaBlendSpriteBatch.End();

                // Gaussian blur y pass
                renderer.GraphicsDevice.SetRenderTarget(_roomShadowBuffer);
                SetBlurEffectParameters(0, 1.0f / _roomShadowBuffer.Height);
                renderer.AlphaBlendSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, _gaussianBlurEffect);
                renderer.RenderTextureAlphaBlend(_gaussianBlurWorkingTexture, Vector2.Zero, null, Vector2.Zero);
                renderer.AlphaBlendSpriteBatch.End();

                // Removes the inset so tiles land in the segment texture's own 256-pixel
                // coordinates.
                renderer.DefaultRenderOffset -= _renderInset;

                // Texture
                for (int i = r.Left; i <= r.Right; i++)
                {
                    for (int j = r.Top; j <= r.Bottom; j++)
                    {
                        // Every wall tile samples a 128-pixel square at source row 128, in the
                        // column chosen by the tile set.
                        int tileWidth = 128;
                        int tileHeight = 128;
                        int tileSourceY = 128;
                        int tileSourceX = 128 * _tileSet;

                        if (_areaSegments[i][j].Rooms != null)
                        {
                            foreach (IAreaRoom room in _areaSegments[i][j].Rooms)
                            {
                                // Textures only need to be 1 tile size outside segment boundaries
                                // so long as all renders are to the screen are rendered in segment order
                                Rectangle tileBuffer = room.Bounds;
                                // Walls are painted over room bounds grown by AreaScale / 3, which
                                // is 10 pixels with integer division. Floors later cover the
                                // interior, leaving a wall rim.
                                tileBuffer.Inflate(AreaScale / 3, AreaScale / 3);

                                if (segment.Bounds.Intersects(tileBuffer))
                                {
                                    // The segment texture is created and bound lazily on the first
                                    // room whose wall rim touches the segment, and cleared to
                                    // black so space outside rooms stays black. Segments with no
                                    // such room get no texture.
                                    if (segment.Texture == null)
                                    {
                                        segment.Texture = new RenderTarget2D(BrimstoneGame.SingletonReference.Renderer.GraphicsDevice, _segmentSize, _segmentSize, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
                                        renderer.GraphicsDevice.SetRenderTarget(segment.Texture);
                                        renderer.BeginRender();
                                        renderer.Clear(Color.Black);
                                    }

                                    for (int k = 0; k < tileBuffer.Width; k += tileWidth)
                                    {
                                        for (int l = 0; l < tileBuffer.Height; l += tileHeight)
                                        {
                                            Rectangle tileRegion = new Rectangle(tileBuffer.X + k, tileBuffer.Y + l, tileWidth, tileHeight);
                                            // The last tile in each row and column is cropped to
                                            // the rim rectangle, and the source rectangle shrinks
                                            // to match.
                                            tileRegion = Rectangle.Intersect(tileRegion, tileBuffer);

                                            BrimstoneGame.SingletonReference.Renderer.RenderTextureAlphaBlend(_tilesetTexture, new Vector2(tileRegion.X, tileRegion.Y), new Rectangle(tileSourceX, tileSourceY, tileRegion.Width, tileRegion.Height));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


                if(segment.Texture != null)
                {
                    for (int i = r.Left; i <= r.Right; i++)
                    {
                        for (int j = r.Top; j <= r.Bottom; j++)
                        {
                            if (_areaSegments[i][j].Rooms != null)
                            {
                                foreach (IAreaRoom room in _areaSegments[i][j].Rooms)
                                {
                                    if (segment.Bounds.Intersects(room.Bounds))
                                    {
                                        // Floor tiles repeat the room's floor source area across
                                        // its bounds, with the last row and column cropped.
                                        for (int k = 0; k < room.Bounds.Width; k += room.FloorTileSetSourceArea.Width)
                                        {
                                            for (int l = 0; l < room.Bounds.Height; l += room.FloorTileSetSourceArea.Height)
                                            {
                                                Rectangle drawingRegion = new Rectangle(room.Bounds.X + k, room.Bounds.Y + l, room.FloorTileSetSourceArea.Width, room.FloorTileSetSourceArea.Height);
                                                drawingRegion = Rectangle.Intersect(drawingRegion, room.Bounds);

                                                BrimstoneGame.SingletonReference.Renderer.RenderTextureAlphaBlend(_tilesetTexture, new Vector2(drawingRegion.X, drawingRegion.Y), new Rectangle(room.FloorTileSetSourceArea.X, room.FloorTileSetSourceArea.Y, drawingRegion.Width, drawingRegion.Height));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    renderer.FinishRender();

                    // The overlay and shadow buffers hold the inset region, so shifting by minus
                    // the inset lines their segment area up with the texture.
                    renderer.DefaultRenderOffset = -_renderInset;
                    renderer.AlphaBlendSpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, _maskEffect);
                    renderer.GraphicsDevice.Textures[1] = _clippingMask;
                    renderer.GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;

                    _maskEffect.CurrentTechnique = _maskEffect.Techniques[1];
                    _maskEffect.Parameters["textureSize"].SetValue(new Vector2(_overlayBuffer.Width, _overlayBuffer.Height));
                    _maskEffect.Parameters["maskSize"].SetValue(new Vector2(_clippingMask.Width, _clippingMask.Height));

                    renderer.RenderTextureAlphaBlend(_overlayBuffer, Vector2.Zero, null, Color.White, 0.0f, Vector2.Zero, Vector2.One, SpriteEffects.None, null);

                    renderer.AlphaBlendSpriteBatch.End();

                    renderer.AlphaBlendSpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, _maskEffect);
                    renderer.GraphicsDevice.Textures[1] = _clippingMask;
                    renderer.GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;

                    _maskEffect.CurrentTechnique = _maskEffect.Techniques[0];
                    // The shadow buffer is drawn at double scale, so the mask effect is told its
                    // full-resolution size.
                    _maskEffect.Parameters["textureSize"].SetValue(new Vector2(_roomShadowBuffer.Width * _shadowScale, _roomShadowBuffer.Height * _shadowScale));
                    _maskEffect.Parameters["maskSize"].SetValue(new Vector2(_clippingMask.Width, _clippingMask.Height));

                    renderer.RenderTextureAlphaBlend(_roomShadowBuffer, Vector2.Zero, null, Color.White, 0.0f, Vector2.Zero, new Vector2(_shadowScale, _shadowScale));
                    
                    renderer.AlphaBlendSpriteBatch.End();
                }

                //Clipping Mask
                if (segment.ClippingTexture != null)
                {
                    renderer.DefaultRenderOffset = -_renderInset;

                    renderer.GraphicsDevice.SetRenderTarget(segment.ClippingTexture);
                    renderer.Clear(Color.Transparent);

                    renderer.AlphaBlendSpriteBatch.Begin();
                    renderer.RenderTextureAlphaBlend(_clippingMask, Vector2.Zero);
                    renderer.AlphaBlendSpriteBatch.End();
                }

                renderer.DefaultRenderOffset = previousOffset;
            }
        }

        /// <summary>
        /// Links every pair of rooms that touch, in room units. The link point is the centre of the
        /// overlap of both bounds grown by one unit, scaled to pixels. For example, (0,0,4,4) and
        /// (4,1,3,2) overlap in (3,0,2,4), whose centre (4,2) becomes (128,64). Links are added
        /// both ways, and the already-linked check prevents duplicates when the pair is met in
        /// reverse.
        /// </summary>
        private void BuildNavigationData(ref List<IAreaRoom> rooms)
        {
            foreach (IAreaRoom first in rooms)
            {
                foreach (IAreaRoom second in rooms)
                {
                    if (first == second)
                        continue;

                    bool alreadyLinked = false;
                    foreach (LinkInformation link in first.LinkedRooms)
                    {
                        if (link.LinkedRoom == second)
                        {
                            alreadyLinked = true;
                            break;
                        }
                    }

                    if (alreadyLinked == false)
                    {
                        Rectangle firstBorder = first.Bounds;
                        firstBorder.Inflate(1, 1);

                        if (firstBorder.Intersects(second.Bounds))
                        {
                            Rectangle secondBorder = second.Bounds;
                            secondBorder.Inflate(1, 1);

                            Rectangle intersect = Rectangle.Intersect(firstBorder, secondBorder);
                            Vector2 center = new Vector2(intersect.X + intersect.Width / 2f, intersect.Y + intersect.Height / 2f);
                            center *= AreaScale;

                            first.LinkedRooms.Add(new LinkInformation(second, center));
                            second.LinkedRooms.Add(new LinkInformation(first, center));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Derives every grid from the pixel rooms. The grids are area bounds, the largest-room
        /// half-span, a collision grid that is all wall with rooms carved out, a field-of-view grid
        /// with rooms set Free, and new segments. Each room is attached to the segment holding its
        /// centre.
        /// </summary>
        private void GenerateRoomAssociatedData(ref List<IAreaRoom> rooms)
        {
            _areaBounds = Rectangle.Empty;
            _largestRoomSize = Point.Zero;
            foreach (IAreaRoom room in rooms)
            {
                _areaBounds = Rectangle.Union(_areaBounds, room.Bounds);

                if (room.Bounds.Width > _largestRoomSize.X)
                    _largestRoomSize.X = room.Bounds.Width;

                if (room.Bounds.Height > _largestRoomSize.Y)
                    _largestRoomSize.Y = room.Bounds.Height;
            }
            // A 64-pixel wall margin surrounds all rooms.
            _areaBounds.Inflate(AreaScale * 2, AreaScale * 2);

            _largestRoomSize.X = _largestRoomSize.X / _segmentSize / 2;
            _largestRoomSize.Y = _largestRoomSize.Y / _segmentSize / 2;

            // The extra cell covers widths that are not a multiple of 8. Every cell starts as wall
            // before rooms are carved.
            _collisionGridWidth = _areaBounds.Width / _collisionTileSize + 1;
            _collisionGridHeight = _areaBounds.Height / _collisionTileSize + 1;
            _collisionGrid = new int[_collisionGridWidth * _collisionGridHeight];

            for (int i = 0; i < _collisionGridWidth * _collisionGridHeight; i++)
                _collisionGrid[i] = _collisionGridWallValue;
            
            foreach (IAreaRoom room in rooms)
            {
                Rectangle r = room.Bounds;
                
                r.Offset(-_areaBounds.Left, -_areaBounds.Top);
                r.X = r.X / _collisionTileSize;
                r.Y = r.Y / _collisionTileSize;
                r.Width = r.Width / _collisionTileSize;
                r.Height = r.Height / _collisionTileSize;

                // Room carving uses an exclusive Right and Bottom, unlike the inclusive loops of
                // the stamp and clear helpers.
                for (int i = r.Left; i < r.Right; i++)
                {
                    for (int j = r.Top; j < r.Bottom; j++)
                    {
                        _collisionGrid[i + j * _collisionGridWidth] = _collisionGridUnoccupiedValue;
                    }
                }
            }

			// One field-of-view cell per AreaScale pixels, anchored at the area's top-left corner.
			_fieldOfView = new FieldOfViewGrid(_areaBounds.Width / AreaScale, _areaBounds.Height / AreaScale, AreaScale / 2, new Vector2(_areaBounds.X, _areaBounds.Y));

            foreach (IAreaRoom room in rooms)
            {
                Rectangle fovArea = CreateFovRectangle(room.Bounds);

                _fieldOfView.SetAreaToTileType(fovArea, FieldOfViewTileType.Free);
            }

            DisposeSegments();
            // The segment counts round up by one across and by two down.
            _segmentsAcross = _areaBounds.Width / _segmentSize + 1;
            _segmentsDown = _areaBounds.Height / _segmentSize + 2;
            _areaSegments = new IAreaSegment[_segmentsAcross][];

            for (int x = 0; x < _segmentsAcross; x++)
            {
                _areaSegments[x] = new IAreaSegment[_segmentsDown];

                for (int y = 0; y < _segmentsDown; y++)
                {
                    AreaSegment segment = new AreaSegment(this, _tileSet, new Point(x, y));
					segment.Bounds = new Rectangle(_areaBounds.X + x * _segmentSize, _areaBounds.Y + y * _segmentSize, _segmentSize, _segmentSize);
					
                    _areaSegments[x][y] = segment;
                }
            }

            //prepare the segments with their rooms, so when they're generated, all the required information is there
            foreach (IAreaRoom room in rooms)
            {
                // A room is attached to exactly one segment. Searches from other segments reach it
                // through GetRoomRange.
                bool added = false;
                for (int x = 0; x < _segmentsAcross && !added; x++)
                {
                    for (int y = 0; y < _segmentsDown && !added; y++)
                    {
                        if (_areaSegments[x][y].Bounds.Contains(new Point(room.Bounds.X + room.Bounds.Width / 2, room.Bounds.Y + room.Bounds.Height / 2)))
                        {
                            _areaSegments[x][y].AddRoom(room);
                            added = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts a pixel point to segment indices and clamps them, so any point, even outside
        /// the area, returns an existing segment. For example, 300 pixels left of the area gives
        /// -300 / 256 = -1, which is clamped to 0.
        /// </summary>
        private IAreaSegment GetSegmentContainingPoint(Point point)
        {
            int segmentX = (point.X - _areaBounds.X) / _segmentSize;
            int segmentY = (point.Y - _areaBounds.Y) / _segmentSize;

            if (segmentX < 0)
                segmentX = 0;

            if (segmentY < 0)
                segmentY = 0;

            if (segmentX >= _segmentsAcross)
                segmentX = _segmentsAcross - 1;

            if (segmentY >= _segmentsDown)
                segmentY = _segmentsDown - 1;

            return _areaSegments[segmentX][segmentY];
        }

        /// <summary>
        /// Only this area's segments and player list are released. The static targets and lighting
        /// stay for other areas.
        /// </summary>
        public void Dispose()
        {
            DisposeSegments();
            _playerEntities.Clear();
        }

		/// <summary>
		/// The seed is written as a 32-bit integer, matching ReadInt32 below.
		/// </summary>
		public void WriteSeedToPacket(PacketWriter writer)
		{
			writer.Write(_seed);
		}

		public void ReadSeedFromPacket(PacketReader reader)
		{
			_seed = reader.ReadInt32();
		}

        /// <summary>
        /// Converts room bounds from units to pixels. For example, (2, 3, 4, 5) becomes (64, 96,
        /// 128, 160).
        /// </summary>
        private void ScaleRooms(ref List<IAreaRoom> roomsToScale)
        {
            foreach (IAreaRoom room in roomsToScale)
            {
                Rectangle b = room.Bounds;
                b.X = b.X * AreaScale;
                b.Y = b.Y * AreaScale;
                b.Width = b.Width * AreaScale;
                b.Height = b.Height * AreaScale;

                room.Bounds = b;
            }
        }

		/// <summary>
		/// Disposes every segment and nulls the array, so a second call does nothing.
		/// </summary>
		private void DisposeSegments()
		{
			if (_areaSegments != null)
			{
				for (int i = 0; i < _segmentsAcross; ++i)
				{
					for (int j = 0; j < _segmentsDown; ++j)
					{
						_areaSegments[i][j].Dispose();
					}
				}
			}
			
			_areaSegments = null;
		}

        /// <summary>
        /// Segment search radius for room lookups: 1 + render range + largest-room half-span. For
        /// example, a half-span of 2 gives 6 across and 5 down.
        /// </summary>
        private Point GetRoomRange()
        {
            int rangeX = 1 + _rangeEntityRenderX + _largestRoomSize.X;
            int rangeY = 1 + _rangeEntityRenderY + _largestRoomSize.Y;

            return new Point(rangeX, rangeY);
        }

        /// <summary>
        /// Returns an inclusive index span for the loops, clamped to the grid. For example, focus x
        /// 1 with range 3 on a 10-wide grid gives (-2..4) intersected with (0..9), so segments 0 to
        /// 4. The clamp's Right is across - 1, so the largest index reached is valid.
        /// </summary>
        private Rectangle GetWorkingRectangle(Point focus, int rangeX, int rangeY)
        {
            Rectangle area = new Rectangle(focus.X - rangeX, focus.Y - rangeY, rangeX * 2, rangeY * 2);
            Rectangle clamp = new Rectangle(0, 0, _segmentsAcross - 1, _segmentsDown - 1);
            return Rectangle.Intersect(area, clamp);
        }

        /// <summary>
        /// Converts a pixel rectangle to field-of-view cells relative to the area origin. Anything
        /// under one cell is widened to 1, so a 20-pixel-wide rectangle still covers a cell.
        /// </summary>
        private Rectangle CreateFovRectangle(Rectangle source)
        {
            Rectangle fovRectangle = new Rectangle((source.X - _areaBounds.X) / AreaScale, (source.Y - _areaBounds.Y) / AreaScale, source.Width / AreaScale, source.Height / AreaScale);
            if (fovRectangle.Width <= 0)
                fovRectangle.Width = 1;

            if (fovRectangle.Height <= 0)
                fovRectangle.Height = 1;

            return fovRectangle;
        }

        /// <summary>
        /// dx and dy are one texel step along the blur axis. Callers pass 1/width for the
        /// horizontal pass and 1/height for the vertical one. The tap count comes from the effect's
        /// SampleWeights array.
        /// </summary>
        private void SetBlurEffectParameters(float dx, float dy)
        {
            // Look up the sample weight and offset effect parameters.
            EffectParameter weightsParameter, offsetsParameter;

            weightsParameter = _gaussianBlurEffect.Parameters["SampleWeights"];
            offsetsParameter = _gaussianBlurEffect.Parameters["SampleOffsets"];

            int sampleCount = weightsParameter.Elements.Count;

            // Create temporary arrays for computing our filter settings.
            float[] sampleWeights = new float[sampleCount];
            Vector2[] sampleOffsets = new Vector2[sampleCount];

            // The first sample always has a zero offset.
            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2(0);

            // Maintain a sum of all the weighting values.
            float totalWeights = sampleWeights[0];

            // Add pairs of additional sample taps, positioned
            // along a line in both directions from the center.
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // Store weights for the positive and negative taps.
                float weight = ComputeGaussian(i + 1);

                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                totalWeights += weight * 2;

                // To get the maximum amount of blurring from a limited number of
                // pixel shader samples, we take advantage of the bilinear filtering
                // hardware inside the texture fetch unit. If we position our texture
                // coordinates exactly halfway between two texels, the filtering unit
                // will average them for us, giving two samples for the price of one.
                // This allows us to step in units of two texels per sample, rather
                // than just one at a time. The 1.5 offset kicks things off by
                // positioning us nicely in between two texels.
                float sampleOffset = i * 2 + 1.5f;

                Vector2 delta = new Vector2(dx, dy) * sampleOffset;

                // Store texture coordinate offsets for the positive and negative taps.
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                sampleWeights[i] /= totalWeights;
            }

            // Tell the effect about our new filter settings.
            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }

        /// <summary>
        /// Gaussian with theta 2 as its spread. The leading constant does not affect the result,
        /// because SetBlurEffectParameters divides all weights by their sum.
        /// </summary>
        private float ComputeGaussian(float n)
        {
            float theta = 2f;

            return (float)(1.0 / Math.Sqrt(2 * Math.PI * theta) *
                           Math.Exp(-(n * n) / (2 * theta * theta)));
        }
        #endregion
    }
}
