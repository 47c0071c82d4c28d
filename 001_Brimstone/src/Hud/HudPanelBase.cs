/*
 * Draws a resizable window frame from the "hudset" texture, with button prompts along its bottom
 * edge, and gives derived panels helpers for laying out text inside it. Render first grows
 * PanelArea to a minimum size. It then builds the frame from four fixed corners, tiled side and
 * edge strips and a stretched interior fill, and finally draws the title and prompts. The title
 * and the LT/RT prompts are drawn whether or not the panel is active; the A, B, X and Y prompts
 * are drawn only when the parent's active panel is this one. Derived classes set Title and the
 * Message properties, call base.Render, and then draw their contents over the frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Simian;
using Simian.Core;

namespace Brimstone.Hud
{
    /// <summary>
    /// Represents an Hud Panel that can be displayed and removed.
    /// </summary>
    public abstract class HudPanelBase : IHudPanel
    {
        /// <summary>
        /// Gets the panel coordinates to display text at.
        /// </summary>
        protected Vector2 InternalTopLeft { get { return new Vector2(PanelArea.X + 20, PanelArea.Y + 55); } }
        /// <summary>
        /// Centre of PanelArea; it centres the title and divides the left (A, X) prompt column from
        /// the right (B, Y) one.
        /// </summary>
        protected Vector2 InternalCentre { get { return new Vector2(PanelArea.X + (PanelArea.Width / 2), PanelArea.Y + (PanelArea.Height/2)); } }

        /// <summary>
        /// Gets whether the panel is active on screen or not.
        /// </summary>
        protected bool IsActive { get { return Parent.ActivePanel == this; } }

        /// <summary>
        /// Render may enlarge this in place, so after the first frame its value can differ from the
        /// area passed to the constructor.
        /// </summary>
        protected Rectangle PanelArea { get; set; }

        /// <summary>
        /// Prompt text for each pad button; a null or empty value hides that prompt.
        /// </summary>
        protected string MessageA { get; set; }
        protected string MessageB { get; set; }
        protected string MessageX { get; set; }
        protected string MessageY { get; set; }
        protected string MessageLT { get; set; }
        protected string MessageRT { get; set; }
        protected string Title { get; set; }
        protected bool ShowHeadPiece { get; set; }

        

        /// <summary>
        /// Gets the containing Hud.
        /// </summary>
        public IHud Parent
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes an Hud Panel with the given parent and size.
        /// </summary>
        /// <param name="parent">The panel container.</param>
        /// <param name="area">The area the panel can draw in.</param>
        public HudPanelBase(IHud parent, Rectangle area)
        {
            Parent = parent;
            PanelArea = area;
            _game = BrimstoneGame.SingletonReference;

            // This one texture supplies the frame pieces, the interior fill texel and the button
            // icons.
            _hudTexture = _game.Content.Load<Texture2D>("hudset");
        }

        /// <summary>
        /// Handles gamepad input on the hud managed by this panel.
        /// </summary>
        /// <param name="time">The game time.</param>
        /// <returns>True if the input was handled, otherwise false.</returns>
        public abstract bool HandleInput(GameTime time);

        /// <summary>
        /// Renders the Hud Panel in the area specified.
        /// </summary>
        /// <param name="time">The current game time.</param>
        public virtual void Render(GameTime time)
        {
            // Layout of the frame block on the sheet: it is 448 px wide and 192 px tall from y
            // 384, with 79-px top caps, 50-px bottom caps, 64-px-wide corners and 32-px-wide
            // sides.
            int segmentHeight = 79;
            int bottomHeight = 50;
            int leftWidth = 64;
            int sideWidth = 32;
            int frameTop = 384;
            int frameHeight = 192;
            int frameRight = 384 + 64;

            // Widens the area to 128 px, the width of two corners, keeping the same centre: a
            // width of 100 moves X left by 14.
            if (PanelArea.Width < leftWidth * 2)
            {
                Rectangle area = PanelArea;
                area.X = area.X - (((leftWidth * 2) - PanelArea.Width) / 2);
                area.Width = leftWidth*2;
                PanelArea = area;
            }

            // Raises the height to 129 (top cap plus bottom cap), keeping the same centre: a
            // height of 100 moves Y up by 14 after integer division.
            if (PanelArea.Height < segmentHeight + bottomHeight)
            {
                Rectangle area = PanelArea;
                area.Y = area.Y - ((segmentHeight + bottomHeight) - area.Height)/2;
                area.Height = segmentHeight + bottomHeight;
                PanelArea = area;
            }

            // border is 32x16
            Rectangle panelArea = PanelArea;
            // Grows 28 px on each side and 16 px at top and bottom, so the default 492 by 620 area
            // becomes 548 by 652.
            panelArea.Inflate(32 - 4, 16);
            
            // The four corner pieces come from the sheet row starting at frameTop, y = 384.
            _game.Renderer.RenderTextureAlphaBlend(_hudTexture, new Vector2(panelArea.Left, panelArea.Top), new Rectangle(0, frameTop, leftWidth, segmentHeight), Vector2.Zero);
            _game.Renderer.RenderTextureAlphaBlend(_hudTexture, new Vector2(panelArea.Right - leftWidth, panelArea.Top), new Rectangle(frameRight - leftWidth, frameTop, leftWidth, segmentHeight), Vector2.Zero);
            _game.Renderer.RenderTextureAlphaBlend(_hudTexture, new Vector2(panelArea.Left, panelArea.Bottom - bottomHeight), new Rectangle(0, frameTop + frameHeight - bottomHeight, leftWidth, bottomHeight), Vector2.Zero);
            _game.Renderer.RenderTextureAlphaBlend(_hudTexture, new Vector2(panelArea.Right - leftWidth, panelArea.Bottom - bottomHeight), new Rectangle(frameRight - leftWidth, frameTop + frameHeight - bottomHeight, leftWidth, bottomHeight), Vector2.Zero);

            // Side strips cover the height between the caps in 40-px pieces, with the last piece
            // cut short: 652 - 129 = 523 gives 13 full strips and one of 3 px.
            int heightNeeded = panelArea.Height - (segmentHeight + bottomHeight);
            int stripHeight = 40;
            int currentHeight = 0;
            while (currentHeight < heightNeeded)
            {
                int actualHeight = (heightNeeded - currentHeight) < stripHeight ? heightNeeded - currentHeight : stripHeight;

                _game.Renderer.AlphaBlendSpriteBatch.Draw(_hudTexture, new Vector2(panelArea.Left, panelArea.Top + segmentHeight + currentHeight), new Rectangle(0, frameTop + segmentHeight, sideWidth, actualHeight));
                _game.Renderer.AlphaBlendSpriteBatch.Draw(_hudTexture, new Vector2(panelArea.Right - sideWidth, panelArea.Top + segmentHeight + currentHeight), new Rectangle(frameRight - sideWidth, frameTop + segmentHeight, sideWidth, actualHeight));

                currentHeight += stripHeight;
            }

            // Top and bottom edges fill the width between the corners in 80-px pieces: 548 - 128 =
            // 420 gives 5 full strips and one of 20 px.
            int widthNeeded = panelArea.Width - (leftWidth * 2);
            int stripWidth = 80;
            int currentWidth = 0;
            while (currentWidth < widthNeeded)
            {
                int actualWidth = (widthNeeded - currentWidth) < stripWidth ? widthNeeded - currentWidth : stripWidth;

                _game.Renderer.AlphaBlendSpriteBatch.Draw(_hudTexture, new Vector2(panelArea.Left + leftWidth + currentWidth, panelArea.Top), new Rectangle(leftWidth, frameTop, actualWidth, segmentHeight));
                _game.Renderer.AlphaBlendSpriteBatch.Draw(_hudTexture, new Vector2(panelArea.Left + leftWidth + currentWidth, panelArea.Bottom - bottomHeight), new Rectangle(leftWidth, frameTop + frameHeight - bottomHeight, actualWidth, bottomHeight));

                currentWidth += stripWidth;
            }

            // One texel from inside the frame body is stretched over the whole interior, between
            // the side strips and the caps, so the interior takes that texel's colour.
            _game.Renderer.AlphaBlendSpriteBatch.Draw(_hudTexture, new Rectangle(panelArea.Left + sideWidth, panelArea.Top + segmentHeight, panelArea.Width - sideWidth * 2, panelArea.Height - (segmentHeight + bottomHeight)), new Rectangle(leftWidth + 10, frameTop + segmentHeight + 10, 1, 1), Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);

            if (!string.IsNullOrEmpty(Title))
            {
                string text = Title;
                Vector2 size = BrimstoneGame.SingletonReference.Renderer.DefaultFont.MeasureString(text);
                // Placed from PanelArea, not the inflated rectangle, so the title sits 14 px below
                // the inner top, inside the top cap.
                Vector2 pos = new Vector2(InternalCentre.X - (size.X / 2), PanelArea.Top + 14);
                _game.Renderer.AlphaBlendSpriteBatch.DrawBorderedText(_game.Renderer.DefaultFont, text, pos, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f, Color.Black, 1);
            }

            if (!string.IsNullOrEmpty(MessageLT))
            {
                string text = MessageLT;
                Vector2 size = BrimstoneGame.SingletonReference.Renderer.DefaultFont.MeasureString(text);
                // The text is offset left of the panel centre by half its width. pos is the centre
                // of the 64-px icon, because the origin is (32, 32), and the text starts 29 px to
                // its right.
                Vector2 pos = new Vector2(InternalCentre.X - (size.X / 2), PanelArea.Bottom - 15) - new Vector2(0f, size.Y / 2);
                BrimstoneGame.SingletonReference.Renderer.RenderTextureAlphaBlend(_hudTexture, pos, new Rectangle(384, 0, 64, 64), Color.White, 0f, new Vector2(32, 32), BrimstoneConstants.PanelButtonScale, SpriteEffects.None, Vector2.Zero);
                _game.Renderer.AlphaBlendSpriteBatch.DrawBorderedText(_game.Renderer.DefaultFont, text, pos + new Vector2(29, 0), Color.White, 0f, new Vector2(0f, size.Y / 2), 1f, SpriteEffects.None, 0f, Color.Black, 1);
            }

            if (!string.IsNullOrEmpty(MessageRT))
            {
                string text = MessageRT;
                Vector2 size = BrimstoneGame.SingletonReference.Renderer.DefaultFont.MeasureString(text);
                // Same position formula as LT; only the icon source changes, from x 384 to x 448.
                Vector2 pos = new Vector2(InternalCentre.X - (size.X / 2), PanelArea.Bottom - 15) - new Vector2(0f, size.Y / 2);
                BrimstoneGame.SingletonReference.Renderer.RenderTextureAlphaBlend(_hudTexture, pos, new Rectangle(448, 0, 64, 64), Color.White, 0f, new Vector2(32, 32), BrimstoneConstants.PanelButtonScale, SpriteEffects.None, Vector2.Zero);
                _game.Renderer.AlphaBlendSpriteBatch.DrawBorderedText(_game.Renderer.DefaultFont, text, pos + new Vector2(29, 0), Color.White, 0f, new Vector2(0f, size.Y / 2), 1f, SpriteEffects.None, 0f, Color.Black, 1);
            }

            // Everything below is a button prompt for the focused panel, so an inactive panel
            // stops here.
            if (Parent.ActivePanel != this)
                return;

            // A quarter of MessageA's width (half its size, halved again), or zero when MessageA
            // is empty; it shifts both the A and X prompts left.
            Vector2 topMiddle = Vector2.Zero;
            if (!string.IsNullOrEmpty(MessageA))
                topMiddle += BrimstoneGame.SingletonReference.Renderer.DefaultFont.MeasureString(MessageA) / 2;
            topMiddle /= 2;

            if (!string.IsNullOrEmpty(MessageA))
            {
                string text = MessageA;
                Vector2 size = BrimstoneGame.SingletonReference.Renderer.DefaultFont.MeasureString(text);
                // Centred between InternalTopLeft and InternalCentre. For the default area that
                // midpoint is x 261, so an 80-px MessageA starts at 241, with its icon 24 px
                // further left.
                Vector2 pos = new Vector2((InternalTopLeft.X + InternalCentre.X) / 2 - topMiddle.X, PanelArea.Bottom - 15) - new Vector2(0f, size.Y / 2);
                BrimstoneGame.SingletonReference.Renderer.RenderTextureAlphaBlend(_hudTexture, pos - new Vector2(24, 0), new Rectangle(0, 0, 64, 64), Color.White, 0f, new Vector2(32, 32), BrimstoneConstants.PanelButtonScale, SpriteEffects.None, Vector2.Zero);
                _game.Renderer.AlphaBlendSpriteBatch.DrawBorderedText(_game.Renderer.DefaultFont, text, pos, Color.White, 0f, new Vector2(0f, size.Y / 2), 1f, SpriteEffects.None, 0f, Color.Black, 1);
            }

            if (MessageX != string.Empty && MessageX != null)
            {
                string text = MessageX;
                Vector2 size = BrimstoneGame.SingletonReference.Renderer.DefaultFont.MeasureString(text);
                // X sits 30 px left of A and 35 px higher (Bottom - 50 instead of Bottom - 15),
                // and it uses MessageA's width rather than its own.
                Vector2 pos = new Vector2((InternalTopLeft.X + InternalCentre.X) / 2 - topMiddle.X - 30, PanelArea.Bottom - 50) - new Vector2(0f, size.Y / 2);
                BrimstoneGame.SingletonReference.Renderer.RenderTextureAlphaBlend(_hudTexture, pos - new Vector2(24, 0), new Rectangle(128, 0, 64, 64), Color.White, 0f, new Vector2(32, 32), BrimstoneConstants.PanelButtonScale, SpriteEffects.None, Vector2.Zero);
                _game.Renderer.AlphaBlendSpriteBatch.DrawBorderedText(_game.Renderer.DefaultFont, text, pos, Color.White, 0f, new Vector2(0f, size.Y / 2), 1f, SpriteEffects.None, 0f, Color.Black, 1);
            }

            // The same quarter-width offset as topMiddle, taken from MessageB for the B and Y
            // prompts.
            Vector2 bottomMiddle = Vector2.Zero;
            if (!string.IsNullOrEmpty(MessageB))
                bottomMiddle += BrimstoneGame.SingletonReference.Renderer.DefaultFont.MeasureString(MessageB) / 2;
            bottomMiddle /= 2;

            if (MessageB != string.Empty && MessageB != null)
            {
                string text = MessageB;
                Vector2 size = BrimstoneGame.SingletonReference.Renderer.DefaultFont.MeasureString(text);
                // Right column: the centre plus half the distance from InternalTopLeft to the
                // centre, which is 374 + 113 = 487 for the default area, less the quarter width.
                Vector2 pos = new Vector2(InternalCentre.X + (InternalCentre.X - InternalTopLeft.X) / 2 - bottomMiddle.X, PanelArea.Bottom - 15) - new Vector2(0f, size.Y / 2);
                BrimstoneGame.SingletonReference.Renderer.RenderTextureAlphaBlend(_hudTexture, pos - new Vector2(24, 0), new Rectangle(64, 0, 64, 64), Color.White, 0f, new Vector2(32, 32), BrimstoneConstants.PanelButtonScale, SpriteEffects.None, Vector2.Zero);
                _game.Renderer.AlphaBlendSpriteBatch.DrawBorderedText(_game.Renderer.DefaultFont, text, pos, Color.White, 0f, new Vector2(0f, size.Y / 2), 1f, SpriteEffects.None, 0f, Color.Black, 1);
            }

            if (MessageY != string.Empty && MessageY != null)
            {
                string text = MessageY;
                Vector2 size = BrimstoneGame.SingletonReference.Renderer.DefaultFont.MeasureString(text);
                // Y mirrors X: 30 px left of B and on the upper row.
                Vector2 pos = new Vector2(InternalCentre.X + (InternalCentre.X - InternalTopLeft.X) / 2 - bottomMiddle.X - 30, PanelArea.Bottom - 50) - new Vector2(0f, size.Y / 2);
                BrimstoneGame.SingletonReference.Renderer.RenderTextureAlphaBlend(_hudTexture, pos - new Vector2(24, 0), new Rectangle(192, 0, 64, 64), Color.White, 0f, new Vector2(32, 32), BrimstoneConstants.PanelButtonScale, SpriteEffects.None, Vector2.Zero);
                _game.Renderer.AlphaBlendSpriteBatch.DrawBorderedText(_game.Renderer.DefaultFont, text, pos, Color.White, 0f, new Vector2(0f, size.Y / 2), 1f, SpriteEffects.None, 0f, Color.Black, 1);
            }
        }

        /// <summary>
        /// Draws the strings end to end on one line, each with a 1-px black border, moving right by
        /// each string's measured width.
        /// </summary>
        protected void DrawStrings(Vector2 position, Color color, params string[] strings)
        {
            Vector2 pos = position;

            foreach(string line in strings)
            {
                _game.Renderer.AlphaBlendSpriteBatch.DrawBorderedText(_game.Renderer.DefaultFont, line, pos, color, Color.Black, 1);
                pos.X += _game.Renderer.DefaultFont.MeasureString(line).X;
            }
        }

        /// <summary>
        /// Right-aligns the title so it ends at position, and starts the content there, so every
        /// label and its value meet on one shared x.
        /// </summary>
        protected void RenderAlignedString(Color titleColor, Color contentColor, Vector2 position, string title, params string[] content)
        {
            _game.Renderer.RenderText(title, position - new Vector2(_game.Renderer.DefaultFont.MeasureString(title).X, 0f), titleColor, Vector2.Zero);
            DrawStrings(position, contentColor, content);
        }

        /// <summary>
        /// Cursor shared by the two inline methods. It keeps its value between calls and frames, so
        /// each run of inline strings must start with SetRenderInlineStartPosition.
        /// </summary>
        private Vector2 _stringPosition = Vector2.Zero;

        protected void SetRenderInlineStartPosition(Vector2 position)
        {
            _stringPosition = position;
        }

        /// <summary>
        /// Unlike DrawStrings, this draws without a border; the cursor moves right by the measured
        /// width so the next call continues on the same line.
        /// </summary>
        protected void RenderInlineString(string value, Color color)
        {
            _game.Renderer.RenderText(value, _stringPosition, color, Vector2.Zero);
            _stringPosition.X += _game.Renderer.DefaultFont.MeasureString(value).X;
        }

        private BrimstoneGame _game;
        private Texture2D _hudTexture;
    }
}
