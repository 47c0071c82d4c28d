/*
 * A container that attaches components identified by their ComponentTypeUID string and drives
 * their Start and Finish calls. Adding sets Parent and starts the component at once. Removing by
 * UID finishes, detaches and drops every match, while Dismantle finishes all and empties the list
 * without clearing Parent. Lookups scan in insertion order and return the first match, since
 * duplicate UIDs are allowed.
 */
using System.Collections.Generic;
using System.Linq;

namespace Simian.Pattern
{
    public class GameObject
    {
        public int Tag
        {
            get;
            set;
        }

        private List<GameObjectComponent> Components
        {
            get;
            set;
        }

        public GameObject()
        {
            Components = new List<GameObjectComponent>();
        }

        public void RestartComponents()
        {
            // Each component is finished and restarted in turn, so earlier ones are already
            // running again while later ones are still finished.
            for (int i = 0; i < Components.Count; i++)
            {
                Components[i].Finish();
                Components[i].Start();
            }
        }
        public void AddComponent(GameObjectComponent goc)
        {
            goc.Parent = this;
            Components.Add(goc);

            goc.Start();
        }

        public void RemoveComponent(string componentTypeUID)
        {
            int c = 0;
            while (c < Components.Count())
            {
                if (Components[c].ComponentTypeUID == componentTypeUID)
                {
                    Components[c].Finish();
                    Components[c].Parent = null;
                    // RemoveAt shifts the next item into slot c, so the index advances only when
                    // nothing was removed. With UIDs [a, b, b, c], removing b checks slots 0, 1,
                    // 1, 1.
                    Components.RemoveAt(c);
                }
                else
                {
                    c++;
                }
            }
        }

        public void Dismantle()
        {
            for (int i = 0; i < Components.Count; i++)
            {
                Components[i].Finish();
            }
            Components.Clear();
        }

        public int GetComponentIndex(string componentTypeUID)
        {
            for (int i = 0; i < Components.Count; i++)
            {
                if (Components[i].ComponentTypeUID == componentTypeUID)
                {
                    return i;
                }
            }
            // Returns -1 when nothing matches, which GetComponent(int) maps to null.
            return -1;
        }

        public GameObjectComponent GetComponent(string componentTypeUID)
        {
            for (int i = 0; i < Components.Count; i++)
            {
                if (Components[i].ComponentTypeUID == componentTypeUID)
                {
                    return Components[i];
                }
            }
            return null;
        }

        public GameObjectComponent GetComponent(int componentIndex)
        {
            if (componentIndex < 0 || componentIndex >= Components.Count())
            {
                return null;
            }

            return Components[componentIndex];
        }

        public bool HasComponent(string componentTypeUID)
        {
            for (int i = 0; i < Components.Count; i++)
            {
                if (Components[i].ComponentTypeUID == componentTypeUID)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
