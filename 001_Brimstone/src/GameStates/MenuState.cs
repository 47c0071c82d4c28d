/*
 * Runs the main menu game state. Construction starts the menu music, loads the font and splash
 * texture, builds a menu HUD showing the title panel and sets the presence mode of each signed-in
 * gamer. Each frame, Update passes time to the HUD, and Render draws the HUD between a renderer
 * begin/finish pair with the render offset reset to zero.
 */
namespace Brimstone.GameStates
{
   using Brimstone.Hud;
   using Microsoft.Xna.Framework;
   using Microsoft.Xna.Framework.Graphics;
   using Microsoft.Xna.Framework.GamerServices;

   public class MenuState : BaseGameState
   {
      private BrimstoneGame _game;
      private Texture2D _splash;
      private SpriteFont _font;
      private IHud _hud;

      public MenuState()
      {
         _game = BrimstoneGame.SingletonReference;
         _game.Audio.PlayMusic("musicmainmenu");

         _font = _game.Content.Load<SpriteFont>("mainmenufont");
         _hud = new MenuHud();
         _hud.ShowPanel(new MenuHudTitleMenu(_hud));

         // The same presence mode value goes to each signed-in gamer; with nobody signed in, the
         // loop does nothing.
         var presenceMode = (GamerPresenceMode)46;
         foreach (var gamer in Gamer.SignedInGamers)
         {
            gamer.Presence.PresenceMode = presenceMode;
         }

         _splash = _game.Content.Load<Texture2D>("menusplash");
      }

      public override void Update(GameTime time)
      {
         _hud.Update(time);
      }

      public override void Render(GameTime time)
      {
         base.Render(time);
         // The offset is reset before BeginRender so the HUD is drawn at plain screen coordinates,
         // whatever offset was set before.
         _game.Renderer.DefaultRenderOffset = Vector2.Zero;
         _game.Renderer.BeginRender();
         
         _hud.Render(time);
         
         _game.Renderer.FinishRender();
      }
   }
}
