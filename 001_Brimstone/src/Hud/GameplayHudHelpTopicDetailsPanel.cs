/*
 * Shows the details of one help topic in a panel that runs from x = 560 to the right edge of the
 * title-safe area. The "Controls" topic is special. The constructor builds a fixed list of button
 * and description pairs, and Render draws each button's icon from the hudset texture beside its
 * text. For every other topic, the constructor word-wraps the details text through ProcessWord
 * into _details lines, and Render draws them 25 pixels apart. The panel never handles input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Brimstone.Hud
{
    public class GameplayHudHelpTopicDetailsPanel : HudPanelBase
    {
        #region Private Structs
        /// <summary>
        /// Pairs one button icon with its label. An empty label marks a spacer row in the Controls
        /// list.
        /// </summary>
        private struct ControlInfo
        {
            public BrimstoneConstants.ButtonGraphics Button;
            public string Description;
            public ControlInfo(BrimstoneConstants.ButtonGraphics button, string description)
                : this()
            {
                this.Button = button;
                this.Description = description;
            }
        }
        #endregion Private Structs

        #region Private Fields
        private BrimstoneGame _game;
        private string _heading;
        private List<string> _details = new List<string>();
        private List<ControlInfo> _controls = new List<ControlInfo>();
        private Texture2D _hudset;
        #endregion Private Fields

        #region Public Constructors
        public GameplayHudHelpTopicDetailsPanel(IHud parent, string title, string details)
            : base(parent, new Rectangle(560, 50, BrimstoneGame.SingletonReference.Renderer.TitleSafeArea.Right - 560, 620))
        {
            _game = BrimstoneGame.SingletonReference;
            _hudset = _game.Content.Load<Texture2D>("hudset");

            _heading = title;
            Title = "Topic Details";

            // The heading text itself picks the layout, and Render repeats the same comparison.
            // For Controls, the details argument is ignored.
            if (title == "Controls")
            {
                this._controls.Add(new ControlInfo(BrimstoneConstants.ButtonGraphics.LS, "Move"));
                // This is a spacer: Render skips drawing for entries with an empty description and
                // only adds a small gap, so the Y button here is never shown.
                this._controls.Add(new ControlInfo(BrimstoneConstants.ButtonGraphics.Y, string.Empty));

                this._controls.Add(new ControlInfo(BrimstoneConstants.ButtonGraphics.A, "Interact"));
                this._controls.Add(new ControlInfo(BrimstoneConstants.ButtonGraphics.X, "Attack"));
                this._controls.Add(new ControlInfo(BrimstoneConstants.ButtonGraphics.B, "Cast"));
                this._controls.Add(new ControlInfo(BrimstoneConstants.ButtonGraphics.Y, "Use Best Healing"));
                this._controls.Add(new ControlInfo(BrimstoneConstants.ButtonGraphics.RT, "Throw Projectile"));
                this._controls.Add(new ControlInfo(BrimstoneConstants.ButtonGraphics.Y, string.Empty));

                this._controls.Add(new ControlInfo(BrimstoneConstants.ButtonGraphics.LB, "Show Inventory"));
                this._controls.Add(new ControlInfo(BrimstoneConstants.ButtonGraphics.RB, "Show Character"));
                this._controls.Add(new ControlInfo(BrimstoneConstants.ButtonGraphics.Y, string.Empty));

                this._controls.Add(new ControlInfo(BrimstoneConstants.ButtonGraphics.Start, "Menu"));
                this._controls.Add(new ControlInfo(BrimstoneConstants.ButtonGraphics.Back, "Map"));
                this._controls.Add(new ControlInfo(BrimstoneConstants.ButtonGraphics.DPad, "Move Map"));
            }
            else
            {
                // For each word
                foreach (string word in details.Split(' '))
                {
                    // If the word has new lines in it
                    if (word.Contains('\n'))
                    {
                        // For each sub word
                        string[] pieces = word.Split('\n');
                        // Every piece after the first begins a new line: "end.\nNext" leaves
                        // "end." on the current line and starts a line with "Next". The empty
                        // piece from "\n\n" produces a blank line.
                        for (int i = 0; i < pieces.Count(); i++)
                        {
                            // Process in associated line
                            ProcessWord(pieces[i], i != 0);
                        }
                    }
                    else
                    {
                        // Process in associated line
                        ProcessWord(word, false);
                    }
                }

                // The forced break flushes the last partial line into _details. The " " it starts
                // is never stored.
                ProcessWord(" ", true);
            }
        }
        #endregion Public Constructors

        #region Private Methods
        /// <summary>
        /// These hold the running width and the text of the line being built during construction.
        /// workingString starts as null, which concatenation treats as empty.
        /// </summary>
        float paragraphWidth;
        string workingString;

        void ProcessWord(string word, bool forceNewLine)
        {
            float wordWidth = _game.Renderer.DefaultFont.MeasureString(word).X;

            // If the rolling width + this word is over the editorbox width
            if (forceNewLine || paragraphWidth + wordWidth > PanelArea.Width - 60)
            {
                _details.Add(workingString);
                workingString = string.Empty;
                paragraphWidth = 0;
            }

            // Each word adds 1 to the width as an allowance for the space appended after it.
            paragraphWidth += wordWidth + 1;
            workingString = workingString + word + " ";
        }
        #endregion Private Methods

        #region Public Methods
        public override bool HandleInput(GameTime time)
        {
            // The panel consumes no input. Closing it is left to whatever owns it.
            return false;
        }

        public override void Render(GameTime time)
        {
            base.Render(time);

            Vector2 iterativePosition = this.InternalTopLeft;
            Vector2 lineOffset = new Vector2(0, 25);
            _game.Renderer.RenderText(_heading, iterativePosition, BrimstoneConstants.PanelBodyTitleTextColor);
            // The body starts 1.5 line heights, or 37.5 pixels, below the heading.
            iterativePosition += lineOffset * 1.5f;

            if (_heading == "Controls")
            {
                // Icons are drawn centred on their position with origin 32,32, so the list is
                // indented 24 pixels and dropped a further 15.
                iterativePosition += new Vector2(24, lineOffset.Y * 0.6f);
                foreach (ControlInfo info in _controls)
                {
                    if (info.Description != string.Empty)
                    {
                        // Icons sit in row 0 of hudset, one 64-pixel cell per enum value: a value
                        // of 3 selects x = 192.
                        _game.Renderer.RenderTextureAlphaBlend(_hudset, iterativePosition, new Rectangle((byte)info.Button * 64, 0, 64, 64), Color.White,
                            0, new Vector2(32, 32), BrimstoneConstants.PanelButtonScale, SpriteEffects.None, Vector2.Zero);
                        // The label sits 24 pixels right of and 12 pixels above the icon's centre.
                        _game.Renderer.RenderText(info.Description, iterativePosition + new Vector2(24, -12), Color.White);
                        
                        // Control rows are 43.75 pixels apart, and spacers add only 13.75.
                        iterativePosition += lineOffset * 1.75f;
                    }
                    else
                    {
                        iterativePosition += lineOffset * 0.55f;
                    }
                }
            }
            else
            {
                foreach (string details in this._details)
                {
                    _game.Renderer.RenderText(details, iterativePosition);
                    iterativePosition += lineOffset;
                }
            }
        }
        #endregion Public Methods
    }
}
