/*
 * Unequips every cursed item on a player target through IPlayerEntity.DequipAllCursedItems.
 * Non-player targets are ignored, and level is not used.
 */
namespace Brimstone.Gameplay
{
    public class ItemRemoveCurseEffect : EffectBase
    {
        public ItemRemoveCurseEffect(string name)
            : base(name, false)
        {
        }

        public override void ApplyEffect(IEntity targetEntity, int level)
        {
            if (targetEntity.IsPlayer)
            {
                ((IPlayerEntity)targetEntity).DequipAllCursedItems();
            }
        }

        public override string EffectDescription(int level)
        {
            return BrimstoneStrings.ItemRemoveCurseEffectDescription;
        }
    }
}
