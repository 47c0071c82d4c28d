/*
 * Item effect that sends a player back to area 0. In an area numbered above 0 it first saves the
 * player's position and area number as the portal location and floor, then starts the transition.
 * In area 0 it only shows a notification, and it ignores entities that are not players.
 */
using Microsoft.Xna.Framework;
using Simian.Core;

namespace Brimstone.Gameplay
{
    public class ItemPortalEffect : EffectBase
    {
        public ItemPortalEffect(string name)
            : base(name, false)
        {
        }

        public override void ApplyEffect(IEntity targetEntity, int level)
        {
            if (targetEntity.IsPlayer)
            {
                if (targetEntity.AreaID.Value > 0)
                {
                    GameLogic.SingletonReference.Variables.PortalLocation = targetEntity.Position;
                    GameLogic.SingletonReference.Variables.PortalFloor = targetEntity.AreaID.Value;

                    targetEntity.ThinkAreaTransition(0, new Vector2(-4 * Area.AreaScale, -4 * Area.AreaScale));
                }
                else
                {
                    GameLogic.SingletonReference.ShowNotification("The spell fizzles.");
                }
            }
        }
        
        public override string EffectDescription(int level)
        {
            return "Returns you to the dungeon entrance";
        }
    }
}
