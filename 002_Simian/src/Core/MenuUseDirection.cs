/*
 * Declares three direction choices: horizontal, vertical, or both.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Simian.Core
{
    public enum MenuUseDirection { Horizontal, Vertical, Both }



}
