/*
 * Shows a paged list of fixed help topics and a details panel for the selected one. The
 * constructor fills a BrimstoneMenu with title and text pairs and subscribes to its selection
 * changes, which rebuild the details panel. HandleInput forwards navigation to the menu and
 * handles going back and jumping a page with the triggers. Render draws the page holding the
 * current selection with a highlight, then the details panel; Topics and _details are the state
 * these steps share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Simian.Core;

namespace Brimstone.Hud
{
    public class GameplayHudHelpPanel:HudPanelBase
    {
        /// <summary>
        /// A menu entry pairing a title with the body text shown in the details panel; ToString
        /// returns the title.
        /// </summary>
        protected class HelpTopic
        {
            public string Title{get;set;}
            public string Contents{get;set;}

            public HelpTopic(string title, string contents)
            {
                Title=title;
                Contents=contents;
            }

            /// <summary>
            /// Builds the title from the statistic's full name, looked up in
            /// BrimstoneStrings.StatisticFull by the enum's integer value, so every statistic used
            /// here needs an entry at that index.
            /// </summary>
            public HelpTopic(Statistic statistic, string contents)
            {
                Title="Statistic: "+BrimstoneStrings.StatisticFull[(int)statistic];
                Contents=contents;
            }

            public override string ToString()
            {
                return Title;
            }
        }

        protected BrimstoneMenu<HelpTopic> Topics{get;private set;}
        /// <summary>
        /// Page size shared by Render's paging and the trigger jumps in HandleInput.
        /// </summary>
        private readonly int _itemsPerPage=18;
        protected int CurrentPage{get;set;}

        private int _totalPages;
        protected int TotalPages
        {
            get{return _totalPages;}
            // Values of zero or below are stored as 1, so the page count is never zero.
            set
            {
                if(value>0)
                _totalPages=value;
                else
                _totalPages=1;
            }
        }

        BrimstoneGame _game;
        GameplayHudHelpTopicDetailsPanel _details;
        private readonly Texture2D _hudset;

        public GameplayHudHelpPanel(IHud parent)
        :base(parent,new Rectangle(128,50,360,620))
        {
            _game=BrimstoneGame.SingletonReference;

            Topics=new BrimstoneMenu<HelpTopic>(new List<HelpTopic>());
            Topics.ActivePlayerIndex=_game.ActivePlayer;
            Topics.ActivePlayerIndexInputOnly=true;
            // Selection changes from the menu rebuild the details panel through
            // MenuItemSelectionChanged.
            Topics.ItemSelectionChanged+=MenuItemSelectionChanged;

            _hudset=_game.Content.Load<Texture2D>("hudset");

            Title="Help Topics";
            Topics.Items.Add(new HelpTopic("Controls","Special Case, Will render a graphic in the details panel"));
            Topics.Items.Add(new HelpTopic("Attributes","Attributes are the raw representation of your character's strengths and weaknesses. They affect the base values of your character's Statistics as well as enabling the equipping of higher level items."));
            Topics.Items.Add(new HelpTopic("Attribute: Magic","Increases Base Magical Damage."));
            Topics.Items.Add(new HelpTopic("Attribute: Strength","Increases Base Physical Damage."));
            Topics.Items.Add(new HelpTopic("Attribute: Dexterity","Increases Base Accuracy, Evasion and Ranged Damage."));
            Topics.Items.Add(new HelpTopic("Attribute: Toughness","Increases Base Max Life."));

            Topics.Items.Add(new HelpTopic("Statistics","Statistics are derived from your character's abilities, all items that are currently equipped and any other effects that are currently applied to your character. They contribute to your character's success in combat and a higher value is always better than a lower one."));
            Topics.Items.Add(new HelpTopic(Statistic.MaxLife,"Base Max Life is derived from the Toughness attribute. Life represents the amount of damage that your character can sustain without healing before death."));
            Topics.Items.Add(new HelpTopic(Statistic.LifeRegeneration,"The rate at which Life is naturally regained."));
            Topics.Items.Add(new HelpTopic(Statistic.Accuracy,"Base Accuracy is derived from the Dexterity attribute.  Accuracy increases the likelihood of hitting that a foe will unable to avoid your character's attack."));
            Topics.Items.Add(new HelpTopic(Statistic.Evasion,"Base Evasion is derived from the Dexterity attribute.  Evasion increases the likelihood that your character will avoid an incoming attack."));
            Topics.Items.Add(new HelpTopic(Statistic.PhysicalDamageLow,"Base Physical Damage is derived from the Strength attribute.  Physical Damage is the range of raw damage that will be dealt by an attack with a melee weapon."));
            Topics.Items.Add(new HelpTopic(Statistic.MagicalDamageLow,"Base Magical Damage is derived from the Magic attribute.  Magical Damage is the range of raw damage that will be dealt by a spell."));
            Topics.Items.Add(new HelpTopic(Statistic.RangedDamageLow,"Base Ranged Damage is derived from the Dexterity attribute.  Ranged Damage is the range of raw damage that will be dealt by a thrown weapon."));
            Topics.Items.Add(new HelpTopic(Statistic.PhysicalResistance,"Physical Resistance reduces received Physical Damage."));
            Topics.Items.Add(new HelpTopic(Statistic.MagicalResistance,"Magical Resistance reduces received Magical Damage."));

            // Builds the details for the first topic so there is a panel to render before any
            // input; this needs at least one topic in the list.
            MenuItemSelectionChanged(_game.ActivePlayer,0);
        }

        /// <summary>
        /// Creates a fresh details panel for the topic at index on every change rather than
        /// updating the old one; index must be a valid position in Topics.Items.
        /// </summary>
        protected void MenuItemSelectionChanged(PlayerIndex player,int index)
        {
            _details=new GameplayHudHelpTopicDetailsPanel(Parent,Topics.Items[index].Title,Topics.Items[index].Contents);
        }

        public override bool HandleInput(GameTime time)
        {
            // The menu handles its own navigation first, on every call, even when B or a trigger
            // is then handled below.
            Topics.HandleInput(time);

            // B replaces this panel with a new start panel and reports the input as used.
            if(GamePadHelper.Pressed(_game.ActivePlayer,Buttons.B))
            {
                Parent.ShowPanel(new GameplayHudStartPanel(Parent));
                return true;
            }
            if(GamePadHelper.Pressed(_game.ActivePlayer,Buttons.LeftTrigger))
            {
                // Triggers jump a whole page of 18 items; how an out-of-range index is clamped or
                // wrapped is left to BrimstoneMenu. Setting the index raises no selection change,
                // so the details are rebuilt here.
                Topics.SelectedItemIndex-=_itemsPerPage;
                MenuItemSelectionChanged(_game.ActivePlayer,Topics.SelectedItemIndex);
                return true;
            }
            if(GamePadHelper.Pressed(_game.ActivePlayer,Buttons.RightTrigger))
            {
                Topics.SelectedItemIndex+=_itemsPerPage;
                MenuItemSelectionChanged(_game.ActivePlayer,Topics.SelectedItemIndex);
                return true;
            }

            // Returns false when neither B nor a trigger was pressed, even if the menu moved the
            // selection.
            return false;
        }

        public override void Render(GameTime time)
        {
            MessageB="Back";
            base.Render(time);

            Vector2 textPos=InternalTopLeft;
            Vector2 yIncrement=new Vector2(0,32);

            TotalPages=0;
            int totalItems=Topics.Items.Count;
            //Calculate number of pages
            while(totalItems>0)
            {
                TotalPages++;
                totalItems-=_itemsPerPage;
            }

            // Integer division picks the page holding the selection: with 18 per page, selection 5
            // is page 0, and the loop draws indexes 0 to 15 of the 16 topics because it stops at
            // the list's count.
            CurrentPage=Topics.SelectedItemIndex/_itemsPerPage;
            //Render Topics
            if(Topics.Items.Count<=0)
            {
                //No topics
                _game.Renderer.RenderText("Empty",textPos,Color.Gray,Vector2.Zero);
                textPos+=yIncrement;
            }
            else
            {
                //Page Topics
                for(int itemIndex=CurrentPage*_itemsPerPage;itemIndex<Math.Min(Topics.Items.Count,(CurrentPage+1)*_itemsPerPage);itemIndex++)
                {
                    //Highlight Selection
                    if(Topics.SelectedItemIndex==itemIndex)
                    {
                        // The highlight strip starts 4 pixels above the text and is inset 3 pixels
                        // from the left edge; the source rectangle switches strips depending on
                        // whether this panel is the parent's active panel.
                        BrimstoneGame.SingletonReference.Renderer.AlphaBlendSpriteBatch.Draw(_hudset,
                            new Rectangle(PanelArea.X+3,(int)textPos.Y-4,PanelArea.Width-7,30),
                            new Rectangle((Parent.ActivePanel==this) ? 1255 : 679,144,490,32),
                            BrimstoneConstants.PanelHighlightColor);
                    }
                    _game.Renderer.RenderText(Topics.Items[itemIndex].Title,textPos,Color.White,Vector2.Zero);
                    // Each row sits 32 pixels below the previous one, starting at InternalTopLeft.
                    textPos+=yIncrement;
                }
            }

            if(_details!=null)
            {
                // Drawn after the list so the details appear on top of anything they overlap.
                _details.Render(time);
            }
        }
    }
}
