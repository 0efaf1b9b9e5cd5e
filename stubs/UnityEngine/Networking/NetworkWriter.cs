// Stand-in for Unity (UNET NetworkWriter / NetworkReader: a real little-endian byte buffer), written for this project from its callers.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public partial class NetworkWriter
    {
        byte[] m_Buffer;
        int m_Pos;

        public NetworkWriter() { m_Buffer = new byte[64]; }
        public NetworkWriter(byte[] buffer) { m_Buffer = buffer; }

        public short Position => (short)m_Pos;
        public byte[] ToArray() { var a = new byte[m_Pos]; Array.Copy(m_Buffer, a, m_Pos); return a; }
        public byte[] AsArray() => m_Buffer;

        void Put(byte b)
        {
            if (m_Pos == m_Buffer.Length) Array.Resize(ref m_Buffer, Math.Max(64, m_Buffer.Length * 2));
            m_Buffer[m_Pos++] = b;
        }
        void PutLE(ulong v, int bytes) { for (int i = 0; i < bytes; i++) Put((byte)(v >> (8 * i))); }

        public void Write(byte value) => Put(value);
        public void Write(sbyte value) => Put((byte)value);
        public void Write(bool value) => Put(value ? (byte)1 : (byte)0);
        public void Write(char value) => Put((byte)value);
        public void Write(short value) => PutLE((ushort)value, 2);
        public void Write(ushort value) => PutLE(value, 2);
        public void Write(int value) => PutLE((uint)value, 4);
        public void Write(uint value) => PutLE(value, 4);
        public void Write(long value) => PutLE((ulong)value, 8);
        public void Write(ulong value) => PutLE(value, 8);
        public void Write(float value) => PutLE((uint)BitConverter.SingleToInt32Bits(value), 4);
        public void Write(double value) => PutLE((ulong)BitConverter.DoubleToInt64Bits(value), 8);

        public void Write(string value)
        {
            if (value == null) { Write((ushort)0); return; }
            var bytes = Encoding.UTF8.GetBytes(value);
            // Strings of up to 65535 UTF-8 bytes are written here. Unity's UNET writer throws from
            // 32768 bytes on.
            if (bytes.Length > ushort.MaxValue) throw new IndexOutOfRangeException("NetworkWriter:Write(string) too long: " + bytes.Length);
            Write((ushort)bytes.Length);
            foreach (var b in bytes) Put(b);
        }

        public void WriteBytesFull(byte[] buffer)
        {
            if (buffer == null) { Write((ushort)0); return; }
            if (buffer.Length > ushort.MaxValue) throw new IndexOutOfRangeException("NetworkWriter:WriteBytesFull too long: " + buffer.Length);
            Write((ushort)buffer.Length);
            foreach (var b in buffer) Put(b);
        }

        public void WritePackedUInt32(uint value) => WritePackedUInt64(value);

        public void WritePackedUInt64(ulong value)
        {
            if (value <= 240) Put((byte)value);
            else if (value <= 2287) { Put((byte)((value - 240) / 256 + 241)); Put((byte)((value - 240) % 256)); }
            else if (value <= 67823) { Put(249); PutLE(value - 2288, 2); }
            else if (value <= 0xFFFFFFUL) { Put(250); PutLE(value, 3); }
            else if (value <= 0xFFFFFFFFUL) { Put(251); PutLE(value, 4); }
            else if (value <= 0xFFFFFFFFFFUL) { Put(252); PutLE(value, 5); }
            else if (value <= 0xFFFFFFFFFFFFUL) { Put(253); PutLE(value, 6); }
            else if (value <= 0xFFFFFFFFFFFFFFUL) { Put(254); PutLE(value, 7); }
            else { Put(255); PutLE(value, 8); }
        }

        public void Write(Vector2 value) { Write(value.x); Write(value.y); }
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        public void Write(Vector4 value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
        public void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
        public void Write(Color value) { Write(value.r); Write(value.g); Write(value.b); Write(value.a); }
        public void Write(Color32 value) { Put(value.r); Put(value.g); Put(value.b); Put(value.a); }
        public void Write(Rect value) { Write(value.xMin); Write(value.yMin); Write(value.width); Write(value.height); }
        public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);

        public void Write(NetworkIdentity value) => WritePackedUInt32(value ? value.netId.Value : 0);

        public void Write(GameObject value)
        {
            var ni = value ? value.GetComponent<NetworkIdentity>() : null;
            WritePackedUInt32(ni ? ni.netId.Value : 0);
        }
    }

    public partial class NetworkReader
    {
        readonly byte[] m_Buffer;
        readonly int m_Length;
        int m_Pos;

        public NetworkReader(byte[] buffer) { m_Buffer = buffer; m_Length = buffer.Length; }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }

        public uint Position => (uint)m_Pos;

        byte Get()
        {
            if (m_Pos >= m_Length) throw new IndexOutOfRangeException("NetworkReader:ReadByte out of range:" + m_Pos + " length " + m_Length);
            return m_Buffer[m_Pos++];
        }
        ulong GetLE(int bytes) { ulong v = 0; for (int i = 0; i < bytes; i++) v |= (ulong)Get() << (8 * i); return v; }

        public byte ReadByte() => Get();
        public sbyte ReadSByte() => (sbyte)Get();
        public bool ReadBoolean() => Get() == 1;
        public char ReadChar() => (char)Get();
        public short ReadInt16() => (short)GetLE(2);
        public ushort ReadUInt16() => (ushort)GetLE(2);
        public int ReadInt32() => (int)GetLE(4);
        public uint ReadUInt32() => (uint)GetLE(4);
        public long ReadInt64() => (long)GetLE(8);
        public ulong ReadUInt64() => GetLE(8);
        public float ReadSingle() => BitConverter.Int32BitsToSingle((int)GetLE(4));
        public double ReadDouble() => BitConverter.Int64BitsToDouble((long)GetLE(8));

        public string ReadString()
        {
            int n = ReadUInt16();
            if (n == 0) return "";
            if (m_Pos + n > m_Length) throw new IndexOutOfRangeException("NetworkReader:ReadString out of range:" + n);
            var s = Encoding.UTF8.GetString(m_Buffer, m_Pos, n);
            m_Pos += n;
            return s;
        }

        public byte[] ReadBytes(int count)
        {
            if (count < 0 || m_Pos + count > m_Length) throw new IndexOutOfRangeException("NetworkReader:ReadBytes out of range: " + count);
            var a = new byte[count];
            Array.Copy(m_Buffer, m_Pos, a, 0, count);
            m_Pos += count;
            return a;
        }

        public byte[] ReadBytesAndSize()
        {
            int n = ReadUInt16();
            return n == 0 ? new byte[0] : ReadBytes(n);
        }

        public uint ReadPackedUInt32()
        {
            ulong v = ReadPackedUInt64();
            if (v > uint.MaxValue) throw new IndexOutOfRangeException("ReadPackedUInt32() failure: " + v);
            return (uint)v;
        }

        public ulong ReadPackedUInt64()
        {
            byte a0 = Get();
            if (a0 < 241) return a0;
            if (a0 <= 248) return 240 + 256 * (ulong)(a0 - 241) + Get();
            if (a0 == 249) return 2288 + GetLE(2);
            return GetLE(a0 - 247);
        }

        public Vector2 ReadVector2() => new Vector2(ReadSingle(), ReadSingle());
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Vector4 ReadVector4() => new Vector4(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Color ReadColor() => new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Color32 ReadColor32() => new Color32(Get(), Get(), Get(), Get());
        public Rect ReadRect() => new Rect(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());

        static GameObject Find(NetworkInstanceId id) => id.IsEmpty() ? null
            : NetworkServer.active ? NetworkServer.FindLocalObject(id) : ClientScene.FindLocalObject(id);

        public GameObject ReadGameObject() => Find(ReadNetworkId());

        public NetworkIdentity ReadNetworkIdentity()
        {
            var go = Find(ReadNetworkId());
            return go ? go.GetComponent<NetworkIdentity>() : null;
        }
    }
}
