// Stand-in for PacketWriter and PacketReader of Microsoft.Xna.Framework.Net: a BinaryWriter/BinaryReader
// over a memory stream holding one packet.
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream()) { }

        /// <summary>Returns what was written and empties the writer, as SendData does.</summary>
        internal byte[] TakeData()
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream()) { }

        public int Position => (int)BaseStream.Position;

        public int Length => (int)BaseStream.Length;

        /// <summary>Replaces the contents with one packet and rewinds, as ReceiveData does.</summary>
        internal void SetData(byte[] data)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }
}
