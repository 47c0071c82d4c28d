/*
 * Shows a logo centred on a white screen under a full-screen rectangle whose colour components all
 * equal _alphaValue clamped to 0–255. That value falls, bottoms out, then rises again, and when it
 * reaches 255 the next state takes over. Pressing Start or A on any of the four gamepads jumps
 * straight to the end.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Simian;
using Simian.Core;
using Microsoft.Xna.Framework.Input;

namespace Brimstone.GameStates
{
    public class LogoSplash : BaseGameState
    {
        public LogoSplash(string textureFilename, IGameState nextState)
        {
            _game = BrimstoneGame.SingletonReference;
            _game.VideoSetting = BackgroundVideoSetting.None;

            _nextState = nextState;
            _texture = _game.Content.Load<Texture2D>(textureFilename);
        }

        public override void Update(GameTime time)
        {
            if (_fadeIn)
            {
                // Falls at 1500 per second from 254, so it passes 0 after about 0.17 s and keeps
                // falling to -800. This holds the clamped value at 0 for roughly another 0.53 s.
                _alphaValue -= _alphaIncrement * 1.5f * (float)time.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                _alphaValue += _alphaIncrement * (float)time.ElapsedGameTime.TotalSeconds;
            }


            // After this point the value rises at 1000 per second, taking about 1.06 s to climb
            // from -800 to 255.
            if(_alphaValue < -800)
                _fadeIn = false;
            
            for (PlayerIndex p = PlayerIndex.One; p <= PlayerIndex.Four; p++)
                if (GamePadHelper.Pressed(p, Buttons.Start) || GamePadHelper.Pressed(p, Buttons.A))
                    _alphaValue = 510;

            if (_alphaValue >= 255)
            {
                Owner.SetState(_nextState);
            }
        }

        public override void Render(GameTime time)
        {
            _game.Renderer.Clear(Color.White);
            _game.Renderer.DefaultRenderOffset = Vector2.Zero;
            _game.Renderer.BeginRender();
            
            Vector2 position = _game.Renderer.CentreScreen;
            _game.Renderer.RenderTextureAlphaBlend(_texture, position, null, Color.White, 0f,
                new Vector2(_texture.Width, _texture.Height) / 2, new Vector2(0.75f, 0.75f), SpriteEffects.None, Vector2.Zero);
            
            int colour = (int)MathHelper.Clamp(_alphaValue, 0f, 255f);
            _game.Renderer.RenderRectangle(new Rectangle(0, 0, 1280, 720), 0, new Color(colour, colour, colour, colour), Color.Black);
            
            _game.Renderer.FinishRender();
        }

        BrimstoneGame _game;
        Texture2D _texture;
        IGameState _nextState;

        float _alphaValue = 254f, _alphaIncrement = 1000f;
        bool _fadeIn = true;
    }
}
