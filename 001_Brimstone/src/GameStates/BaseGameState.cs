/*
 * Base for full-screen game states. It loads a menu font and a button texture, then draws an
 * optional centred title and up to two button prompts at the bottom right of the title-safe area.
 * Subclasses supply Update and set Title, MessageA and MessageB. Render puts all of its drawing
 * inside one BeginRender/FinishRender pair.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Simian;
using Microsoft.Xna.Framework.Content;
using Simian.Core;
using System.Xml.Serialization;
using Brimstone;
using EasyStorage;
using Microsoft.Xna.Framework.Input;

namespace Brimstone.GameStates
{
    public abstract class BaseGameState : IGameState
    {
        #region Properties

        public IGameStateManager Owner { get; set; }

        protected string MessageA { get; set; }
        protected string MessageB { get; set; }
        protected string Title { get; set; }
        protected Rectangle Bounds { get; private set; }
        
        #endregion

        SpriteFont _font;
        BrimstoneGame _game;

        public BaseGameState()
        {
            Title = "";

            _game = BrimstoneGame.SingletonReference;
            _font = _game.Content.Load<SpriteFont>("mainmenufont");
            _buttonTexture = _game.Content.Load<Texture2D>("hudset");

            Rectangle area = _game.Renderer.TitleSafeArea;
            // A negative Inflate shrinks the area at both top and bottom by the height of "TITLE"
            // plus 10 pixels, which leaves room for the header and the prompts.
            area.Inflate(0, -((int)_font.MeasureString("TITLE").Y) - 10);
            Bounds = area;
        }

        public abstract void Update(GameTime time);

        #region IDisposable Members

        public virtual void Dispose()
        {
        } 
        #endregion

        Texture2D _buttonTexture;

        public virtual void Render(GameTime time)
        {
            Vector2 size = Vector2.Zero;

            _game.Renderer.BeginRender();
            if (Title.Length > 0)
            {
                Vector2 titleSize = _font.MeasureString(Title);
                // Centred across the screen and placed on the top edge of the title-safe area.
                Vector2 position = new Vector2(BrimstoneGame.SingletonReference.Renderer.CentreScreen.X - (titleSize.X / 2),
                    _game.Renderer.TitleSafeArea.Y);

                SpriteBatchExtension.DrawBorderedText(_game.Renderer.AlphaBlendSpriteBatch, _font, Title, position,
                    BrimstoneConstants.PanelHeaderTextInternalColor, BrimstoneConstants.PanelHeaderTextBorderColor,
                    BrimstoneConstants.PanelBorderWidth);
            }
            if (MessageA != string.Empty && MessageA != null)
            {
                string a = MessageA;
                size = _game.Renderer.DefaultFont.MeasureString(a);
                Rectangle safe = _game.Renderer.TitleSafeArea;

                // The icon is centred on this point and the text starts 20 pixels to its right.
                // The text therefore ends 40 pixels left of the safe area's right edge, with its
                // bottom on the safe area's bottom edge.
                Vector2 position = new Vector2(safe.Right, _game.Renderer.TitleSafeArea.Bottom) - new Vector2(size.X + 60, size.Y / 2);

                // MessageA uses the first 64x64 cell of the button texture; MessageB uses the next
                // cell.
                _game.Renderer.RenderTextureAlphaBlend(_buttonTexture, position, new Rectangle(0, 0, 64, 64), Color.White, 0, new Vector2(32, 32), BrimstoneConstants.PanelButtonScale, SpriteEffects.None, Vector2.Zero);
                _game.Renderer.RenderText(a, position + new Vector2(20, -size.Y / 2), Color.White, Vector2.Zero);
            }

            if (MessageB != string.Empty && MessageB != null)
            {
                string b = MessageB;
                // When MessageA is shown, its width plus 96 is added, which pushes MessageB's
                // prompt to the left of A's. Example: with A 100 wide and B 80 wide, B's text runs
                // from Right-316 to Right-236, while A's icon is centred at Right-160.
                size = _game.Renderer.DefaultFont.MeasureString(b) + (size.X > 0 ? new Vector2(size.X + 96, 0) : Vector2.Zero);
                Rectangle safe = _game.Renderer.TitleSafeArea;

                Vector2 position = new Vector2(safe.Right, _game.Renderer.TitleSafeArea.Bottom) - new Vector2(size.X + 60, size.Y / 2);

                _game.Renderer.RenderTextureAlphaBlend(_buttonTexture, position, new Rectangle(64, 0, 64, 64), Color.White, 0, new Vector2(32, 32), BrimstoneConstants.PanelButtonScale, SpriteEffects.None, Vector2.Zero);

                _game.Renderer.RenderText(b, position + new Vector2(20, -size.Y / 2), Color.White, Vector2.Zero);
            }
            _game.Renderer.FinishRender();
        }
    }
}
