/*
 * Shows the save warning text and a looping animated icon on a black screen, then moves on to a
 * chain of logo splash states that ends in the start state. _alphaValue acts as a timer shared by
 * Update and Render: Update raises it by 800 per second from -2000, and Render turns it into a
 * fade overlay clamped to 0–255. Background video is switched off on construction.
 */
namespace Brimstone.GameStates
{
   using System;
   using System.Linq;
   using Microsoft.Xna.Framework;
   using Microsoft.Xna.Framework.Graphics;
   using Microsoft.Xna.Framework.Input;
   using Simian;
   using Simian.Core;

   public class SaveWarning : BaseGameState
   {
      private BrimstoneGame _game;
      private AnimatedSprite _sprite;
      /// <summary>
      /// Starting at -2000 and rising by 800 per second, the overlay stays invisible for 2.5 s,
      /// reaches 255 after about 2.8 s and hands off at 512, about 3.1 s in.
      /// </summary>
      private float _alphaValue = -2000f;
      private float _alphaIncrement = 800f;

      public SaveWarning()
      {
         _game = BrimstoneGame.SingletonReference;
         BrimstoneGame.SingletonReference.VideoSetting = BackgroundVideoSetting.None;
         _sprite = new AnimatedSprite(_game.Content.Load<Texture2D>("hudset"), new Point(64, 64));
         _sprite.SetAnimationArea(0, new Rectangle(0, 1, 32, 1));
         _sprite.SetAnimation(0, 20, AnimationType.LoopOneWay);
      }

      public override void Update(GameTime time)
      {
         _alphaValue += _alphaIncrement * (float)time.ElapsedGameTime.TotalSeconds;
         // Once the value reaches 512, SetState hands over to the nested splash chain; each
         // LogoSplash is built with the state to show after it, and Start is the innermost.
         if (_alphaValue >= 512f)
         {
            this.Owner.SetState(new LogoSplash("punchbaglogo", new LogoSplash("associationLogo", new LogoSplash("junLogo", new Start(true)))));
         }
      }

      public override void Render(GameTime time)
      {
         _game.Renderer.Clear(Color.Black);
         _game.Renderer.DefaultRenderOffset = Vector2.Zero;
         _game.Renderer.BeginRender();

         var warningLines = BrimstoneStrings.MessageSaveWarning.Split('\n');
         for (int i = 0; i < warningLines.Count(); i++)
         {
            // Each line is centred horizontally by subtracting half of its measured width from the
            // screen centre.
            _game.Renderer.RenderText(warningLines[i], _game.Renderer.CentreScreen - new Vector2(_game.Renderer.DefaultFont.MeasureString(warningLines[i]).X/2, (90 - (warningLines.Count() - i) * 25)), Color.White, Vector2.Zero);
         }

         _sprite.Update(time);
         _sprite.Render(time, _game.Renderer.CentreScreen + new Vector2(0, 36), new Vector2(32, 32), 0f, Vector2.One, Color.White, Vector2.Zero);

         // Fading
         int fade = (int)Math.Max(0f, Math.Min(255f, _alphaValue));
         // The overlay covers a fixed 1280x720 area and uses fade for every channel, so it grows
         // from invisible to opaque as the timer climbs.
         _game.Renderer.RenderRectangle(new Rectangle(0, 0, 1280, 720), 0, new Color(fade, fade, fade, fade), Color.Black);

         _game.Renderer.FinishRender();
      }
   }
}
