// Stand-in for the game's server: the client's packet framing (NetWorkPacket.Serialize/Deserialize
// with MVP_DataMethods' deflate): a 4-byte little-endian length of the compressed body (header not
// counted), a 4-byte little-endian packet type, then the UTF-8 text compressed with raw deflate.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace GameServer
{
    public static class Wire
    {
        public static byte[] Write(int type, string text)
        {
            var body = new MemoryStream();
            using (var deflate = new DeflateStream(body, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text ?? "");
                deflate.Write(bytes, 0, bytes.Length);
            }
            byte[] compressed = body.ToArray();
            byte[] packet = new byte[8 + compressed.Length];
            BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(0), compressed.Length);
            BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(4), type);
            compressed.CopyTo(packet, 8);
            return packet;
        }

        /// <summary>Reads one packet; false when the stream ended cleanly before a new packet.</summary>
        public static bool Read(Stream stream, out int type, out string text)
        {
            type = 0;
            text = null;
            byte[] header = new byte[8];
            int got = stream.ReadAtLeast(header, 8, false);
            if (got == 0) return false;
            if (got < 8) throw new EndOfStreamException("Packet header cut short");
            int length = BinaryPrimitives.ReadInt32LittleEndian(header);
            type = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4));
            if (length < 0 || length > 64 * 1024 * 1024) throw new InvalidDataException("Bad packet length " + length);
            byte[] compressed = new byte[length];
            stream.ReadExactly(compressed, 0, length);
            var plain = new MemoryStream();
            using (var deflate = new DeflateStream(new MemoryStream(compressed), CompressionMode.Decompress)) deflate.CopyTo(plain);
            text = Encoding.UTF8.GetString(plain.ToArray());
            return true;
        }
    }
}
