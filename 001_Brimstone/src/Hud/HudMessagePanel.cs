using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Simian.Core;

namespace Brimstone.Hud
{
    /// <summary>
    /// Message box centred on the screen, its text wrapped to the panel width and each line centred.
    /// The buttons offered follow the MessageType: A answers Ok, Yes or Continue, B answers No or
    /// Cancel, and an UnlockContinue message also offers Y to unlock the full game.
    /// </summary>
    public class HudMessagePanel : HudPanelBase
    {
        #region Private Fields
        private BrimstoneGame _game;
        private MessageType _type;
        private Action _okAction;
        private Action _cancelAction;
        private List<string> _details = new List<string>();
        private readonly int _panelWidth = 640;
        #endregion Private Fields

        #region Public Constructors
        public HudMessagePanel(IHud parent, string message, MessageType type, Action okAction, Action cancelAction)
            : base(parent, Rectangle.Empty)
        {
            _game = BrimstoneGame.SingletonReference;
            _type = type;
            _okAction = okAction;
            _cancelAction = cancelAction;

            switch (type)
            {
                case MessageType.UnlockContinue:
                    MessageA = "Continue";
                    MessageY = "Unlock";
                    break;
                case MessageType.Ok:
                    MessageA = "Ok";
                    break;
                case MessageType.Cancel:
                    MessageB = "Cancel";
                    break;
                case MessageType.YesNo:
                    MessageA = "Yes";
                    MessageB = "No";
                    break;
            }

            // Every piece after a newline inside a word starts a new line, as in the help topic
            // panel.
            foreach (string word in message.Split(' '))
            {
                string[] pieces = word.Split('\n');
                for (int i = 0; i < pieces.Count(); i++)
                {
                    ProcessWord(pieces[i], i != 0);
                }
            }
            // Flushes the last line in progress.
            ProcessWord(" ", true);

            // 115 pixels of frame plus 25 per line, and 35 more for the Y prompt's row above the
            // bottom one, centred on the screen.
            int panelHeight = 115 + (_details.Count * 25) + (string.IsNullOrEmpty(MessageY) ? 0 : 35);
            Vector2 centre = _game.Renderer.CentreScreen;
            PanelArea = new Rectangle((int)centre.X - _panelWidth / 2, (int)centre.Y - panelHeight / 2, _panelWidth, panelHeight);
        }
        #endregion Public Constructors

        #region Private Methods
        float paragraphWidth;
        string workingString;

        /// <summary>
        /// Appends a word to the current line, first pushing the line to _details when forced or
        /// when it would exceed the panel width less a 60 pixel margin.
        /// </summary>
        void ProcessWord(string word, bool forceNewLine)
        {
            float wordWidth = _game.Renderer.DefaultFont.MeasureString(word).X;

            if (forceNewLine || paragraphWidth + wordWidth > _panelWidth - 60)
            {
                _details.Add(workingString);
                workingString = string.Empty;
                paragraphWidth = 0;
            }

            paragraphWidth += wordWidth + 1;
            workingString = workingString + word + " ";
        }
        #endregion Private Methods

        #region Public Methods
        /// <summary>
        /// The message is hidden through the HUD before the answer's action runs, so the action
        /// may show a new message or panel.
        /// </summary>
        public override bool HandleInput(GameTime time)
        {
            if (_type != MessageType.Cancel && GamePadHelper.Pressed(_game.ActivePlayer, Buttons.A))
            {
                Parent.HideMessage();
                _okAction();
                return true;
            }

            if ((_type == MessageType.Cancel || _type == MessageType.YesNo) && GamePadHelper.Pressed(_game.ActivePlayer, Buttons.B))
            {
                Parent.HideMessage();
                _cancelAction();
                return true;
            }

            if (_type == MessageType.UnlockContinue && !Guide.IsVisible && Guide.IsTrialMode && GamePadHelper.Pressed(_game.ActivePlayer, Buttons.Y))
            {
                if (_game.ActivePlayer.GetHasPurchasePrivileges())
                {
                    Guide.ShowMarketplace(_game.ActivePlayer);
                }
                else
                {
                    Parent.ShowMessage("You are either not signed into Xbox LIVE or do not\nhave the privileges required to purchase content.", null, null, MessageType.Ok);
                }
                return true;
            }

            return false;
        }

        public override void Render(GameTime time)
        {
            base.Render(time);

            Vector2 position = InternalTopLeft;
            foreach (string line in _details)
            {
                position.X = InternalCentre.X - _game.Renderer.DefaultFont.MeasureString(line.TrimEnd()).X / 2;
                _game.Renderer.RenderText(line, position, Color.White, Vector2.Zero);
                position.Y += 25;
            }
        }
        #endregion Public Methods
    }
}
