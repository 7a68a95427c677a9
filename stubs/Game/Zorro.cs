// Stand-in for the host game's Zorro library: singletons, singleton assets and the binary serializer.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Zorro.Core
{
    // One asset of its kind, made on first use (the game loads it from its resources).
    public class SingletonAsset<T> : ScriptableObject where T : SingletonAsset<T>
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = CreateInstance<T>();
                    instance.name = typeof(T).Name;
                }
                return instance;
            }
        }
    }

    // One behaviour of its kind in the scene; it registers itself when it wakes.
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        private static T instance;

        public static T Instance => instance;

        protected virtual void Awake()
        {
            instance = (T)this;
        }
    }
}

namespace Zorro.Core.Serizalization
{
    // Writes little-endian values into a growing byte buffer.
    public class BinarySerializer
    {
        private readonly List<byte> bytes = new List<byte>();

        public byte[] buffer => bytes.ToArray();

        public void WriteByte(byte value) => bytes.Add(value);

        public void WriteUshort(ushort value)
        {
            bytes.Add((byte)value);
            bytes.Add((byte)(value >> 8));
        }

        public void WriteInt(int value)
        {
            for (int i = 0; i < 4; i++) bytes.Add((byte)(value >> (8 * i)));
        }

        public void WriteFloat(float value) => WriteInt(BitConverter.SingleToInt32Bits(value));

        public void WriteFloat3(Vector3 value)
        {
            WriteFloat(value.x);
            WriteFloat(value.y);
            WriteFloat(value.z);
        }

        // A string is its byte count (int) followed by its bytes in the given encoding.
        public void WriteString(string value, Encoding encoding)
        {
            byte[] data = encoding.GetBytes(value ?? "");
            WriteInt(data.Length);
            bytes.AddRange(data);
        }
    }

    // Reads what BinarySerializer wrote, in the same order.
    public class BinaryDeserializer
    {
        private readonly byte[] bytes;
        private int position;

        public BinaryDeserializer(byte[] buffer)
        {
            bytes = buffer ?? new byte[0];
        }

        private void Need(int count)
        {
            if (position + count > bytes.Length)
                throw new IndexOutOfRangeException("BinaryDeserializer: read past the end of the buffer");
        }

        public byte ReadByte()
        {
            Need(1);
            return bytes[position++];
        }

        public ushort ReadUshort()
        {
            Need(2);
            ushort v = (ushort)(bytes[position] | (bytes[position + 1] << 8));
            position += 2;
            return v;
        }

        public int ReadInt()
        {
            Need(4);
            int v = bytes[position] | (bytes[position + 1] << 8) | (bytes[position + 2] << 16) | (bytes[position + 3] << 24);
            position += 4;
            return v;
        }

        public float ReadFloat() => BitConverter.Int32BitsToSingle(ReadInt());

        public Vector3 ReadFloat3() => new Vector3(ReadFloat(), ReadFloat(), ReadFloat());

        public string ReadString(Encoding encoding)
        {
            int length = ReadInt();
            if (length < 0) throw new InvalidOperationException("BinaryDeserializer: negative string length");
            Need(length);
            string s = encoding.GetString(bytes, position, length);
            position += length;
            return s;
        }
    }
}
