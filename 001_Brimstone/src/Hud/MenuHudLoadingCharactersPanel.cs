using EasyStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Simian.Core;

namespace Brimstone.Hud
{
    /// <summary>
    /// Shown while saved characters are looked up, so the character list is not drawn while it is
    /// still loading.
    /// </summary>
    public class MenuHudLoadingCharactersPanel:HudPanelBase
    {
        BrimstoneGame _game;
        AnimatedSprite _sprite;

        public MenuHudLoadingCharactersPanel(IHud parent)
        :base(parent,new Rectangle((int)BrimstoneGame.SingletonReference.Renderer.CentreScreen.X-(400/2),(int)BrimstoneGame.SingletonReference.Renderer.CentreScreen.Y-90,400,200))
        {
            _game=BrimstoneGame.SingletonReference;
            _sprite=new AnimatedSprite(_game.Content.Load<Texture2D>("hudset"),new Point(64,64));
            // One row of 32 frames, each 64x64, taken from the hud texture for the spinner.
            _sprite.SetAnimationArea(0,new Rectangle(0,1,32,1));
            _sprite.SetAnimation(0,20,AnimationType.LoopOneWay);

            //Panel is too small to bother with a title
            Title="";
        }

        public override bool HandleInput(GameTime time)
        {
            //No special Input
            return false;
        }

        public override void Render(GameTime time)
        {
            // Set on each render so the menu background video stays selected while this panel is
            // up.
            BrimstoneGame.SingletonReference.VideoSetting=BackgroundVideoSetting.Menu;

            base.Render(time);

            //We're loading the first character list so this won't delay for very long - not much point in skipping it.
            //We are, however, in danger of loading the characters whilst that panel attempts to render so we'll just
            //display a loading screen for a second or two - it's the initial screen so that's not entirely unexpected-ish either

            Vector2 size=_game.Renderer.DefaultFont.MeasureString("Checking For Saved Characters");
            // Centres the text horizontally and lifts it above the centre by its height plus 6
            // pixels, leaving room for the spinner below.
            _game.Renderer.RenderText("Checking For Saved Characters",InternalCentre-new Vector2(size.X/2,size.Y+6),Color.White,Vector2.Zero);

            // The sprite only advances while the panel is being drawn.
            _sprite.Update(time);
            _sprite.Render(time,InternalCentre+new Vector2(0,42),new Vector2(32,32),0,Vector2.One,Color.White,Vector2.Zero);
        }
    }
}
