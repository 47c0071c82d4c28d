/*
 * Shows the gameplay HUD's attributes panel and lets the active player spend unallocated points on
 * the four core statistics. The constructor builds sibling overview and equipped-effects panels,
 * and Render draws both of them each frame before this panel's own text. HandleInput passes input
 * to the menu first, then checks B or RightShoulder to close all panels and LeftShoulder to switch
 * to the inventory panel. _renderPosition is reset to the panel's top-left on each Render and
 * moved down line by line.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Simian.Core;

namespace Brimstone.Hud
{
    public class GameplayHudCharacterPanel : HudPanelBase
    {
        private BrimstoneGame _game;
        private IPlayerEntity _player;

        private BrimstoneMenu<string> _menu;
        private Texture2D _hudset;
        
        private IHudPanel _overview;
        private IHudPanel _effects;

        private Vector2 _renderPosition;
        /// <summary>
        /// This is one line step of 24 pixels. Blocks advance by multiples of it: the header moves
        /// 36 pixels and each statistic moves 24 + 36 = 60 pixels.
        /// </summary>
        private Vector2 _renderInterval = new Vector2(0f, 24f);

        public GameplayHudCharacterPanel(IHud parent, IPlayerEntity player)
            :base(parent, new Rectangle(128, 290, 422, 380))
        {
            _game = BrimstoneGame.SingletonReference;
            _player = player;
            _hudset = _game.Content.Load<Texture2D>("hudset");

            _menu = new BrimstoneMenu<string>(new List<string>());
            _menu.ActivePlayerIndex = _game.ActivePlayer;
            _menu.ActivePlayerIndexInputOnly = true;
            _menu.ItemSelected += new BasicMenu<string>.ItemSelectionHandler(_menu_ItemSelected);

            // The labels only set the item count and drive selection. Rows are drawn from
            // StatisticFull instead. Positions 0–3 are treated directly as Statistic values both
            // in the handler and in Render.
            _menu.Items = new List<String>(){"Str", "Tgn", "Dex", "Mag"};

            this.Title = "Attributes";

            _overview = new GameplayHudCharacterOverviewPanel(Parent, _player);
            _effects = new GameplayHudEquippedEffectsPanel(Parent, _player);
        }

        private void _menu_ItemSelected(PlayerIndex player, int itemSelected)
        {
            // With no unallocated points the selection has no effect. Otherwise the chosen
            // statistic's base value goes up by one.
            if(_player.UnallocatedAbilityPoints > 0)
            {
                switch(itemSelected)
                {
                    case((int)Statistic.Strength):
                        _player.SetStatisticBase(Statistic.Strength, (ushort)(_player.GetStatisticBase(Statistic.Strength) + 1));
                        break;
                    case((int)Statistic.Toughness):
                        _player.SetStatisticBase(Statistic.Toughness, (ushort)(_player.GetStatisticBase(Statistic.Toughness) + 1));
                        break;
                    case((int)Statistic.Dexterity):
                        _player.SetStatisticBase(Statistic.Dexterity, (ushort)(_player.GetStatisticBase(Statistic.Dexterity) + 1));
                        break;
                    case((int)Statistic.Magic):
                        _player.SetStatisticBase(Statistic.Magic, (ushort)(_player.GetStatisticBase(Statistic.Magic) + 1));
                        break;
                }
            }
        }

        public override bool HandleInput(GameTime time)
        {
            // The menu sees the input before the button checks, so a press in the same frame
            // reaches the menu even when the panel then closes or switches.
            _menu.HandleInput(time);

            if(_game.ActivePlayer.Pressed(Buttons.B) || _game.ActivePlayer.Pressed(Buttons.RightShoulder))
            {
                Parent.HideAllPanels();
                return true;
            }
            
            if(_game.ActivePlayer.Pressed(Buttons.LeftShoulder))
            {
                Parent.ShowPanel(new GameplayHudInventoryPanel(Parent, _player));
                return true;
            }

            // This also returns false after a menu selection; true is returned only when the panel
            // closed or switched.
            return false;
        }

        public override void Render(GameTime time)
        {
            // Button prompts appear only while this panel is active, and "Apply Points" appears
            // only while points remain to spend.
            if(this.IsActive)
            {
                MessageRT = string.Empty;
                MessageB = "Close";
                MessageX = string.Empty;
                MessageY = string.Empty;
                MessageA = _player.UnallocatedAbilityPoints > 0 ? "Apply Points" : string.Empty;
            }
            else
            {
                MessageA = string.Empty;
                MessageX = string.Empty;
                MessageY = string.Empty;
                MessageB = string.Empty;
            }

            _overview.Render(time);
            _effects.Render(time);
            
            base.Render(time);

            // Layout restarts from the panel's top-left each frame, so rows never drift between
            // frames. With top Y = t, the header is at t, statistic i starts at t + 36 + 60i, and
            // its Base/Effects line is 24 pixels lower.
            _renderPosition = this.InternalTopLeft;
            SetRenderInlineStartPosition(_renderPosition);

            RenderInlineString("Unallocated Points: ", BrimstoneConstants.PanelBodyTitleTextColor);
            RenderInlineString(_player.UnallocatedAbilityPoints.ToString(), BrimstoneConstants.PanelBodyMainTextColor);
            _renderPosition += _renderInterval * 1.5f;

            for(int i = 0; i < _menu.Items.Count; i++)
            {
                // The highlight bar is drawn only for the selected row and only while points can
                // be spent. It starts 4 pixels above the row and is 30 pixels tall. Its sprite is
                // read from x 1255 in hudset when this is the active panel, and from x 679
                // otherwise.
                if(_menu.SelectedItemIndex == i && _player.UnallocatedAbilityPoints > 0)
                {
                    _game.Renderer.AlphaBlendSpriteBatch.Draw(_hudset, new Rectangle(this.PanelArea.X + 3, (int)_renderPosition.Y - 4,
                        this.PanelArea.Width - 7, 30), new Rectangle(Parent.ActivePanel == this ? 1255 : 679, 144, 490, 32),
                        BrimstoneConstants.PanelHighlightColor);
                }

                this.RenderStatistic((Statistic)i, new Color(30, 125, 255));
            }
        }
        
        /// <summary>
        /// Each statistic takes two lines. The first is the title and total. The second holds the
        /// base value, indented 10 pixels, and the effects value, at 180 pixels. After drawing, the
        /// position has moved 60 pixels.
        /// </summary>
        private void RenderStatistic(Statistic stat, Color titleColor)
        {
            string statTotal;
            string statBase;
            string statEffects;

            statTotal = _player.GetStatisticTotal(stat).ToString();
            statBase = _player.GetStatisticBase(stat).ToString();
            statEffects = _player.GetStatisticEffect(stat).ToString();

            SetRenderInlineStartPosition(_renderPosition);
            RenderInlineString(BrimstoneStrings.StatisticFull[(int)stat] + ": ", titleColor);
            RenderInlineString(statTotal, BrimstoneConstants.PanelBodyMainTextColor);
            _renderPosition += _renderInterval;

            SetRenderInlineStartPosition(_renderPosition + new Vector2(10f, 0f));
            RenderInlineString("Base: " + statBase, Color.Gray);

            SetRenderInlineStartPosition(_renderPosition + new Vector2(180f, 0f));
            RenderInlineString("Effects: " + statEffects, Color.Gray);
            _renderPosition += _renderInterval * 1.5f;
        }
    }
}
