using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace Brimstone.Gameplay
{
    /// <summary>
    /// Implements a creature modifier that adjusts strength by a %.
    /// </summary>
    public class StrengthModifier : ICreatureModifier
    {
        /// <summary>
        /// Gets the name to prefix the target with.
        /// </summary>
        public string NamePrefix { get { return "Formidable "; } }

        /// <summary>
        /// Gets the name to suffix the target with.
        /// </summary>
        public string NameSuffix { get { return string.Empty; } }

        /// <summary>
        /// Text shown to describe this modifier.
        /// </summary>
        public string Description { get { return "Extra Strong"; } }

        /// <summary>
        /// Applies a strength increase effect.
        /// </summary>
        /// <param name="targetEntity">The creature to increase strength on.</param>
        public void ApplyEffect(IEntity targetEntity)
        {
            // Adds half of the base strength, rounded toward zero, as an effect; a base of 15
            // gains 7. Current effects are not included in this base.
            targetEntity.AddStatisticEffect(Statistic.Strength, (int)(targetEntity.GetStatisticBase(Statistic.Strength) * 0.5f));
        }
    }
}
