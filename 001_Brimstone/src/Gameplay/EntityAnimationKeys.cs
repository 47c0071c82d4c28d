/*
 * Animation slots for an entity, cast to int as SetAnimationArea indices.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Brimstone.Gameplay
{
    public enum EntityAnimationKeys
    {
        Stand,
        Walk,
        Attack,
        Cast,
        Flinch,
        Dying,
        Dead,
    }
}
