/*
 * Shows a full-screen still image while the intro or outro cue plays, zooming slowly and fading to
 * black at the end, then hides every HUD panel. The run time is the 0.5 s fade plus 21.4 s for the
 * intro or 20.2 s for the outro. From 0.25 s after opening, A or B pulls the finish time to the
 * present, so the next frames go straight to black and close the panel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Brimstone.Hud
{
    public class GameplayHudFootagePanel : HudPanelBase
    {
        private BrimstoneGame _game;

        private readonly double _fadeTime = 0.5;

        private Texture2D _texture;

        private double _allowSkipTime;
        private double _finishTime;
        private double _startTime;
        private float _scale = 1f;

        private Cue _cue;

        public GameplayHudFootagePanel(IHud parent, string imageName, AudioClip clip)
            : base(parent, new Rectangle(0, 0, 1280, 720))
        {
            _game = BrimstoneGame.SingletonReference;

            MessageA = "Skip";

            _texture = _game.Content.Load<Texture2D>(imageName);
            // The 0.25 s delay keeps the button press that opened the panel from skipping it at
            // once.
            _allowSkipTime = BrimstoneGame.SingletonReference.LastGameTime.TotalGameTime.TotalSeconds + 0.25;
            _startTime = BrimstoneGame.SingletonReference.LastGameTime.TotalGameTime.TotalSeconds;

            _cue = _game.Audio.GetCue(clip == AudioClip.Intro ? "intro" : "outro");
            if (_cue != null)
                _cue.Play();
            
            _finishTime = BrimstoneGame.SingletonReference.LastGameTime.TotalGameTime.TotalSeconds + _fadeTime + (clip == AudioClip.Intro ? 21.4 : 20.2);
        }

        public override bool HandleInput(GameTime time)
        {
            if (time.TotalGameTime.TotalSeconds > _allowSkipTime &&
                (Simian.Core.GamePadHelper.Pressed(BrimstoneGame.SingletonReference.ActivePlayer, Buttons.B) ||
                Simian.Core.GamePadHelper.Pressed(BrimstoneGame.SingletonReference.ActivePlayer, Buttons.A)))
            {
                // Only moves the finish earlier, so a repeated press never extends the footage.
                if (_finishTime > time.TotalGameTime.TotalSeconds)
                    _finishTime = time.TotalGameTime.TotalSeconds;

                return true;
            }

            return false;
        }

        public override void Render(GameTime time)
        {
            // Zooms from 1.0 at the start to 1.3 at the finish time; halfway through, the ratio is
            // 0.5 and the scale is 1.15.
            _scale = (float)(1f + ((1 - (_finishTime - time.TotalGameTime.TotalSeconds) / (_finishTime - _startTime)) * 0.3f));
            
            _game.Renderer.RenderTextureAlphaBlend(_texture, new Vector2(_texture.Width/2, _texture.Height/2),
                null,
                Color.White,
                0f,
                new Vector2(_texture.Width / 2, _texture.Height / 2), new Vector2(_scale), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, Vector2.Zero);

            // Black fades in over the last 0.7 s: with 0.35 s left the alpha is 0.5, and once the
            // finish time has passed it is fully opaque.
            float alpha = 1f - MathHelper.Max(0, MathHelper.Min(1f, (float)((_finishTime - time.TotalGameTime.TotalSeconds) / (_fadeTime + 0.2f))));
            _game.Renderer.RenderRectangle(new Rectangle(0, 0, 1280, 720), 0, new Color(0f, 0f, 0f, alpha), Color.Transparent, Vector2.Zero);

            // The cue is stopped and released first, so hiding the panels does not leave the music
            // playing.
            if (time.TotalGameTime.TotalSeconds > _finishTime)
            {
                if (_cue != null)
                {
                    if (_cue.IsPlaying)
                        _cue.Stop(AudioStopOptions.Immediate);

                    _cue = null;
                }


                Parent.HideAllPanels();
            }
        }
    }
}
