using Microsoft.Xna.Framework;

namespace Brimstone
{
    /// <summary>
    /// Per-session world state: quest progress, the town portal and the trader flags. It lives
    /// only as long as one GameLogic, and is neither saved with the character nor sent over the
    /// network.
    /// </summary>
    public class BrimstoneVariables
    {
        /// <summary>
        /// The first quest of the chain. Nothing else starts it, so it is Started from the outset.
        /// </summary>
        public QuestStatus GraveHourQuestStatus { get; set; }
        public QuestStatus GrinningMawQuestStatus { get; set; }
        public QuestStatus CrystalHandQuestStatus { get; set; }
        public QuestStatus KorozQuestStatus { get; set; }

        /// <summary>
        /// The area a scroll of Return was read in; 0 means there is no portal back.
        /// </summary>
        public int PortalFloor { get; set; }
        public Vector2 PortalLocation { get; set; }

        public bool GenerateKorozLoot { get; set; }
        public bool AllowTraderLootGen { get; set; }
        public bool DevoutEncountered { get; set; }

        public BrimstoneVariables()
        {
            GraveHourQuestStatus = QuestStatus.Started;
        }
    }
}
