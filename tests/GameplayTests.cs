/*
 * Plays each gameplay feature through a single-player session on the shared game, running every
 * test body inside TestGame.Run. A test starts a character, drives it with VirtualPad and
 * TestGame.Press or Step, and checks the player, entities, quest variables and HUD. Private state
 * with no public accessor, such as the HUD, map flags and an area's view grid, is read through
 * Private.Member. Helpers at the end start and clear a game, move the player next to an entity,
 * bring a Skull Imp close, build items from core and effect names and pick inventory rows. Dispose
 * ends the game after each test, and tests that switch off trial simulation switch it back on in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Brimstone.Gameplay;
using Brimstone.Hud;
using Brimstone.Tests.Support;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Simian.Core;
using Xunit;

namespace Brimstone.Tests
{
    /// <summary>
    /// One test per gameplay job, played through a Local single-player session on the shared
    /// game. Input goes through the test pad (TestGame.Press), the way a player gives it.
    /// </summary>
    [Collection("Game")]
    public class GameplayTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so the session ends
        /// after every test, even one that fails.
        /// </summary>
        public void Dispose()
        {
            TestGame.EndGame();
        }

        [Fact]
        public void StartSinglePlayer_NewCharacterArrivesInTownAtFullLifeWithTheStartKit()
        {
            TestGame.Run(() =>
            {
                var player = new PlayerEntity("Tester", 0);
                var logic = TestGame.StartSinglePlayer(player);

                // Seven areas: the town, area 0, and six more; area 1 is expected to hold Skull
                // Imps.
                Assert.Equal(7, logic.AreaManager.AreaCount);
                Assert.Contains(Entities(1), e => e is SkullImpEntity);
                Assert.Equal((byte?)0, player.AreaID);
                Assert.Equal(player.GetStatisticTotal(Statistic.MaxLife), player.CurrentLife);
                // Empty equip slots are filtered out and the rest compared in slot order.
                Assert.Equal(new[] { "Sword", "Cuirass", "Boots" }, player.EquippedItems.Where(i => i != null).Select(i => i.Name));
                Assert.Equal(4, player.OwnedItems.Count(i => i.Name == "Scroll of Lesser Healing"));
                Assert.IsType<GameplayHudFootagePanel>(HudOf(player).ActivePanel);
            });
        }

        [Fact]
        public void LeftStick_MovesAndTurnsThePlayer_AClosedDoorStopsHim_AndAOpensIt()
        {
            TestGame.Run(() =>
            {
                var player = NewGame();
                // The first door found on areas 1 to 5.
                var door = Enumerable.Range(1, 5).SelectMany(Entities).First(e => e.EntityType == EntityTypeKey.Door);
                // A door turned upright closes both view tiles of its doorway, above and below its
                // centre.
                var upright = Enumerable.Range(1, 5).SelectMany(Entities).First(e => e.EntityType == EntityTypeKey.Door && e.Rotation != 0f);
                // Points 16 pixels above and below the door's centre fall in the two view tiles of
                // its doorway.
                Assert.Equal(FieldOfViewTileType.BlockViewing, ViewTile(upright, new Vector2(0, -16)));
                Assert.Equal(FieldOfViewTileType.BlockViewing, ViewTile(upright, new Vector2(0, 16)));
                // The floor's creatures are laid dead (with no loot to take A), so only the door
                // stands in the way.
                foreach (var creature in Entities(door.AreaID.Value).Where(e => e.IsCreature))
                {
                    creature.CurrentLife = 0;
                }
                // A door across the way (rotation 0) is passed going down, one along it going
                // right; the player starts facing up (rotation 0).
                Vector2 way = door.Rotation == 0f ? new Vector2(0, 1) : new Vector2(1, 0);
                // Puts the player 64 pixels before the door along the way through it.
                player.ThinkAreaTransition(door.AreaID.Value, door.Position - way * 64);
                // progress is the player's signed distance past the door centre along that way, so
                // a negative value means he is still before it.
                Func<float> progress = () => Vector2.Dot(player.Position - door.Position, way);

                // Stick Y is negated because the pad's up is positive while screen Y grows
                // downward; going down, with way (0,1), pushes the stick to (0,-1).
                VirtualPad.Stick(way.X, -way.Y);
                TestGame.Step(60);
                VirtualPad.Stick(0, 0);
                TestGame.Step(2);
                // Rotation 0 faces up, so facing down is Pi and facing right is PiOver2, compared
                // to two decimal places.
                Assert.Equal(way.Y > 0 ? MathHelper.Pi : MathHelper.PiOver2, player.Rotation, 2);
                // He stopped before the door: between 63 pixels and 1 pixel short of its centre.
                Assert.InRange(progress(), -63, -1);

                // A with the closed door ahead opens it, after which its tip offers Close.
                TestGame.Press(Buttons.A);
                Assert.Equal("Close", door.UseContextTip);
                VirtualPad.Stick(way.X, -way.Y);
                // Through when his 32-pixel body is clear of the 12-pixel door.
                for (int i = 0; i < 200 && progress() < 24; i++)
                {
                    TestGame.Step();
                }
                VirtualPad.Stick(0, 0);
                Assert.True(progress() >= 24);
            });
        }

        [Fact]
        public void Floors_HangEachTorchOnAWallOfItsRoom_AndCutTheBossFloorFromOnePicture()
        {
            TestGame.Run(() =>
            {
                NewGame();
                // Three rooms in an L: the corner room's right and bottom walls are shared, so its
                // torch goes on the top or left wall, whichever comes first after the one it tries.
                var rooms = new List<IAreaRoom> { new AreaRoom(new Rectangle(0, 0, 320, 320)), new AreaRoom(new Rectangle(320, 0, 320, 320)), new AreaRoom(new Rectangle(0, 320, 320, 320)) };
                // Four spots for each room, one on each wall, inset 14 pixels and offset 16 left
                // of or above the wall's centre; for the room at (0,0,320,320) the top spot is
                // (144,14).
                var spots = rooms.Select(r => r.Bounds).SelectMany(b => new[] { new Vector2(b.Center.X - 16, b.Top + 14), new Vector2(b.Right - 14, b.Center.Y - 16), new Vector2(b.Center.X - 16, b.Bottom - 14), new Vector2(b.Left + 14, b.Center.Y - 16) }).ToList();
                // Several seeds, so more than one first choice of wall is covered.
                for (int seed = 0; seed < 8; seed++)
                {
                    // Only torches are checked, so one Skull Imp entry is enough for the
                    // distribution.
                    var generator = new DungeonEntityGenerator(1, new List<EntityDistribution> { new EntityDistribution(EntityTypeKey.SkullImp, 1) });
                    foreach (var torch in generator.GenerateEntities(rooms, seed).Where(e => e.EntityType == EntityTypeKey.Torch))
                    {
                        Assert.Contains(torch.Position, spots);
                    }
                }

                // Apart from the exit rooms' repeated tiles, the final boss floor's rooms take their
                // tiles from where they lie in one picture, 32 pixels a tile, so they meet without a
                // seam.
                var bossRooms = new FinalBossRoomGenerator().GenerateRooms(0).Where(r => r.FloorTileSetSourceArea.Width == r.Bounds.Width * 32).ToList();
                // Nine such rooms are expected from seed 0.
                Assert.Equal(9, bossRooms.Count);
                // Each kept room's source corner minus its own tile position times 32 is
                // (384,256); a room at tile (2,3) must take its tiles from (448,352).
                Assert.All(bossRooms, r => Assert.Equal(new Point(384, 256), r.FloorTileSetSourceArea.Location - new Point(r.Bounds.X * 32, r.Bounds.Y * 32)));
            });
        }

        [Fact]
        public void Back_ShowsTheMap_TheDPadScrollsIt_AndBackHidesIt()
        {
            TestGame.Run(() =>
            {
                var player = NewGame();
                // Back sets the player's private map flag.
                TestGame.Press(Buttons.Back);
                Assert.True((bool)Private.Member(player, "_renderMap"));

                VirtualPad.Set(Buttons.DPadDown, true);
                // Five frames of DPadDown leave the map offset's Y negative.
                TestGame.Step(5);
                VirtualPad.Set(Buttons.DPadDown, false);
                Assert.True(((Vector2)Private.Member(player, "_mapOffset")).Y < 0);

                // A second Back clears the flag.
                TestGame.Press(Buttons.Back);
                Assert.False((bool)Private.Member(player, "_renderMap"));
            });
        }

        [Fact]
        public void MeleeAttack_KillsACreatureForExperience()
        {
            TestGame.Run(() =>
            {
                var player = NewGame();
                Descend(player);
                // The imp stands 20 pixels from the player and has one life point, so any hit
                // kills it.
                var imp = Imp(player, 20);
                imp.CurrentLife = 1;

                // A swing can miss; each press after the cooldown swings again.
                for (int i = 0; i < 20 && !imp.IsDead; i++)
                {
                    // X swings, and 40 frames between presses is the wait given for the attack
                    // cooldown; at most 20 tries.
                    TestGame.Press(Buttons.X);
                    TestGame.Step(40);
                }

                Assert.True(imp.IsDead);
                Assert.True(player.CurrentEXP > 0);
            });
        }

        [Fact]
        public void CastMagic_WithAFrostWeapon_HurtsAndFreezesTheCreatureInFront()
        {
            TestGame.Run(() =>
            {
                var player = NewGame();
                Descend(player);
                // A level-1 Blade with the Frost prefix; NewItem looks the names up in the item
                // tables.
                var frost = NewItem(1, "Blade", prefix: "Frost");
                player.TryGiveItem(frost);
                player.EquipItem(frost);
                var imp = Imp(player, 20);
                // Toughness 100 is set before life is recorded; the loops below end as soon as
                // life falls under that value.
                imp.SetStatisticBase(Statistic.Toughness, 100);
                ushort life = imp.CurrentLife;

                // The freeze lasts 6 s of game time, so look as soon as the spell lands. A hard hit
                // from the imp makes the player flinch, which cuts a cast short: cast again then.
                for (int cast = 0; cast < 5 && imp.CurrentLife == life; cast++)
                {
                    // B casts; the inner loop stops on the first frame the imp's life drops.
                    TestGame.Press(Buttons.B);
                    for (int i = 0; i < 60 && imp.CurrentLife == life; i++)
                    {
                        TestGame.Step();
                    }
                }

                // Equipping the frost weapon sets the player's magic type to Ice.
                Assert.Equal(MagicActionType.Ice, player.MagicType);
                Assert.True(imp.CurrentLife < life);
                Assert.True(imp.GetStatisticTotal(Statistic.Frozen) > 0);
            });
        }

        [Fact]
        public void ThrowProjectile_HitsTheCreatureInFront()
        {
            TestGame.Run(() =>
            {
                var player = NewGame();
                Descend(player);
                // The imp stands 30 pixels from the player.
                var imp = Imp(player, 30);
                imp.SetStatisticBase(Statistic.Toughness, 100);
                ushort life = imp.CurrentLife;

                // The game steps by the real frame time, and a dart is checked for hits once a
                // frame, as the game assumes 60 frames a second. A slow renderer's frame lets the
                // dart pass through the imp unchecked, so the game runs at 60 Hz steps here.
                TestGame.Game.IsFixedTimeStep = true;
                // The finally block turns fixed steps off again even if a step throws, since later
                // tests share the game.
                try
                {
                    // The right trigger throws.
                    TestGame.Press(Buttons.RightTrigger);
                    for (int i = 0; i < 60 && imp.CurrentLife == life; i++)
                    {
                        TestGame.Step();
                    }
                }
                finally
                {
                    TestGame.Game.IsFixedTimeStep = false;
                }

                Assert.True(imp.CurrentLife < life);
            });
        }

        [Fact]
        public void UseBestHealing_PicksTheClosestScroll_AndRefusesWhenFullOrWithoutScrolls()
        {
            TestGame.Run(() =>
            {
                var player = NewGame();
                // At full life Y refuses and keeps all four starting scrolls.
                TestGame.Press(Buttons.Y);
                Assert.True(TestGame.Notified("You are already fully healed!"));
                Assert.Equal(4, player.OwnedItems.Count(i => i.HealingValue > 0));

                player.SetStatisticBase(Statistic.Toughness, 40);
                // Identified, as the notification expected below names it.
                var greater = NewItem(1, "Scroll", suffix: "Greater Healing");
                greater.IsIdentified = true;
                player.TryGiveItem(greater);
                // 150 damage after Toughness is set to 40; the rest of the test needs the player
                // alive.
                player.TakeDamage(150);
                ushort hurt = player.CurrentLife;
                // With four lesser scrolls and one greater scroll, Y is expected to pick the
                // greater one for this wound.
                TestGame.Press(Buttons.Y);
                Assert.True(TestGame.Notified("You use a Scroll of Greater Healing."));
                Assert.DoesNotContain(greater, player.OwnedItems);
                // Life is compared after 60 frames rather than straight after the press.
                TestGame.Step(60);
                Assert.True(player.CurrentLife > hurt);

                // ToList copies the matches so removing items does not change the sequence being
                // enumerated.
                foreach (var scroll in player.OwnedItems.Where(i => i.HealingValue > 0).ToList())
                {
                    player.RemoveItem(scroll);
                }
                TestGame.Press(Buttons.Y);
                Assert.True(TestGame.Notified("You do not have any healing items!"));
            });
        }

        [Fact]
        public void Equip_RefusesAnItemAboveTheRequirement_AndKeepsACursedItemOn()
        {
            TestGame.Run(() =>
            {
                var player = NewGame();
                // The starting sword in the weapon slot.
                var sword = player.EquippedItems[(int)ItemType.Weapon];
                // A level-20 sword, above what a new character may equip.
                var heavy = NewItem(20, "Sword");
                var warped = NewItem(1, "Sword", prefix: "Warped");
                heavy.IsIdentified = warped.IsIdentified = true;
                player.TryGiveItem(heavy);
                player.TryGiveItem(warped);
                // LeftShoulder opens the inventory panel that Select works on.
                TestGame.Press(Buttons.LeftShoulder);

                Select(player, heavy);
                // The refusal shows a message and leaves the sword on.
                Assert.True(HudOf(player).MessageIsVisible);
                HudOf(player).HideMessage();
                Assert.Same(sword, player.EquippedItems[(int)ItemType.Weapon]);

                Select(player, warped);
                Private.Member(HudOf(player), "MessageOkAction");
                HudOf(player).HideMessage();
                // Once the message is closed, the Warped sword is on.
                Assert.Same(warped, player.EquippedItems[(int)ItemType.Weapon]);

                // Trying to swap back shows a message, and the cursed Warped sword stays on.
                Select(player, sword);
                Assert.True(HudOf(player).MessageIsVisible);
                Assert.Same(warped, player.EquippedItems[(int)ItemType.Weapon]);
            });
        }

        [Fact]
        public void Inventory_PagesFiltersDestroys_AndUsesScrolls()
        {
            TestGame.Run(() =>
            {
                var player = NewGame();
                // Fills to 20 items so the list spans more than one page.
                while (player.OwnedItems.Count < 20)
                {
                    player.TryGiveItem(NewItem(1, "Charm"));
                }
                var junk = player.OwnedItems.Last();
                TestGame.Press(Buttons.LeftShoulder);
                var inventory = (BasicMenu<IItem>)Private.Member(HudOf(player).ActivePanel, "Inventory");

                // In this 20-item list, the right trigger jumps forward to index 13 and the left
                // trigger back to 0.
                TestGame.Press(Buttons.RightTrigger);
                Assert.Equal(13, inventory.SelectedItemIndex);
                TestGame.Press(Buttons.LeftTrigger);
                Assert.Equal(0, inventory.SelectedItemIndex);

                inventory.SelectedItemIndex = inventory.Items.IndexOf(junk);
                // X asks to destroy the highlighted item and A confirms.
                TestGame.Press(Buttons.X);
                TestGame.Press(Buttons.A);
                Assert.DoesNotContain(junk, player.OwnedItems);

                // An unidentified Scroll of Knowing says what it was and identifies the rest.
                var knowing = NewItem(1, "Scroll", suffix: "Knowing");
                player.TryGiveItem(knowing);
                // At least one owned item is still unidentified before the scroll is read.
                Assert.Contains(player.OwnedItems, i => !i.IsIdentified);
                Select(player, knowing);
                Assert.Contains("You use a Scroll of Knowing.", TestGame.MessageText(HudOf(player)));
                // A closes the message, after which every owned item is identified.
                TestGame.Press(Buttons.A);
                Assert.All(player.OwnedItems, i => Assert.True(i.IsIdentified));

                var warped = NewItem(1, "Sword", prefix: "Warped");
                var purity = NewItem(1, "Scroll", suffix: "Purity");
                purity.IsIdentified = true;
                player.TryGiveItem(warped);
                player.TryGiveItem(purity);
                player.EquipItem(warped);
                // Reading Purity with the cursed sword on takes it off, with no message left open.
                Select(player, purity);
                Assert.False(HudOf(player).MessageIsVisible);
                Assert.False(player.IsEquipped(warped));

                // Y filters the list; afterwards at least one row is left and every row is a
                // weapon.
                TestGame.Press(Buttons.Y);
                Assert.NotEmpty(inventory.Items);
                Assert.All(inventory.Items, i => Assert.Equal(ItemType.Weapon, i.ItemType));
            });
        }

        [Fact]
        public void SaveAndLoad_CharacterWithItemsComesBackEqual()
        {
            TestGame.Run(() =>
            {
                var player = NewGame();
                // A level-3 Blessed Charm of Power plus gold, so effects, items and gold all go
                // through the stream.
                player.TryGiveItem(NewItem(3, "Charm", prefix: "Blessed", suffix: "Power"));
                player.GiveGold(50);
                string saved = Describe(player);
                var stream = new MemoryStream();
                player.WriteToStream(stream);
                TestGame.EndGame();

                // Loading happens in the menu, before any game (and ItemManager) exists.
                stream.Position = 0;
                // The name given here must be replaced by the saved one, since Describe compares
                // names.
                var loaded = new PlayerEntity("placeholder", 0);
                loaded.ReadFromStream(stream);
                // Before a game exists, only which equip slots are filled is compared, slot by
                // slot.
                Assert.Equal(player.EquippedItems.Select(i => i != null), loaded.EquippedItems.Select(i => i != null));

                // With a session started for the loaded player, the full description must match
                // the saved one.
                TestGame.StartSinglePlayer(loaded);
                Assert.Equal(saved, Describe(loaded));
            });
        }

        [Fact]
        public void SearchChest_TakeAllMovesTheLootIntoTheInventory()
        {
            TestGame.Run(() =>
            {
                var player = NewGame();
                // The first container on area 1.
                var chest = Entities(1).First(e => e.EntityType == EntityTypeKey.Container);
                Face(player, chest);

                // A on the chest opens the loot panel and the chest holds items.
                TestGame.Press(Buttons.A);
                var loot = ((IContainer)chest).Items.ToList();
                Assert.NotEmpty(loot);
                Assert.IsType<GameplayHudLootPanel>(HudOf(player).ActivePanel);

                // X takes all: the chest empties and each item is now owned.
                TestGame.Press(Buttons.X);
                Assert.Empty(((IContainer)chest).Items);
                Assert.All(loot, item => Assert.Contains(item, player.OwnedItems));
            });
        }

        [Fact]
        public void LootPanel_TakesOne_TakeAllStopsAtAFullInventory_AndDestroyAllEmptiesIt()
        {
            TestGame.Run(() =>
            {
                var player = NewGame();
                var chest = Entities(1).First(e => e.EntityType == EntityTypeKey.Container);
                Face(player, chest);
                TestGame.Press(Buttons.A);
                var items = ((IContainer)chest).Items;
                // Tops the chest up to at least four items.
                while (items.Count < 4)
                {
                    items.Add(NewItem(1, "Charm"));
                }

                var first = items[0];
                // A in the loot panel takes only the highlighted first item.
                TestGame.Press(Buttons.A);
                Assert.Contains(first, player.OwnedItems);
                Assert.DoesNotContain(first, items);

                // Room for one more item: Take All takes it and stops at the next.
                while (player.TryGiveItem(NewItem(1, "Charm")))
                {
                }
                // The loop above fills the inventory until TryGiveItem returns false, and one slot
                // is freed here.
                player.RemoveItem(player.OwnedItems.Last());
                int left = items.Count;
                TestGame.Press(Buttons.X);
                // Take All moves one item and then reports that the inventory is full.
                Assert.Equal(left - 1, items.Count);
                Assert.Contains("Your inventory is full.", TestGame.MessageText(HudOf(player)));
                // A closes that message.
                TestGame.Press(Buttons.A);

                // Y asks to destroy all; nothing goes until A confirms, after which the chest is
                // empty and the panels are closed.
                TestGame.Press(Buttons.Y);
                Assert.NotEmpty(items);
                TestGame.Press(Buttons.A);
                Assert.Empty(items);
                Assert.False(HudOf(player).PanelsAreVisible);
            });
        }

        [Fact]
        public void Die_LosesGoldAndCursedItems_ThenRespawnsInTown()
        {
            TestGame.Run(() =>
            {
                var player = NewGame();
                Descend(player);
                // An identified Clunky cuirass, put on.
                var clunky = NewItem(1, "Cuirass", prefix: "Clunky");
                clunky.IsIdentified = true;
                player.TryGiveItem(clunky);
                player.EquipItem(clunky);

                // Damage equal to current life kills the player; 90 Gold after losing 10 means he
                // started with 100.
                player.TakeDamage(player.CurrentLife);
                Assert.Equal(90, player.Gold);
                Assert.True(TestGame.Notified("You lose 10 Gold."));
                Assert.False(player.IsEquipped(clunky));

                // After 120 frames the death message is up.
                TestGame.Step(120);
                Assert.True(HudOf(player).MessageIsVisible);
                Private.Member(HudOf(player), "MessageOkAction");
                // Closing the message respawns the player on the next frame in town, at the
                // origin, at full life.
                HudOf(player).HideMessage();
                TestGame.Step(1);

                Assert.False(player.IsDead);
                Assert.Equal((byte?)0, player.AreaID);
                Assert.Equal(Vector2.Zero, player.Position);
                Assert.Equal(player.GetStatisticTotal(Statistic.MaxLife), player.CurrentLife);
            });
        }

        [Fact]
        public void TakeStairs_DescendsButStopsAtTheTrialDepth()
        {
            TestGame.Run(() =>
            {
                var player = NewGame();
                // The test game runs with simulated trial mode on.
                Assert.True(Guide.IsTrialMode);

                // The town stairs lead to area 1.
                Face(player, Stairs(0, 1));
                TestGame.Press(Buttons.A);
                Assert.Equal((byte?)1, player.AreaID);

                // Face moves the player to area 2; there the stairs to area 3 refuse in trial
                // mode, so he stays and a message shows.
                Face(player, Stairs(2, 3));
                TestGame.Press(Buttons.A);
                Assert.Equal((byte?)2, player.AreaID);
                Assert.True(HudOf(player).MessageIsVisible);
            });
        }

        [Fact]
        public void ScrollOfReturn_AndPortal_MakeARoundTrip()
        {
            TestGame.Run(() =>
            {
                var player = NewGame();
                Descend(player);
                var spot = player.Position;
                var scroll = NewItem(1, "Scroll", suffix: "Return");
                player.TryGiveItem(scroll);

                // ConsumeItem returns true and takes the player to town.
                Assert.True(player.ConsumeItem(scroll));
                Assert.Equal((byte?)0, player.AreaID);

                // The town portal carries the Return to Dungeon tip and takes him back to where
                // the scroll was read.
                var portal = Entities(0).First(e => e.EntityType == EntityTypeKey.Portal);
                Assert.Equal("Return to Dungeon", portal.UseContextTip);
                Face(player, portal);
                TestGame.Press(Buttons.A);
                Assert.Equal((byte?)1, player.AreaID);
                Assert.Equal(spot, player.Position);
            });
        }

        [Fact]
        public void LevelUp_HealsAndGivesPoints_UntilTheTrialCap()
        {
            TestGame.Run(() =>
            {
                var player = NewGame();
                Assert.True(Guide.IsTrialMode);
                // A little damage so the level-up heal shows.
                player.TakeDamage(10);

                // Gaining exactly TargetEXP from level 1 reaches level 2, at full life with five
                // unallocated points.
                player.GainEXP(player.TargetEXP);
                Assert.Equal(2, player.Level);
                Assert.Equal(player.GetStatisticTotal(Statistic.MaxLife), player.CurrentLife);
                Assert.Equal(5, player.UnallocatedAbilityPoints);

                // At level 5 the trial message shows; more experience keeps the level at 5 and
                // leaves CurrentEXP at 0.
                while (player.Level < 5)
                {
                    player.GainEXP(player.TargetEXP);
                }
                Assert.True(HudOf(player).MessageIsVisible);
                player.GainEXP(player.TargetEXP);
                Assert.Equal(5, player.Level);
                Assert.Equal(0u, player.CurrentEXP);
            });
        }

        [Fact]
        public void QuestChain_HandsInThroughTheMagister()
        {
            TestGame.Run(() =>
            {
                var player = NewGame();
                var quests = GameLogic.SingletonReference.Variables;
                var magister = Entities(0).First(e => e.EntityType == EntityTypeKey.Magister);
                // Trial simulation is switched off for this test, and the finally block switches
                // it back on for the tests after.
                Guide.SimulateTrialMode = false;
                try
                {
                    Assert.Equal(QuestStatus.Started, quests.GraveHourQuestStatus);
                    // Using the Unaccounted Warrior on area 2 makes Grave Hour ready to hand in.
                    Face(player, Entities(2).First(e => e.EntityType == EntityTypeKey.UnaccountedWarrior));
                    TestGame.Press(Buttons.A);
                    Assert.Equal(QuestStatus.PendingHandIn, quests.GraveHourQuestStatus);
                    HudOf(player).HideMessage();

                    int gold = player.Gold;
                    // Handing in at the Magister completes it, starts Grinning Maw and pays 500
                    // Gold.
                    Talk(player, magister);
                    Assert.Equal(QuestStatus.Complete, quests.GraveHourQuestStatus);
                    Assert.Equal(QuestStatus.Started, quests.GrinningMawQuestStatus);
                    Assert.Equal(gold + 500, player.Gold);

                    var maw = Entities(3).First(e => e.EntityType == EntityTypeKey.MidBoss);
                    Face(player, Entities(3).First(e => e.EntityType == EntityTypeKey.CrystalHand));
                    // With the Maw killed, using the Crystal Hand on area 3 readies both quests.
                    maw.TakeDamage(maw.CurrentLife);
                    TestGame.Press(Buttons.A);
                    Assert.Equal(QuestStatus.PendingHandIn, quests.GrinningMawQuestStatus);
                    Assert.Equal(QuestStatus.PendingHandIn, quests.CrystalHandQuestStatus);

                    gold = player.Gold;
                    // The second hand-in completes both, starts the Koroz quest and pays 2000
                    // Gold.
                    Talk(player, magister);
                    Assert.Equal(QuestStatus.Complete, quests.GrinningMawQuestStatus);
                    Assert.Equal(QuestStatus.Complete, quests.CrystalHandQuestStatus);
                    Assert.Equal(QuestStatus.Started, quests.KorozQuestStatus);
                    Assert.Equal(gold + 2000, player.Gold);
                }
                finally
                {
                    Guide.SimulateTrialMode = true;
                }
            });
        }

        [Fact]
        public void TheEnd_KorozFalls_TheMagisterHandsIn_StairsRefuse_AndTheTraderGivesTheEndGameItem()
        {
            TestGame.Run(() =>
            {
                var player = NewGame();
                var quests = GameLogic.SingletonReference.Variables;
                Guide.SimulateTrialMode = false;
                try
                {
                    // The Grinning Maw's hand-in has started The Old Evil (see QuestChain_HandsInThroughTheMagister).
                    quests.KorozQuestStatus = QuestStatus.Started;
                    var koroz = Entities(6).First(e => e.EntityType == EntityTypeKey.FinalBoss);
                    Face(player, koroz);
                    // Within 120 frames of Koroz dying, the footage panel shows and the player is
                    // back in town.
                    koroz.TakeDamage(koroz.CurrentLife);
                    for (int i = 0; i < 120 && !(HudOf(player).ActivePanel is GameplayHudFootagePanel); i++)
                    {
                        TestGame.Step();
                    }
                    Assert.Equal(QuestStatus.PendingHandIn, quests.KorozQuestStatus);
                    Assert.IsType<GameplayHudFootagePanel>(HudOf(player).ActivePanel);
                    Assert.Equal((byte?)0, player.AreaID);
                    HudOf(player).HideAllPanels();

                    int gold = player.Gold;
                    Talk(player, Entities(0).First(e => e.EntityType == EntityTypeKey.Magister));
                    Assert.Equal(QuestStatus.Complete, quests.KorozQuestStatus);
                    Assert.Equal(gold + 6000, player.Gold);

                    // After the final hand-in the town stairs refuse with a message starting
                    // "Koroz has been defeated", which A then closes.
                    Face(player, Stairs(0, 1));
                    TestGame.Press(Buttons.A);
                    Assert.Equal((byte?)0, player.AreaID);
                    Assert.StartsWith("Koroz has been defeated", TestGame.MessageText(HudOf(player)));
                    TestGame.Press(Buttons.A);

                    // The trader's stock is then one item, one of the four named end-game items.
                    Face(player, Entities(0).First(e => e.EntityType == EntityTypeKey.Trader));
                    TestGame.Press(Buttons.A);
                    var stock = (BasicMenu<IItem>)Private.Member(HudOf(player).ActivePanel, "Inventory");
                    Assert.Contains(stock.Items.Single().Name, new[] { "Garloon's Guide", "Garloon's Reality", "Garloon's Belief", "Garloon's Touch" });
                }
                finally
                {
                    Guide.SimulateTrialMode = true;
                }
            });
        }

        /// <summary>
        /// Starts a game with a new character and closes the intro and the first-play prompt, then
        /// runs a frame with them closed: cast and attack need a press made after the last panel.
        /// </summary>
        private static PlayerEntity NewGame()
        {
            var player = new PlayerEntity("Tester", 0);
            // Hiding is repeated after a frame has run, so whatever that first frame opens is
            // closed as well.
            TestGame.StartSinglePlayer(player);
            HudOf(player).HideAllPanels();
            TestGame.Step(1);
            HudOf(player).HideMessage();
            HudOf(player).HideAllPanels();
            TestGame.Step(1);
            return player;
        }

        private static IEnumerable<IEntity> Entities(int areaId)
        {
            // Non-null entities whose area is areaId; the query runs lazily, so it reflects the
            // state at the time it is enumerated.
            return GameLogic.SingletonReference.EntityManager.EntityDirectAccessArray.Where(e => e != null && e.AreaID == areaId);
        }

        private static IEntity Stairs(int fromArea, int toArea)
        {
            // The first transition in fromArea that targets toArea; First throws if there is none.
            return Entities(fromArea).First(e => e.EntityType == EntityTypeKey.AreaTransition && ((IAreaTransition)e).TargetAreaID == toArea);
        }

        /// <summary>
        /// Takes the player to floor 1 where the town stairs lead.
        /// </summary>
        private static void Descend(PlayerEntity player)
        {
            // Moves the player straight to the transition's target area and position without
            // walking there.
            var stairs = (IAreaTransition)Stairs(0, 1);
            player.ThinkAreaTransition(stairs.TargetAreaID, stairs.TargetAreaPosition);
        }

        /// <summary>
        /// Stands the player just above the entity, facing it (a new player faces down), and runs
        /// a frame so the view takes it as the target, as the frames of walking there would.
        /// </summary>
        private static void Face(PlayerEntity player, IEntity entity)
        {
            player.ThinkAreaTransition(entity.AreaID.Value, entity.Position - new Vector2(0, 31));
            TestGame.Step(1);
        }

        /// <summary>
        /// Brings a Skull Imp of the player's floor to the given distance in front of the player.
        /// </summary>
        private static IEntity Imp(PlayerEntity player, int distance)
        {
            // The first living Skull Imp on the player's area is added again to that area,
            // distance pixels below the player.
            var imp = Entities(player.AreaID.Value).First(e => e.EntityType == EntityTypeKey.SkullImp && !e.IsDead);
            GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[player.AreaID.Value].AddEntity(imp, player.Position + new Vector2(0, distance));
            return imp;
        }

        private static Item NewItem(byte level, string core, string prefix = null, string suffix = null)
        {
            IItemManager items = GameLogic.SingletonReference.ItemManager;
            // Maps an effect name to its index in ItemEffects, or to null when no name is given; a
            // missing name gives FindIndex's -1, which the ushort cast turns into 65535.
            Func<string, ushort?> effect = name => name == null ? (ushort?)null : (ushort)Array.FindIndex(items.ItemEffects, e => e != null && e.Name == name);
            // A Common item whose core is looked up by name in the same way, initialised before
            // use.
            var item = new Item(level, ItemRarity.Common, effect(prefix), (ushort)Array.FindIndex(items.ItemCores, c => c != null && c.Name == core), effect(suffix));
            item.Initialize();
            return item;
        }

        /// <summary>
        /// Highlights the item in the open inventory panel and presses A on it.
        /// </summary>
        private static void Select(PlayerEntity player, IItem item)
        {
            var inventory = (BasicMenu<IItem>)Private.Member(HudOf(player).ActivePanel, "Inventory");
            inventory.SelectedItemIndex = inventory.Items.IndexOf(item);
            TestGame.Press(Buttons.A);
        }

        /// <summary>
        /// Talks to the Magister and reads every topic he brings up, going back with B.
        /// </summary>
        private static void Talk(PlayerEntity player, IEntity magister)
        {
            Face(player, magister);
            TestGame.Press(Buttons.A);
            // Twelve rounds of two frames bound how many topics can be read; B backs out of each
            // monologue panel that opens.
            for (int i = 0; i < 12; i++)
            {
                TestGame.Step(2);
                if (HudOf(player).ActivePanel is GameplayHudMonologuePanel)
                {
                    TestGame.Press(Buttons.B);
                }
            }
            HudOf(player).HideAllPanels();
        }

        private static string Describe(PlayerEntity player)
        {
            // Joins name, gold and level with "|" and then each owned item's fields, including
            // whether it is equipped, so equal strings mean the same items in the same order.
            return string.Join("|", new object[] { player.Name, player.Gold, player.Level }.Concat(player.OwnedItems.Select(i =>
                string.Join(",", i.Name, i.ItemType, i.Level, i.Rarity, i.IsIdentified, player.IsEquipped(i)))));
        }

        /// <summary>
        /// The view tile (block or free) under a point beside the entity, in its area's grid.
        /// </summary>
        private static FieldOfViewTileType ViewTile(IEntity entity, Vector2 offset)
        {
            object area = GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[entity.AreaID.Value];
            var grid = (FieldOfViewGrid)Private.Member(area, "_fieldOfView");
            var bounds = (Rectangle)Private.Member(area, "_areaBounds");
            // The point is made local to the area, then turned into a tile index: column x /
            // AreaScale plus row y / AreaScale times the area's width in tiles; with scale s, a
            // point at (3s, 2s) in an area 10s wide is tile 23.
            Vector2 at = entity.Position + offset - new Vector2(bounds.X, bounds.Y);
            return (FieldOfViewTileType)grid._tileData[(int)at.X / Area.AreaScale + (int)at.Y / Area.AreaScale * (bounds.Width / Area.AreaScale)];
        }

        private static IHud HudOf(PlayerEntity player)
        {
            // The HUD is a private field of the player, read through Private.Member.
            return (IHud)Private.Member(player, "_hud");
        }
    }
}
