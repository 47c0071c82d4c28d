using System;
using Microsoft.Xna.Framework;

namespace Brimstone.Gameplay
{
    /// <summary>
    /// Base for items. Name, type and sprite are fixed at construction, while identified, cursed,
    /// level and rarity can be changed afterwards.
    /// </summary>
    public abstract class ItemBase : IItem
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ItemBase"/> is identified.
        /// </summary>
        /// <value>
        ///   <c>true</c> if identified; otherwise, <c>false</c>.
        /// </value>
        public bool IsIdentified { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ItemBase"/> is cursed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if cursed; otherwise, <c>false</c>.
        /// </value>
        public bool IsCursed { get; set; }

        /// <summary>
        /// Gets or sets the level.
        /// </summary>
        /// <value>
        /// The level.
        /// </value>
        public int Level { get; set; }

        /// <summary>
        /// Gets or sets the rarity.
        /// </summary>
        /// <value>
        /// The rarity.
        /// </value>
        public ItemRarity Rarity { get; set; }

        /// <summary>
        /// Gets the type of the item.
        /// </summary>
        /// <value>
        /// The type of the item.
        /// </value>
        public ItemType ItemType { get; private set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the requirement description.
        /// </summary>
        /// <value>
        /// The requirement description.
        /// </value>
        public string RequirementDescription { get; private set; }

        /// <summary>
        /// Gets the effect description.
        /// </summary>
        /// <value>
        /// The effect description.
        /// </value>
        public string EffectDescription { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [unique effect].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [unique effect]; otherwise, <c>false</c>.
        /// </value>
        public bool UniqueEffect { get; private set; }

        /// <summary>
        /// Gets the sprite.
        /// </summary>
        /// <value>
        /// The sprite.
        /// </value>
        public SpriteSheetFrame Sprite { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemBase" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="itemType">Type of the item.</param>
        /// <param name="uniqueEffect">if set to <c>true</c> [unique effect].</param>
        /// <param name="sprite">The sprite.</param>
        public ItemBase(string name, ItemType itemType, bool uniqueEffect, SpriteSheetFrame sprite)
        {
            // The requirement and effect text stay null until SetEffects is called, and the
            // details panel draws them directly.
            this.Name = name;
            this.ItemType = itemType;
            this.UniqueEffect = uniqueEffect;
            this.Sprite = sprite;
        }

        /// <summary>
        /// Sets the effects.
        /// </summary>
        /// <param name="requirementDesc">The requirement desc.</param>
        /// <param name="effectDesc">The effect desc.</param>
        public void SetEffects(string requirementDesc, string effectDesc)
        {
            this.RequirementDescription = requirementDesc;
            this.EffectDescription = effectDesc;
            // Setting descriptions always marks the item unique, even if the constructor did not.
            this.UniqueEffect = true;
        }

        /// <summary>
        /// Renders the specified position.
        /// </summary>
        /// <param name="position">The position.</param>
        public virtual void Render(Vector2 position)
        {
            // Draws from the shared item spritesheet, so the sprite frame has to belong to that
            // sheet.
            BrimstoneGame.SingletonReference.SpriteManager.DrawSheetFrame(this.Sprite, BrimstoneConstants.SpritesheetLookup_Items, position);
        }
    }
}
