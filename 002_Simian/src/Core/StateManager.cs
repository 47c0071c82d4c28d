/*
 * Keeps states as a stack with the newest at index 0. Update visits active states from newest down
 * and stops after the first one flagged BlockUpdate. Render gathers active states down to the
 * first with BlockRender and calls them oldest first, so newer states draw on top. The lock guards
 * the list, and Render calls states only after releasing it.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using System.Collections.Generic;
#endregion

namespace Simian.Core
{
    public class StateManager
    {
        private List<State> _states = new List<State>();
        private List<State> _stateRenderList = new List<State>();

        private object _threadLock = new object();

        public void AddState(State state)
        {
            lock (_threadLock)
            {
                _states.Insert(0, state);
            }
        }

        public void Update(GameTime time)
        {
            lock (_threadLock)
            {
                foreach (State state in _states)
                {
                    if (state.Active)
                    {
                        state.Update(time);
                        if (state.BlockUpdate)
                        {
                            break;
                        }
                    }
                }
            }
        }

        public void Render(GameTime time)
        {
            _stateRenderList.Clear();
            lock (_threadLock)
            {
                foreach (State state in _states)
                {
                    if (state.Active)
                    {
                        // Inserting at the front reverses the order, so states C, B, A with B
                        // blocking render are collected as B, C.
                        _stateRenderList.Insert(0, state);
                        if (state.BlockRender)
                        {
                            break;
                        }
                    }
                }
            }
            foreach (State state in _stateRenderList)
            {
                state.Render(time);
            }
        }
    }
}
