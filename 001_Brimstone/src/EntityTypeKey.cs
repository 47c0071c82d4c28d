namespace Brimstone
{
    /// <summary>
    /// Byte values are sent across the network and used to pick entity classes, so existing numbers
    /// must not change.
    /// </summary>
    public enum EntityTypeKey : byte
    {
        Player = 0,

        //Creatures are tied to specific entity classes
        Wretch = 1,
        SkullImp = 2,
        Phasma = 3,
        Khymerat = 4,
        Devout = 5,
        UndeadOracle = 6,
        MidBoss = 7,
        Manticore = 8,
        Sybaris = 9,
        Devourer = 10,
        FinalBoss = 11,
        Magister = 12,

        //Non-creature, other entities
        Trader = 13,
        Door = 14,
        Container = 15,
        AreaTransition = 16,
        Torch = 17,
        Portal = 18,

        //Special Entities for certain quests
        CrystalHand = 19,
        UnaccountedWarrior = 20
    }
}
