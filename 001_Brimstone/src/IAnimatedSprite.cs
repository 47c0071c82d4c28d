using System;
using Microsoft.Xna.Framework;

namespace Brimstone
{
    /// <summary>
    /// A sprite that is not animated from a strip of frames, but where the source graphic is passed around as a simple rectangle.
    /// </summary>
    public interface IAnimatedSprite
    {
        /// <summary>
        /// Raised when an Once animation ends.
        /// </summary>
        event EventHandler<EventArgs> AnimationFinished;
        event EventHandler<FrameChangedEventArgs> FrameChanged;
        /// <summary>
        /// A byte, so a single animation holds at most 255 frames.
        /// </summary>
        byte FrameCount { get; }
        int CurrentAnimation { get; }
        int CurrentFrame { get; set; }
        Rectangle GetAnimationArea(int areaIndex);
        void SetAnimationArea(int areaIndex, Rectangle area);
        void Update(GameTime time);
        void Render(GameTime time, Vector2 position, Vector2 origin, float rotation, Vector2 scale, Color renderColor);
        void Render(GameTime time, Vector2 position, Vector2 origin, float rotation, Vector2 scale, Color renderColor, Vector2? renderOffset);
        void RenderAdditive(GameTime time, Vector2 position, Vector2 origin, float rotation, Vector2 scale, Color renderColor, Vector2? renderOffset);
        /// <summary>
        /// Area indices must match those set through SetAnimationArea.
        /// </summary>
        void SetAnimation(int animationAreaIndex, byte framesPerSecond, AnimationType animationType);
    }
}
