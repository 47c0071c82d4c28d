/*
 * Runs character creation through a three-item menu: the player cycles through four appearances,
 * opens the platform keyboard dialog to edit the name, and confirms. Confirming writes a new
 * PlayerEntity to the save slot named by the prefix plus the slot index. The name starts as a
 * random pick from BrimstoneStrings.DefaultNames and only changes when the dialog returns a name
 * that passes validation. The panel draws the panel it returns to underneath itself, and B goes
 * back to that panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimstone.Gameplay;
using EasyStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Simian.Core;

namespace Brimstone.Hud
{
    public class MenuHudNewCharacterPanel:HudPanelBase
    {
        BrimstoneGame _game;
        MenuHudCharacterSelection.CharacterSlot _slot;

        /// <summary>
        /// Index of the chosen appearance, kept in 0 to _maxCharacterImage-1 and passed both to the
        /// sprite and to PlayerEntity.
        /// </summary>
        byte _characterImage;

        string _characterName;
        const int _maxCharacterImage=4;
        /// <summary>
        /// Matches the 12-character limit quoted in the dialog and error texts.
        /// </summary>
        int _maxNameLength=12;

        BrimstoneMenu<String> _menu;

        Texture2D _hudset;

        int _slotIndex;
        IHudPanel _returnPanel;

        public MenuHudNewCharacterPanel(IHud parent,IHudPanel returnPanel,int slotIndex)
        :base(parent,new Rectangle((int)BrimstoneGame.SingletonReference.Renderer.CentreScreen.X-240,150,480,400))
        {
            _game=BrimstoneGame.SingletonReference;

            _slot=new MenuHudCharacterSelection.CharacterSlot();
            _returnPanel=returnPanel;
            _slotIndex=slotIndex;

            Title="Character Creation";

            _slot.Sprite=new AnimatedSprite(_game.Content.Load<Texture2D>("spriteset"));
            // One ten-frame strip per appearance.
            for(int i=0; i<_maxCharacterImage; i++)
                _slot.Sprite.SetAnimationArea(i,new Rectangle(i*10,0,10,1));
            // Starts on appearance 0, matching the default of _characterImage.
            _slot.Sprite.SetAnimation(0,16,AnimationType.LoopOneWay);

            _menu=new BrimstoneMenu<string>(new List<string>
                {
                    "Appearance",
                    "Name",
                    "Confirm"
                });
            _menu.ItemSelected+=_menu_ItemSelected;
            _menu.ActivePlayerIndex=_game.ActivePlayer;
            _menu.ActivePlayerIndexInputOnly=true;
            _menu.Direction=MenuUseDirection.Vertical;

            //Give Character a random name from our list of page 1 names (you know, because it's fun).
            _characterName=BrimstoneStrings.DefaultNames[BrimstoneGame.SingletonReference.Random.Next(BrimstoneStrings.DefaultNames.Count)];

            _hudset=_game.Content.Load<Texture2D>("hudset");
        }

        private void _menu_ItemSelected(PlayerIndex player,int itemSelected)
        {
            // Cases follow the menu order: 0 Appearance, 1 Name, 2 Confirm.
            switch(itemSelected)
            {
                //Appearance
                case 0:
                    //change avatar
                    _characterImage++;
                    // Wraps back to the first appearance: from 3 the increment gives 4, which
                    // exceeds 3 and resets to 0.
                    if(_characterImage>_maxCharacterImage-1)
                        _characterImage=0;
                    _slot.Sprite.SetAnimation(_characterImage,16,AnimationType.LoopOneWay);
                    break;
                //Name
                case 1:
                    // The dialog is asynchronous and prefilled with the current name; its result
                    // arrives later in KeyboardInputResult.
                    Guide.BeginShowKeyboardInput(_game.ActivePlayer,"Character Name","Enter the name of your new character.\nPlease ensure that your chosen name is no more than 12 characters long\nand uses only alphanumeric characters.",_characterName,KeyboardInputResult,null);
                    break;
                case 2:
                    IPlayerEntity newCharacter=new PlayerEntity(_characterName,_characterImage);

                    try
                    {
                        // On success a new character-selection panel is shown; any exception from
                        // the save or from showing that panel leaves this panel open with an error
                        // message.
                        _game.SaveDevice.Save(BrimstoneConstants.ContainerName,BrimstoneConstants.SaveSlotPrefix+_slotIndex,newCharacter.WriteToStream);
                        Parent.ShowPanel(new MenuHudCharacterSelection(Parent));
                    }
                    catch
                    {
                        Parent.ShowMessage("An error occurred and the newly created character could not be saved.",null,null,MessageType.Ok);
                    }
                    
                    break;
            }
        }

        private void KeyboardInputResult(IAsyncResult result)
        {
            String name=Guide.EndShowKeyboardInput(result);
            // A null or empty result keeps the current name and shows no message.
            if(String.IsNullOrEmpty(name))
                return;

            if(!name.IsAlphaNumeric() || name.Length>_maxNameLength)
            {
                Parent.ShowMessage("The name you provided was not valid.\nPlease ensure that your chosen name is no more than 12 characters long\nand uses only alphanumeric characters.",null,null,MessageType.Ok);
                return;
            }

            // Every character must also exist in the default font so the renderer can draw the
            // name; one missing character rejects the whole name.
            foreach(char c in name)
            {
                if(!BrimstoneGame.SingletonReference.Renderer.DefaultFont.Characters.Contains(c))
                {
                    Parent.ShowMessage("The name you provided was not valid.\nPlease ensure that your chosen name is no more than 12 characters long\nand uses only alphanumeric characters.",null,null,MessageType.Ok);
                    return;
                }
            }

            // Reached only when every check passed.
            _characterName=name;
        }

        public override bool HandleInput(GameTime time)
        {
            // While the platform dialog is open, input is left to it and nothing here reacts.
            if(Guide.IsVisible)
                return false;

            if(GamePadHelper.Pressed(_game.ActivePlayer,Buttons.B))
            {
                //In case we get this panel from somewhere new.
                Parent.ShowPanel(_returnPanel,true);
            }
            else
            {
                _menu.HandleInput(time);
            }
            // Always false, whether or not B or the menu used the input.
            return false;
        }

        public override void Render(GameTime time)
        {
            // The return panel is drawn first so this panel appears over it.
            _returnPanel.Render(time);
            BrimstoneGame.SingletonReference.VideoSetting=BackgroundVideoSetting.Menu;

            MessageB="Cancel";
            // The A prompt reads Select on the last item, Confirm, and Change on the others.
            MessageA=(_menu.SelectedItemIndex==_menu.Items.Count-1) ? "Select" : "Change";

            base.Render(time);
            Vector2 buttonCentre=InternalCentre;

            _slot.Sprite.Update(time);
            _slot.Sprite.Render(time,new Vector2(buttonCentre.X,buttonCentre.Y-57),new Vector2(48,48),0,Vector2.One,Color.White);

            Rectangle panelArea=new Rectangle(PanelArea.X+3,(int)InternalTopLeft.Y,PanelArea.Width-7,PanelArea.Height);
            //Items
            for(int i=0;i<_menu.Items.Count;i++)
            {
                // Rows are 120 pixels apart starting 17 below the top, and the last is raised 20,
                // giving y offsets 17, 137 and 237.
                Vector2 textPos=new Vector2(panelArea.X+20,panelArea.Y+17+(120*i));
                if(i==_menu.Items.Count-1)
                textPos.Y-=20f;

                // Each label is centred by subtracting half its measured width from the panel's
                // midpoint.
                textPos.X=panelArea.X+(panelArea.Width/2)-BrimstoneGame.SingletonReference.Renderer.DefaultFont.MeasureString(_menu.Items[i].ToString()).X/2;
                if(_menu.SelectedItemIndex==i)
                {
                    // The highlight source strip depends on whether this panel is active.
                    BrimstoneGame.SingletonReference.Renderer.AlphaBlendSpriteBatch.Draw(_hudset,
                            new Rectangle(panelArea.X,(int)textPos.Y-4,panelArea.Width,30),
                            new Rectangle(IsActive ? 1255 : 679,144,490,32),
                            BrimstoneConstants.PanelHighlightColor);
                }
                BrimstoneGame.SingletonReference.Renderer.RenderText(_menu.Items[i].ToString(),textPos,Color.White,Vector2.Zero);

                // The current name is drawn centred 32 pixels below the Name label.
                if(i==1)
                {
                    Vector2 namePos=new Vector2();
                    namePos.X=(panelArea.X+(panelArea.Width/2))-BrimstoneGame.SingletonReference.Renderer.DefaultFont.MeasureString(_characterName).X/2;
                    namePos.Y=textPos.Y+32;
                    BrimstoneGame.SingletonReference.Renderer.RenderText(_characterName,namePos,BrimstoneConstants.PanelBodyTitleTextColor,Vector2.Zero);
                }
            }
        }

        private void RenderText(string text,Vector2 position,int lineNumber,Color color)
        {          
            _game.Renderer.RenderText(text,position-(_game.Renderer.DefaultFont.MeasureString(text)/2)+new Vector2(0,30*lineNumber),color,Vector2.Zero);
        }
    }
}
