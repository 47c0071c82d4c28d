/*
 * A render target that animates soft blobs drifting left to right. The constructor gives each ball
 * a random radius, start height, spin and velocity, and uses the given ball texture or builds a
 * radial gradient one. PrepareRender is called each frame. It moves the balls, respawns any that
 * leave the padded bounds and redraws them additively onto black so overlaps brighten. The
 * device's render target is still this texture when it returns.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Simian.Core
{
    public class MetaballsTexture : RenderTarget2D
    {
        private SpriteBatch _spriteBatch;
        private List<Metaball> _balls;
        private int _minRadius;
        private int _maxRadius;
        private float _minVelocity;
        private float _maxVelocity;
        private Random _random;
        private Texture2D _ballTexture;
        /// <summary>
        /// This is true only for a texture built here, which Dispose then releases.
        /// </summary>
        private bool _ownsBallTexture;

        public MetaballsTexture(GraphicsDevice device, int width, int height, int ballCount, float minVelocity, float maxVelocity, int minRadius, int maxRadius, Texture2D ballTexture)
            : base(device, width, height)
        {
            _random = new Random();
            _maxRadius = maxRadius;
            _minRadius = minRadius;
            _minVelocity = minVelocity;
            _maxVelocity = maxVelocity;

            _spriteBatch = new SpriteBatch(device);

            _balls = new List<Metaball>(ballCount);

            for (int i = 0; i < ballCount; i++)
            {
                Metaball ball = new Metaball();
                ResetBall(ball);
                // Each new ball is advanced by up to 10 seconds of its velocity so the balls start
                // spread out. For example, velocity (40, 5) and a draw of 0.5 moves a ball by
                // (200, 25).
                ball.Position += (float)_random.NextDouble() * 10.0f * ball.Velocity;
                _balls.Add(ball);
            }

            _ballTexture = ballTexture;
            if (_ballTexture == null)
            {
                _ballTexture = new Texture2D(device, maxRadius * 2, maxRadius * 2);
                // Brightness is 1 minus the square root of distance over maxRadius, clamped. That
                // gives 1 at the centre, 0.5 at a quarter radius and 0 from maxRadius outward,
                // while alpha stays 1.
                Color[] ballTextureData = new Color[maxRadius * maxRadius * 4];
                for (int y = 0; y < maxRadius * 2; y++)
                {
                    for (int x = 0; x < maxRadius * 2; x++)
                    {
                        float dist = Vector2.Distance(new Vector2(x, y), new Vector2(maxRadius, maxRadius));
                        float radiusPercent = dist / maxRadius;
                        radiusPercent = 1 - Math.Max(0, Math.Min(1, (float)Math.Sqrt(radiusPercent)));
                        ballTextureData[x + y * maxRadius * 2] = new Color(radiusPercent, radiusPercent, radiusPercent, 1.0f);
                    }
                }
                _ballTexture.SetData(ballTextureData);
                _ownsBallTexture = true;
            }
        }

        /// <summary>
        /// Releases the sprite batch, and the ball texture when it was generated here; a given
        /// texture belongs to its owner.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _spriteBatch.Dispose();
                if (_ownsBallTexture)
                {
                    _ballTexture.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void ResetBall(Metaball ball)
        {
            // Next has an exclusive upper bound, so the radius runs from minRadius to maxRadius -
            // 1.
            ball.Radius = _random.Next(_minRadius, _maxRadius);
            // Spawns just off the left edge, anywhere down the full height.
            ball.Position = new Vector2(
                -ball.Radius,
                _random.Next(0, Height));

            ball.Velocity = Vector2.Zero;
            ball.Rotation = (float)_random.NextDouble() * (float)Math.PI * 2.0f;

            while (ball.Velocity == Vector2.Zero)
            {
                // Before scaling, X is 0.5 to 1 and Y is -0.45 to 0.45, so balls always head
                // right. The vector is zero only when the speed factor is zero, which is the case
                // the loop draws again.
                ball.Velocity = new Vector2(
                    (float)Math.Max(0.5, _random.NextDouble()),
                    ((float)_random.NextDouble() - 0.5f) * 0.9f
                    );
                ball.Velocity *= _minVelocity + ((float)_random.NextDouble() * (_maxVelocity - _minVelocity));
            }
        }

        public void PrepareRender(GameTime time)
        {
            _spriteBatch.GraphicsDevice.SetRenderTarget(this);

            foreach (Metaball ball in _balls)
            {
                // The spin is 0.1 radians per second of game time.
                ball.Rotation += (float)time.ElapsedGameTime.TotalSeconds / 10.0f;
                ball.Position += ball.Velocity * (float)time.ElapsedGameTime.TotalSeconds;

                Point pos = new Point((int)ball.Position.X, (int)ball.Position.Y);
                Rectangle bounds = new Rectangle(0, 0, Width, Height);
                // Inflate pads each side by radius + 5. With width 1280 and radius 20, a ball is
                // kept while its x runs from -25 up to 1304, so a respawn at -20 is inside.
                bounds.Inflate(ball.Radius + 5, ball.Radius + 5);

                if (!bounds.Contains(pos))
                {
                    ResetBall(ball);
                }
            }

            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            _spriteBatch.GraphicsDevice.Clear(Color.Black);
            foreach (Metaball ball in _balls)
            {
                // The scale makes the drawn width equal Radius pixels: a 64-wide texture and
                // radius 20 give a scale of 20/64. The origin is the texture centre.
                _spriteBatch.Draw(_ballTexture, ball.Position, null, Color.White, ball.Rotation, new Vector2(_ballTexture.Width / 2, _ballTexture.Height / 2), (float)ball.Radius / _ballTexture.Width, SpriteEffects.None, 0);
            }
            _spriteBatch.End();
        }

        private class Metaball
        {
            public Vector2 Position
            {
                get;
                set;
            }

            public Vector2 Velocity
            {
                get;
                set;
            }

            public int Radius
            {
                get;
                set;
            }

            public float Rotation
            {
                get;
                set;
            }
        }
    }
}
