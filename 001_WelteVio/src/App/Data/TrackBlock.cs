/*
 * Parses and rebuilds a track chunk made of a fixed header followed by a run of DataObject chunks
 * and then a run of ListChunk chunks. The header holds counts, flags, a timestamp, a 64-bit id and
 * other fields. ReadHeaderFields supplies the two counts that ReadFrom uses to know how many
 * nested chunks to read in each run. WriteTo serializes both lists into a memory buffer first, so
 * the body size is known when totalLength is set before the base header is written, and
 * WriteHeaderFields rewrites the counts from the list sizes.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace App.Data
{
    /// <summary>
    /// A Track Block holding Data Objects and List entries
    /// </summary>
    internal sealed class TrackBlock : Chunk
    {
        #region Fields

        /// <summary>
        /// Number of nested chunks to read as data objects; _int0 is the matching count for list
        /// entries.
        /// </summary>
        private int _childrenCount;
        private int _int0;
        private byte _unk0;
        private byte[] _unk1;
        private DateTime _modified;
        private ulong _int1;
        private byte[] _unks2;
        private short _int2;
        private short _int3;
        private int _int4;
        private byte[] _unks3;
        private byte _endIndicator;
        private List<DataObject> _children = new List<DataObject>();
        private List<ListChunk> _entries = new List<ListChunk>();

        #endregion

        #region Properties
        public override string Tag
        {
            get { return StringTable.ReadString(9419); }
        }

        public byte Flags
        {
            get { return _unk0; }
        }

        public DateTime Timestamp
        {
            get { return _modified; }
        }

        public ulong PersistentId
        {
            get { return _int1; }
        }

        public short Rating
        {
            get { return _int3; }
        }

        public byte Flag
        {
            get { return _endIndicator; }
        }

        public List<DataObject> DataObjects
        {
            get { return _children; }
        }

        public List<ListChunk> Entries
        {
            get { return _entries; }
        }
        #endregion

        #region Overrides of Chunk

        protected override void ReadFrom(BinaryReader reader)
        {
            base.ReadFrom(reader);
            for (int i = 0; i < _childrenCount; i++)
            {
                // A nested chunk that is not a DataObject is still consumed from the stream but is
                // not kept.
                DataObject b = Chunk.ReadChunk(reader) as DataObject;

                if (b != null)
                    _children.Add(b);
            }

            for (int i = 0; i < _int0; i++)
            {
                // The entry run starts right after the last data object chunk, and chunks that are
                // not ListChunk are dropped in the same way.
                ListChunk e = Chunk.ReadChunk(reader) as ListChunk;

                if (e != null)
                    _entries.Add(e);
            }
        }

        protected override void ReadHeaderFields(BinaryReader reader)
        {
            base.ReadHeaderFields(reader);

            // The fields read here after the base header take 71 bytes: 4+4+1+3+4+8+4+2+2+4+34+1.
            _childrenCount = reader.ReadInt32();

            _int0 = reader.ReadInt32();
            _unk0 = reader.ReadByte();
            _unk1 = reader.ReadBytes(3);
            UInt32 s = reader.ReadUInt32();
            // The timestamp is an unsigned count of seconds from the 1904 epoch, so 86400 reads as
            // one day past it.
            _modified = new DateTime(1904, 1, 1).AddSeconds(s);
            _int1 = reader.ReadUInt64();
            _unks2 = reader.ReadBytes(4);
            _int2 = reader.ReadInt16();
            _int3 = reader.ReadInt16();
            _int4 = reader.ReadInt32();
            _unks3 = reader.ReadBytes(34);
            _endIndicator = reader.ReadByte();
        }

        protected override void WriteTo(BinaryWriter writer)
        {
            // Children are serialized into a memory buffer first because their combined size is
            // needed for totalLength.
            using (BinaryWriter byteWriter = new BinaryWriter(new MemoryStream()))
            {
                for (int i = 0; i < _children.Count; i++)
                {
                    byteWriter.Write(Chunk.ToBytes(_children[i]));
                }

                for (int i = 0; i < _entries.Count; i++)
                {
                    byteWriter.Write(Chunk.ToBytes(_entries[i]));
                }

                // A block that was not read from a stream defaults to a 184-byte header.
                if (headerLength <= 0)
                    headerLength = 184;

                totalLength = ((int)byteWriter.BaseStream.Length) + headerLength;

                base.WriteTo(writer);

                writer.Write(((MemoryStream)byteWriter.BaseStream).ToArray());
            }
        }

        protected override void WriteHeaderFields(BinaryWriter writer)
        {
            base.WriteHeaderFields(writer);

            // Counts come from the current lists, so objects dropped on read or added later are
            // counted correctly.
            _childrenCount = _children.Count;

            _int0 = _entries.Count;

            // Byte arrays missing from a newly built block are replaced with zero-filled arrays of
            // the read sizes, which keeps the header layout fixed.
            if (_unk1 == null)
            {
                _unk1 = new byte[3];
            }

            // Converting back truncates fractional seconds: 90.7 seconds past the epoch is written
            // as 90.
            uint s = (uint)(_modified - new DateTime(1904, 1, 1)).TotalSeconds;

            if (_unks2 == null)
                _unks2 = new byte[4];

            // Non-positive values in _int2 and _int4 are written as 1, while _int3, exposed as
            // Rating, is written unchanged.
            if (_int2 <= 0)
                _int2 = 1;

            if (_int4 <= 0)
                _int4 = 1;

            if (_unks3 == null)
                _unks3 = new byte[34];

            writer.Write(_childrenCount);

            writer.Write(_int0);
            writer.Write(_unk0);
            writer.Write(_unk1);
            writer.Write(s);
            writer.Write(_int1);
            writer.Write(_unks2);
            writer.Write(_int2);
            writer.Write(_int3);
            writer.Write(_int4);
            writer.Write(_unks3);
            writer.Write(_endIndicator);
        }
        #endregion
    }
}
