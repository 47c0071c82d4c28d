using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Brimstone.ContentBuilder
{
	/// <summary>
	/// Writes the placeholder effects, XACT audio and videos into the content folder given as the
	/// only argument. A file whose bytes are unchanged is left alone.
	/// </summary>
	static class Program
	{
		static string _outputDirectory;

		static void Main(string[] args)
		{
			_outputDirectory = args[0];
			Effects.Write();
			Xact.Write();
			// The game's Video stand-in reads the frame size; its reader lives in the game assembly.
			foreach (string video in new[] { "titlemenu", "regularmenu" })
			{
				Save(video + ".xnb", Xnb("Microsoft.Xna.Framework.Media.VideoReader, Brimstone", writer =>
				{
					writer.Write(1280);
					writer.Write(720);
				}));
			}
		}

		/// <summary>An uncompressed DesktopGL .xnb holding one object read by the named reader.</summary>
		public static byte[] Xnb(string readerName, Action<BinaryWriter> writeObject)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(Encoding.ASCII.GetBytes("XNBd"));
			writer.Write((byte)5);
			writer.Write((byte)0);
			writer.Write(0);
			writer.Write7BitEncodedInt(1);
			writer.Write(readerName);
			writer.Write(0);
			writer.Write7BitEncodedInt(0);
			writer.Write7BitEncodedInt(1);
			writeObject(writer);
			writer.Seek(6, SeekOrigin.Begin);
			writer.Write((int)stream.Length);
			return stream.ToArray();
		}

		public static void Save(string name, byte[] data)
		{
			string path = Path.Combine(_outputDirectory, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			if (!File.Exists(path) || !File.ReadAllBytes(path).SequenceEqual(data))
				File.WriteAllBytes(path, data);
		}
	}
}
