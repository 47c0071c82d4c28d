/*
 * Presents an in-game options panel with two menu rows, music volume and sound volume, each
 * stepped by selecting it. Selecting a row raises that volume by 0.1 and resets it to 0 once it
 * has reached 1; the sound row also plays a sample cue. Render draws a highlight bar behind the
 * selected row and each label with its volume as a whole number from 0 to 10. Pressing B replaces
 * this panel with a new start panel.
 */
namespace Brimstone.Hud
{
   using System.Collections.Generic;
   using Microsoft.Xna.Framework;
   using Microsoft.Xna.Framework.Graphics;
   using Microsoft.Xna.Framework.Input;
   using Simian;
   using Simian.Core;

   public class GameplayHudOptionsPanel : HudPanelBase
   {
      private BrimstoneGame _game;
      private BasicMenu<string> _menu;
      private Texture2D _hudTexture;

      public GameplayHudOptionsPanel(IHud parent) : base(parent, new Rectangle(515, 270, 250, 185))
      {
         _game = BrimstoneGame.SingletonReference;

         _menu = new BasicMenu<string>(new List<string> { "Music Volume: ", "Sound Volume: "});
         _menu.ActivePlayerIndex = _game.ActivePlayer;
         _menu.ActivePlayerIndexInputOnly = true;
         _menu.ItemSelected += new BasicMenu<string>.ItemSelectionHandler(_menu_ItemSelected);

         this.Title = "Options";
         _hudTexture = _game.Content.Load<Texture2D>("hudset");
      }

      private void _menu_ItemSelected(PlayerIndex player, int itemSelected)
      {
         // The index matches the order of the two items built in the constructor.
         switch (itemSelected)
         {
            case 0:
               // Repeated selection cycles 0, 0.1, … until the value reaches 1, and the next
               // selection sets it back to 0.
               if (_game.Audio.MusicVolume >= 1f)
               {
                  _game.Audio.MusicVolume = 0f;
               }
               else
               {
                  _game.Audio.MusicVolume += 0.1f;
               }
               break;
            case 1:
               if (_game.Audio.SfxVolume >= 1f)
               {
                  _game.Audio.SfxVolume = 0f;
               }
               else
               {
                  _game.Audio.SfxVolume += 0.1f;
               }

               // The cue plays after the change, at the new sound volume.
               BrimstoneGame.SingletonReference.Audio.PlayCue("equipitem");
               break;
         }
      }

      public override bool HandleInput(GameTime time)
      {
         // The menu handles its input before the B check, so both can take effect in the same
         // frame.
         this._menu.HandleInput(time);
         if (_game.ActivePlayer.Pressed(Buttons.B))
         {
            // A new start panel is created each time rather than returning to a stored one.
            Parent.ShowPanel(new GameplayHudStartPanel(Parent));
            return true;
         }

         return false;
      }

      public override void Render(GameTime time)
      {
         MessageB = "Back";

         base.Render(time);

         // Values start 65 px right of the centre, with rows 32 px apart; the highlight sits at
         // the first row plus 32 per selected index, minus 4. The shown number truncates volume *
         // 10, so 0.7 shows 7.
         Vector2 renderPosition = new Vector2(InternalCentre.X + 65, InternalTopLeft.Y);
         Vector2 renderOffset = new Vector2(0, 32);

         // Render the highlight.
         BrimstoneGame.SingletonReference.Renderer.AlphaBlendSpriteBatch.Draw(this._hudTexture,
            new Rectangle(PanelArea.X + 3, (int)(renderPosition.Y + renderOffset.Y * _menu.SelectedItemIndex) - 4, PanelArea.Width - 7, 30),
            new Rectangle(Parent.ActivePanel == this ? 1255 : 679, 144, 490, 32), BrimstoneConstants.PanelHighlightColor);

         // Music volume.
         RenderAlignedString(BrimstoneConstants.PanelBodyTitleTextColor, BrimstoneConstants.PanelBodyMainTextColor, renderPosition, _menu.Items[0], (((int)(BrimstoneGame.SingletonReference.Audio.MusicVolume * 10)).ToString()));
         renderPosition += renderOffset;

         // Sound volume
         RenderAlignedString(BrimstoneConstants.PanelBodyTitleTextColor, BrimstoneConstants.PanelBodyMainTextColor, renderPosition, _menu.Items[1], (((int)(BrimstoneGame.SingletonReference.Audio.SfxVolume * 10)).ToString()));
         renderPosition += renderOffset;
      }
   }
}
