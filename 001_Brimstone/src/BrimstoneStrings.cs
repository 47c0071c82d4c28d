/*
 * Holds the game's fixed player-facing text: difficulty, rarity and item-type titles, statistic
 * names, the numeric effect format, gameplay and menu messages, and a pool of default character
 * names. Callers read these members directly, with no set-up. Order matters in the arrays because
 * other code indexes them by position. For example, the character panel reads StatisticFull by a
 * Statistic value, and the difficulty panel lists DifficultyTitles in order and stores the chosen
 * index. Strings containing {0} or {1} are composite format patterns for string.Format and need as
 * many arguments as their highest placeholder.
 */
using System.Collections.Generic;
using System.Linq;

namespace Brimstone
{
    /// <summary>
    /// All members are const or static readonly, so none is built per instance. A const value is
    /// copied into each caller when that caller is compiled.
    /// </summary>
    public static class BrimstoneStrings
    {
        /// <summary>
        /// A title's position is the difficulty index. The selection panel stores that index as the
        /// game's Difficulty, and other code scales it by 18. For example, Demonic (index 3) gives
        /// a recommended character level of 3 * 18 = 54 and a mid boss level of 3 * 18 + 7 = 61.
        /// </summary>
        public static readonly string[] DifficultyTitles = {"Regular", "Sinister", "Unholy", "Demonic" };

        /// <summary>
        /// This is a two-section custom numeric format. The first section covers positive values
        /// and zero and forces a "+"; the second covers negative values. Up to five decimals are
        /// kept and trailing zeros are dropped. Examples: 2.5 gives "+2.5", -3 gives "-3", 0 gives
        /// "+0", and 0.123456 rounds to "+0.12346".
        /// </summary>
        public const string ItemEffectFormat = "{0:+0.#####;-0.#####}";
        public static readonly string ItemIdentificationEffectDescription = "Identifies all unidentified items in inventory";
        /// <summary>
        /// ItemRemoveCurseEffect.EffectDescription returns this text for every level.
        /// </summary>
        public static readonly string ItemRemoveCurseEffectDescription = "Unequips all equipped cursed items";

        /// <summary>
        /// This array runs parallel to StatisticFull: both have 24 entries in the same order and
        /// are indexed by position. Repeated labels such as " P Dmg" fill two separate slots so
        /// that later indexes stay aligned. Most entries start with a space.
        /// </summary>
        public static readonly string[] StatisticAbbreviation = { " Str", " Tgh", " Dex", " Mag", " Max Life", " Acc", " Eva", " P Dmg", " P Dmg" ,
                                                                  " M Dmg", " M Dmg", " R Dmg", " R Dmg", " Rgn", " P Res", " M Res", " M Spd", " A Spd", 
                                                                  " C Spd", " R Spd", " Poison", " Freeze", "Poisoned", "Frozen" };

        /// <summary>
        /// The character panel reads this array with (int)stat, so entry order must follow the
        /// Statistic values. The first four entries are the attributes that panel lets the player
        /// raise with unallocated points.
        /// </summary>
        public static readonly string[] StatisticFull = {"Strength", "Toughness", "Dexterity", "Magic", "Max Life", "Accuracy", "Evasion", "Physical Damage", 
                                                         "Physical Damage", "Magical Damage", "Magical Damage", "Ranged Damage", "Ranged Damage", "Regen", 
                                                         "Physical Resist", "Magical Resist", "Move Speed", "Attack Speed", 
                                                         "Cast Speed", "Ranged Speed", "Poison", "Freeze", "Poisoned", "Frozen" };

        /// <summary>
        /// These titles are indexed by position, so inserting or reordering an entry shifts every
        /// title after it.
        /// </summary>
        public static readonly string[] ItemRarityTitles = { "Regular", "Uncommon", "Imbued", "Demonsoul" };
        public static readonly string[] ItemTypeTitles = { "Weapon", "Off Hand", "Helm", "Armor", "Boots", "Amulet", "Scroll" };

        /// <summary>
        /// The gameplay messages that contain {0} take one argument. For example,
        /// string.Format(GameplayGoldGained, 50) gives "You gain 50 Gold."
        /// </summary>
        public const string GameplayPlayerJoined = "{0} has joined our world.";
        public const string GameplayPlayerLeft = "{0} has left our world.";
        public const string GameplayGoldGained = "You gain {0} Gold.";
        public const string GameplayGoldLost = "You lose {0} Gold.";
        public const string GameplayDoorIsBlocked = "The door is blocked.";
        public const string GameplayNoHealingAvailable = "You do not have any healing items!";
        public const string GameplayUsedScroll = "You use a {0}.";

        /// <summary>
        /// These are the reasons shown when a game is aborted. They are plain text with no
        /// placeholders.
        /// </summary>
        public const string GameAbortedPlayerSignOut = "The active player signed out";
        public const string GameAbortedDeviceDisconnected = "The active save device was disconnected";

        /// <summary>
        /// The embedded \n characters split these messages into separate lines.
        /// </summary>
        public const string MessageConfirmReturnToDashboard = "Are you sure you want to quit Brimstone\nand return to the Dashboard?";
        public const string MessageSaveWarning = "This game saves and loads data automatically at certain points\nPlease do not switch off the console when the below icon is visible";

        public const string MessageUnaccountedWarriorMessage = "He is dead.\nYou take a trinket from his corpse as proof of this tragedy.";
        /// <summary>
        /// The difficulty panel formats this with its recommended level, index * 18. For Unholy
        /// (index 2) the text reads 36.
        /// </summary>
        public const string MessageDifficultyWarning = "This difficulty is recommended only for characters of level {0} and above!\nSelect this difficulty anyway?";

        // MP
        #region Multiplayer

        public const string MessageTrialMultiplayerDisabled = "Xbox LIVE play is disabled for the trial.\n\nUnlock the full game now to continue gaining\n" +
            "experience, play over Xbox LIVE and unlock all floors of the dungeon!\n\nNote: Xbox LIVE Gold Membership is required for Xbox LIVE play.";

        /// <summary>
        /// This shorter text states only the membership requirement, without the trial unlock
        /// prompt.
        /// </summary>
        public const string MessageGoldSubscriptionRequired = "Xbox LIVE Gold Membership is required for Xbox LIVE play.";

        public const string MessageNoAvailableGamesFound = "No available games were found.";
        public const string MessageServerConnectionTimeout = "Unable to connect to the selected game.";

        #endregion
        // END MP

        public const string MessageLoadingSavedCharacters = "Checking For Saved Characters";

        /// <summary>
        /// This text and the invalid-name message below both state the same name rule (at most 12
        /// characters, alphanumeric only). Keep the two in step if the rule changes.
        /// </summary>
        public const string MessageCreateCharacterNameDetails = "Enter the name of your new character.\n" +
                                                                "Please ensure that your chosen name is no more than 12 characters long\n" +
                                                                "and uses only alphanumeric characters.";

        public const string MessageCreateCharacterFailedInvalidName = "The name you provided was not valid.\n" +
                                                                      "Please ensure that your chosen name is no more than 12 characters long\n" +
                                                                      "and uses only alphanumeric characters.";

        public const string MessageCreateCharacterFailedSaveFailed = "An error occurred and the newly created character could not be saved.";

        /// <summary>
        /// {0} takes the character name, which sits on its own line between the two \n breaks.
        /// </summary>
        public const string MessageConfirmDeleteCharacter = "Are you sure you want to delete the character\n{0}?\n\n(This action cannot be reversed!)";
        public const string MessageExitBlocked = "The townspeople have barricaded the entrance behind you.";

        /// <summary>
        /// The congratulation lines are two separate constants. Only this first one has a
        /// placeholder, for the difficulty title.
        /// </summary>
        public const string MessageCongratulations1 = "Congratulations on beating Brimstone in {0} difficulty,";
        public const string MessageCongratulations2 = "quit to the main menu to run through the dungeon again!";


        // Trial
        #region Trial Mode Strings

        private const string MessageTrialPromptBase = "\n\nUnlock the full game now to continue gaining\n" +
            "experience, play over Xbox LIVE and unlock all floors of the dungeon!";

        /// <summary>
        /// MessageTrialPromptBase is a private const, so this concatenation and the next one are
        /// folded into single constants at compile time. Both messages end with the same unlock
        /// prompt.
        /// </summary>
        public const string MessageTrialLevelCapReached = "You have reached the level cap for this trial." + MessageTrialPromptBase;
        public const string MessageTrialDungeonDepthCapReached = "You have reached the maximum depth for this trial." + MessageTrialPromptBase;
        public const string MessageTrialGeneralBuyPrompt = "This is the Brimstone trial.\nPress    -   to unlock the full game now!";
        
        public const string MessageTrialOnScreenBuyNow = "You're at the maximum level for the trial and are missing out on experience!" +
            "\nPress    -   to unlock the full game now!";
       
        public const string MessageInsufficientPurchasePrivileges = "You are either not signed into Xbox LIVE or do not\nhave the privileges required to purchase content.";

        #endregion
        // END Trial

        public const string MessageActionNotAllowed = "You can't do that here!";
        public const string MessagePlayerLevelUp = "{0} gained a level!";
        /// <summary>
        /// {0} takes the name of the equipped cursed item.
        /// </summary>
        public const string MessageItemIsCursed = "The currently equipped item, {0}, is cursed.\nOnly a Scroll of Purity can unequip this item.";
        public const string MessageInventoryFull = "Your inventory is full.";
        /// <summary>
        /// This message needs two arguments: {0} is the item name and {1} is the price. Passing
        /// only one makes string.Format throw FormatException.
        /// </summary>
        public const string MessageConfirmPurchase = "Are you sure you want to buy the item, {0}, for\n{1} Gold?";
        public const string MessagePurchaseSuccessful = "You add {0} to your inventory.";
        public const string MessageInsufficientGold = "You do not have enough gold to purchase this item!";
        /// <summary>
        /// {0} takes the item name. The text warns that the item is destroyed rather than kept.
        /// </summary>
        public const string MessageConfirmDropItem = "Are you sure you want to drop the\n{0}?\n(The item will be destroyed)";
        public const string MessageConfirmDestroyAll = "This will destroy all items in this container.\nAre you sure?";
        public const string MessageConfirmQuit = "Are you sure you want to quit?";
        public const string MessagePlayerDead = "You are dead.\nReturn to life at the dungeon entrance?";
        public const string MessageItemRequirements = "You do not meet the requirements to equip the\n{0}.";
        public const string MessageReconnectController = "The controller has been disconnected.\nPlease reconnect the controller to continue.";
        /// <summary>
        /// This confirmation and the next one form a pair: one covers unidentified items, which may
        /// be cursed, and the other covers items already known to be cursed.
        /// </summary>
        public const string MessageEquipUnidentifiedItem = "This item has not yet been identified and may be cursed.\nAre you sure you want to equip it?";
        public const string MessageEquipCursedItem = "This item is cursed and once equipped cannot be unequipped without a Scroll of Purity.\nAre you sure you want to equip it?";

        /// <summary>
        /// readonly fixes only the list reference; callers can still add, remove or change names.
        /// Entries are not unique: a few names, such as Guldor and Laele, occur twice.
        /// </summary>
        public static readonly List<string> DefaultNames = new List<string>{"Alton",
	"Balok",
	"Baragh",
	"Belaern",
	"Belgos",
	"Bemril",
	"Berginyon",
	"Bhintel",
	"Brorn",
	"Bruherd",
	"Caelkoth",
	"Callimar",
	"Chakos",
	"Chaszmyr",
	"Coranzen",
	"Dantrag",
	"Dhuunyl",
	"Dinin",
	"Dresmorlin",
	"Dro",
	"Duagloth",
	"Durdyn",
	"Elamshin",
	"Elendar",
	"Elkantar",
	"Filraen",
	"Ghaundan",
	"Ghaundar",
	"Guldor",
	"Guldor",
	"Gwylyss",
	"Hadrogh",
	"Hatchnet",
	"Honemmeth",
	"Houndaer",
	"Ildan",
	"Ilmryn",
	"Ilphrin",
	"Imbros",
	"Irennan",
	"Istolil",
	"Istorvir",
	"Iymril",
	"Jaezred",
	"Jalynfein",
	"Jeggred",
	"Jevan",
	"Jhaamdath",
	"Jhaldrym",
	"Jivvin",
	"Jyslin",
	"Kyorl",
	"Kalannar",
	"Kethan",
	"Kluthruel",
	"Kophyn",
	"Krenaste",
	"Krondorl",
	"Kyorlin",
	"Lesaonar",
	"Lirdnolu",
	"Llaulmyn",
	"Malaggar",
	"Micarlin",
	"Minolin",
	"Molvayas",
	"Morennel",
	"Nadal",
	"Nalfein",
	"Narissorin",
	"Narlros",
	"Nilonim",
	"Nimruil",
	"Numrinith",
	"Nyloth",
	"Nym",
	"Omareth",
	"Orgoloth",
	"Ornaryn",
	"Pharaun",
	"Pharius",
	"Quave",
	"Quendar",
	"Quenthel",
	"Quevven",
	"Ranaghar",
	"Relonor",
	"Riklaunim",
	"Rinnill",
	"Ristel",
	"Ruathym",
	"Ryld",
	"Ryltar",
	"Sabal",
	"Selakiir",
	"Seldszar",
	"Seldszar",
	"Sengo",
	"Solaufein",
	"Sorn",
	"Syrdar",
	"Szordrin",
	"Szordrin",
	"Taldinyon",
	"Tarlyn",
	"Tathlyn",
	"Tazennin",
	"Tebryn",
	"Tolokoph",
	"Torrellan",
	"Trelgath",
	"Tsabrak",
	"Urlryn",
	"Valas",
	"Veldrin",
	"Velkyn",
	"Vhurdaer",
	"Vhurindrar",
	"Vielyn",
	"Vlondril",
	"Vorn",
	"Vuzlyn",
	"Welverin",
	"Xarann",
	"Xundus",
	"Yazston",
	"Yuimmar",
	"Zaknafein",
	"Zeerith",
	"Zyn ",
	"Ahlysaaria",
	"Akordia",
	"Alaunirra",
	"Alystin",
	"Amalica",
	"Angaste",
	"Anluryn",
	"Ardulace",
	"Aunrae",
	"Balaena",
	"Baltana",
	"Bautha",
	"Belarbreena",
	"Beszrima",
	"Brigantyna",
	"Briza",
	"Brorna",
	"Burryna",
	"Byrtyn",
	"Cazna",
	"Chadra",
	"Chadzina",
	"Chalithra",
	"Chandara",
	"Chardalyn",
	"Charinida",
	"Charlindra",
	"Chenzira",
	"Chessintra",
	"Dhaunae",
	"Dilynrae",
	"Drada",
	"Drisinil",
	"Eclavdra",
	"Elerra",
	"Elvanshalee",
	"Elvraema",
	"Erakasyne",
	"Ereldra",
	"Faeryl",
	"Felyndiira",
	"Felyndiira",
	"Filfaere",
	"Geldriia",
	"Gaussra",
	"Ghilanna",
	"Greyanna",
	"Gurina",
	"Haelra",
	"Halisstra",
	"Ilharess",
	"Ilivarrra",
	"Ilmra",
	"Imrae",
	"Jaelryn",
	"Jezzara",
	"Jhaelryna",
	"Jhaelrynna",
	"Jhalass",
	"Jhangara",
	"Jhanniss",
	"Jhulae",
	"Khaless",
	"Kiaran",
	"Laele",
	"Laele",
	"Larynda",
	"LiNeerlay",
	"Lledrith",
	"Llolfaen",
	"Lualyrr",
	"Lythrana",
	"Malice",
	"Maya",
	"Menzoberra",
	"MezBarris",
	"Micarlin",
	"Mizri",
	"Mizzrym",
	"Myrymma",
	"Narcelia",
	"Nathrae",
	"Nedylene",
	"Nendra",
	"Nizana",
	"Nulliira",
	"Olorae",
	"Pellanistra",
	"Phaere",
	"Phyrra",
	"Qilue",
	"Quarra",
	"Rauva",
	"Rilrae",
	"Sabrae",
	"Saradreza",
	"Sassandra",
	"Schezalle",
	"Shimyra",
	"ShriNeerune",
	"Shulvallriel",
	"Shurdriira",
	"Shurdriira",
	"Shurraenil",
	"Shyntlara",
	"Siafay",
	"Sindyrrith",
	"Solenzara",
	"Ssapriina",
	"Trisstree",
	"Talabrina",
	"Talice",
	"Tallrene",
	"Thalra",
	"Thirza",
	"Thraele",
	"Triel",
	"Ulitree",
	"Ulviirala",
	"Umrae",
	"Urlryn",
	"Urmelena",
	"Vhondryl",
	"Viconia",
	"Vierna",
	"Vornalla",
	"Waerva",
	"Wuyondra",
	"Zarra"};
    }
}
