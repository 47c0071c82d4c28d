/*
 * A panel that shows a character slot's sprite, name, level and gold, each as centred lines, and
 * takes no input. The static _currentFrame carries the sprite's frame from one panel to the next:
 * each render saves the frame and each new panel restores it, so the animation continues where it
 * left off.
 */
using Brimstone;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Simian.Core;
using Microsoft.Xna.Framework.Graphics;
using Simian;
using Microsoft.Xna.Framework.Media;
using Brimstone.GameStates;

namespace Brimstone.Hud
{
    public class MenuHudCharacterDetails : HudPanelBase
    {
        private BrimstoneGame _game;
        private MenuHudCharacterSelection.CharacterSlot _slot;
        static int _currentFrame;

        public MenuHudCharacterDetails(IHud parent, MenuHudCharacterSelection.CharacterSlot slot) : base(parent,
            new Rectangle(540, 100, BrimstoneGame.SingletonReference.Renderer.TitleSafeArea.Right - 550, 500))
        {
            _game = BrimstoneGame.SingletonReference;
            _slot = slot;
          
            Title = "Character Details";
            _slot.Sprite.CurrentFrame = _currentFrame;
        }

        public override bool HandleInput(GameTime time)
        {
            return false;
        }

        
        public override void Render(GameTime time)
        {
            BrimstoneGame.SingletonReference.VideoSetting = BackgroundVideoSetting.Menu;
            base.Render(time);

            Vector2 centre = InternalCentre;
            centre.Y = centre.Y * 0.85f;

            // The sprite is advanced here, inside Render, so it animates only while the panel is
            // drawn.
            _slot.Sprite.Update(time);
            _slot.Sprite.Render(time, new Vector2(centre.X, centre.Y - 80f), new Vector2(48, 48), 0f, Vector2.One, Color.White);
            _currentFrame = _slot.Sprite.CurrentFrame;

            int lines = 0;
            RenderText("Name", centre, lines++, BrimstoneConstants.PanelBodyTitleTextColor); 
            RenderText(_slot.Name, centre, lines++, Color.White); lines++;

            RenderText("Level", centre, lines++, BrimstoneConstants.PanelBodyTitleTextColor);
            RenderText(_slot.Level.ToString(), centre, lines++, Color.White); lines++;

            RenderText("Gold", centre, lines++, BrimstoneConstants.PanelBodyTitleTextColor);
            RenderText(_slot.Gold.ToString(), centre, lines++, Color.White); lines++;
            
        }

        void RenderText(string text, Vector2 position, int lineNumber, Color color)
        {
            // Centres the text on position, then moves it down 30 pixels per line.
            _game.Renderer.RenderText(text,
                position - (_game.Renderer.DefaultFont.MeasureString(text) / 2) + new Vector2(0, lineNumber * 30),
                color, Vector2.Zero);
        }
    }
}
