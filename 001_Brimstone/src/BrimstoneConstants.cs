using Microsoft.Xna.Framework;

namespace Brimstone
{
    /// <summary>
    /// Defines various constants used by the Brimstone library.
    /// </summary>
    public static class BrimstoneConstants
    {
        /// <summary>
        /// Values index the button icon set in this order; adding a member in the middle shifts all
        /// later ones.
        /// </summary>
        public enum ButtonGraphics : byte { A = 0, B, X, Y, LB, RB, LT, RT, Back, Start, LS, DPad }

        public const int VERSION = 4;

        /// <summary>
        /// Trial play stops at level 5 and dungeon depth 3.
        /// </summary>
        public const int TrialLevelCap = 5;
        public const int TrialDungeonDepthCap = 3;
        /// <summary>
        /// Fraction of damage used in flinch checks, 0.10 being 10 percent.
        /// </summary>
        public const float FlinchPercentage = 0.10f;
        public const int StartGold = 100;
        public const int ContainerGoldRating = 4;
        public const int MonsterGoldRating = 2;
        public const float PlayerDamageModifier = 0.2f;
        /// <summary>
        /// Multiplayer scaling: each extra player raises damage dealt by monsters (1.1) and lowers
        /// damage they take (0.9).
        /// </summary>
        public const float MonsterDamageDealtPerPlayerMultiplier = 1.1f;
        public const float MonsterDamageTakenPerPlayerMultiplier = 0.9f;
        public const int DifficultyLevelModifier = 18;
        /// <summary>
        /// Each point of Dexterity adds 8 accuracy and evasion, so 10 Dexterity gives 80.
        /// </summary>
        public const int AccuracyAndEvasionPerDex = 8;

        public const int MapWallWidth = 2;

        /// <summary>
        /// Storage container name; changing it or the slot prefix makes existing saves impossible
        /// to find.
        /// </summary>
        public const string ContainerName = "Brimstone"; // used by easy-storage
        public const string SaveSlotPrefix = "BrimstoneSaveSlot";

        /// <summary>
        /// Indexed by item rarity, so there must be one color per rarity value (four here).
        /// </summary>
        public static readonly Color[] ItemRarityColors = new Color[4] { Color.White, new Color(12, 255, 0), new Color(30, 125, 255), Color.Red };
        public static readonly Color BossCreatureNameColor = new Color(30, 125, 255);
        public static readonly Color MajorBossCreatureNameColor = Color.Red;
        public static readonly Color BossCreatureDescriptionColor = Color.White;

        public static readonly Color PanelBackColor = new Color(0, 0, 0, 120);
        public static readonly Color PanelBorderColor = Color.White;
        public static readonly int PanelBorderWidth = 3;

        public static readonly Color PanelHeaderTextBorderColor = Color.White;
        public static readonly Color PanelHeaderTextInternalColor = Color.Black;
        public static readonly Color PanelBodyTitleTextColor = new Color(255, 120, 0);
        public static readonly Color PanelBodyMainTextColor = Color.White;
        public static readonly Color PanelHighlightColor = new Color(125, 125, 125, 125);

        public static readonly Vector2 PanelButtonScale = new Vector2(0.5f);
        public static readonly Color MapWallColor = Color.White;
        public static readonly Color MapFloorColor = new Color(100, 100, 100, 255);
        public static readonly Color MapExitColor = Color.Yellow;
        public static readonly Color MapLocalPlayerColor = Color.LightBlue;
        public static readonly Color MapRemotePlayerColor = Color.LightGreen;

        // end game setup stuff
        public const int MaxLocalGamersLive = 1;
        /// <summary>
        /// Up to eight players in total, one per console.
        /// </summary>
        public const int MaxTotalGamersLive = 8;

        // debug settings
        public const bool TestGameStatePacketNotReceived = false;

        /// <summary>
        /// Debug switches; all must stay off for release except the FPS display.
        /// </summary>
        public const bool DebugDisableEntityGeneration = false;

        public const bool DebugDisablePlayerCollisions = false; // disables player entity collisions
        public const bool DebugRenderEntityBoundaries = false; // lays the basic boundary protocol over every entity
        public const bool DebugRenderAreaBoundaries = false; // lays the semis-accurate boundary protocol over entire area
        public const bool DebugRenderAreaSegments = false; // shows the segment boundaries
        public const bool DebugRenderEntityInformation = false; // shows enumerations for entities
        public const bool DebugRenderUnitTests = false; // initializes all sorts of test code on the player controller (NOTE: Disables normal game controls for anyone running it)
        public const bool DebugRenderNetworkIO = false; // renders player in's and out's into an IP connection visual
        public const bool DebugDisableFieldOfView = false; // disables field of view but you still cannot see anything under the FoV radius
        public const bool DebugFieldOfView = false; // renders a yellow box around the field of view depth
        public const bool DebugRenderTitleSafeArea = false; // lays the safe area visual
        public const bool DebugRenderFPS = true; // renders the FPS
    }

}
