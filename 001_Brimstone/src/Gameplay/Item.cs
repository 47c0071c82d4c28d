using System;
using System.IO;

namespace Brimstone.Gameplay
{
    /// <summary>
    /// An item made of a core and an optional prefix and suffix effect, each kept as an id into
    /// the ItemManager tables. The saved record holds the ids plus the item type, so a character
    /// can be loaded in the menu before any ItemManager exists; Initialize then looks the ids up.
    /// </summary>
    public class Item : IItem
    {
        private byte _level;
        private ushort? _prefixEffectId;
        private ushort _coreId;
        private ushort? _suffixEffectId;

        private IEffect _prefix;
        private IItemCore _core;
        private IEffect _suffix;

        private string _name;
        private string _unidentifiedName;
        private string _effectDescription;

        /// <summary>
        /// Gets or sets a value indicating whether the item has been identified.
        /// </summary>
        public bool IsIdentified { get; set; }

        /// <summary>
        /// An item is cursed when either affix is a curse.
        /// </summary>
        public bool IsCursed
        {
            get { return (_prefix != null && _prefix.IsCurse) || (_suffix != null && _suffix.IsCurse); }
        }

        /// <summary>
        /// Scrolls are used up, everything else is equipped.
        /// </summary>
        public ItemUseType UseType
        {
            get { return ItemType == ItemType.Scroll ? ItemUseType.Consume : ItemUseType.Equip; }
        }

        public ItemType ItemType { get; private set; }

        public ItemRarity Rarity { get; private set; }

        /// <summary>
        /// The healing of the core and both affixes together; only the healing scroll suffix has
        /// any.
        /// </summary>
        public int HealingValue
        {
            get
            {
                return _core.HealingValue +
                    (_prefix != null ? _prefix.HealingValue : 0) +
                    (_suffix != null ? _suffix.HealingValue : 0);
            }
        }

        public int Level
        {
            get { return _level; }
        }

        public int SalesValue { get; private set; }

        /// <summary>
        /// The full name, such as "Blessed Sword of Power", once identified; until then only the
        /// core is named.
        /// </summary>
        public string Name
        {
            get { return IsIdentified ? _name : _unidentifiedName; }
        }

        /// <summary>
        /// All effects once identified; until then only the core's, so a curse stays hidden.
        /// </summary>
        public string EffectDescription
        {
            get { return IsIdentified ? _effectDescription : _core.EffectDescription(Level); }
        }

        public string RequirementDescription { get; private set; }

        /// <summary>
        /// Creates a new item from ItemManager ids.
        /// </summary>
        /// <param name="level">The item level.</param>
        /// <param name="rarity">The rarity.</param>
        /// <param name="prefixEffectId">The prefix effect id, or null for none.</param>
        /// <param name="coreId">The core id.</param>
        /// <param name="suffixEffectId">The suffix effect id, or null for none.</param>
        public Item(byte level, ItemRarity rarity, ushort? prefixEffectId, ushort coreId, ushort? suffixEffectId)
        {
            _level = level;
            Rarity = rarity;
            _prefixEffectId = prefixEffectId;
            _coreId = coreId;
            _suffixEffectId = suffixEffectId;

            LookUpEffects();
        }

        /// <summary>
        /// Creates an item from a saved record. Initialize must run, once a game is in progress,
        /// before the item's effects are used.
        /// </summary>
        /// <param name="reader">The reader positioned at the record.</param>
        public Item(BinaryReader reader)
        {
            ReadFromStream(reader);
        }

        /// <summary>
        /// Looks the ids up in the current game's ItemManager, then builds the names,
        /// descriptions and sales value.
        /// </summary>
        public void Initialize()
        {
            LookUpEffects();

            _unidentifiedName = "Unidentified " + _core.Name;
            _name = _core.Name;
            if (_prefix != null)
            {
                _name = _prefix.Name + " " + _name;
            }
            if (_suffix != null)
            {
                _name = _name + " of " + _suffix.Name;
            }

            _effectDescription = JoinDescriptions(_core.EffectDescription(Level),
                _prefix != null ? _prefix.EffectDescription(Level) : string.Empty);
            _effectDescription = JoinDescriptions(_effectDescription,
                _suffix != null ? _suffix.EffectDescription(Level) : string.Empty);
            RequirementDescription = _core.RequirementDescription(Level);

            // 10 gold per level, doubled, tripled or quadrupled by rarity, which rises with each
            // affix.
            SalesValue = 10 * Level * ((int)Rarity + 1);
        }

        public bool CheckRequirement(IEntity targetEntity)
        {
            return _core.CheckRequirement(targetEntity, Level);
        }

        public void ApplyEffect(IEntity targetEntity)
        {
            _core.ApplyEffect(targetEntity, Level);
            if (_prefix != null)
            {
                _prefix.ApplyEffect(targetEntity, Level);
            }
            if (_suffix != null)
            {
                _suffix.ApplyEffect(targetEntity, Level);
            }
        }

        /// <summary>
        /// Writes level, rarity, prefix, core, suffix, identified flag and item type, in the
        /// order ReadFromStream reads them. An absent affix is a false flag with no id.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteToStream(BinaryWriter writer)
        {
            writer.Write(_level);
            writer.Write((byte)Rarity);
            writer.Write(_prefixEffectId.HasValue);
            if (_prefixEffectId.HasValue)
            {
                writer.Write(_prefixEffectId.Value);
            }
            writer.Write(_coreId);
            writer.Write(_suffixEffectId.HasValue);
            if (_suffixEffectId.HasValue)
            {
                writer.Write(_suffixEffectId.Value);
            }
            writer.Write(IsIdentified);
            writer.Write((byte)ItemType);
        }

        public void ReadFromStream(BinaryReader reader)
        {
            _level = reader.ReadByte();
            Rarity = (ItemRarity)reader.ReadByte();
            _prefixEffectId = reader.ReadBoolean() ? reader.ReadUInt16() : (ushort?)null;
            _coreId = reader.ReadUInt16();
            _suffixEffectId = reader.ReadBoolean() ? reader.ReadUInt16() : (ushort?)null;
            IsIdentified = reader.ReadBoolean();
            // The type is kept in the record because the menu places equipped items in their
            // slots before there is an ItemManager to ask.
            ItemType = (ItemType)reader.ReadByte();
        }

        /// <summary>
        /// Every field is an id, a value or a shared table entry, so a shallow copy is a full
        /// copy.
        /// </summary>
        public IItem Clone()
        {
            return (IItem)MemberwiseClone();
        }

        private void LookUpEffects()
        {
            IItemManager itemManager = GameLogic.SingletonReference.ItemManager;

            _core = itemManager.ItemCores[_coreId];
            _prefix = _prefixEffectId.HasValue ? itemManager.ItemEffects[_prefixEffectId.Value] : null;
            _suffix = _suffixEffectId.HasValue ? itemManager.ItemEffects[_suffixEffectId.Value] : null;
            ItemType = _core.ItemType;
        }

        /// <summary>
        /// Joins two descriptions with a comma, leaving out an empty one.
        /// </summary>
        private static string JoinDescriptions(string first, string second)
        {
            if (string.IsNullOrEmpty(first))
            {
                return second;
            }
            if (string.IsNullOrEmpty(second))
            {
                return first;
            }
            return first + ", " + second;
        }
    }
}
