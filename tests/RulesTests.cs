using Brimstone.Gameplay;
using Brimstone.Tests.Support;
using Microsoft.Xna.Framework;
using Xunit;

namespace Brimstone.Tests
{
    public class RulesTests
    {
        // Entities load the sprite sheet and the grid makes a render target: both need the game.
        public RulesTests() { _ = TestGame.Game; }

        [Fact]
        public void DoorTileBlocksSightWhenClosedAndLetsItThroughWhenOpen()
        {
            TestGame.Run(() =>
            {
                // 12x5 tiles of 32 units, view cells of 16, as Area builds it; a wall at column 6
                // with the door's tile at (6, 2). The eye is at tile (2, 2), the far side at (10, 2).
                var grid = new FieldOfViewGrid(12, 5, 16, Vector2.Zero);
                grid.SetAreaToTileType(new Rectangle(0, 0, 12, 5), FieldOfViewTileType.Free);
                grid.SetAreaToTileType(new Rectangle(6, 0, 1, 5), FieldOfViewTileType.BlockViewing);
                Vector2 eye = new Vector2(80, 80), farSide = new Vector2(336, 80);

                grid.SetAreaToTileType(new Rectangle(6, 2, 1, 1), FieldOfViewTileType.BlockViewing);
                grid.Update(eye);
                Assert.True(grid.FieldOfViewCoversPosition(farSide));

                grid.SetAreaToTileType(new Rectangle(6, 2, 1, 1), FieldOfViewTileType.Free);
                grid.Update(eye);
                Assert.False(grid.FieldOfViewCoversPosition(farSide));
            });
        }

        [Fact]
        public void ArmourResistanceLandsInItsOwnStatistic()
        {
            TestGame.Run(() =>
            {
                // Cuirass and Robe as ItemManager makes them; at level 3 each gives 50 * 3 * 0.8 = 120.
                var cuirass = new ItemArmorCore("Cuirass", ItemType.Armor, Statistic.Dexterity, 2.5f, ResistType.Physical, 50f, 16f);
                var robe = new ItemArmorCore("Robe", ItemType.Armor, Statistic.Magic, 2.5f, ResistType.Magical, 50f, 4f);
                var wearer = new DoorEntity(1, 1);
                var mage = new DoorEntity(2, 1);

                cuirass.ApplyEffect(wearer, 3);
                robe.ApplyEffect(mage, 3);

                Assert.Equal(120, wearer.GetStatisticEffect(Statistic.PhysicalResistance));
                Assert.Equal(0, wearer.GetStatisticEffect(Statistic.MagicalResistance));
                Assert.Equal(120, mage.GetStatisticEffect(Statistic.MagicalResistance));
                Assert.Equal(0, mage.GetStatisticEffect(Statistic.PhysicalResistance));
            });
        }

        [Fact]
        public void AggressiveWretchDodgesWhenHit()
        {
            TestGame.Run(() =>
            {
                var wretch = new ObservedWretch { TargetEntity = new WretchEntity(2, 1) };
                wretch.Initialize();

                wretch.TakeDamage(1);

                Assert.True(wretch.Dodging);
            });
        }

        // Behavior is protected on CreatureEntity; this only reads it.
        class ObservedWretch : WretchEntity
        {
            public ObservedWretch() : base(1, 1) { }
            public bool Dodging { get { return Behavior == BehaviorMode.Dodge; } }
        }
    }
}
