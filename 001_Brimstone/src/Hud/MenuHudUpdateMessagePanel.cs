using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Simian.Core;

namespace Brimstone.Hud
{
    /// <summary>
    /// Shown after an old character's appearance is confirmed. The character is saved in the
    /// current save version when the panel opens, and A goes on to the game type selection, where
    /// a normal load continues.
    /// </summary>
    public class MenuHudUpdateMessagePanel : HudPanelBase
    {
        private BrimstoneGame _game;
        private string[] _lines;

        public MenuHudUpdateMessagePanel(IHud parent)
            : base(parent, new Rectangle((int)BrimstoneGame.SingletonReference.Renderer.CentreScreen.X - 200, 270, 400, 170))
        {
            _game = BrimstoneGame.SingletonReference;
            this.Title = "Character Update";
            this.MessageA = "Continue";

            _lines = string.Format("{0} has been updated\nand saved.", _game.ActivePlayerEntity.Name).Split('\n');
            _game.SaveCharacterData(false);
        }

        public override bool HandleInput(GameTime time)
        {
            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.A))
            {
                Parent.ShowPanel(new MenuHudGameTypeSelection(Parent));
                return true;
            }

            return false;
        }

        public override void Render(GameTime time)
        {
            _game.VideoSetting = BackgroundVideoSetting.Menu;
            base.Render(time);

            Vector2 position = InternalTopLeft;
            foreach (string line in _lines)
            {
                position.X = InternalCentre.X - _game.Renderer.DefaultFont.MeasureString(line).X / 2;
                _game.Renderer.RenderText(line, position, Color.White, Vector2.Zero);
                position.Y += 25;
            }
        }
    }
}
