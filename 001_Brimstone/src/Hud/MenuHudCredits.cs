/*
 * Shows a credits screen of titled groups of names, laid out top to bottom and moving to a second
 * column at screen centre when a group would not fit. B returns to the title menu. The layout is
 * recomputed on every Render from the font's line height.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Simian.Core;

namespace Brimstone.Hud
{
    public class MenuHudCredits : HudPanelBase
    {
        /// <summary>
        /// One heading and the lines listed under it; the groups are drawn in the order they were
        /// added.
        /// </summary>
        private struct CreditsEntry
        {
            public string Title;
            public List<string> Entries;

            public CreditsEntry(string title, List<string> entries)
            {
                Title = title;
                Entries = entries;
            }
        }

        BrimstoneGame _game;

        private List<CreditsEntry> _entries = new List<CreditsEntry>();

        public MenuHudCredits(IHud parent)
            : base(parent, BrimstoneGame.SingletonReference.Renderer.TitleSafeArea)
        {
            _game = BrimstoneGame.SingletonReference;

            MessageB = "Back";
            Title = "Credits";

            _entries.Add(new CreditsEntry("Game Design and Programming", new List<string>()
                {
                    "Alex Carter",
                }));

            _entries.Add(new CreditsEntry("Creative Design and Art", new List<string>()
                {
                    "Sam Rivera [www.artist.example]"
                }));

            _entries.Add(new CreditsEntry("Sound", new List<string>()
                {
                    "Alex Carter",
                    "Sam Rivera",
                    "Nightowl [www.freesound.org]",
                    "Tinkerer [www.freesound.org]",
                    "Pebblestone [www.freesound.org]",
                    "Daniel Moore [www.freesound.org]",
                    "StarryK [www.freesound.org]"
                }));

            _entries.Add(new CreditsEntry("Music", new List<string>()
                {
                    "Oliver Grant [www.composer.example]",
                    "Henrik Lund [www.pond5.com]",
                }));

            _entries.Add(new CreditsEntry("Special Thanks", new List<string>()
                {
                    "Paul Hughes",
                    "Mark Hughes",
                    "Simon Blake",
                    "The players!",
                    "The XBLIG Community",
                }));

            _entries.Add(new CreditsEntry("Visit Us!", new List<string>()
                {
                    "www.studio.example"
                }));
        }

        public override bool HandleInput(GameTime time)
        {
            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.B))
            {
                Parent.ShowPanel(new MenuHudTitleMenu(Parent));
                return true;
            }

            return false;
        }

        public override void Render(GameTime time)
        {
            // Set on every frame so the menu background video plays while this panel is shown.
            _game.VideoSetting = BackgroundVideoSetting.Menu;

            MessageB = "Back";
            base.Render(time);

            SpriteFont font = BrimstoneGame.SingletonReference.Renderer.DefaultFont;
            Vector2 topLeft = InternalTopLeft;
            Vector2 currentCursor = topLeft;

            // The height of "M" is used as the line spacing for every title and entry.
            Vector2 lineOffset = new Vector2(0, font.MeasureString("M").Y);

            foreach (CreditsEntry entry in _entries)
            {
                // Moves a whole group to the centre column when its title and lines would reach
                // within 100 pixels of the panel bottom; a group is never split between columns.
                if (currentCursor.Y + (lineOffset.Y * (entry.Entries.Count + 1)) > this.PanelArea.Bottom - 100)
                {
                    currentCursor = new Vector2(_game.Renderer.CentreScreen.X, topLeft.Y);
                }

                // The cursor moves down before each title, leaving a blank line above every group,
                // the first one included.
                currentCursor += lineOffset;
                _game.Renderer.RenderText(entry.Title, currentCursor, BrimstoneConstants.PanelBodyTitleTextColor, Vector2.Zero);
                currentCursor += lineOffset;
                foreach (string singleEntry in entry.Entries)
                {
                    // Entries are indented 30 pixels under their title.
                    _game.Renderer.RenderText(singleEntry, currentCursor + new Vector2(30, 0), BrimstoneConstants.PanelBodyMainTextColor, Vector2.Zero);
                    currentCursor += lineOffset;
                }
            }
        }
    }
}
