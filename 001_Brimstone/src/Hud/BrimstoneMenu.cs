/*
 * Menu whose Render draws each item's ToString on its own row, 32 pixels apart. Rows start 20
 * pixels in from the left, or are centred using the width the default font measures. A highlight
 * bar cut from the hudset texture, loaded in the constructor, sits behind the selected row.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Simian.Core;

namespace Brimstone.Hud
{
    public class BrimstoneMenu<T> : BasicMenu<T>
    {
        private Texture2D _hudset = null;

        public BrimstoneMenu(List<T> items)
            : base(items)
        {
            //Load texture
            _hudset = BrimstoneGame.SingletonReference.Content.Load<Texture2D>("hudset");
        }

        public void Render(GameTime time, Rectangle renderArea, Alignment alignment, bool active)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                // Row i sits at renderArea.Y + 32 * i, so row 2 starts 64 pixels down and its
                // 30-pixel highlight starts 4 pixels higher, at 60.
                Vector2 position = new Vector2(renderArea.X + 20, renderArea.Y + 32 * i);

                if (alignment == Alignment.Center)
                {
                    position.X = renderArea.X + renderArea.Width / 2 - BrimstoneGame.SingletonReference.Renderer.DefaultFont.MeasureString(Items[i].ToString()).X / 2f;
                }

                if (SelectedItemIndex == i)
                {
                    // The active flag picks which hudset strip the highlight is cut from.
                    BrimstoneGame.SingletonReference.Renderer.AlphaBlendSpriteBatch.Draw(_hudset, new Rectangle(renderArea.X, (int)position.Y - 4, renderArea.Width, 30), new Rectangle(active ? 1255 : 679, 144, 490, 32), BrimstoneConstants.PanelHighlightColor);
                }

                BrimstoneGame.SingletonReference.Renderer.RenderText(Items[i].ToString(), position, Color.White, Vector2.Zero);
            }
        }
    }
}
