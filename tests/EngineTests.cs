/*
 * Checks engine-level rules for input, menus, sprite animation, the event hub, audio and a
 * metaballs texture, each on its own. Most tests set buttons or the stick on VirtualPad and
 * advance the shared game one frame with TestGame.Step so the new pad state is read. They then
 * call the code under test with a GameTime built by At, so time-based rules such as menu repeat
 * delays depend only on the numbers passed in. The metaballs test runs inside TestGame.Run because
 * it needs the game's GraphicsDevice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimstone.Tests.Support;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Simian.Core;
using Simian.Pattern;
using Xunit;

namespace Brimstone.Tests
{
	/// <summary>
	/// The engine's input rules that every menu and the player's controls rest on, fed by the
	/// virtual pad through MonoGame's GamePad.
	/// </summary>
	public class EngineTests
	{
		/// <summary>
		/// Total time is the given milliseconds and elapsed time is a fixed 16 ms, so a test sets
		/// the clock exactly; At(1400) means 1.4 s since start.
		/// </summary>
		static GameTime At(double milliseconds) => new GameTime(TimeSpan.FromMilliseconds(milliseconds), TimeSpan.FromMilliseconds(16));

		/// <summary>Holds the button for the frame in which the menu reads its input, then lets go.</summary>
		static void PressFor(BasicMenu<string> menu, Buttons button, double milliseconds)
		{
			VirtualPad.Set(button, true);
			TestGame.Step();
			menu.HandleInput(At(milliseconds));
			// Letting go and stepping again makes the next PressFor read a fresh press rather than
			// a button still held.
			VirtualPad.Set(button, false);
			TestGame.Step();
		}

		[Fact]
		public void PressAndReleaseAreSeenForOneUpdateEach()
		{
			VirtualPad.Set(Buttons.A, true);
			TestGame.Step();
			// After one frame with A down, the press counts as new and there is no release.
			Assert.True(GamePadHelper.Pressed(PlayerIndex.One, Buttons.A));
			Assert.False(GamePadHelper.Released(PlayerIndex.One, Buttons.A));
			// On a second frame with A still down, the press is no longer new, though the current
			// state still shows the button down.
			TestGame.Step();
			Assert.False(GamePadHelper.Pressed(PlayerIndex.One, Buttons.A));
			Assert.True(GamePadHelper.CurrentState(PlayerIndex.One).IsButtonDown(Buttons.A));
			VirtualPad.Set(Buttons.A, false);
			TestGame.Step();
			Assert.True(GamePadHelper.Released(PlayerIndex.One, Buttons.A));
			// A release is likewise reported for only the one frame in which it happened.
			TestGame.Step();
			Assert.False(GamePadHelper.Released(PlayerIndex.One, Buttons.A));
		}

		[Fact]
		public void HeldStickMovesTheSelectionOncePerRepeatDelayAndStopsAtTheEnd()
		{
			var menu = new BasicMenu<string>(new List<string> { "Play", "Credits", "Quit" });
			// A stick pushed fully down (Y of -1) moves the selection toward higher indexes.
			VirtualPad.Stick(0, -1);
			TestGame.Step();
			// The first read moves at once, from 0 to 1.
			menu.HandleInput(At(1000));
			Assert.Equal(1, menu.SelectedItemIndex);
			// The idle pads two to four, read after pad one, do not cut the delay short.
			menu.HandleInput(At(1100));
			menu.HandleInput(At(1200));
			Assert.Equal(1, menu.SelectedItemIndex);
			// With no move at 1200 (200 ms after the first) and a move by 1400 (400 ms), the
			// repeat delay lies between those two gaps.
			menu.HandleInput(At(1400));
			Assert.Equal(2, menu.SelectedItemIndex);
			// At the last row a held stick does not wrap, so the index stays 2.
			menu.HandleInput(At(1800));
			Assert.Equal(2, menu.SelectedItemIndex);
			VirtualPad.Stick(0, 0);
			TestGame.Step();
			// A frame read with the stick centred, so the DPadUp press below is seen on its own
			// and moves back to 1.
			menu.HandleInput(At(1810));
			VirtualPad.Set(Buttons.DPadUp, true);
			TestGame.Step();
			menu.HandleInput(At(1820));
			VirtualPad.Set(Buttons.DPadUp, false);
			Assert.Equal(1, menu.SelectedItemIndex);
		}

		[Fact]
		public void SelectButtonRaisesItemSelectedWithTheHighlightedItem()
		{
			var menu = new BasicMenu<string>(new List<string> { "Appearance", "Confirm" }, MenuUseDirection.Both);
			int selected = -1;
			menu.ItemSelected += (player, index) => selected = index;
			// With MenuUseDirection.Both, DPadRight moves the highlight from row 0 to row 1.
			PressFor(menu, Buttons.DPadRight, 5000);
			PressFor(menu, Buttons.A, 5100);
			Assert.Equal(1, selected);
		}

		[Fact]
		public void MenuFilledAfterItIsMadeSelectsItsFirstRowOnItsFirstPass()
		{
			// As the difficulty panel builds its menu: made with an empty list, then filled.
			var menu = new BasicMenu<string>(new List<string>());
			// Rows added after construction; with no move, the first A press is expected to select
			// row 0.
			menu.Items.Add("Regular");
			menu.Items.Add("Sinister");
			int selected = -1;
			menu.ItemSelected += (player, index) => selected = index;
			PressFor(menu, Buttons.A, 6000);
			Assert.Equal(0, selected);
		}

		[Fact]
		public void Animations_ATwoWayLoopTurnsAtEachEnd_AndAOneShotEndsOnceAfterALongGap()
		{
			var sprite = new AnimatedSprite(null);
			// Three frames side by side in one row of the sheet.
			sprite.SetAnimationArea(0, new Rectangle(0, 0, 3, 1));
			sprite.SetAnimation(0, 10, AnimationType.LoopTwoWay);
			// This first update sets the start time; the loop then samples every 100 ms from 1150
			// to 1650.
			sprite.Update(At(1000));
			var frames = new List<int>();
			for (int step = 1; step <= 6; step++)
			{
				sprite.Update(At(1050 + step * 100));
				frames.Add(sprite.CurrentFrame);
			}
			// The two-way loop turns at frame 2 and at frame 0 without repeating an end frame.
			Assert.Equal(new[] { 0, 1, 2, 1, 0, 1 }, frames);

			int finished = 0;
			sprite.AnimationFinished += (s, e) => finished++;
			sprite.SetAnimation(0, 10, AnimationType.Once);
			sprite.Update(At(2000));
			// After a 3 s gap the one-shot stops on its last frame and raises AnimationFinished
			// once, not once per frame skipped.
			sprite.Update(At(5000));
			Assert.Equal(1, finished);
			Assert.Equal(2, sprite.CurrentFrame);
		}

		[Fact]
		public void EventHub_OneHandlerServesTwoEventTypesRegisteredInOneFrame()
		{
			var hub = new EventHub();
			int calls = 0;
			EventHandlerDelegate handler = e => calls++;
			hub.RegisterEventHandler("opened", handler);
			hub.RegisterEventHandler("closed", handler);
			// Update runs between registering and raising, and both registrations from the same
			// frame are expected to take effect.
			hub.Update();
			hub.RaiseEvent("opened", null);
			hub.RaiseEvent("closed", null);
			Assert.Equal(2, calls);
		}

		[Fact]
		public void AudioThatDidNotLoad_PlaysAndStopsNothing()
		{
			// Nothing is loaded into this instance, so PlayCue and StopAllCues must not throw, and
			// GetCue gives null.
			var audio = new Audio2D();
			audio.PlayCue("panelchange");
			Assert.Null(audio.GetCue("intro"));
			audio.StopAllCues();
		}

		[Fact]
		public void Metaballs_SpawnDownTheWholeHeightOfATallTexture()
		{
			TestGame.Run(() =>
			{
				GraphicsDevice device = TestGame.Game.GraphicsDevice;
				using (var balls = new MetaballsTexture(device, 64, 512, 50, 10f, 20f, 8, 9, null))
				{
					balls.PrepareRender(At(16));
					// The render target is unbound before the pixels are read back.
					device.SetRenderTarget(null);
					var pixels = new Color[64 * 512];
					balls.GetData(pixels);
					// Skips the top 256 rows of 64 pixels and needs some red in the bottom half.
					Assert.Contains(pixels.Skip(64 * 256), pixel => pixel.R > 0);
				}
			});
		}
	}
}
