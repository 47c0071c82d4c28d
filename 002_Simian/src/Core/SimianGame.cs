/*
 * A Game subclass that keeps its one live instance in a static reference and owns a Renderer2D and
 * an Audio2D. Constructing another while the reference is set throws. LoadContent loads the
 * renderer and then the audio, and Update runs the base update before driving the audio engine.
 */
using Microsoft.Xna.Framework;

namespace Simian.Core
{
    public class SimianGame : Game
    {
        public static SimianGame SingletonReference
        {
            get;
            private set;
        }
        public Renderer2D Renderer
        {
            get;
            private set;
        }
        public Audio2D Audio
        {
            get;
            private set;
        }

        public SimianGame(bool vSyncEnabled) : this(vSyncEnabled, 1280, 720)
        {
        }

        public SimianGame(bool vSyncEnabled, int width, int height)
        {
            if (SingletonReference != null)
            {
                throw new System.Exception("SimianGame instance already exists!");
            }
            SingletonReference = this;
            Renderer = new Renderer2D(this, width, height, vSyncEnabled);
            Audio = new Audio2D();

            // With a variable time step, Update runs once per frame with a varying elapsed time.
            IsFixedTimeStep = false;

            Content.RootDirectory = "Content";
        }
        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            Renderer.LoadContent();
            Audio.LoadContent();
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            // base.Update runs the registered game components, such as an attached GamePadHelper,
            // before the audio update.
            base.Update(gameTime);
            Audio.Update();
        }

        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
