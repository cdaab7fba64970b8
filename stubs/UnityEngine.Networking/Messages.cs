// Stand-in for the Unity engine's networking layer (UNET): messages, their byte writer and reader, and message ids.
using System.IO;
using System.Text;
using Unity;

namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class MsgType
    {
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Error = 34;
        public const short Ready = 35;
        public const short NotReady = 36;
        public const short AddPlayer = 37;
        public const short Highest = 47;
    }

    public abstract class MessageBase
    {
        // Without an override the public fields go over the wire, as the weaver's generated code does.
        public virtual void Deserialize(NetworkReader reader)
        {
            GeneratedNetworkCode.ReadFields(reader, this);
        }

        public virtual void Serialize(NetworkWriter writer)
        {
            GeneratedNetworkCode.WriteFields(writer, this);
        }
    }

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;
        public int channelId;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }

        public void ReadMessage<TMsg>(TMsg msg) where TMsg : MessageBase
        {
            msg.Deserialize(reader);
        }
    }

    public class NetworkWriter
    {
        private readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter writer;

        public NetworkWriter()
        {
            writer = new BinaryWriter(stream);
        }

        public byte[] ToArray() { return stream.ToArray(); }
        public void Write(bool value) { writer.Write(value); }
        public void Write(byte value) { writer.Write(value); }
        public void Write(sbyte value) { writer.Write(value); }
        public void Write(short value) { writer.Write(value); }
        public void Write(ushort value) { writer.Write(value); }
        public void Write(int value) { writer.Write(value); }
        public void Write(float value) { writer.Write(value); }
        public void Write(double value) { writer.Write(value); }

        public void Write(string value)
        {
            if (value == null)
            {
                writer.Write((ushort)0);
                return;
            }
            var bytes = Encoding.UTF8.GetBytes(value);
            // Unity throws for strings of 32768 UTF-8 bytes or more; here there is no such check,
            // and beyond 65535 bytes the ushort length wraps.
            writer.Write((ushort)bytes.Length);
            writer.Write(bytes);
        }

        public void WritePackedUInt32(uint value) { WritePackedUInt64(value); }

        /// <summary>
        /// Writes 7-bit groups low first, with the high bit meaning more follows; for example, 300
        /// gives bytes 0xAC 0x02. Unity's packed format differs (values up to 240 fit in one byte),
        /// so these bytes do not match real UNET, though ReadPackedUInt64 reads them back.
        /// </summary>
        public void WritePackedUInt64(ulong value)
        {
            while (value >= 0x80)
            {
                writer.Write((byte)(value | 0x80));
                value >>= 7;
            }
            writer.Write((byte)value);
        }
    }

    public class NetworkReader
    {
        private readonly BinaryReader reader;

        public NetworkReader(byte[] buffer)
        {
            reader = new BinaryReader(new MemoryStream(buffer));
        }

        public bool ReadBoolean() { return reader.ReadBoolean(); }
        public byte ReadByte() { return reader.ReadByte(); }
        public sbyte ReadSByte() { return reader.ReadSByte(); }
        public short ReadInt16() { return reader.ReadInt16(); }
        public ushort ReadUInt16() { return reader.ReadUInt16(); }
        public int ReadInt32() { return reader.ReadInt32(); }
        public float ReadSingle() { return reader.ReadSingle(); }
        public double ReadDouble() { return reader.ReadDouble(); }

        public string ReadString()
        {
            int length = reader.ReadUInt16();
            return length == 0 ? string.Empty : Encoding.UTF8.GetString(reader.ReadBytes(length));
        }

        public uint ReadPackedUInt32() { return (uint)ReadPackedUInt64(); }

        public ulong ReadPackedUInt64()
        {
            ulong value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = reader.ReadByte();
                value |= (ulong)(b & 0x7F) << shift;
                if (b < 0x80)
                    return value;
            }
        }

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var msg = new TMsg();
            msg.Deserialize(this);
            return msg;
        }
    }
}
