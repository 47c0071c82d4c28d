using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Brimstone.Tests.Support
{
	/// <summary>
	/// An SDL virtual game controller, plugged in as pad one, so that input reaches the game through
	/// MonoGame's own GamePad, as a real pad's does.
	/// </summary>
	public static class VirtualPad
	{
		const string Sdl = "libSDL2-2.0.so.0";
		[DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
		[DllImport(Sdl)] static extern int SDL_JoystickDetachVirtual(int index);
		[DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int index);
		[DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
		[DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
		[DllImport(Sdl)] static extern Guid SDL_JoystickGetDeviceGUID(int index);
		[DllImport(Sdl)] static extern void SDL_JoystickGetGUIDString(Guid guid, byte[] buffer, int length);
		[DllImport(Sdl)] static extern int SDL_GameControllerAddMapping(string mapping);

		static readonly Buttons[] Order = { Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton,
			Buttons.Start, Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
			Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight };
		static readonly string[] Names = { "a", "b", "x", "y", "back", "guide", "start", "leftstick", "rightstick",
			"leftshoulder", "rightshoulder", "dpup", "dpdown", "dpleft", "dpright" };
		static IntPtr _pad;
		static int _index;

		/// <summary>Plugs the pad in (once) and lets the game see it.</summary>
		public static void Connect()
		{
			if (_pad != IntPtr.Zero)
				return;
			TestGame.Run(() =>
			{
				int index = SDL_JoystickAttachVirtual(1, 6, Order.Length, 0);
				var text = new byte[64];
				SDL_JoystickGetGUIDString(SDL_JoystickGetDeviceGUID(index), text, text.Length);
				SDL_JoystickDetachVirtual(index);
				var map = new StringBuilder(Encoding.ASCII.GetString(text).TrimEnd('\0') + ",Virtual Pad,");
				for (int i = 0; i < Names.Length; i++)
					map.Append(Names[i] + ":b" + i + ",");
				map.Append("leftx:a0,lefty:a1,rightx:a2,righty:a3,lefttrigger:a4,righttrigger:a5,");
				SDL_GameControllerAddMapping(map.ToString());
				_index = SDL_JoystickAttachVirtual(1, 6, Order.Length, 0);
				_pad = SDL_JoystickOpen(_index);
				SDL_JoystickSetVirtualAxis(_pad, 4, -32768);
				SDL_JoystickSetVirtualAxis(_pad, 5, -32768);
			});
			TestGame.Step(2);
			if (!GamePad.GetState(PlayerIndex.One).IsConnected)
				throw new InvalidOperationException("The virtual pad did not connect.");
		}

		/// <summary>Unplugs the pad, as a player pulls its cable; Connect plugs it in again.</summary>
		public static void Unplug()
		{
			TestGame.Run(() => SDL_JoystickDetachVirtual(_index));
			_pad = IntPtr.Zero;
			TestGame.Step(2);
		}

		/// <summary>Holds or lets go of a button; the game sees it from the next frame.</summary>
		public static void Set(Buttons button, bool down)
		{
			Connect();
			// A trigger is an axis that rests at its minimum.
			if (button == Buttons.LeftTrigger || button == Buttons.RightTrigger)
				SDL_JoystickSetVirtualAxis(_pad, button == Buttons.LeftTrigger ? 4 : 5, (short)(down ? 32767 : -32768));
			else
				SDL_JoystickSetVirtualButton(_pad, Array.IndexOf(Order, button), (byte)(down ? 1 : 0));
		}

		/// <summary>Presses a button for one frame and lets go of it in the next.</summary>
		public static void Tap(Buttons button)
		{
			Set(button, true);
			TestGame.Step();
			Set(button, false);
			TestGame.Step();
		}

		/// <summary>Puts the left stick at (x, y), up being positive, as GamePadState reports it.</summary>
		public static void Stick(float x, float y)
		{
			Connect();
			SDL_JoystickSetVirtualAxis(_pad, 0, (short)Math.Clamp(x * 32767, -32768, 32767));
			SDL_JoystickSetVirtualAxis(_pad, 1, (short)Math.Clamp(-y * 32767, -32768, 32767));
		}
	}
}
