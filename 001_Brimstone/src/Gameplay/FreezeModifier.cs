/*
 * Creature modifier that gives its creature the name prefix "Cold " and no suffix. Applying it
 * adds 15 to the creature's Freeze statistic and sets the creature's light to a translucent blue.
 */
using System;
using Microsoft.Xna.Framework;
using Simian.Core;

namespace Brimstone.Gameplay
{
    public class FreezeModifier : ICreatureModifier
    {
        public string NamePrefix
        {
            get
            {
                return "Cold ";
            }
        }

        public string NameSuffix
        {
            get
            {
                return String.Empty;
            }
        }

        public string Description
        {
            get
            {
                return "Freezes";
            }
        }

        public void ApplyEffect(IEntity targetEntity)
        {
            targetEntity.AddStatisticEffect(Statistic.Freeze, 15);
            targetEntity.Light = new Color(0, 0, 120, 200);
        }
    }
}
