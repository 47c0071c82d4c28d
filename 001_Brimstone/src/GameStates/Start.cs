/*
 * Shows the title screen and hands control to the main menu once a signed-in player has a storage
 * device. The first Update starts the menu music. Update then checks pads One to Four for Start or
 * A. The first such pad becomes the active player. An unsigned pad gets the sign-in prompt. A
 * signed-in pad locks input, then either reuses a ready save device for that pad or prompts for a
 * new one. Render draws a blinking "Press [button] to Begin" prompt and, when fadeIn is set, an
 * overlay that fades over about a third of a second.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Simian;
using Simian.Core;
using Microsoft.Xna.Framework.Input;
using EasyStorage;
using Microsoft.Xna.Framework.GamerServices;
using Brimstone;

namespace Brimstone.GameStates
{
    public class Start : BaseGameState
    {
        private BrimstoneGame _game;
        private bool _fadeIn;
        public Start(bool fadeIn)
        {
            _game = BrimstoneGame.SingletonReference;
            _hudTexture = _game.Content.Load<Texture2D>("hudset");
            _fadeIn = fadeIn;
        }

        Texture2D _hudTexture;
        /// <summary>
        /// Set on the first Update, so the music request is made once per state instance rather
        /// than every frame.
        /// </summary>
        bool _musicChecked;
        /// <summary>
        /// True from a signed-in press until the device selector is cancelled; while it is true,
        /// Update ignores the pads and the fade stops counting down.
        /// </summary>
        bool _startPressed;

        public override void Update(GameTime time)
        {
            if (!_musicChecked)
            {
                _game.Audio.PlayMusic("musicmainmenu");
                _musicChecked = true;
            }

            if (_startPressed)
            {
                return;
            }

            // Counts down 1600 per second from 512: the overlay value stays clamped at 255 for
            // about 0.16 s, then reaches 0 about 0.16 s later.
            _alphaValue -= _alphaIncrement * (float)time.ElapsedGameTime.TotalSeconds;

            // The break below stops at the first pad that reports Start or A, so that pad alone is
            // handled in this frame.
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; ++i)
            {
                bool newButtonPressed =
                    GamePadHelper.Pressed(i, Buttons.Start) ||
                    GamePadHelper.Pressed(i, Buttons.A);

                if (!newButtonPressed)
                {
                    continue;
                }

                // The pad becomes the active player even when it is not signed in, before the
                // sign-in prompt is shown.
                _game.ActivePlayer = i;
                if (!i.GetIsSignedIn())
                {
                    GamePadHelper.ShowSignIn(1, false);
                }
                else
                {
                    _startPressed = true;

                    // A ready save device that already belongs to this same pad is reused, which
                    // skips the device prompt.
                    if (_game.SaveDevice != null && _game.SaveDevice.IsReady && _game.SaveDevice.Player == i)
                    {
                        Owner.SetState(new MenuState());
                        return;
                    }

                    // Otherwise a new device is made for this pad, and both handlers are attached
                    // after the prompt call: selecting moves to MenuState, and cancelling allows
                    // another press.
                    _game.SetSaveDevice(new PlayerSaveDevice(i));
                    _game.SaveDevice.PromptForDevice();
                    _game.SaveDevice.DeviceSelectorCanceled += new EventHandler<SaveDeviceEventArgs>(SaveDevice_DeviceSelectorCanceled);

                    _game.SaveDevice.DeviceSelected += (s, e) =>
                        {
                            Owner.SetState(new MenuState());
                        };
                }

                break;
            }
        }

        /// <summary>
        /// Response Nothing makes the save device take no further step of its own. Clearing
        /// _startPressed lets Update poll the pads again, and the next press builds a fresh
        /// PlayerSaveDevice.
        /// </summary>
        void SaveDevice_DeviceSelectorCanceled(object sender, SaveDeviceEventArgs e)
        {
            _startPressed = false;
            e.Response = SaveDeviceEventResponse.Nothing;
        }

        float _alpha = 0;
        float _alphaValue = 512;
        /// <summary>
        /// Fade rate in units per second for _alphaValue; _alpha holds the prompt's current blink
        /// level.
        /// </summary>
        float _alphaIncrement = 1600;
        public override void Render(GameTime time)
        {
            // The title background video setting is applied again on every frame, before the base
            // state renders.
            BrimstoneGame.SingletonReference.VideoSetting = BackgroundVideoSetting.Title;
            base.Render(time);
            _game.Renderer.DefaultRenderOffset = Vector2.Zero;

            _game.Renderer.BeginRender();

            const string startPressString = "Press        to Begin";

            // The centre is placed 170 pixels below screen centre. The run of spaces in the string
            // leaves the gap where the button icon is drawn.
            Vector2 center = _game.Renderer.CentreScreen -
                (_game.Renderer.DefaultFont.MeasureString(startPressString) / 2f) +
                new Vector2(0, 170f);

            // The sine gives values from 0.2 to 1.8 with a period of about 1.26 s. The float Color
            // constructor saturates anything above 1, so the prompt holds full brightness for part
            // of each cycle.
            _alpha = 1f - (.8f) * ((float)Math.Sin(time.TotalGameTime.TotalSeconds * 5));
            Color c = new Color(_alpha, _alpha, _alpha, _alpha);
            _game.Renderer.RenderText(startPressString,
                center - _game.Renderer.DefaultFont.MeasureString(startPressString) * new Vector2(0, .5f),
                c, Vector2.Zero);

            // A 64x64 cell of the HUD texture, drawn around its own centre (origin 32,32) at the
            // width of "Press    " from the prompt's left edge.
            BrimstoneGame.SingletonReference.Renderer.RenderTextureAlphaBlend(_hudTexture,
                center + new Vector2(_game.Renderer.DefaultFont.MeasureString("Press    ").X, 0), 
                new Rectangle(576, 0, 64, 64), 
                c, 0f, new Vector2(32, 32), 
                BrimstoneConstants.PanelButtonScale, SpriteEffects.None, Vector2.Zero);

            if (_fadeIn)
            {
                // Clamps the fade value into byte range; for example, 400 becomes 255 and -100
                // becomes 0. Every component of the full-screen rectangle's colour uses this
                // value.
                Int32 clamp = (Int32)Math.Max(0, Math.Min(255, _alphaValue));
                _game.Renderer.RenderRectangle(
                    new Rectangle(0, 0, 1280, 720),
                    0,
                    new Color(clamp, clamp, clamp, clamp), Color.Black);
            }

            _game.Renderer.FinishRender();
        }
    }
}
