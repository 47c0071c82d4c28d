/*
 * The base for a part held by a GameObject, which sets Parent and calls Start when it is added and
 * Finish on removal.
 */
namespace Simian.Pattern
{
    public abstract class GameObjectComponent
    {
        public abstract string ComponentTypeUID
        {
            get;
        }

        public GameObject Parent
        {
            get;
            set;
        }

        protected GameObjectComponent()
        {
        }

        public abstract void Start();
        public abstract void Finish();
    }
}
