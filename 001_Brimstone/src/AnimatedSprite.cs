/*
 * Plays frame animations cut from a sprite sheet and draws the current frame. Each sprite gets its
 * own block of 20 animation areas in one static table, picked by a counter when the sprite is
 * built, and SetAnimationArea fills that block. SetAnimation chooses an area, a frame rate and a
 * play mode. Update then moves CurrentFrame forward on game time and raises the frame events, and
 * Render or RenderAdditive draws the current frame.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Simian.Core;

namespace Brimstone
{
    public class AnimatedSprite : IAnimatedSprite
    {
        #region Variables

        protected Texture2D Spritesheet { get; private set; }
        private static readonly int _maxAnimationAreas = 20;
        /// <summary>
        /// One table serves all sprites: block n covers entries n*20 to n*20+19, with room for
        /// ushort.MaxValue sprites. Each Rectangle gives the column and row of the strip's first
        /// frame in frame units, and its Width is the strip's frame count.
        /// </summary>
        private static Rectangle[] _animationAreas = new Rectangle[_maxAnimationAreas * ushort.MaxValue];


        double _frameInterval, _nextFrameTime;
        AnimationType _animationType;
        bool _animationFinished;
        /// <summary>
        /// Set while a two-way loop plays its strip back down to frame 0.
        /// </summary>
        bool _playingBackward;
        int _thisIndex;
        static int _nextAvailableIndex = 0;
        #endregion
        #region Properties

        /// <summary>
        /// This affects only sprites built afterwards, which take blocks again from 0; sprites
        /// already built keep their index.
        /// </summary>
        public static void ResetStatics()
        {
            _nextAvailableIndex = 0;
        }
        public Point FrameSize { get; set; }
        public byte FrameCount { get { return (byte)_animationAreas[(_thisIndex * _maxAnimationAreas) + CurrentAnimation].Width; } }
        public int CurrentAnimation { get; protected set; }
        public int CurrentFrame { get; set; }
       
        #endregion

        #region Events

        public event EventHandler<EventArgs> AnimationFinished;
        public event EventHandler<FrameChangedEventArgs> FrameChanged;

        #endregion

        #region Constructor

        public AnimatedSprite(Texture2D spritesheet, Point frameSize) : this(spritesheet)
        {
            FrameSize = frameSize;
        }

        public AnimatedSprite(Texture2D spritesheet)
        {
            _thisIndex = _nextAvailableIndex++; 
            FrameSize = new Point(96, 96);
            Spritesheet = spritesheet;
        }

        #endregion

        #region Methods

        public virtual void Update(GameTime time)
        {
            if (_animationFinished || _animationType == AnimationType.None) return;

            if (_nextFrameTime == 0)
                _nextFrameTime = time.TotalGameTime.TotalSeconds + _frameInterval;

            // A loop is used so that a long gap between updates catches up several frames, raising
            // FrameChanged for each one. It stops where a one-shot animation ends, or where a
            // handler sets a new animation, which starts on the next Update.
            while (!_animationFinished && _nextFrameTime != 0 && time.TotalGameTime.TotalSeconds > _nextFrameTime)
            {
                _nextFrameTime += _frameInterval;

                if (_playingBackward)
                {
                    // Steps down one frame; the step that reaches frame 0 clears the backward
                    // flag, so the next step goes forward again.
                    _playingBackward = --CurrentFrame > 0;
                }
                else if (++CurrentFrame >= _animationAreas[GetGlobalIndex(CurrentAnimation)].Width)
                {
                    switch (_animationType)
                    {
                        case AnimationType.LoopOneWay:
                            CurrentFrame = 0;
                            break;
                        // With four frames the order runs 0,1,2,3,2,1,0,1,2,3; with one frame it
                        // stays at 0.
                        case AnimationType.LoopTwoWay:
                            // Past the last frame the strip plays back down to frame 0.
                            CurrentFrame = Math.Max(FrameCount - 2, 0);
                            _playingBackward = CurrentFrame > 0;
                            break;
                        case AnimationType.Once:
                            // Holds the last frame; the finished flag ends the loop, and later
                            // Updates return at once until SetAnimation clears the flag.
                            CurrentFrame = _animationAreas[GetGlobalIndex(CurrentAnimation)].Width - 1;
                            _animationFinished = true;

                            if (AnimationFinished != null)
                                AnimationFinished(this, null);
                            break;
                    }
                }

                // Raised on every step, including the wrapped or final frame.
                if (FrameChanged != null)
                    FrameChanged(this, new FrameChangedEventArgs(this.CurrentFrame));
            }
        }

        public void Render(GameTime time, Vector2 position, Vector2 origin, float rotation, Vector2 scale, Color renderColor)
        {
            Render(time, position, origin, rotation, scale, renderColor, null);
        }

        public void Render(GameTime time, Vector2 position, Vector2 origin, float rotation, Vector2 scale, Color renderColor, Vector2? renderOffset)
        {
            int vFrame = (CurrentFrame < 0) ? 0 : CurrentFrame;
            Rectangle animArea = _animationAreas[GetGlobalIndex(CurrentAnimation)];

            // Example: an area with X=2 and Y=1, frame 3 and 96x96 frames gives a source rectangle
            // at (480, 96).
            Rectangle renderArea = new Rectangle(((animArea.X + vFrame) * FrameSize.X), ((animArea.Y) * FrameSize.Y), FrameSize.X, FrameSize.Y);

            BrimstoneGame.SingletonReference.Renderer.RenderTextureAlphaBlend(Spritesheet, position, renderArea, renderColor,
                rotation, origin, scale, SpriteEffects.None, renderOffset);
        }

        /// <summary>
        /// Uses the same source rectangle as Render but draws it with additive blending.
        /// </summary>
        public void RenderAdditive(GameTime time, Vector2 position, Vector2 origin, float rotation, Vector2 scale, Color renderColor, Vector2? renderOffset)
        {
            int vFrame = (CurrentFrame < 0) ? 0 : CurrentFrame;
            Rectangle animArea = _animationAreas[GetGlobalIndex(CurrentAnimation)];

            Rectangle renderArea = new Rectangle(((animArea.X + vFrame) * FrameSize.X), ((animArea.Y) * FrameSize.Y), FrameSize.X, FrameSize.Y);

            BrimstoneGame.SingletonReference.Renderer.RenderTextureAdditive(Spritesheet, position, renderArea, renderColor,
                rotation, origin, scale, SpriteEffects.None, renderOffset);
        }

        public void SetAnimationArea(int index, Rectangle area)
        {
            _animationAreas[GetGlobalIndex(index)] = area;
        }

        public Rectangle GetAnimationArea(int index)
        {
            return _animationAreas[GetGlobalIndex(index)];
        }

        /// <summary>
        /// Example: the sprite with index 2 asking for area 3 reads entry 43.
        /// </summary>
        private int GetGlobalIndex(int index)
        {
            return (_thisIndex * _maxAnimationAreas) + index;
        }

        public void SetAnimation(int animationAreaIndex, byte framesPerSecond, AnimationType animationType)
        {
            // framesPerSecond is a byte, so this check rejects only 0; either early return leaves
            // the current animation playing unchanged.
            if (framesPerSecond <= 0) return;
            if (animationAreaIndex >= _maxAnimationAreas) return;

            CurrentAnimation = animationAreaIndex;
            // For example, 12 fps gives an interval of about 0.083 seconds.
            _frameInterval = (1.0 / framesPerSecond);
            // -1 makes the first step land on frame 0; until then Render clamps the frame to 0.
            CurrentFrame = -1;
            _animationType = animationType;
            // 0 marks the timer as not started, so the next Update sets it to the current time
            // plus one interval.
            _nextFrameTime = 0;
            _animationFinished = false;
            _playingBackward = false;
        }

        #endregion

    }
}
