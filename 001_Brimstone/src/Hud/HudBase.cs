/*
 * A base HUD that tracks one active panel plus an optional message panel placed over it.
 * ShowMessage remembers the current panel and makes a new message panel active. That panel's OK
 * and Cancel go through private handlers, which clear the message before calling the caller's
 * actions. HideMessage restores the remembered panel. Update passes input only to the active
 * panel. While the message is active, Render draws the remembered panel beneath it. Subclasses
 * decide how ShowPanel brings in a panel and whether it uses a transition.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Simian.Core;

namespace Brimstone.Hud
{
    public abstract class HudBase : IHud
    {
        #region Private Fields
        private Texture2D _hudTexture;
        private IAnimatedSprite _saveIcon;
        
        private BrimstoneGame _game;

        private IHudPanel _messagePanel;
        private Action _messageOkAction;
        private Action _messageCancelAction;

        private IHudPanel _lastActivePanel;
        #endregion Private Fields

        #region Public Constructors
        public HudBase()
        {
            _game = BrimstoneGame.SingletonReference;
            _hudTexture = _game.Content.Load<Texture2D>("hudset");

            // The save icon uses 64 by 64 cells: the area is 32 frames along row 1 of hudset,
            // looped one way.
            _saveIcon = new AnimatedSprite(_hudTexture, new Point(64, 64));
            _saveIcon.SetAnimationArea(0, new Rectangle(0, 1, 32, 1));
            _saveIcon.SetAnimation(0, 20, AnimationType.LoopOneWay);
        }
        #endregion Public Constructors
        
        #region Public Properties
        /// <summary>
        /// Either an active panel or a message that has not been dismissed counts as visible.
        /// </summary>
        public bool PanelsAreVisible { get { return this.ActivePanel != null || this._messagePanel != null; } }
        public bool MessageIsVisible { get { return this._messagePanel != null; } }
        public IHudPanel ActivePanel { get; protected set; }
        #endregion Public Properties

        #region Public Methods
        public virtual void Update(GameTime time)
        {
            if (!PanelsAreVisible)
            {
                return;
            }

            if (ActivePanel != null)
            {
                ActivePanel.HandleInput(time);
            }
        }

        public virtual void PrepareRender(GameTime time)
        {

        }

        public virtual void Render(GameTime time)
        {
            // While the message is active, the panel it covers is drawn first so the message
            // appears on top.
            if (this._lastActivePanel != null && this.ActivePanel == this._messagePanel)
            {
                _lastActivePanel.Render(time);
            }
            if (ActivePanel != null)
            {
                ActivePanel.Render(time);
            }
        }

        public void ShowPanel(IHudPanel panel)
        {
            ShowPanel(panel, false);
        }

        public void ShowMessage(string message, Action okAction, Action cancelAction, MessageType type)
        {
            // Only one message exists at a time. Dismissing the old one restores its covered
            // panel, and that panel then becomes the one remembered below.
            if (this._messagePanel != null)
            {
                this.HideMessage();
            }

            this._lastActivePanel = ActivePanel;
            this._messageCancelAction = cancelAction;
            this._messageOkAction = okAction;
            this._messagePanel = new HudMessagePanel(this, message, type, new Action(MessageOkAction), new Action(MessageCancelAction));
            BrimstoneGame.SingletonReference.Audio.PlayCue("panelchange");
            ActivePanel = this._messagePanel;
        }
        public void HideMessage()
	    {
            // This restores whatever was active before the message, which is null after
            // HideAllPanels.
            ActivePanel = this._lastActivePanel;
            this._messagePanel = null;
        }
        
        public void HideAllPanels()
        {
            // Forgetting the covered panel stops Render from drawing it under a later message.
            _lastActivePanel = null;
            ActivePanel = null;
            BrimstoneGame.SingletonReference.Audio.PlayCue("panelclose");
        }
        #endregion Public Methods
        
        #region Public Abstract Methods
        public abstract void ShowPanel(IHudPanel panel, bool skipTransition);
        #endregion Public Abstract Methods

        #region Private Methods
        private void MessageOkAction()
        {
            // The message reference is cleared before the caller's action runs, so
            // MessageIsVisible is already false inside it. ActivePanel is not changed here.
            this._messagePanel = null;
            if (this._messageOkAction != null)
            {
                this._messageOkAction();
            }
        }

        private void MessageCancelAction()
        {
            // Mirrors MessageOkAction, calling the cancel action instead, and a null action is
            // simply skipped.
            this._messagePanel = null;
            if (this._messageCancelAction != null)
            {
                this._messageCancelAction();
            }
        }
        #endregion Private Methods
    }
}
