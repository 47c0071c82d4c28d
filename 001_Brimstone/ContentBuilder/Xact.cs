using System.IO;
using System.Linq;
using System.Text;

namespace Brimstone.ContentBuilder
{
	/// <summary>
	/// The XACT files Audio2D loads from Content/Audio, in the PC format MonoGame reads: the global
	/// settings (categories Global, Default and Music; the cue variable Volume with its curve), an
	/// in-memory wave bank with a short silent wave for each cue, an empty streaming music bank,
	/// and a sound bank with one simple cue per name, every one on the in-memory bank.
	/// </summary>
	static class Xact
	{
		const string MusicCue = "musicmainmenu";

		static readonly string[] Cues =
		{
			MusicCue, "intro", "outro", "menuselect", "panelchange", "panelclose", "takeitem", "equipitem", "usescroll",
			"levelup", "playertakedamagefshort", "playertakedamagef", "playerTakeDamage1", "playerTakeDamage2", "playerTakeDamage3",
			"swordswing", "freezehit", "healhit", "swordhit", "playerfootstep", "playerdart", "playercast", "magichit1",
			"doortoggle", "chestopen", "splat", "oracledamage", "oracleattack", "khymeratattack", "khymeratdamage",
			"devoutdamage", "devoutattack", "highgrowl1", "highgrowl2", "deepgrowl", "deepgrowlloud",
			"finalbosstaunt", "roar", "finalbossdeath"
		};

		static readonly string[] Categories = { "Global", "Default", "Music" };

		// 0.1 s of 16-bit mono silence at 22050 Hz.
		const int SampleRate = 22050, Samples = 2205;

		public static void Write()
		{
			int volumeCurveOffset;
			Program.Save("Audio/audio.xgs", GlobalSettings(out volumeCurveOffset));
			Program.Save("Audio/sfxwavebank.xwb", WaveBank("sfxwavebank", Cues.Length, false));
			Program.Save("Audio/musicwavebank.xwb", WaveBank("musicwavebank", 0, true));
			Program.Save("Audio/soundbank.xsb", SoundBank(volumeCurveOffset));
		}

		static byte[] GlobalSettings(out int volumeCurveOffset)
		{
			// name, flags (1 public, 2 read-only, 4 per cue instance), initial, min, max
			(string Name, byte Flags, float Initial, float Min, float Max)[] variables =
			{
				("Volume", 0x05, 1, 0, 1),
				("Distance", 0x05, 0, 0, float.MaxValue),
				("OrientationAngle", 0x05, 0, -180, 180),
				("NumCueInstances", 0x0E, 0, 0, 1024),
				("SpeedOfSound", 0x01, 343.5f, 0, 1000000)
			};

			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			const int header = 77;
			int categoriesOffset = header;
			int variablesOffset = categoriesOffset + Categories.Length * 10;
			int categoryNamesOffset = variablesOffset + variables.Length * 13;
			int variableNamesOffset = categoryNamesOffset + Categories.Sum(c => c.Length + 1);
			int curvesOffset = variableNamesOffset + variables.Sum(v => v.Name.Length + 1);

			writer.Write(Encoding.ASCII.GetBytes("XGSF"));
			writer.Write((ushort)46);
			writer.Write((ushort)42);
			writer.Write((ushort)0);
			writer.Write(0);
			writer.Write(0);
			writer.Write((byte)1);
			writer.Write((ushort)Categories.Length);
			writer.Write((ushort)variables.Length);
			writer.Write((ushort)0);
			writer.Write((ushort)0);
			writer.Write((ushort)1);
			writer.Write((ushort)0);
			writer.Write((ushort)0);
			foreach (int offset in new[] { categoriesOffset, variablesOffset, 0, 0, 0, 0, categoryNamesOffset, variableNamesOffset, curvesOffset, 0, 0 })
				writer.Write(offset);

			foreach (string category in Categories)
			{
				writer.Write((byte)255);
				writer.Write((ushort)0);
				writer.Write((ushort)0);
				writer.Write((byte)0);
				writer.Write((ushort)0xFFFF);
				// 0xB4 is 0 dB; Music is background music (bit 0), all are public (bit 1).
				writer.Write((byte)0xB4);
				writer.Write((byte)(category == "Music" ? 3 : 2));
			}
			foreach (var variable in variables)
			{
				writer.Write(variable.Flags);
				writer.Write(variable.Initial);
				writer.Write(variable.Min);
				writer.Write(variable.Max);
			}
			foreach (string name in Categories.Concat(variables.Select(v => v.Name)))
			{
				writer.Write(Encoding.ASCII.GetBytes(name));
				writer.Write((byte)0);
			}

			// Volume from 0 (-96 dB) to 1 (0 dB), linear, in 1/100 dB.
			volumeCurveOffset = (int)stream.Position;
			writer.Write((ushort)0);
			writer.Write((byte)2);
			writer.Write((ushort)0);
			writer.Write(0f);
			writer.Write(-9600f);
			writer.Write((byte)0);
			writer.Write(1f);
			writer.Write(0f);
			writer.Write((byte)0);
			return stream.ToArray();
		}

		static byte[] WaveBank(string name, int entries, bool streaming)
		{
			int waveLength = Samples * 2;
			int bankDataOffset = 52, metaDataOffset = bankDataOffset + 96;
			int waveDataOffset = metaDataOffset + entries * 24;

			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(Encoding.ASCII.GetBytes("WBND"));
			writer.Write(46);
			writer.Write(44);
			// Segments: bank data, entry metadata, seek tables, entry names, wave data.
			foreach (int value in new[] { bankDataOffset, 96, metaDataOffset, entries * 24, 0, 0, 0, 0, waveDataOffset, entries * waveLength })
				writer.Write(value);

			writer.Write(streaming ? 1 : 0);
			writer.Write(entries);
			writer.Write(Encoding.ASCII.GetBytes(name.PadRight(64, '\0')));
			writer.Write(24);
			writer.Write(64);
			writer.Write(streaming ? 2048 : 4);
			writer.Write(0);
			writer.Write(0L);

			// PCM, 1 channel, 22050 Hz, block align 2, 16-bit.
			int format = (1 << 2) | (SampleRate << 5) | (2 << 23) | (1 << 31);
			for (int i = 0; i < entries; i++)
			{
				writer.Write(Samples << 4);
				writer.Write(format);
				writer.Write(i * waveLength);
				writer.Write(waveLength);
				writer.Write(0);
				writer.Write(0);
			}
			writer.Write(new byte[entries * waveLength]);
			return stream.ToArray();
		}

		static byte[] SoundBank(int volumeCurveOffset)
		{
			byte[] cueNames = Encoding.ASCII.GetBytes(string.Concat(Cues.Select(c => c + "\0")));
			const int waveBankNamesOffset = 138;
			int simpleCuesOffset = waveBankNamesOffset + 64;
			int cueNamesOffset = simpleCuesOffset + Cues.Length * 5;
			int soundsOffset = cueNamesOffset + cueNames.Length;
			const int soundLength = 12 + 7;

			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(Encoding.ASCII.GetBytes("SDBK"));
			writer.Write((ushort)46);
			writer.Write((ushort)43);
			writer.Write((ushort)0);
			writer.Write(0);
			writer.Write(0);
			writer.Write((byte)1);
			writer.Write((ushort)Cues.Length);
			writer.Write((ushort)0);
			writer.Write((ushort)0);
			writer.Write((ushort)Cues.Length);
			writer.Write((byte)1);
			writer.Write((ushort)Cues.Length);
			writer.Write((ushort)cueNames.Length);
			writer.Write((ushort)0);
			foreach (int offset in new[] { simpleCuesOffset, 0, cueNamesOffset, 0, 0, 0, waveBankNamesOffset, 0, 0, soundsOffset })
				writer.Write(offset);
			writer.Write(Encoding.ASCII.GetBytes("soundbank".PadRight(64, '\0')));

			writer.Write(Encoding.ASCII.GetBytes("sfxwavebank".PadRight(64, '\0')));
			for (int i = 0; i < Cues.Length; i++)
			{
				writer.Write((byte)0);
				writer.Write(soundsOffset + i * soundLength);
			}
			writer.Write(cueNames);
			for (int i = 0; i < Cues.Length; i++)
			{
				// A simple sound with one RPC curve (Volume): category, 0 dB, no pitch, priority 0,
				// track i of wave bank 0.
				writer.Write((byte)0x02);
				writer.Write((ushort)(Cues[i] == MusicCue ? 2 : 1));
				writer.Write((byte)0xB4);
				writer.Write((short)0);
				writer.Write((byte)0);
				writer.Write((ushort)soundLength);
				writer.Write((ushort)i);
				writer.Write((byte)0);
				writer.Write((ushort)7);
				writer.Write((byte)1);
				writer.Write(volumeCurveOffset);
			}
			return stream.ToArray();
		}
	}
}
