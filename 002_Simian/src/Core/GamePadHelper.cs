using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace Simian.Core
{
    /// <summary>
    /// Gamepad input helper with support for button press detection and vibration
    /// </summary>
    public class GamePadHelper : GameComponent
    {
        private static Game s_gameInstance;
        private static GamePadHelper s_instance;
        /// <summary>
        /// Indexed by (int)PlayerIndex, for four pads; all state is static and shared.
        /// </summary>
        private static GamePadState[] _currentState = new GamePadState[4];
        private static GamePadState[] _previousState = new GamePadState[4];
        /// <summary>
        /// Remaining vibration time in seconds for each pad; 0 means the motors are not being
        /// timed.
        /// </summary>
        private static double[] _dVibrateTime = new Double[4];
        private static bool _showSignIn = false;
        private static bool _onlineOnly = false;
        private static int _paneCount = 0;

        /// <summary>
        /// Attach GamePadHelper to the specified true Microsoft.Xna.Framework.Game instance.
        /// </summary>
        /// <param name="game">A valid instance of Microsoft.Xna.Framework.Game must be supplied.</param>
        public static GamePadHelper Attach(Game game)
        {
            if (game == null)
            {
                throw new ArgumentNullException("A valid game must be supplied");
            }

            // Only the first call attaches; later calls return the existing instance even for a
            // different game.
            if (s_instance == null)
            {
                s_gameInstance = game;
                s_instance = new GamePadHelper();
            }
            return s_instance;
        }

        /// <summary>
        /// Reads the static s_gameInstance, so it may only be constructed through Attach.
        /// </summary>
        protected GamePadHelper()
            : base(s_gameInstance)
        {
            // Registering as a game component makes XNA call Update every frame, which keeps the
            // press and release edges up to date.
            s_gameInstance.Components.Add(this);
        }

        /// <summary>
        /// Show the sign-in window
        /// </summary>
        /// <param name="paneCount">Amount of panes</param>
        /// <param name="onlineOnly">Will only show the online sign-in if set to true</param>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            _showSignIn = true;
            _paneCount = paneCount;
            _onlineOnly = onlineOnly;
        }

        public override void Update(GameTime time)
        {
            // handle sign-in
            try
            {
                // The request stays pending until the Guide is closed, so it is retried on later
                // frames.
                if (_showSignIn && !Guide.IsVisible)
                {
                    Guide.ShowSignIn(_paneCount, _onlineOnly);
                    // Cleared only after a successful show; if the Guide is already visible, the
                    // request is kept and retried.
                    _showSignIn = false;
                }
            }
            catch (GuideAlreadyVisibleException)
            {
                // we can't show sign-in because the system is busy
            }

            // Update vibration status
            for (int i = 0; i < 4; i++)
            {
                if (_dVibrateTime[i] > 0.0)
                {
                    // Counts down by the frame's elapsed seconds; e.g. 0.5 s at 60 fps stops on
                    // about the 30th frame.
                    _dVibrateTime[i] -= time.ElapsedGameTime.TotalSeconds;
                    if (_dVibrateTime[i] <= 0.0)
                    {
                        GamePad.SetVibration((PlayerIndex)i, 0.0f, 0.0f);
                        _dVibrateTime[i] = 0.0;
                    }
                }
                // Shifted every frame, so Pressed and Released are true for exactly one update.
                _previousState[i] = _currentState[i];
                _currentState[i] = GamePad.GetState((PlayerIndex)i);
            }
        }

        /// <summary>
        /// Has this button been pressed since the last update?
        /// </summary>
        public static bool Pressed(PlayerIndex playerIndex, Buttons pButton)
        {
            if (s_instance == null)
            {
                throw new ArgumentNullException("You must attach GamePadHelper to your game before using its features.\nSee Simian.Core.GamePadHelper.Attach()");
            }
            // Down now and up last frame marks a new press; holding the button does not repeat it.
            return (_currentState[(int)playerIndex].IsButtonDown(pButton) && _previousState[(int)playerIndex].IsButtonUp(pButton));

        }

        /// <summary>
        /// Has this button been released since the last update?
        /// </summary>
        public static bool Released(PlayerIndex playerIndex, Buttons pButton)
        {
            if (s_instance == null)
            {
                throw new ArgumentNullException("You must attach GamePadHelper to your game before using its features.\nSee Simian.Core.GamePadHelper.Attach()");
            }
            return (_currentState[(int)playerIndex].IsButtonUp(pButton) && _previousState[(int)playerIndex].IsButtonDown(pButton));
        }

        /// <summary>
        /// Trigger vibration for a specified amount of time at a specified vibration rate
        /// </summary>
        public static void SetVibration(PlayerIndex playerIndex, float fSeconds, float fLeftMotor, float fRightMotor)
        {
            if (s_instance == null)
            {
                throw new ArgumentNullException("You must attach GamePadHelper to your game before using its features.\nSee Simian.Core.GamePadHelper.Attach()");
            }
            // Restarting replaces any remaining time instead of adding to it. A time of 0 or less
            // never gets stopped by Update.
            _dVibrateTime[(int)playerIndex] = fSeconds;
            // Motor speeds are clamped to the range 0 to 1.
            GamePad.SetVibration(playerIndex, Math.Max(0.0f, Math.Min(1.0f, fLeftMotor)), Math.Max(0.0f, Math.Min(1.0f, fRightMotor)));
        }

        /// <summary>
        /// Trigger vibration for a specified amount of time
        /// </summary>
        public static void SetVibration(PlayerIndex playerIndex, float fSeconds)
        {
            if (s_instance == null)
            {
                throw new ArgumentNullException("You must attach GamePadHelper to your game before using its features.\nSee Simian.Core.GamePadHelper.Attach()");
            }
            SetVibration(playerIndex, fSeconds, 1.0f, 1.0f);
        }

        /// <summary>
        /// The GamePadState for the current frame of logic
        /// </summary>
        public static GamePadState CurrentState(PlayerIndex playerIndex)
        {
            if (s_instance == null)
            {
                throw new ArgumentNullException("You must attach GamePadHelper to your game before using its features.\nSee Simian.Core.GamePadHelper.Attach()");
            }
            return _currentState[(int)playerIndex];
        }

        /// <summary>
        /// The GamePadState for the previous frame of logic
        /// </summary>
        public static GamePadState PreviousState(PlayerIndex playerIndex)
        {
            if (s_instance == null)
            {
                throw new ArgumentNullException("You must attach GamePadHelper to your game before using its features.\nSee Simian.Core.GamePadHelper.Attach()");
            }
            return _previousState[(int)playerIndex];
        }
    }
}
