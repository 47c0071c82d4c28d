/*
 * An effect that calls IdentifyAllItems on a player target; its description is the same fixed
 * string at every level.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Brimstone.Gameplay
{
    public class ItemIdentificationEffect : EffectBase
    {
        //  Constructor
        public ItemIdentificationEffect(string name) : base(name, false) { }

        //  EffectBase
        public override void ApplyEffect(IEntity targetEntity, int level)
        {
            // Non-player targets are ignored, and the level changes nothing.
            if (targetEntity.IsPlayer) (targetEntity as IPlayerEntity).IdentifyAllItems();
        }

        public override string EffectDescription(int level)
        {
            return BrimstoneStrings.ItemIdentificationEffectDescription;
        }
    }
}
