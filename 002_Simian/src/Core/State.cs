/*
 * The base for a layer run by StateManager. Only Active states are visited, BlockUpdate and
 * BlockRender stop the walk past them, and subclasses override Update and Render.
 */
using Microsoft.Xna.Framework;

namespace Simian.Core
{
    public class State
    {
        public bool Active
        {
            get;
            set;
        }
        public bool BlockCheckInput
        {
            get;
            set;
        }
        public bool BlockUpdate
        {
            get;
            set;
        }
        public bool BlockRender
        {
            get;
            set;
        }

        public virtual void Update(GameTime time)
        {
        }
        public virtual void Render(GameTime time)
        {
        }
    }
}
