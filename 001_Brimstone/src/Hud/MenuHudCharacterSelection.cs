/*
 * Character selection menu that reads its ten save slots on a thread-pool worker and then lets the
 * player pick, create or delete a character. The first HandleInput call starts the load; until the
 * worker sets the state to Complete, input is ignored and Render draws the loading panel. Each
 * existing save contributes only its header to a CharacterSlot, and empty slots keep Level 0,
 * which the selection handler treats as a request to create a character. Choosing an existing slot
 * loads the full save into a new PlayerEntity and moves on to the update or game type panel.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Simian.Core;

using Brimstone.Gameplay;
using Brimstone.GameStates;

using EasyStorage;

namespace Brimstone.Hud
{
    /// <summary>
    /// Character Selection Panel
    /// </summary>
    public class MenuHudCharacterSelection : HudPanelBase
    {
        #region Enumerations

        /// <summary>
        /// Pending is the first member, so a new panel starts in that state without explicit
        /// initialisation.
        /// </summary>
        private enum GetCharactersState
        {
            Pending,
            InProgress,
            Complete,
        }

        #endregion

        #region Members

        private BrimstoneGame _game;
        private BrimstoneMenu<CharacterSlot> _menu;
        /// <summary>
        /// Index of the slot that LoadCharacterHeader fills; the load loop sets it before each Load
        /// call.
        /// </summary>
        private int _loadingSlotID;
        private GetCharactersState _getCharactersState;
        private IHudPanel _detailsPanel;
        private IHudPanel _loadingPanel;
        private List<CharacterSlot> _loadingSlots;
        private int _maxCharacters = 10;

        /// <summary>
        /// Static flag that is cleared before a character load and checked afterwards; any code
        /// that sets it during the load sends the player to the update panel instead of game type
        /// selection.
        /// </summary>
        public static bool ShowUpdateScreen = false;

        #endregion

        #region Constructor

        public MenuHudCharacterSelection(
            IHud parent)
            : base(
                parent,
                new Rectangle(128, 100, 360, 500))
        {
            _game = BrimstoneGame.SingletonReference;

            _menu = new BrimstoneMenu<CharacterSlot>(new List<CharacterSlot>());
            _menu.ItemSelected += new BasicMenu<CharacterSlot>.ItemSelectionHandler(_menu_ItemSelected);
            _menu.ActivePlayerIndex = _game.ActivePlayer;
            _menu.ActivePlayerIndexInputOnly = true;
            _menu.Direction = MenuUseDirection.Vertical;

            this.Title = "Character Selection";

            this._loadingPanel = new MenuHudLoadingCharactersPanel(parent);
        }

        #endregion

        #region Event Handling

        private void _menu_ItemSelected(PlayerIndex player, int itemSelected)
        {
            if (_menu == null || _menu.SelectedItem == null)
            {
                return;
            }

            // Level 0 marks an empty slot, so selecting it opens the new character panel for that
            // slot index.
            if (_menu.SelectedItem.Level <= 0)
            {
                Parent.ShowPanel(new MenuHudNewCharacterPanel(
                    Parent,
                    this,
                    this._menu.SelectedItemIndex), true);
            }
            else
            {
                //load the character
                IPlayerEntity newCharacter = new PlayerEntity("placeholder", 0);

                // The active save slot is set before loading so the save file name, SaveSlotPrefix
                // followed by the index (slot 3 uses the prefix plus "3"), matches the chosen
                // slot.
                this._game.ActiveSaveSlot = _menu.SelectedItemIndex;
                ShowUpdateScreen = false;
                this._game.SaveDevice.Load(
                    BrimstoneConstants.ContainerName,
                    BrimstoneConstants.SaveSlotPrefix + this._game.ActiveSaveSlot,
                    newCharacter.ReadFromStream);

                this._game.ActivePlayerEntity = newCharacter;

                if (ShowUpdateScreen)
                {
                    Parent.ShowPanel(new MenuHudUpdateCharacterPanel(Parent));
                }
                else
                {
                    Parent.ShowPanel(new MenuHudGameTypeSelection(Parent));
                }
            }
        }

        #endregion

        public override bool HandleInput(GameTime time)
        {
            // While the system Guide overlay is open, the panel takes no input.
            if (Guide.IsVisible)
            {
                return false;
            }

            // The first call starts the background load; later calls skip this because the state
            // is then InProgress or Complete.
            if (this._getCharactersState == GetCharactersState.Pending)
            {
                GetCharacters();
            }

            if (this._getCharactersState != GetCharactersState.Complete)
            {
                return false;
            }

            // Deletion is offered only for existing characters; DeleteCharacter is passed as the
            // message's first handler.
            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.Y)
                && _menu.SelectedItem.Level > 0)
            {
                Parent.ShowMessage(
                    string.Format("Are you sure you want to delete the character\n{0}?\n\n(This action cannot be reversed!)",
                    _menu.SelectedItem.Name),
                    DeleteCharacter,
                    null,
                    MessageType.YesNo);
            } 

            // B returns to the title menu and reports the input as handled.
            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.B))
            {
                Parent.ShowPanel(new MenuHudTitleMenu(Parent));

                return true;
            }
            
            _menu.HandleInput(time);

            return false;
        }

        public override void Render(GameTime time)
        {
            _game.VideoSetting = BackgroundVideoSetting.Menu;
            Vector2 position = InternalTopLeft;
            Vector2 offSet = new Vector2(0f, 32);

            if (this._getCharactersState != GetCharactersState.Complete)
            {   
                this._loadingPanel.Render(time);
            }
            else
            {
                if (_menu.SelectedItem != null)
                {
                    MessageB = "Back";
                    // Empty slots (Level 0) show Create and no Y label; existing ones show Select
                    // and Delete.
                    MessageA = _menu.SelectedItem.Level > 0? "Select":"Create";
                    MessageY = _menu.SelectedItem.Level > 0? "Delete" : string.Empty;

                    //show some info about the char
                    if (_menu.SelectedItem.Level > 0)
                    {
                        this._detailsPanel = new MenuHudCharacterDetails(Parent,_menu.SelectedItem);
                        _detailsPanel.Render(time);
                    }
                }
                
                // The panel frame is drawn before the menu; the menu area is inset 3 pixels on the
                // left and made 7 pixels narrower than the panel, and its last argument is true
                // only while this panel is active.
                base.Render(time);
                // need to show the list so that the selection arrow shows.
                _menu.Render(
                    time,
                    new Rectangle(this.PanelArea.X + 3, (int)this.InternalTopLeft.Y, this.PanelArea.Width - 7, this.PanelArea.Height),
                    
                    Alignment.Left,
                    Parent.ActivePanel == this);
            }
        }

        private void DeleteCharacter()
        {
            this._game.SaveDevice.Delete(BrimstoneConstants.ContainerName, BrimstoneConstants.SaveSlotPrefix + _menu.SelectedItemIndex);
            // Reloading sets the state back to InProgress, so the list is hidden behind the
            // loading panel until the slots are read again.
            GetCharacters();
        }

        #region Loading

        private void GetCharacters()
        {
            this._getCharactersState = GetCharactersState.InProgress;

            // The slot scan runs on a thread-pool thread; _getCharactersState is how the input and
            // render code learns that it has finished.
            ThreadPool.QueueUserWorkItem(LoadCharactersCallback);
        }

        private void LoadCharactersCallback(object asyncState)
        {
            // A fresh list is built and handed to the menu only after every slot has been
            // examined, so the menu never receives a half-filled list.
            this._loadingSlots = new List<CharacterSlot>(this._maxCharacters);
            for (int i = 0; i < this._maxCharacters; i++)
            {
                _loadingSlots.Add(new CharacterSlot());
            }

            for (int i = 0; i < this._maxCharacters; i++)
            {
                if (_game.SaveDevice.FileExists(BrimstoneConstants.ContainerName, BrimstoneConstants.SaveSlotPrefix + i))
                {
                    this._loadingSlotID = i;

                    this._game.SaveDevice.Load(BrimstoneConstants.ContainerName, BrimstoneConstants.SaveSlotPrefix + i, LoadCharacterHeader);
                }
                else
                {
                    // Missing saves keep the default Level 0 and get " - " as their displayed
                    // name.
                    _loadingSlots[i].Name = " - ";
                }
            }

            this._menu.Items = _loadingSlots;

            // Set only after the menu has been given the new items.
            this._getCharactersState = GetCharactersState.Complete;
        }
        
        private void LoadCharacterHeader(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);

            // Header layout: a version byte, the name, gold as a 32-bit integer and a level byte,
            // then a sprite index byte from version 4 on; older saves use sprite 0.
            byte version = reader.ReadByte();

            CharacterSlot slot = this._loadingSlots[_loadingSlotID];
            slot.Name = reader.ReadString();
            slot.Gold = reader.ReadInt32();
            slot.Level = reader.ReadByte();

            slot.Sprite = new AnimatedSprite(_game.Content.Load<Texture2D>(@"spriteset"));
            int spriteIndex = version < 4 ? 0 : reader.ReadByte();
            // Each sprite occupies a 10-frame strip on row 0, so sprite index 2 selects the area
            // starting at x 20.
            slot.Sprite.SetAnimationArea(0, new Rectangle(10 * spriteIndex, 0, 10, 1));
            slot.Sprite.SetAnimation(0, 16, AnimationType.LoopOneWay);
        }

        #endregion

        #region Character Slot

        public class CharacterSlot
        {
            #region Properties

            public string Name {get;set;}

            public int Level { get; set; }

            public int Gold { get; set; }

            public AnimatedSprite Sprite { get; set; }


            #endregion

            #region Overrides 


            /// <summary>
            /// Returns Name, so the slot shows its character name wherever it is converted to text.
            /// </summary>
            public override string ToString()
            {
                return this.Name;
            }

            #endregion
        }

        #endregion
    }
}
