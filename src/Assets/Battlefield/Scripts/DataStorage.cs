/*
 * Builds and parses binary battle messages on one MemoryStream. A BinaryWriter and a BinaryReader
 * share that stream, so they also share one position. A storage is therefore made by
 * CreateForWrite to push values, or by CreateForRead to read a received buffer. Types that
 * implement the two interfaces push or read their own fields in order. The extension methods
 * rebuild lists that were sent as an Int32 count followed by the items.
 */
using System.Collections.Generic;
using System.IO;

namespace GServer.Containers
{
    public interface IDeepSerializable
    {
        void PushToDs(DataStorage ds);
    }

    public interface IDeepDeserializable
    {
        void ReadFromDs(DataStorage ds);
    }

    /// <summary> Little-endian binary buffer for battle server messages (BinaryWriter/BinaryReader format) </summary>
    public class DataStorage
    {
        private readonly MemoryStream _stream;
        private readonly BinaryReader _reader;
        private readonly BinaryWriter _writer;

        /// <summary>
        /// Private, so a storage can only come from the two factories, each with its own fresh
        /// stream.
        /// </summary>
        private DataStorage(MemoryStream stream)
        {
            _stream = stream;
            _reader = new BinaryReader(stream);
            _writer = new BinaryWriter(stream);
        }

        public static DataStorage CreateForRead(byte[] buffer)
        {
            return new DataStorage(new MemoryStream(buffer));
        }

        public static DataStorage CreateForWrite()
        {
            return new DataStorage(new MemoryStream());
        }

        /// <summary>
        /// True once every byte has been read; after pushes it is also true, because writing leaves
        /// the position at the end.
        /// </summary>
        public bool Empty
        {
            get { return _stream.Position >= _stream.Length; }
        }

        public void Push(int val)
        {
            _writer.Write(val);
        }

        public void Push(byte val)
        {
            _writer.Write(val);
        }

        public void Push(float val)
        {
            _writer.Write(val);
        }

        public bool ReadBoolean()
        {
            return _reader.ReadBoolean();
        }

        public byte ReadByte()
        {
            return _reader.ReadByte();
        }

        /// <summary>
        /// Returns fewer than count bytes if the stream ends first.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            return _reader.ReadBytes(count);
        }

        public float ReadFloat()
        {
            return _reader.ReadSingle();
        }

        public short ReadInt16()
        {
            return _reader.ReadInt16();
        }

        /// <summary>
        /// Reading past the end throws EndOfStreamException rather than returning a default.
        /// </summary>
        public int ReadInt32()
        {
            return _reader.ReadInt32();
        }

        /// <summary>
        /// Expects a 7-bit encoded length prefix followed by UTF-8 bytes, as BinaryWriter writes
        /// strings.
        /// </summary>
        public string ReadString()
        {
            return _reader.ReadString();
        }

        /// <summary>
        /// ToArray copies the whole stream whatever the position, so a read storage also returns
        /// its full buffer.
        /// </summary>
        public byte[] Serialize()
        {
            return _stream.ToArray();
        }
    }

    public static class DataStorageExtensions
    {
        /// <summary> Replaces the list with an Int32 count followed by that many Int32 values </summary>
        public static void DeserializeFrom(this List<int> list, DataStorage ds)
        {
            list.Clear();
            // A count of zero or below leaves the list empty.
            int count = ds.ReadInt32();
            for (int i = 0; i < count; i++)
                list.Add(ds.ReadInt32());
        }

        /// <summary> Replaces the list with an Int32 count followed by that many items </summary>
        public static void DeserializeFrom<T>(this List<T> list, DataStorage ds) where T : IDeepDeserializable, new()
        {
            list.Clear();
            int count = ds.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                // The new() constraint lets each item exist before it reads its own fields in
                // order from the same stream.
                T item = new T();
                item.ReadFromDs(ds);
                list.Add(item);
            }
        }
    }
}
