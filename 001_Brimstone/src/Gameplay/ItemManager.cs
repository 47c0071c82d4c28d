/*
 * Builds two fixed lookup tables in the constructor, one of item effects and one of item cores,
 * and records the index ranges that group them. After construction the loot methods only read
 * those tables and ranges. Items are built as Item(level, rarity, prefix, core, suffix) with
 * ushort indices into the tables, so the order of construction fixes every ID. The Create*Loot
 * methods choose a count and a mix, CreateLoot draws weighted item types, and the per-type Create
 * methods choose a core range. GenerateItem then rolls the core, the affixes and the rarity. All
 * randomness comes from the shared BrimstoneGame.SingletonReference.Random, so the number and
 * order of draws shape every result.
 */
using System;
using System.Collections.Generic;
namespace Brimstone.Gameplay
{
    public class ItemManager : IItemManager, IDisposable
    {
        // Prefix and Suffix range variables
        private int _prefixEffectStart;
        /// <summary>
        /// Every Start/End pair is a half-open range: Start is the first table index of the group,
        /// and End is the counter value right after the group's last add, one past its last entry.
        /// The prefix effects fill indices 0 to 8, so this pair is 0 and 9.
        /// </summary>
        private int _prefixEffectEnd;
        /// <summary>
        /// The suffix effects fill indices 9 to 22, giving 9 and 23; GenerateItem draws suffixes
        /// only from this range.
        /// </summary>
        private int _suffixEffectStart;
        private int _suffixEffectEnd;
        /// <summary>
        /// Scroll effects span 23 to 28 (three heals, Return, Knowing, Purity) with End 29. The
        /// Dazing effect at 29 sits just past the range, so CreateScroll never rolls it.
        /// </summary>
        private int _scrollEffectStart;
        private int _scrollEffectEnd;
        /// <summary>
        /// Holy and Frost occupy 36 and 37, with End 38; GenerateItem draws from here only when the
        /// core is a weapon.
        /// </summary>
        private int _patch1PrefixEffectStart;
        private int _patch1PrefixEffectEnd;

        // ItemCore ID ranges
        #region Item Core Ranges
        private int _weaponCoreStart;
        /// <summary>
        /// Core ranges as built: weapons 0 to 5, armor 6 to 8, helms 9 to 13, off-hands 14 to 16,
        /// boots 17 to 19, amulets 20 to 21. The patch1 pairs cover weapons 49 to 50 and the single
        /// off-hand core 51.
        /// </summary>
        private int _weaponCoreEnd;
        private int _armorCoreStart;
        private int _armorCoreEnd;
        private int _bootsCoreStart;
        private int _bootsCoreEnd;
        private int _amuletCoreStart;
        private int _amuletCoreEnd;
        private int _offHandCoreStart;
        private int _offHandCoreEnd;
        private int _helmCoreStart;
        private int _helmCoreEnd;
        private int _patch1WeaponCoreStart;
        private int _patch1WeaponCoreEnd;
        private int _patch1offHandCoreStart;
        private int _patch1offHandCoreEnd;
        #endregion

        // Scroll core range
        private int _scrollCore;
        /// <summary>
        /// Index of Lesser Healing (23), the first scroll effect; together with _scrollCore (core
        /// 22) it gives the fixed healing scroll used by the start and trader loot.
        /// </summary>
        private int _scrollHealEffect;

        // Mid-boss reward pattern
        private int _midBossEffect;
        /// <summary>
        /// These cover cores 23 to 26 (Claw, Tooth, Plating, Spike), and the effect at 30 goes in
        /// the prefix slot of every mid-boss item.
        /// </summary>
        private int _midBossItemStart;
        private int _midBossItemEnd;

        /// <summary>
        /// These arrays are indexed by BrimstoneGame.SingletonReference.Difficulty, so the
        /// difficulty must be 0 to 3. Slot d holds the named effect and the core range for that
        /// difficulty; for example, d = 0 gives effect 32 and cores 32 to 35.
        /// </summary>
        private int[] _endGameEffect = new int[4];
        private int[] _endGameItemStart = new int[4];
        private int[] _endGameItemEnd = new int[4];

        // Item core ids for the starting loot pack
        private List<int> _startItemIDs;

        // Counters per item property
        private int _itemEffectCount;
        /// <summary>
        /// Both counters are also the next free index: each add writes at the counter and then
        /// increments it, so a range field read between adds captures exactly the entries in
        /// between.
        /// </summary>
        private int _itemCoreCount;

        /// <summary>
        /// Sized to ushort.MaxValue because items hold indices as ushort; only the first 52 core
        /// slots and 38 effect slots are filled, and the rest stay null.
        /// </summary>
        public IItemCore[] ItemCores{ get; private set; }
        public IEffect[] ItemEffects{ get; private set; }
        /// <summary>
        /// Index of the Dazing effect (29), which sets Statistic.Frozen by 1, exposed publicly by
        /// index rather than through a range.
        /// </summary>
        public int FreezeEffectID { get; private set; }

        /// <summary>
        /// Registration order is the ID scheme. Inserting an entry anywhere shifts the index of
        /// everything added after it, along with the range fields and any stored ushort IDs. New
        /// entries therefore belong at the end, or every later range must be rechecked.
        /// </summary>
        public ItemManager()
        {
            _startItemIDs = new List<int>();
            ItemCores = new IItemCore[ushort.MaxValue];
            ItemEffects = new IEffect[ushort.MaxValue];
            _prefixEffectStart = _itemEffectCount;

            // Item prefix creation starts here
            // uses prefix effect ranges as they are added
            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("Blessed",
                Statistic.LifeRegeneration, 1);

            // Prefixes come in opposing pairs on the same statistic, such as Accuracy -13 and +13.
            // All nine, Blessed included, lie in the range GenerateItem draws from, so each has
            // the same chance.
            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("Warped",
                Statistic.Accuracy, -13);

            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("Balanced",
                Statistic.Accuracy, 13);

            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("Clunky",
                Statistic.Evasion, -13);

            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("Deft",
                Statistic.Evasion, 13);

            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("Putrid",
                Statistic.MaxLife, -2);

            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("Lush",
                Statistic.MaxLife, 2);

            ItemEffects[_itemEffectCount++] = new ItemMoveSpeedEffect("Sluggish",
                .8f);

            ItemEffects[_itemEffectCount++] = new ItemMoveSpeedEffect("Nimble",
                1.2f);

            // the above was the last prefix effect
            _prefixEffectEnd = _itemEffectCount;

            // Suffixes start where prefixes end, so the two ranges never overlap and an effect
            // index shows which group it came from.
            _suffixEffectStart = _itemEffectCount;

            // Item suffix creation starts here
            // uses suffix range as they are added
            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("Sloth",
                Statistic.Dexterity, -1);

            // Each attribute gets three suffixes, -1, +1 and +2, so positive rolls outnumber
            // negative ones two to one. Magical resistance is the exception, with only -30 and
            // +30.
            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("Quickness",
                Statistic.Dexterity, 1);

            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("the Hart",
                Statistic.Dexterity, 2);

            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("Weakness",
                Statistic.Strength, -1);

            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("Power",
                Statistic.Strength, 1);

            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("the Ogre",
                Statistic.Strength, 2);

            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("Denial",
                Statistic.Magic, -1);

            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("Truth",
                Statistic.Magic, 1);

            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("Aletheia",
                Statistic.Magic, 2);

            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("Vulnerability",
                Statistic.Toughness, -1);

            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("Resilience",
                Statistic.Toughness, 1);

            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("the Bison",
                Statistic.Toughness, 2);

            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("Shame",
                Statistic.MagicalResistance, -30);

            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("Pride",
                Statistic.MagicalResistance, 30);

            // The above was the last added suffix effect
            // here ends the suffix range
            _suffixEffectEnd = _itemEffectCount;

            // Scroll effect ID range starts here.
            _scrollEffectStart = _itemEffectCount;

            // The heal index is taken at the start of the scroll range, so it names the first
            // scroll effect, Lesser Healing with 50.
            _scrollHealEffect = _itemEffectCount;

            ItemEffects[_itemEffectCount++] = new ItemLifeGainEffect("Lesser Healing", 50);
            ItemEffects[_itemEffectCount++] = new ItemLifeGainEffect("Healing", 100);
            ItemEffects[_itemEffectCount++] = new ItemLifeGainEffect("Greater Healing", 150);

            // These three scroll effects take no amount; they share the scroll range with the
            // heals, so CreateScroll picks any of the six with the same chance.
            ItemEffects[_itemEffectCount++] = new ItemPortalEffect("Return");
            ItemEffects[_itemEffectCount++] = new ItemIdentificationEffect("Knowing");
            ItemEffects[_itemEffectCount++] = new ItemRemoveCurseEffect("Purity");

            // Closing the scroll range before Dazing keeps the freeze effect out of random scrolls
            // while still giving it a fixed index.
            _scrollEffectEnd = _itemEffectCount;
            FreezeEffectID = _itemEffectCount;

            ItemEffects[_itemEffectCount++] = new ItemStatisticEffect("Dazing",
                Statistic.Frozen, 1);

            //Various Named Effets
            _midBossEffect = _itemEffectCount;
            ItemEffects[_itemEffectCount++] = new MidBossEffect();
            ItemEffects[_itemEffectCount++] = new ExploitedEndGameEffect();

            // Each end-game effect index is stored in its difficulty slot: 32, 33, 34 and 35 for
            // slots 0 to 3.
            _endGameEffect[0] = _itemEffectCount;
            ItemEffects[_itemEffectCount++] = new EndGameEffect1();

            _endGameEffect[1] = _itemEffectCount;
            ItemEffects[_itemEffectCount++] = new EndGameEffect2();

            _endGameEffect[2] = _itemEffectCount;
            ItemEffects[_itemEffectCount++] = new EndGameEffect3();

            _endGameEffect[3] = _itemEffectCount;
            ItemEffects[_itemEffectCount++] = new EndGameEffect4();

            // Added with patch 1

            // Pah1 Prefix Extras
            this._patch1PrefixEffectStart = this._itemEffectCount;
            // Holy and Frost set a magic action type rather than a statistic. They sit outside the
            // main prefix range, so only GenerateItem's weapon branch and CreateTestLoot reach
            // them.
            this.ItemEffects[this._itemEffectCount++] = new ItemMagicTypeEffect("Holy", MagicActionType.Heal);
            this.ItemEffects[this._itemEffectCount++] = new ItemMagicTypeEffect("Frost", MagicActionType.Ice);
            this._patch1PrefixEffectEnd = this._itemEffectCount;
            // End patch 1 prefix extras



            //Item core creation starts here
            //uses item core ranges as they are added

            _weaponCoreStart = _itemCoreCount;

            ItemCores[_itemCoreCount++] = new ItemWeaponCore("Blade", 1, 4,
                Statistic.Dexterity, 2.6f, WeaponType.Physical, 1.2f);

            ItemCores[_itemCoreCount++] = new ItemWeaponCore("Dagger", 1, 3,
                Statistic.Dexterity, 2.5f, WeaponType.Physical, 1.3f);
            // The start ID is recorded after the Dagger's increment, so it holds the next index,
            // 2, which the Sword takes. Likewise the later adds record Cuirass (7) and Boots (18),
            // not the core just above them.
            _startItemIDs.Add(_itemCoreCount);

            ItemCores[_itemCoreCount++] = new ItemWeaponCore("Sword",  3, 1,
                Statistic.Strength, 2.5f, WeaponType.Physical, 1f);

            ItemCores[_itemCoreCount++] = new ItemWeaponCore("Scimitar",  3, 2,
                Statistic.Strength, 3f, WeaponType.Physical, .9f);

            ItemCores[_itemCoreCount++] = new ItemWeaponCore("Wand", 1, 2, Statistic.Magic,
                4.1f, WeaponType.Magical, 1.2f);

            ItemCores[_itemCoreCount++] = new ItemWeaponCore("Rod",2, 1, Statistic.Magic,
                4.2f, WeaponType.Magical, 1f);

            _weaponCoreEnd = _itemCoreCount;

            // itemType is reassigned before each armor-like group, so the same ItemArmorCore
            // constructor yields body armor, helms, off-hands and boots.
            ItemType itemType = ItemType.Armor;

            _armorCoreStart = _itemCoreCount;

            ItemCores[_itemCoreCount++] = new ItemArmorCore("Platemail", itemType, Statistic.Strength,
                2.5f, ResistType.Physical, 100f, 8f);
            _startItemIDs.Add(_itemCoreCount);

            ItemCores[_itemCoreCount++] = new ItemArmorCore("Cuirass", itemType, Statistic.Dexterity,
                2.5f, ResistType.Physical, 50f, 16f);

            ItemCores[_itemCoreCount++] = new ItemArmorCore("Robe", itemType, Statistic.Magic, 2.5f,
                ResistType.Magical, 50f, 4f);

            _armorCoreEnd = _itemCoreCount;

            itemType = ItemType.Helm;

            _helmCoreStart = _itemCoreCount;

            ItemCores[_itemCoreCount++] = new ItemArmorCore("Hood", itemType, Statistic.Magic, 1.7f,
                ResistType.Magical, 3f, 4f);

            ItemCores[_itemCoreCount++] = new ItemArmorCore("Headband", itemType, Statistic.Magic, 1.9f,
                ResistType.Magical, 5f, 1.6f);

            ItemCores[_itemCoreCount++] = new ItemArmorCore("Cap", itemType, Statistic.Dexterity, 1.7f,
                ResistType.Physical, 2f, 4f);

            ItemCores[_itemCoreCount++] = new ItemArmorCore("Sallet", itemType, Statistic.Strength, 1.7f,
                ResistType.Physical, 4f, 2f);

            ItemCores[_itemCoreCount++] = new ItemArmorCore("Hounskull", itemType, Statistic.Strength, 1.9f,
                ResistType.Physical, 5f, 2.4f);

            _helmCoreEnd = _itemCoreCount;

            itemType = ItemType.OffHand;

            _offHandCoreStart = _itemCoreCount;

            ItemCores[_itemCoreCount++] = new ItemArmorCore("Tome", itemType, Statistic.Magic, 1.7f,
                ResistType.Magical, 4f, 1.6f);

            ItemCores[_itemCoreCount++] = new ItemArmorCore("Buckler", itemType, Statistic.Strength, 1.7f,
                ResistType.Physical, 2f, 4f);

            ItemCores[_itemCoreCount++] = new ItemArmorCore("Kiteshield", itemType, Statistic.Strength, 1.9f,
                ResistType.Physical, 3f, 4.8f);

            _offHandCoreEnd = _itemCoreCount;

            itemType = ItemType.Boots;

            _bootsCoreStart = _itemCoreCount;

            ItemCores[_itemCoreCount++] = new ItemArmorCore("Slippers", itemType, Statistic.Magic, 1.7f,
                ResistType.Magical, 2f, 3.2f);
            _startItemIDs.Add(_itemCoreCount);

            ItemCores[_itemCoreCount++] = new ItemArmorCore("Boots", itemType, Statistic.Dexterity, 2f,
                ResistType.Physical, 3f, 2f);

            ItemCores[_itemCoreCount++] = new ItemArmorCore("Sabatons", itemType, Statistic.Strength, 2f,
                ResistType.Physical, 5f, 1.2f);

            _bootsCoreEnd = _itemCoreCount;

            itemType = ItemType.Amulet;

            _amuletCoreStart = _itemCoreCount;

            // Charm cores carry no statistic or resistance values; CreateAmulet forces a suffix on
            // every amulet.
            ItemCores[_itemCoreCount++] = new ItemCharmCore("Charm", itemType);
            ItemCores[_itemCoreCount++] = new ItemCharmCore("Talisman", itemType);

            _amuletCoreEnd = _itemCoreCount;

            // A single core, 22, serves every scroll; what a scroll does comes from the effect
            // stored in its suffix slot.
            _scrollCore = _itemCoreCount;

            // Scroll core ranges, technically I'm making a range of
            // one, but in case we want to add more scroll cores later it
            // won't be a bother.
            ItemCores[_itemCoreCount++] = new ItemScrollCore("Scroll");

            // The mid-boss range spans indices 23 to 26 and mixes item types, so a mid-boss drop
            // can be a weapon, an amulet or an off-hand.
            _midBossItemStart = _itemCoreCount;
            ItemCores[_itemCoreCount++] = new ItemWeaponCore("Claw", 4, 3,
                Statistic.Strength, 3.3f, WeaponType.Physical, 1.1f);
            ItemCores[_itemCoreCount++] = new ItemCharmCore("Tooth", ItemType.Amulet);
            ItemCores[_itemCoreCount++] = new ItemArmorCore("Plating", ItemType.OffHand,
                Statistic.Strength, 2f, ResistType.Physical, 4f, 1.6f);
            ItemCores[_itemCoreCount++] = new ItemWeaponCore("Spike", 3, 2,
                Statistic.Magic, 4.3f, WeaponType.Magical, 1f);
            _midBossItemEnd = _itemCoreCount;

            // Cores 27 to 31 fall between the mid-boss and end-game ranges and belong to no range
            // field, so none of the random pickers here select them.
            ItemCores[_itemCoreCount++] = new ItemArmorCore("Vision", ItemType.Helm,
                Statistic.Strength, 2f, ResistType.Physical, 14f, 4f);
            ItemCores[_itemCoreCount++] = new ItemWeaponCore("Focus", 2, 2,
                Statistic.Magic, 4.2f, WeaponType.Magical, 1.25f);
            ItemCores[_itemCoreCount++] = new ItemArmorCore("Path", ItemType.Boots,
                Statistic.Strength, 2.3f, ResistType.Physical, 9f, 2.08f);
            ItemCores[_itemCoreCount++] = new ItemArmorCore("Ward", ItemType.OffHand,
                Statistic.Magic, 2.1f, ResistType.Magical, 5f, 7.76f);
            ItemCores[_itemCoreCount++] = new ItemArmorCore("Resolve", ItemType.OffHand,
                Statistic.Strength, 2.1f, ResistType.Physical, 7f, 4.48f);


            // Each end-game range holds the drops for one difficulty: 32 to 35, 36 to 39, 40 to 45
            // and 46 to 48. Because the sizes differ, the chance of a given core is one in four,
            // four, six or three depending on difficulty.
            _endGameItemStart[0] = _itemCoreCount;
            ItemCores[_itemCoreCount++] = new ItemArmorCore("Guide", ItemType.Helm,
                Statistic.Strength, 2.1f, ResistType.Physical, 15f, 4f);
            ItemCores[_itemCoreCount++] = new ItemWeaponCore("Reality", 2, 2,
                Statistic.Magic, 4.3f, WeaponType.Magical, 1.3f);
            ItemCores[_itemCoreCount++] = new ItemArmorCore("Belief", ItemType.OffHand,
                Statistic.Strength, 2.1f, ResistType.Physical, 8f, 4.8f);
            ItemCores[_itemCoreCount++] = new ItemWeaponCore("Touch", 2, 2,
                Statistic.Dexterity, 2.7f, WeaponType.Ranged, 1.5f);
            _endGameItemEnd[0] = _itemCoreCount;

            _endGameItemStart[1] = _itemCoreCount;
            ItemCores[_itemCoreCount++] = new ItemArmorCore("Fate", ItemType.Boots,
                Statistic.Strength, 2.6f, ResistType.Physical, 10f, 2.4f);
            ItemCores[_itemCoreCount++] = new ItemWeaponCore("Edge", 2, 2,
                Statistic.Strength, 4.3f, WeaponType.Physical, 1.3f);
            ItemCores[_itemCoreCount++] = new ItemArmorCore("Confidence", ItemType.OffHand,
                Statistic.Magic, 2.1f, ResistType.Magical, 6f, 8f);
            ItemCores[_itemCoreCount++] = new ItemCharmCore("Key", ItemType.Amulet);
            _endGameItemEnd[1] = _itemCoreCount;

            _endGameItemStart[2] = _itemCoreCount;
            ItemCores[_itemCoreCount++] = new ItemArmorCore("Glow", ItemType.Helm,
                Statistic.Magic, 2f, ResistType.Magical, 14f, 2.8f);
            ItemCores[_itemCoreCount++] = new ItemWeaponCore("Light", 2, 2,
                Statistic.Magic, 4.2f, WeaponType.Magical, 1.25f);
            ItemCores[_itemCoreCount++] = new ItemArmorCore("Roots", ItemType.Boots,
                Statistic.Magic, 2.3f, ResistType.Magical, 9f, 2.08f);
            ItemCores[_itemCoreCount++] = new ItemArmorCore("Orb", ItemType.OffHand,
                Statistic.Magic, 2.1f, ResistType.Magical, 5f, 7.2f);
            ItemCores[_itemCoreCount++] = new ItemCharmCore("Gift", ItemType.Amulet);
            ItemCores[_itemCoreCount++] = new ItemWeaponCore("Hand", 4, 1,
                Statistic.Dexterity, 2.7f, WeaponType.Ranged, 1.3f);
            _endGameItemEnd[2] = _itemCoreCount;


            _endGameItemStart[3] = _itemCoreCount;
            ItemCores[_itemCoreCount++] = new ItemArmorCore("Crown", ItemType.Helm,
                Statistic.Strength, 2f, ResistType.Magical, 14f, 4f);
            ItemCores[_itemCoreCount++] = new ItemArmorCore("Carapace", ItemType.Armor,
                Statistic.Strength, 2.65f, ResistType.Physical, 110f, 9.6f);
            ItemCores[_itemCoreCount++] = new ItemArmorCore("Disc", ItemType.OffHand,
                Statistic.Magic, 2.1f, ResistType.Physical, 7f, 4.48f);
            _endGameItemEnd[3] = _itemCoreCount;

            // The patch1 weapon range, 49 to 50, is reachable only through the weighted branch in
            // CreateWeapon.
            this._patch1WeaponCoreStart = this._itemCoreCount;
            this.ItemCores[this._itemCoreCount++] = new ItemWeaponCore("Dart", 1, 4, Statistic.Dexterity, 2.5f, WeaponType.Ranged, 1.2f);
            this.ItemCores[this._itemCoreCount++] = new ItemWeaponCore("Trombash", 1, 3, Statistic.Dexterity, 2.4f, WeaponType.Ranged, 1.3f);
            this._patch1WeaponCoreEnd = this._itemCoreCount;

            this._patch1offHandCoreStart = this._itemCoreCount;
            // This Buckler is a separate core at 51 with a different statistic and different
            // values from the one at 15; CreateOffHand picks it as the only patch1 off-hand.
            this.ItemCores[this._itemCoreCount++] = new ItemArmorCore("Buckler", ItemType.OffHand, Statistic.Dexterity, 1.7f,
                ResistType.Physical, 1f, 20f);
            this._patch1offHandCoreEnd = this._itemCoreCount;
        }

        /// <summary>
        /// Resets the effect counter; the tables, the core counter and all range fields keep their
        /// values.
        /// </summary>
        public void Dispose()
        {
            _itemEffectCount = 0;
            _itemEffectCount = 0;
        }

        /// <summary>
        /// Returns two Common level 1 Blades (core 0), one with Holy (36) and one with Frost (37)
        /// as prefix and no suffix. Unlike the other builders, it calls neither Initialize nor
        /// IsIdentified.
        /// </summary>
        public List<IItem> CreateTestLoot()
        {
            List<IItem> loot = new List<IItem>();

            loot.Add(new Item(1, ItemRarity.Common, (ushort)_patch1PrefixEffectStart, (ushort)_weaponCoreStart, null));
            loot.Add(new Item(1, ItemRarity.Common, (ushort)(_patch1PrefixEffectStart + 1), (ushort)_weaponCoreStart, null));

            return loot;
        }

        public List<IItem> CreateStartLoot()
        {
            List<IItem> loot = new List<IItem>(_startItemIDs.Count + 2);

            Item item;

            // One item per recorded start ID (Sword, Cuirass, Boots), followed by four healing
            // scrolls, for seven items in all.
            foreach(int core in _startItemIDs)
            {
                // Start items have no prefix or suffix and so stay Common; they are initialized,
                // but IsIdentified is not set here.
                item = new Item(1, ItemRarity.Common, null, (ushort)core, null);
                item.Initialize();
                loot.Add(item);
            }

            for(int i = 0; i < 4; ++i)
            {
                // Healing scrolls are built at level 1, matching the start items.
                loot.Add(CreateHealingScroll(1));
            }

            return loot;
        }

        public List<IItem> CreateTraderLoot(byte level)
        {
            // Minimum and maximum are both 11, so CreateLoot makes 12 items (Next(11, 11) returns
            // 11, plus one). It uses a 30 percent effect chance, rerolls curses, and sets the
            // scroll weight to 2 instead of the default 9.
            List<IItem> loot = CreateLoot(level, 11, 11, 30, false, 2);
            // A healing scroll is always added at the front, then the sort by ItemType moves it
            // into its type group. List.Sort is not stable, so order within a type is not kept.
            loot.Insert(0, CreateHealingScroll(level));
            loot.Sort((a,b) => a.ItemType.CompareTo(b.ItemType));

            foreach(IItem item in loot)
            {
                // Every trader item is marked identified, whatever its builder did.
                item.IsIdentified = true;
            }

            return loot;
        }

        public List<IItem> CreateMidBossLoot(byte level)
        {
            // Ordinary drops: Next(1, 4) gives 1 to 3, plus one makes 2 to 4 items, with an 80
            // percent effect chance and curses rerolled.
            List<IItem> loot = CreateLoot(level, 1, 4, 80, false);
            // Next(4) gives 0 to 3, added to the start 23, so the core is one of 23 to 26.
            ushort coreId = (ushort)(_midBossItemStart + BrimstoneGame.SingletonReference.Random.Next(_midBossItemEnd - _midBossItemStart));
            // The named item holds the mid-boss effect in its prefix slot and has no suffix. It
            // takes the requested level directly rather than the varied level CreateLoot uses.
            Item midBossItem = new Item(level, ItemRarity.Named, (ushort)this._midBossEffect, coreId, null);
            midBossItem.IsIdentified = true;
            midBossItem.Initialize();

            // Next(loot.Count) yields 0 to Count-1, so the named item lands at a random position
            // before the last regular item, never at the end.
            loot.Insert(BrimstoneGame.SingletonReference.Random.Next(loot.Count), midBossItem);

            return loot;
        }

        public List<IItem> CreateEndGameLoot(byte level)
        {
            List<IItem> loot = new List<IItem>(2);
            // Difficulty indexes all three end-game arrays, so a value outside 0 to 3 makes these
            // lookups throw.
            int difficulty = BrimstoneGame.SingletonReference.Difficulty;

            // Example for difficulty 2: start 40 and end 46, so Next(6) gives 0 to 5 and the core
            // is 40 to 45.
            ushort coreId = (ushort)(_endGameItemStart[difficulty] + BrimstoneGame.SingletonReference.Random.Next(_endGameItemEnd[difficulty] - _endGameItemStart[difficulty]));

            // The effect for the same difficulty goes in the prefix slot (34 for difficulty 2);
            // the list always holds exactly this one item.
            Item endgameItem = new Item(level, ItemRarity.Named, (ushort)this._endGameEffect[difficulty], coreId, null);
            endgameItem.IsIdentified = true;
            endgameItem.Initialize();
            loot.Add(endgameItem);

            return loot;
        }

        /// <summary>
        /// Generates a weighted loot list of items based on the
        /// parameters.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="minimumItems"></param>
        /// <param name="maximumItems"></param>
        /// <param name="effectChance"></param>
        /// <param name="allowCursed"></param>
        public List<IItem> CreateLoot(byte level, byte minimumItems, byte maximumItems, int effectChance, bool allowCursed)
        {
            // Forwards with the default scroll weight of 9.
            return CreateLoot(level, minimumItems, maximumItems, effectChance, allowCursed, 9);
        }

        public List<IItem> CreateLoot(byte level, byte minimumItems, byte maximumItems, int effectChance, bool allowCursed, int scrollChance)
        {
            // Weights are indexed by (int)ItemType, so the seven types must map to 0 to 6. A type
            // left unset keeps weight 0 and can never be drawn.
            int[] itemWeights = new int[7];
            itemWeights[(int)ItemType.Armor] = 3;
            itemWeights[(int)ItemType.OffHand] = 3;
            itemWeights[(int)ItemType.Helm] = 3;
            itemWeights[(int)ItemType.Weapon] = 5;
            itemWeights[(int)ItemType.Scroll] = scrollChance;

            // Boots join the pool only above level 4, and amulets only above level 8.
            if(level > 4)
                itemWeights[(int)ItemType.Boots] = 3;

            if(level > 8)
                itemWeights[(int)ItemType.Amulet] = 3;

            // hat is the sum of all weights and the size of the range the type roll draws from. At
            // level 3 with the default scroll weight it is 3+3+3+5+9 = 23; above level 8, boots
            // and amulets raise it to 29.
            int hat = 0;

            for (int i = 0; i < 7; ++i)
                hat += itemWeights[i];

            // Next(min, max) gives min to max-1, and the +1 shifts this to min+1 to max. When min
            // equals max, Next returns min, so the count is min+1.
            int itemCount = BrimstoneGame.SingletonReference.Random.Next(minimumItems, maximumItems) + 1;

            List<IItem> items = new List<IItem>(itemCount);

            for (int i = 0; i < itemCount; ++i)
            {
                // The item level varies by -1, 0 or +1 around the requested level and is clamped
                // to at least 1; at level 1 the three rolls give 1, 1 or 2.
                int genLevel = level + BrimstoneGame.SingletonReference.Random.Next(-1, 2);
                byte itemLevel = (byte)(genLevel > 1 ? genLevel : 1);

                IItem item = null;

                // The whole roll, type included, repeats while the result is cursed and curses are
                // not allowed, so a rejected item is redrawn by weight from the start.
                while (item == null || (!allowCursed && item.IsCursed))
                {
                    item = null;
                    //There are 7 item types;
                    int itemTypeNumber =
                        BrimstoneGame.SingletonReference.Random.Next(0, hat);

                    // The first type whose running total exceeds the roll wins. With weights 3, 0
                    // and 5, rolls 0 to 2 pick the first type and 3 to 7 the third. The zero
                    // weight never wins, because its running total equals the one before it.
                    int weight = 0;

                    // This starting value only covers the case where the walk never breaks;
                    // because the roll is below hat, which is the final running total, a positive
                    // hat always leads to a break.
                    ItemType itemType = ItemType.Armor;
                    for (int j = 0; j < 7; ++j)
                    {
                        weight += itemWeights[j];
                        if (itemTypeNumber < weight)
                        {
                            itemType = (ItemType)j;
                            break;
                        }
                    }

                    switch (itemType)
                    {
                        case ItemType.Amulet:
                            item = CreateAmulet(itemLevel, effectChance);
                            break;

                        case ItemType.Armor:
                            item = CreateArmor(itemLevel, effectChance);
                            break;

                        case ItemType.Weapon:
                            item = CreateWeapon(itemLevel, effectChance);
                            break;

                        case ItemType.OffHand:
                            item = CreateOffHand(itemLevel, effectChance);
                            break;

                        case ItemType.Boots:
                            item = CreateBoots(itemLevel, effectChance);
                            break;

                        case ItemType.Helm:
                            item = CreateHelm(itemLevel, effectChance);
                            break;
                        case ItemType.Scroll:
                            item = CreateScroll(itemLevel, effectChance);
                            break;
                    }
                }

                // The loop above exits only with a non-null item, so each pass adds one item and
                // the list ends with itemCount entries.
                if (item != null)
                {
                    items.Add(item);
                }
            }
            return items;
        }

        public IItem CreateScroll(byte level, int effectChance)
        {
            // Scrolls keep the core fixed at 22 and roll one of the six scroll effects, 23 to 28.
            ushort scrollCore = (ushort)this._scrollCore;

            ushort scrollEffect = (ushort)BrimstoneGame.SingletonReference.Random.Next(this._scrollEffectStart, this._scrollEffectEnd);

            // The effect goes in the suffix slot with no prefix, and the rarity is set to Common
            // directly.
            Item item = new Item(level, ItemRarity.Common, null, scrollCore, scrollEffect);
            item.IsIdentified = true;
            item.Initialize();

            return item;
        }

        public IItem CreateHealingScroll(byte level)
        {
            // Same layout as CreateScroll but always Lesser Healing (23); here identification is
            // set after Initialize.
            Item item = new Item(level, ItemRarity.Common, null, (ushort)this._scrollCore, (ushort)this._scrollHealEffect);
            item.Initialize();
            item.IsIdentified = true;

            return item;
        }

        public IItem CreateWeapon(byte level, int effectChance)
        {
            // This is a weighted choice between base and patch1 weapons. Next(6 + 2 + 2) gives 0
            // to 9, and 6 to 9 select the patch1 range, a 4 in 10 chance, or one in five for each
            // of its two cores. The six base cores share the other 6 in 10, one in ten each.
            if (BrimstoneGame.SingletonReference.Random.Next(((_weaponCoreEnd - _weaponCoreStart)
                    + (_patch1WeaponCoreEnd - _patch1WeaponCoreStart)) + 2)
                            >= (_weaponCoreEnd - _weaponCoreStart))
            {
                return GenerateItem(level, _patch1WeaponCoreStart, _patch1WeaponCoreEnd, effectChance);
            }
            return GenerateItem(level, _weaponCoreStart, _weaponCoreEnd, effectChance);
        }

        public IItem CreateArmor(byte level, int effectChance)
        {
            return GenerateItem(level, _armorCoreStart, _armorCoreEnd, effectChance);
        }

        public IItem CreateOffHand(byte level, int effectChance)
        {
            // Same scheme for off-hands: Next(3 + 1 + 2) gives 0 to 5, and 3 to 5 pick the single
            // patch1 Buckler (51) half the time. Otherwise one of cores 14 to 16 is picked, one in
            // six each.
            if(BrimstoneGame.SingletonReference.Random.Next(((_offHandCoreEnd - _offHandCoreStart)
                    + (_patch1offHandCoreEnd - _patch1offHandCoreStart)) + 2)
                            >= (_offHandCoreEnd - _offHandCoreStart))
            {
                return GenerateItem(level, _patch1offHandCoreStart, _patch1offHandCoreEnd, effectChance);
            }
            return GenerateItem(level, _offHandCoreStart, _offHandCoreEnd, effectChance);
        }

        public IItem CreateHelm(byte level, int effectChance)
        {
            return GenerateItem(level, _helmCoreStart, _helmCoreEnd, effectChance);
        }

        public IItem CreateAmulet(byte level, int effectChance)
        {
            // Amulets pass 100 as the suffix chance, so every amulet has a suffix and is at least
            // one rarity step above Common.
            return GenerateItem(level, _amuletCoreStart, _amuletCoreEnd, effectChance, 100);
        }

        public IItem CreateBoots(byte level, int effectChance)
        {
            return GenerateItem(level, _bootsCoreStart, _bootsCoreEnd, effectChance);
        }

        private IItem GenerateItem(byte level, int rangeStart, int rangeEnd, int effectChance)
        {
            // Uses the same chance for prefix and suffix, rolled independently. At 30 percent, an
            // item has both with probability 0.09 and neither with 0.49.
            return GenerateItem(level, rangeStart, rangeEnd, effectChance, effectChance);
        }

        private IItem GenerateItem(byte level, int rangeStart, int rangeEnd, int prefixChance,
            int suffixChance)
        {
            // The core is drawn from the half-open range, so rangeEnd itself is never picked.
            ushort coreId = (ushort)BrimstoneGame.SingletonReference.Random.Next(rangeStart, rangeEnd);
            ushort? prefix = null;
            ushort? suffix = null;

            // Next(100) gives 0 to 99, so a chance of 30 passes on 30 of the 100 values, and a
            // chance of 100 always passes.
            if(BrimstoneGame.SingletonReference.Random.Next(100) < prefixChance)
            {
                // Only weapons can get Holy or Frost: Next(9 + 2 + 4) gives 0 to 14, and 9 to 14
                // choose them, 6 in 15. For other types the && skips that draw entirely, so no
                // extra random number is used.
                if (ItemCores[coreId].ItemType == ItemType.Weapon
                        && BrimstoneGame.SingletonReference.Random.Next((this._prefixEffectEnd - this._prefixEffectStart) +
                        (this._patch1PrefixEffectEnd - this._patch1PrefixEffectStart) + 4)
                            >= (this._prefixEffectEnd - this._prefixEffectStart))
                {
                    prefix = (ushort)BrimstoneGame.SingletonReference.Random.Next(_patch1PrefixEffectStart,
                        _patch1PrefixEffectEnd);
                }
                else
                {
                    prefix = (ushort)BrimstoneGame.SingletonReference.Random.Next(_prefixEffectStart,
                        _prefixEffectEnd);
                }
            }

            // The suffix roll is independent of the prefix outcome and always uses its own draw.
            if(BrimstoneGame.SingletonReference.Random.Next(100) < suffixChance)
            {
                suffix = (ushort)BrimstoneGame.SingletonReference.Random.Next(_suffixEffectStart,
                    _suffixEffectEnd);
            }

            // Rarity rises one enum step per affix: no affix stays Common, one affix gives the
            // next value and two give the one after, following the enum's declared order.
            ItemRarity rarity = ItemRarity.Common;

            if (prefix != null)
            {
                rarity += 1;
            }

            if (suffix != null)
            {
                rarity += 1;
            }

            // GenerateItem leaves IsIdentified untouched, unlike the scroll and named-item
            // builders.
            Item generated = new Item(level, rarity, prefix, coreId, suffix);
            generated.Initialize();

            return generated;
        }
    }
}
