/*
 * A generic gamepad-driven selection list. HandleInput is called once per frame after
 * GamePadHelper has updated, and it reads each pad's newly pressed buttons and left stick. It
 * raises ItemSelected for the select button, or moves the index by one and raises
 * ItemSelectionChanged. The index is clamped to the list on every read and write, and movement
 * repeats only after a delay while a direction stays held. GamePadHelper must be attached, since
 * its calls throw otherwise, and the list is held by reference and never modified.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Simian.Core
{
    public class BasicMenu<T>
    {
        /// <summary>
        /// Both events pass the pad that acted and the index after the move or at selection.
        /// </summary>
        public delegate void ItemSelectionHandler(PlayerIndex player, int itemSelected);
        public event ItemSelectionHandler ItemSelectionChanged;
        public event ItemSelectionHandler ItemSelected;

        private Buttons _selectItemButton;
        private List<T> _items;

        /// <summary>
        /// This can go stale when the list shrinks, and the SelectedItemIndex getter pulls it back.
        /// </summary>
        private int _selectedItemIndex;

        public Buttons SelectItemButton
        {
            get
            {
                return _selectItemButton;
            }
            set
            {
                _selectItemButton = value;
            }
        }
        /// <summary>
        /// A stick deflection on an axis, from 0 to 1, must exceed this to count as a push.
        /// </summary>
        public float LeftStickDeadZone
        {
            get;
            set;
        }
        /// <summary>
        /// This is the number of milliseconds between repeated moves while the same direction is
        /// held, compared against total game time.
        /// </summary>
        public double SelectionChangeTimeDelay
        {
            get;
            set;
        }
        public bool ActivePlayerIndexInputOnly
        {
            get;
            set;
        }
        public PlayerIndex ActivePlayerIndex
        {
            get;
            set;
        }

        public List<T> Items
        {
            get
            {
                return _items;
            }
            set
            {
                // The index goes back to the first row without a clamp, so a list that is filled
                // in place after it is given also starts there; it is clamped when read.
                _items = value;
                _selectedItemIndex = 0;
            }
        }
        public MenuUseDirection Direction
        {
            get;
            set;
        }
        public int SelectedItemIndex
        {
            get
            {
                // With an empty list this sets the index to -1, which SelectedItem turns into
                // default(T).
                if (Items != null && _selectedItemIndex >= Items.Count)
                {
                    _selectedItemIndex = Items.Count - 1;
                }
                return _selectedItemIndex;
            }
            set
            {
                // Values are clamped, not wrapped: from the last of 5 items, adding 1 stays at 4.
                if (value < 0)
                {
                    _selectedItemIndex = 0;
                }
                else if (Items != null && value >= Items.Count)
                {
                    _selectedItemIndex = Items.Count - 1;
                }
                else
                {
                    _selectedItemIndex = value;
                }
            }
        }
        public T SelectedItem
        {
            get
            {
                if (SelectedItemIndex >= 0 && SelectedItemIndex < Items.Count)
                {
                    return Items[SelectedItemIndex];
                }
                return default(T);
            }
        }

        public BasicMenu(List<T> menuItems)
            : this(menuItems, MenuUseDirection.Vertical)
        {
        }
        public BasicMenu(List<T> menuItems, MenuUseDirection direction)
        {
            ActivePlayerIndexInputOnly = false;
            ActivePlayerIndex = PlayerIndex.One;
            Items = menuItems;
            Direction = direction;

            SelectItemButton = Buttons.A;
            LeftStickDeadZone = 0.3f;
            SelectionChangeTimeDelay = 300.0;
        }

        /// <summary>
        /// This is shared by all pads, so a move on any pad delays repeats on every pad whose
        /// direction is unchanged.
        /// </summary>
        private double _nextSelectionChangeTime;
        /// <summary>
        /// A change of direction, including letting go, skips the repeat delay so the next move is
        /// immediate. Each player's pad keeps its own.
        /// </summary>
        private int[] _lastSelectionDirection = new int[4];
        public void HandleInput(GameTime time)
        {
            if (ActivePlayerIndexInputOnly)
            {
                CheckInput(time, ActivePlayerIndex);
            }
            else
            {
                // The loop stops at the first pad that selected or moved, so one frame acts for at
                // most one pad. Later pads are not read and keep their stored direction.
                for (PlayerIndex p = PlayerIndex.One; p <= PlayerIndex.Four; p++)
                {
                    if (CheckInput(time, p))
                    {
                        break;
                    }
                }
            }
        }

        private bool CheckInput(GameTime time, PlayerIndex p)
        {
            if (GamePadHelper.Pressed(p, SelectItemButton))
            {
                if (ItemSelected != null)
                {
                    ItemSelected(p, SelectedItemIndex);
                }
                // Returning before the direction checks means a select frame never also moves.
                return true;
            }

            int selectionDirection = 0;
            if (Direction == MenuUseDirection.Vertical)
            {
                if (Math.Abs(GamePadHelper.CurrentState(p).ThumbSticks.Left.Y) > LeftStickDeadZone)
                {
                    // Stick up is positive Y, so it is negated to make up step back to a lower
                    // index.
                    selectionDirection = -Math.Sign(GamePadHelper.CurrentState(p).ThumbSticks.Left.Y);
                }

                // D-Pad up or down
                if (GamePadHelper.Pressed(p, Buttons.DPadDown))
                {
                    // The d-pad overrides the stick and counts only on the frame it goes down, so
                    // holding it moves once. On the next frame the direction reads 0, which
                    // differs from the stored value but adds nothing. Up is checked last, so it
                    // wins if both are pressed.
                    selectionDirection = 1;
                }
                if (GamePadHelper.Pressed(p, Buttons.DPadUp))
                {
                    selectionDirection = -1;
                }
            }
            else if (Direction == MenuUseDirection.Both)
            {
                // Either axis moves: up and left go back, down and right go forward.
                Vector2 stick = GamePadHelper.CurrentState(p).ThumbSticks.Left;
                if (Math.Abs(stick.Y) > LeftStickDeadZone)
                {
                    selectionDirection = -Math.Sign(stick.Y);
                }
                // X is checked after Y, so on a diagonal the horizontal push decides.
                if (Math.Abs(stick.X) > LeftStickDeadZone)
                {
                    selectionDirection = Math.Sign(stick.X);
                }
                if (GamePadHelper.Pressed(p, Buttons.DPadDown) || GamePadHelper.Pressed(p, Buttons.DPadRight))
                {
                    selectionDirection = 1;
                }
                if (GamePadHelper.Pressed(p, Buttons.DPadUp) || GamePadHelper.Pressed(p, Buttons.DPadLeft))
                {
                    selectionDirection = -1;
                }
            }
            else if (Direction == MenuUseDirection.Horizontal)
            {
                if (Math.Abs(GamePadHelper.CurrentState(p).ThumbSticks.Left.X) > LeftStickDeadZone)
                {
                    selectionDirection = Math.Sign(GamePadHelper.CurrentState(p).ThumbSticks.Left.X);
                }

                // D-Pad left or right
                if (GamePadHelper.Pressed(p, Buttons.DPadRight))
                {
                    selectionDirection = 1;
                }
                if (GamePadHelper.Pressed(p, Buttons.DPadLeft))
                {
                    selectionDirection = -1;
                }
            }

            bool hasSelectionChanged = false;
            // Trace with the stick held down from t = 1000 ms. The first frame's 1 differs from
            // the stored 0, so it moves and sets the next time to 1300. Later frames with the same
            // 1 wait until a frame after 1300.
            if (time.TotalGameTime.TotalMilliseconds > _nextSelectionChangeTime || selectionDirection != _lastSelectionDirection[(int)p])
            {
                int oldSelectedItemIndex = SelectedItemIndex;
                SelectedItemIndex += selectionDirection;
                // At either end the clamped index stays put, so no event fires and the delay does
                // not restart.
                if (SelectedItemIndex != oldSelectedItemIndex)
                {
                    _nextSelectionChangeTime = time.TotalGameTime.TotalMilliseconds + SelectionChangeTimeDelay;

                    if (ItemSelectionChanged != null)
                    {
                        ItemSelectionChanged(p, SelectedItemIndex);
                    }

                    hasSelectionChanged = true;
                }
            }
            // Stored per player, so a neutral pad checked later does not reset the direction
            // another pad holds.
            _lastSelectionDirection[(int)p] = selectionDirection;
            return hasSelectionChanged;
        }
    }
}
