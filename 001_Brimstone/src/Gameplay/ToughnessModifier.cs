/*
 * A creature modifier that marks a creature as extra tough, with the name prefix "Stalwart ".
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
    public class ToughnessModifier : ICreatureModifier
    {
        public string NamePrefix { get { return "Stalwart "; } }
        public string NameSuffix { get { return string.Empty; } }

        public string Description
        {
            get { return "Extra Tough"; }
        }

        public void ApplyEffect(IEntity targetEntity)
        {
            // Adds half of base toughness, not total, truncated: base 15 gives +7.
            targetEntity.AddStatisticEffect(Statistic.Toughness, (int)(targetEntity.GetStatisticBase(Statistic.Toughness) * 0.5f));
        }
    }
}
