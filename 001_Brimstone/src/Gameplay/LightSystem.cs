/*
 * Computes 2D point-light shadows on the GPU and multiplies the result over the scene. Call
 * LoadContent first, to create the render targets and a fixed pool of lights. Each frame, set the
 * first lightCount pool entries, call PrepareRender with an obstruction mask, then call Render.
 * PrepareRender stamps the mask into each on-screen light's square target and resolves the lights
 * two at a time: distances, distortion, horizontal reduction to a 2-pixel-wide shadow map, shadow
 * drawing, then vertical blur with attenuation. It then adds the tinted results over an
 * ambient-cleared buffer at 1/scale resolution. Render stretches that buffer back to full size
 * with a multiplying blend.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Brimstone.Gameplay
{
    public class LightSystem
    {
        GraphicsDevice _graphicsDevice;
        int _reductionChainCount = 0;
        int _baseSize = 0;
        int _maxLights = 0;
        /// <summary>
        /// Divides the back-buffer size for the output buffer and every light position; 1 means
        /// full resolution.
        /// </summary>
        int _scale = 1;
        LightTextureSize _textureSize;
        Color _ambientColor;

        /// <summary>
        /// Each side is weighted by the other, so the result is 2 × source × destination. A buffer
        /// value of 0.5 leaves the scene unchanged, 1.0 doubles it with saturation, and 0 turns it
        /// black.
        /// </summary>
        BlendState _multiplicativeBlendState = new BlendState()
        {
            AlphaBlendFunction = BlendFunction.Add,
            AlphaDestinationBlend = Blend.SourceColor,
            AlphaSourceBlend = Blend.DestinationColor,
            BlendFactor = Color.White,
            ColorBlendFunction = BlendFunction.Add,
            ColorDestinationBlend = Blend.SourceColor,
            ColorSourceBlend = Blend.DestinationColor
        };

        BlendState _minBlendState = new BlendState()
        {
            AlphaBlendFunction = BlendFunction.Min,
            ColorBlendFunction = BlendFunction.Min,
            ColorDestinationBlend = Blend.One,
            ColorSourceBlend = Blend.One,
            AlphaDestinationBlend = Blend.One,
            AlphaSourceBlend = Blend.One
        };
        
        Effect _resolveShadowsEffect;
        Effect _reductionEffect;

        RenderTarget2D _distortRT;
        RenderTarget2D _shadowMap;
        RenderTarget2D _shadowsRT;
        RenderTarget2D _outputBuffer;
        RenderTarget2D _distancesRT;

        /// <summary>
        /// Fixed pool of _maxLights entries. It is null until LoadContent, and PrepareRender uses
        /// only the first lightCount of them.
        /// </summary>
        public Light[] Lights { get; private set; }
        RenderTarget2D[] _reductionRT;

        SpriteBatch _spriteBatch;
        /// <summary>
        /// Quad reused by RenderQuad, which rewrites only the positions. The texture coordinates
        /// and the two triangles (0,1,2 and 2,3,0) are fixed in LoadContent.
        /// </summary>
        VertexPositionTexture[] verts;
        short[] ib;

        public LightSystem(GraphicsDevice graphicsDevice, LightTextureSize textureSize, int maxLights, Color ambientColor, int scale)
        {
            _graphicsDevice = graphicsDevice;
            _textureSize = textureSize;
            // The LightTextureSize exponent n sets the side of every square working target to 2 <<
            // n; for example, Size256 (7) gives 256.
            _reductionChainCount = (int)textureSize;
            _baseSize = 2 << _reductionChainCount;
            _ambientColor = ambientColor;
            _maxLights = maxLights;
            _scale = scale;
        }

        public void LoadContent(ContentManager content)
        {
            _reductionEffect = content.Load<Effect>("reductionEffect");
            _resolveShadowsEffect = content.Load<Effect>("resolveShadowsEffect");

            _distortRT = new RenderTarget2D(_graphicsDevice, _baseSize, _baseSize, false, SurfaceFormat.HalfVector4, DepthFormat.None);
            _distancesRT = new RenderTarget2D(_graphicsDevice, _baseSize, _baseSize, false, SurfaceFormat.HalfVector4, DepthFormat.None);
            // Only 2 pixels wide and _baseSize tall; ApplyHorizontalReduction collapses each row
            // of the distorted image into it.
            _shadowMap = new RenderTarget2D(_graphicsDevice, 2, _baseSize, false, SurfaceFormat.HalfVector4, DepthFormat.None);
            _shadowsRT = new RenderTarget2D(_graphicsDevice, _baseSize, _baseSize, false, SurfaceFormat.Color, DepthFormat.None);
            // With a 1280x720 back buffer and scale 2 this is 640x360. Integer division drops
            // remainders, so scale 3 gives 426x240.
            _outputBuffer = new RenderTarget2D(_graphicsDevice, _graphicsDevice.PresentationParameters.BackBufferWidth / _scale, _graphicsDevice.PresentationParameters.BackBufferHeight / _scale, false, SurfaceFormat.Color, DepthFormat.None);
            _reductionRT = new RenderTarget2D[_reductionChainCount];
            for (int i = 0; i < _reductionChainCount; i++)
            {
                // Target i is 2 << i wide, so for n = 7 the widths are 2, 4, 8 up to 128.
                // ApplyHorizontalReduction uses only every third one.
                _reductionRT[i] = new RenderTarget2D(_graphicsDevice, (2 << i), _baseSize, false, SurfaceFormat.HalfVector4, DepthFormat.None);
            }
            
            _spriteBatch = new SpriteBatch(_graphicsDevice);

            Lights = new Light[_maxLights];

            for (int i = 0; i < _maxLights; i++)
            {
                Lights[i] = new Light(_graphicsDevice, _textureSize);
            }

            verts = new VertexPositionTexture[]
            {
                new VertexPositionTexture(new Vector3(0,0,0), new Vector2(1,1)),
                new VertexPositionTexture(new Vector3(0,0,0), new Vector2(0,1)),
                new VertexPositionTexture(new Vector3(0,0,0), new Vector2(0,0)),
                new VertexPositionTexture(new Vector3(0,0,0), new Vector2(1,0))
            };
            ib = new short[] { 0, 1, 2, 2, 3, 0 };
        }

        public void PrepareRender(int lightCount, Texture2D obstructionMask)
        {
            // Check to see if we have too many lights for our alloted pool of memory
            if (lightCount > Lights.Length)
            {
                lightCount = Lights.Length;
            }

            // Light positions are divided by _scale to land in these output-buffer pixels. A light
            // counts as visible when the square of its target size, centred on it, overlaps this
            // area.
            Rectangle viewArea = new Rectangle(0, 0, _outputBuffer.Width, _outputBuffer.Height);

            // Render the inverted sprites to their light buffers
            for (int i = 0; i < lightCount; i++)
            {
                Vector2 lightPosition = Lights[i].Position / _scale;
                Rectangle lightSpace = new Rectangle(
                    (int)(lightPosition.X - Lights[i].RenderTarget.Width / 2),
                    (int)(lightPosition.Y - Lights[i].RenderTarget.Height / 2),
                    Lights[i].RenderTarget.Width,
                    Lights[i].RenderTarget.Height);

                // An off-screen light keeps stale target contents, but the later loops apply the
                // same test, so those contents are never resolved or composited.
                if (!viewArea.Intersects(lightSpace))
                {
                    continue;
                }

                // The mask is shrunk by 1/_scale and shifted so the light sits at the target's
                // centre. The black tint zeroes its colour and keeps its alpha. Example: a light
                // at (400,300) with scale 2 and a 256 target draws the mask at (-72,-22).
                _graphicsDevice.SetRenderTarget(Lights[i].RenderTarget);
                _graphicsDevice.Clear(Color.Transparent);
                _spriteBatch.Begin();
                    _spriteBatch.Draw(obstructionMask, -(Lights[i].Position / _scale - new Vector2(Lights[i].RenderTarget.Width, Lights[i].RenderTarget.Height) * .5f), null, Color.Black, 0, Vector2.Zero, 1f / _scale, SpriteEffects.None, 0);
                _spriteBatch.End();
            }

            // Render the shadows, making sure to combine two lights into one pass 
            for (int i = 0; i < lightCount; i += 2)
            {
                // Lights i and i+1 share one ResolveShadows call. If light i is off-screen but i+1
                // is visible, i+1 is resolved alone as the first light. If neither is visible, the
                // pair is skipped.
                Light renderLight1 = null;
                Light renderLight2 = null;

                Vector2 lightPosition = Lights[i].Position / _scale;
                Rectangle lightArea1 = new Rectangle(
                    (int)(lightPosition.X - Lights[i].RenderTarget.Width / 2),
                    (int)(lightPosition.Y - Lights[i].RenderTarget.Height / 2),
                    Lights[i].RenderTarget.Width,
                    Lights[i].RenderTarget.Height);

                if (viewArea.Intersects(lightArea1)) 
{
                    renderLight1 = Lights[i];
                }

                if (i + 1 < lightCount)
                {
                    Vector2 lightPosition2 = Lights[i + 1].Position / _scale;
                    Rectangle lightArea2 = new Rectangle(
                        (int)(lightPosition2.X - Lights[i + 1].RenderTarget.Width / 2),
                        (int)(lightPosition2.Y - Lights[i + 1].RenderTarget.Height / 2),
                        Lights[i + 1].RenderTarget.Width,
                        Lights[i + 1].RenderTarget.Height);

                    // Only attempt to shadow light 2 if it's relevant and if it's on the screen.
                    if (viewArea.Intersects(lightArea2))
                    {
                        if (renderLight1 == null)
                        {
                            // apparently we only need the 2nd light if our first one is off-screen.
                            // it's a shame really
                            renderLight1 = Lights[i + 1];
                        }
                        else
                        {
                            renderLight2 = Lights[i + 1];
                        }
                    }
                }

                if (renderLight1 != null)
                {
                    // With a null second target, the second blur step does nothing, because
                    // ExecuteTechnique returns on a null destination.
                    ResolveShadows(renderLight1.RenderTarget, renderLight2 != null ? renderLight2.RenderTarget : null);
                }
            }

            // Combine all the sub-buffers with additive blending:
            // point lighted areas + ambient
            _graphicsDevice.SetRenderTarget(_outputBuffer);
            // Clearing to the ambient colour gives areas that no light reaches that base level
            // under Render's multiplying blend.
            _graphicsDevice.Clear(_ambientColor);

            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            for (int i = 0; i < lightCount; i++)
            {
                Vector2 lightPosition = Lights[i].Position / _scale;
                Rectangle lightSpace = new Rectangle(
                    (int)(lightPosition.X - Lights[i].RenderTarget.Width / 2),
                    (int)(lightPosition.Y - Lights[i].RenderTarget.Height / 2),
                    Lights[i].RenderTarget.Width,
                    Lights[i].RenderTarget.Height);

                if (viewArea.Intersects(lightSpace))
                {
                    // Each light is drawn centred on its scaled position, with RGB scaled by its
                    // alpha and alpha forced to 255. For example, (255,204,51,204) becomes
                    // (204,163,40), because the int casts truncate.
                    _spriteBatch.Draw(Lights[i].RenderTarget, Lights[i].Position / _scale, null,
                        new Color(
                            (int)(Lights[i].Color.R * (Lights[i].Color.A / 255f)),
                            (int)(Lights[i].Color.G * (Lights[i].Color.A / 255f)),
                            (int)(Lights[i].Color.B * (Lights[i].Color.A / 255f)),
                            255)
                        ,
                        0,
                        new Vector2(Lights[i].RenderTarget.Width, Lights[i].RenderTarget.Height) * .5f,
                        1, SpriteEffects.None, 0);
                }

            }
            _spriteBatch.End();
        }

        /// <summary>
        /// Stretches the output buffer by _scale over the current target; with scale 2, a 640x360
        /// buffer covers 1280x720. PrepareRender returns with _outputBuffer still bound, so the
        /// caller must bind its scene target before this draw.
        /// </summary>
        public void Render(GameTime time)
{
            _spriteBatch.Begin(SpriteSortMode.Immediate, _multiplicativeBlendState);
                _spriteBatch.Draw(_outputBuffer, new Rectangle(0, 0, _outputBuffer.Width * _scale, _outputBuffer.Height * _scale), Color.White);
            _spriteBatch.End();
        }

        private void ResolveShadows(RenderTarget2D light1, RenderTarget2D light2)
        { 
            // Opaque blending makes each pass replace its destination instead of mixing with the
            // white clear colour.
            _graphicsDevice.BlendState = BlendState.Opaque;

            // Both light targets are read into _distancesRT here, before the two blur steps
            // overwrite them with the finished lighting. Each light target is therefore the input
            // and then the output of the same call.
            ExecuteTechnique(light1, _distancesRT, light2, "ComputeDistances", null);
            ExecuteTechnique(_distancesRT, _distortRT, "Distort");
            ApplyHorizontalReduction(_distortRT, _shadowMap);
            ExecuteTechnique(null, _shadowsRT, null, "DrawShadows", _shadowMap);
            ExecuteTechnique(_shadowsRT, light1, null, "BlurVerticallyAndAttenuate", null);
            ExecuteTechnique(_shadowsRT, light2, null, "BlurVerticallyAndAttenuate2", null);

        }

        private void ExecuteTechnique(Texture2D source, RenderTarget2D destination, string techniqueName)
        {
            ExecuteTechnique(source, destination, null, techniqueName, null);
        }

        /// <summary>
        /// Clears the destination to white and binds the non-null textures. It then selects the
        /// named technique and draws a full-target quad per pass. Texture parameters passed as null
        /// keep whatever the effect last held, and renderTargetSize is always _baseSize square.
        /// </summary>
        private void ExecuteTechnique(Texture2D source, RenderTarget2D destination, Texture2D source2, string techniqueName, Texture2D shadowMap)
        {
            // A null destination skips the whole step, which lets ResolveShadows run the second
            // light's blur without a check.
            if (destination == null)
            {
                return;
            }

            Vector2 rtSize = new Vector2(_baseSize, _baseSize);

            _graphicsDevice.SetRenderTarget(destination);
            _graphicsDevice.Clear(Color.White);

            _resolveShadowsEffect.Parameters["renderTargetSize"].SetValue(rtSize);

            if (source != null)
            {
                _resolveShadowsEffect.Parameters["InputTexture"].SetValue(source);
            }
            if (source2 != null)
            {
                _resolveShadowsEffect.Parameters["InputTexture2"].SetValue(source2);
            }
            if (shadowMap != null)
            {
                _resolveShadowsEffect.Parameters["ShadowMapTexture"].SetValue(shadowMap);
            }

            _resolveShadowsEffect.CurrentTechnique = _resolveShadowsEffect.Techniques[techniqueName];

            foreach (EffectPass pass in _resolveShadowsEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                RenderQuad(Vector2.One * -1, Vector2.One); 
            }
        }

        /// <summary>
        /// Each loop step cuts the width eightfold by moving the index down by 3. For n = 7, the
        /// 256-wide image goes to target 4 (32 wide), then target 1 (4 wide), and index -2 ends the
        /// loop. The last target written is then copied into the 2-wide destination. The starting
        /// index n - 3 is in range for every enum value (5 to 9).
        /// </summary>
        private void ApplyHorizontalReduction(RenderTarget2D source, RenderTarget2D destination)
        {
            int renderTargetIndex = _reductionChainCount - 3;
            RenderTarget2D renderTarget = source;
            RenderTarget2D otherTarget = _reductionRT[renderTargetIndex];

            _reductionEffect.CurrentTechnique = _reductionEffect.Techniques["HorizontalReduction"];

            while (renderTargetIndex >= 0)
            {
                otherTarget = _reductionRT[renderTargetIndex];
                _graphicsDevice.SetRenderTarget(otherTarget);
                _graphicsDevice.Clear(Color.White);
                _reductionEffect.Parameters["SourceTexture"].SetValue(renderTarget);
                // Texel size of the current source; for example, 1/256 by 1/256 on the first step
                // at Size256.
                Vector2 textureDimensions = new Vector2(1.0f / renderTarget.Width, 1.0f / renderTarget.Height);
                _reductionEffect.Parameters["TextureDimensions"].SetValue(textureDimensions);

                foreach (EffectPass pass in _reductionEffect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    RenderQuad(Vector2.One * -1, new Vector2(1, 1));
                }

                renderTarget = otherTarget;
                renderTargetIndex -= 3;
            }
            _graphicsDevice.SetRenderTarget(destination);
            _reductionEffect.CurrentTechnique = _reductionEffect.Techniques["Copy"];
            _reductionEffect.Parameters["SourceTexture"].SetValue(otherTarget);

            foreach (EffectPass pass in _reductionEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                RenderQuad(Vector2.One * -1, new Vector2(1, 1));
            }
        }

        /// <summary>
        /// Sets the corners from v1 (minimum) and v2 (maximum). Every caller passes (-1,-1) and
        /// (1,1), the full extent in clip coordinates. Vertex 0 at (v2.X, v1.Y) carries texture
        /// (1,1), so the bottom of the quad samples the bottom of the texture.
        /// </summary>
        private void RenderQuad(Vector2 v1, Vector2 v2)
        {
            verts[0].Position.X = v2.X;
            verts[0].Position.Y = v1.Y;
            verts[1].Position.X = v1.X;
            verts[1].Position.Y = v1.Y;
            verts[2].Position.X = v1.X;
            verts[2].Position.Y = v2.Y;
            verts[3].Position.X = v2.X;
            verts[3].Position.Y = v2.Y;
            _graphicsDevice.DrawUserIndexedPrimitives<VertexPositionTexture>(
                PrimitiveType.TriangleList, verts, 0, 4, ib, 0, 2);
        }

        /// <summary>
        /// Pool entry whose Position is in back-buffer pixels, because PrepareRender divides it by
        /// _scale. Color's alpha scales its intensity. RenderTarget first holds the shadow mask,
        /// then the resolved light.
        /// </summary>
        public class Light
        {
            public RenderTarget2D RenderTarget { get; private set; }
            public Vector2 Position { get; set; }
            public Color Color { get; set; }
            public Light(GraphicsDevice graphicsDevice, LightTextureSize size)
            {
                // The same side as LightSystem's _baseSize, so a light target can be read and
                // written by the same shadow passes.
                int baseSize = 2 << (int)size;
                RenderTarget = new RenderTarget2D(graphicsDevice, baseSize, baseSize, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
                Color = Color.White;
                Position = new Vector2(100, 100);
            }
        }

        /// <summary>
        /// Each value is an exponent n for a side of 2 &lt;&lt; n, from 5 (64) to 9 (1024). It also
        /// sets the reduction chain length.
        /// </summary>
        public enum LightTextureSize : int
        {
            Size64 = 5,
            Size128 = 6,
            Size256 = 7,
            Size512 = 8,
            Size1024 = 9
        }
    }
}
