/*
 * Lets the active player pick a new character appearance from a menu panel and apply it.
 * _characterImage selects one of four sprite animation areas. The Appearance item cycles it and
 * restarts the preview, and Confirm passes it to the active player entity's SetAppearance and
 * opens an update message panel. Render previews the chosen sprite and draws the two menu items
 * centred and 140 pixels apart, with a highlight behind the selected one. Input is ignored while
 * the system guide is visible.
 */
namespace Brimstone.Hud
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using Microsoft.Xna.Framework;
   using Microsoft.Xna.Framework.Graphics;
   using Microsoft.Xna.Framework.GamerServices;
   using Simian;
   using Simian.Core;

   public class MenuHudUpdateCharacterPanel : HudPanelBase
   {
      /// <summary>
      /// Number of selectable appearances; it also bounds the animation areas set up in the
      /// constructor.
      /// </summary>
      private const int _maxCharacterImage = 4;
      private BrimstoneGame _game;
      private MenuHudCharacterSelection.CharacterSlot _slot;
      private byte _characterImage;
      private string _characterName;
      private BrimstoneMenu<string> _menu;
      private Texture2D _hudset;

      /// <summary>
      /// A 400x300 panel centred horizontally on the screen, with its top at 220.
      /// </summary>
      public MenuHudUpdateCharacterPanel(IHud parent) : base(parent, new Rectangle((int)BrimstoneGame.SingletonReference.Renderer.CentreScreen.X - 200, 220, 400, 300))
      {
         _game = BrimstoneGame.SingletonReference;
         _slot = new MenuHudCharacterSelection.CharacterSlot();
         this.Title = "Character Update";
         _slot.Sprite = new AnimatedSprite(_game.Content.Load<Texture2D>("spriteset"));
         for (int i = 0; i < _maxCharacterImage; i++)
         {
            // Appearance i uses a ten-frame strip starting at column i * 10 of the first row, e.g.
            // appearance 2 starts at column 20.
            _slot.Sprite.SetAnimationArea(i, new Rectangle(i * 10, 0, 10, 1));
         }
         _slot.Sprite.SetAnimation(0, 16, AnimationType.LoopOneWay);

         _menu = new BrimstoneMenu<string>(new List<string> { "Appearance", "Confirm" });
         _menu.ItemSelected += new BasicMenu<string>.ItemSelectionHandler(_menu_ItemSelected);
         _menu.ActivePlayerIndex = _game.ActivePlayer;
         _menu.ActivePlayerIndexInputOnly = true;
         _menu.Direction = MenuUseDirection.Both;

         // Random.Next(count) gives an index from 0 to count - 1 into the default names.
         _characterName = BrimstoneStrings.DefaultNames[BrimstoneGame.SingletonReference.Random.Next(BrimstoneStrings.DefaultNames.Count)];
         _hudset = _game.Content.Load<Texture2D>("hudset");
      }

      private void _menu_ItemSelected(PlayerIndex player, int itemSelected)
      {
         switch (itemSelected)
         {
            case 0: // Appearance
               // Increment, then wrap: 3 becomes 4, which is reset to 0, so the choice cycles
               // 0-1-2-3.
               if (++_characterImage >= _maxCharacterImage)
               {
                  _characterImage = 0;
               }
               // The preview restarts on the chosen area at the same speed used in the
               // constructor.
               _slot.Sprite.SetAnimation(_characterImage, 16, AnimationType.LoopOneWay);
               break;
            case 1: // Confirm
               // Only Confirm applies the appearance; cycling changes the preview alone.
               BrimstoneGame.SingletonReference.ActivePlayerEntity.SetAppearance(_characterImage);
               this.Parent.ShowPanel(new MenuHudUpdateMessagePanel(Parent));
               break;
         }
      }

      public override bool HandleInput(GameTime time)
      {
         // While the guide overlay is visible, the menu receives no input.
         if (Guide.IsVisible)
         {
            return false;
         }
         _menu.HandleInput(time);
         // Returns false in every case, including after the menu has handled input.
         return false;
      }

      public override void Render(GameTime time)
      {
         // Background video is set to the menu setting on every frame that this panel draws.
         BrimstoneGame.SingletonReference.VideoSetting = BackgroundVideoSetting.Menu;
         // The A hint reads Select on the last item (Confirm) and Change on the others.
         this.MessageA = _menu.SelectedItemIndex == _menu.Items.Count-1 ? "Select" : "Change";
         base.Render(time);
         var centre = this.InternalCentre;

         // The preview sprite advances only inside Render, so it animates only while the panel is
         // drawn.
         _slot.Sprite.Update(time);
         _slot.Sprite.Render(time, new Vector2(centre.X, this.InternalTopLeft.Y + 95), new Vector2(48f, 48f), 0, Vector2.One, Color.White);
         var renderPosition = InternalTopLeft;
         var selectionHighlightArea = new Rectangle(this.PanelArea.X + 3, (int)renderPosition.Y, PanelArea.Width - 7, PanelArea.Height);
         for (int i = 0; i < _menu.Items.Count; i++)
         {
            // Items sit 140 px apart, starting 17 px below the panel's inner top; the X set here
            // is replaced on the next line by a centred one.
            Vector2 position = new Vector2(selectionHighlightArea.X + 20, selectionHighlightArea.Y + 17 + 140 * i);
            // Centred X is the panel's X plus half its width, minus half the measured text width.
            position.X = selectionHighlightArea.X + selectionHighlightArea.Width / 2 - BrimstoneGame.SingletonReference.Renderer.DefaultFont.MeasureString(_menu.Items[i].ToString()).X / 2f;
            if (_menu.SelectedItemIndex == i)
            {
               // The highlight's source region on the texture depends on whether this panel is
               // active.
               BrimstoneGame.SingletonReference.Renderer.AlphaBlendSpriteBatch.Draw(this._hudset, new Rectangle(selectionHighlightArea.X, (int)position.Y - 4, selectionHighlightArea.Width, 30), new Rectangle(this.IsActive ? 1255 : 679, 144, 490, 32), BrimstoneConstants.PanelHighlightColor);
            }
            BrimstoneGame.SingletonReference.Renderer.RenderText(_menu.Items[i].ToString(), position, Color.White, Vector2.Zero);
         }
      }

      private void RenderText(string text, Vector2 position, int lineNumber, Color color)
      {
         // Draws the text centred on position, moved down 30 px per lineNumber.
         _game.Renderer.RenderText(text, position - _game.Renderer.DefaultFont.MeasureString(text) / 2f + new Vector2(0, 30 * lineNumber), color, Vector2.Zero);
      }
   }
}
