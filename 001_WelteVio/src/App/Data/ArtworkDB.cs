/*
 * Reads and writes two nested binary chunk types: a container whose body is a run of TrackBlock
 * chunks, and a track record with a fixed-layout header followed by DataObject child chunks.
 * Reading calls the base ReadFrom and then pulls that many child chunks with Chunk.ReadChunk,
 * using a count held in a header field. Writing first serializes every child into a memory buffer,
 * so that the length fields can be set before the base class writes the header, and then appends
 * the buffered bytes. Byte runs that the code does not interpret are kept as arrays and written
 * back unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace App.Data
{
    sealed class RecordContainer : GroupBase
    {
        /// <summary>
        /// Holds the TrackBlock children in stream order. Children returns this same list, so
        /// callers who edit it change what WriteTo emits.
        /// </summary>
        protected List<TrackBlock> Items = new List<TrackBlock>();

        public override string Tag
        {
            get
            {

                return StringTable.ReadString(9383);
            }
        }
        public List<TrackBlock> Children
        {
            get { return Items; }
        }
        protected override void ReadFrom(BinaryReader reader)
        {
            base.ReadFrom(reader);
            // totalLength is used here as a count of child chunks, matching WriteTo, which stores
            // Items.Count in it. Any chunk that is not a TrackBlock is read from the stream but
            // not kept, so a later write emits only the TrackBlock items.
            for (int i = 0; i < totalLength; i++)
            {
                object o = Chunk.ReadChunk(reader);
                if (o is TrackBlock)
                {
                    Items.Add(o as TrackBlock);
                }
            }
        }
        protected override void WriteTo(BinaryWriter writer)
        {
            // Children go into a separate buffer first because the header that base.WriteTo writes
            // must come before them in the output.
            using (BinaryWriter buffer = new BinaryWriter(new MemoryStream()))
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    buffer.Write(Chunk.ToBytes(Items[i]));
                }
                // A header length of zero or less, as on a container built in code rather than
                // read, falls back to 92.
                if (base.headerLength <= 0) headerLength = 92;
                // For this type the count field carries the number of children, not a byte size.
                // For example, three items give 3, whatever their encoded lengths.
                totalLength = Items.Count;
                base.WriteTo(writer);
                writer.Write(((MemoryStream)buffer.BaseStream).ToArray());
            }
        }
    }
    sealed class TrackRecord : Chunk
    {
        /// <summary>
        /// DataObject children that follow the header. ChildTotal is recomputed from this list on
        /// every write, so callers change the child count only by editing the list.
        /// </summary>
        private List<DataObject> children = new List<DataObject>();

        protected int ChildTotal;
        protected int SequenceNumber;
        protected string TagCode;
        byte flagOne;
        byte flagTwo;
        byte flagThree;
        byte flagFour;
        protected DateTime CreatedStamp;
        uint value1;
        uint value2;
        uint value3;
        uint value4;
        uint value5;
        uint value6;
        uint value7;
        protected byte[] HeaderPadding;
        uint value8;
        uint value9;
        int tally;
        DateTime modified;
        uint value10;
        long value11;
        byte flagFive;
        byte flagSix;

        ushort shortOne;
        ushort shortTwo;
        protected byte[] ExtraBytes;
        byte flagSeven;
        byte flagEight;
        byte flagNine;
        byte flagTen;
        long value12;
        byte flagEleven;
        byte flagTwelve;

        /// <summary>
        /// The byte arrays in this class (HeaderPadding, ExtraBytes, TrailingBytes, ExtendedBytes)
        /// hold header regions that are not parsed. They are written back as read, or as zeros of
        /// the right size when null.
        /// </summary>
        protected byte[] TrailingBytes;

        /// <summary>
        /// Keeps the exact integer read from the stream, so that a value TrackType does not define
        /// can still be written back unchanged.
        /// </summary>
        int rawKind;
        /// <summary>
        /// Values are matched exactly through Enum.IsDefined and not as bit combinations. A raw
        /// value such as 5 therefore maps to Unknown.
        /// </summary>
        public enum TrackType
        {
            AudioAndVideo = 0,
            Audio = 1,
            Video = 2,
            Podcast = 4,
            VideoPodcast = 6,
            Audiobook = 8,
            MusicVideo = 32,
            TVShow = 64,
            TVShowAndMusic = 96,
            HomeVideos = 4132,
            Ringtone = 16384,
            EpubBook = 4194304,
            PdfBook = 8388608,
            ITunesUGroup = 2097152,
            ITunesU = 2097153,
            ITunesUVideo = 2097154,
            VoiceMemo = 1048577,
            Unknown = -1
        }
        TrackType kind;

        protected byte[] ExtendedBytes;

        int offset1;
        int offset2;
        int offset3;
        protected int Version = 1;

        public override string Tag
        {
            get
            {
                return StringTable.ReadString(9392);
            }
        }

        public int Sequence
        {
            get { return SequenceNumber; }
            set { SequenceNumber = value; }
        }

        public string Tag2
        {
            get { return TagCode; }
            set { TagCode = value; }
        }

        protected byte FlagOne
        {
            get { return flagOne; }
        }

        public byte FlagTwo
        {
            get { return flagTwo; }
        }

        public byte FlagThree
        {
            get { return flagThree; }
            set { flagThree = value; }
        }

        public byte FlagFour
        {
            get { return flagFour; }
        }

        public DateTime Created
        {
            get { return CreatedStamp; }
            set { CreatedStamp = value; }
        }

        public uint Value1
        {
            get { return value1; }
            set { value1 = value; }
        }

        public uint Value2
        {
            get { return value2; }
            set { value2 = value; }
        }

        public uint Value3
        {
            get { return value3; }
            set { value3 = value; }
        }
        public uint Value4
        {
            get { return value4; }
            set { value4 = value; }
        }

        public uint Value5
        {
            get { return value5; }
            set { value5 = value; }
        }

        public uint Value6
        {
            get { return value6; }
            set { value6 = value; }
        }

        /// <summary>
        /// Holds only the upper 16 bits of the stored word. The lower 16 bits are dropped when
        /// read, and on write this value is shifted back into the upper half.
        /// </summary>
        public uint Value7
        {
            get { return value7; }
            set { value7 = value; }
        }

        public uint Value8
        {
            get { return value8; }
            set { value8 = value; }
        }

        public uint Value9
        {
            get { return value9; }
            set { value9 = value; }
        }

        public int Tally
        {
            get { return tally; }
        }

        public DateTime Modified
        {
            get { return modified; }
            set { modified = value; }
        }

        public uint Value10
        {
            get { return value10; }
        }

        public long Value11
        {
            get { return value11; }
            set { value11 = value; }
        }

        public byte FlagFive
        {
            get { return flagFive; }
            set { flagFive = value; }
        }

        public ushort ShortOne
        {
            get { return shortOne; }
            set { shortOne = value; }
        }

        public ushort ShortTwo
        {
            get { return shortTwo; }
            set { shortTwo = value; }
        }

        public byte FlagSeven
        {
            get { return flagSeven; }
            set { flagSeven = value; }
        }

        public byte FlagEight
        {
            get { return flagEight; }
            set { flagEight = value; }
        }

        public byte FlagNine
        {
            get { return flagNine; }
            set { flagNine = value; }
        }

        public byte FlagTen
        {
            get { return flagTen; }
            set { flagTen = value; }
        }

        public long Value12
        {
            get { return value12; }
            set { value12 = value; }
        }

        public byte FlagEleven
        {
            get { return flagEleven; }
        }

        public byte FlagTwelve
        {
            get { return flagTwelve; }
            set { flagTwelve = value; }
        }

        public TrackType Kind
        {
            get { return kind; }
            set { kind = value; }
        }

        public int Offset1
        {
            get { return offset1; }
            set { offset1 = value; }
        }

        public int Offset3
        {
            get { return offset3; }
            set { offset3 = value; }
        }

        public List<DataObject> Children
        {
            get { return children; }
        }
        protected override void ReadFrom(BinaryReader reader)
        {
            base.ReadFrom(reader);
            // ChildTotal is set only by ReadHeaderFields, so the header must have been read before
            // this loop runs. Chunks that are not DataObject are consumed from the stream but not
            // added to the list.
            for (int i = 0; i < ChildTotal; i++)
            {
                object o = Chunk.ReadChunk(reader);
                if (o is DataObject)
                {
                    children.Add(o as DataObject);
                }
            }
        }
        protected override void ReadHeaderFields(BinaryReader reader)
        {
            base.ReadHeaderFields(reader);

            ChildTotal = reader.ReadInt32();
            SequenceNumber = reader.ReadInt32();
            Version = reader.ReadInt32();
            // The four-character code is stored reversed. Characters that read as "dcba" become
            // the tag "abcd". How many bytes this takes depends on the reader's encoding.
            char[] tagChars = reader.ReadChars(4);
            Array.Reverse(tagChars);
            TagCode = new string(tagChars);
            flagOne = reader.ReadByte();
            flagTwo = reader.ReadByte();
            flagThree = reader.ReadByte();
            flagFour = reader.ReadByte();
            uint createdSeconds = reader.ReadUInt32();
            // Times are unsigned counts of seconds since midnight on 1 January 1904. For example,
            // 86400 gives 2 January 1904.
            CreatedStamp = new DateTime(1904, 1, 1).AddSeconds(createdSeconds);
            value1 = reader.ReadUInt32();
            value2 = reader.ReadUInt32();
            value3 = reader.ReadUInt32();
            value4 = reader.ReadUInt32();
            value5 = reader.ReadUInt32();
            value6 = reader.ReadUInt32();
            // The shift keeps the upper half only. A raw word of 0x00030005 gives value7 = 3, and
            // it is written back as 0x00030000.
            value7 = reader.ReadUInt32() >> 16;
            HeaderPadding = reader.ReadBytes(28);
            value8 = reader.ReadUInt32();
            value9 = reader.ReadUInt32();
            tally = reader.ReadInt32();
            uint modifiedSeconds = reader.ReadUInt32();
            modified = new DateTime(1904, 1, 1).AddSeconds(modifiedSeconds);
            value10 = reader.ReadUInt32();
            value11 = reader.ReadInt64();
            flagFive = reader.ReadByte();
            flagSix = reader.ReadByte();
            shortOne = reader.ReadUInt16();
            shortTwo = reader.ReadUInt16();
            ExtraBytes = reader.ReadBytes(38);
            flagSeven = reader.ReadByte();
            flagEight = reader.ReadByte();
            flagNine = reader.ReadByte();
            flagTen = reader.ReadByte();
            value12 = reader.ReadInt64();
            flagEleven = reader.ReadByte();
            flagTwelve = reader.ReadByte();
            TrailingBytes = reader.ReadBytes(30);
            rawKind = reader.ReadInt32();
            // Only values declared in TrackType are mapped. Anything else sets kind to Unknown,
            // while rawKind keeps the original number for writing.
            if (Enum.IsDefined(typeof(TrackType), rawKind))
            {
                kind = (TrackType)rawKind;
            }
            else
            {
                kind = TrackType.Unknown;
            }
            ExtendedBytes = reader.ReadBytes(76);
            offset1 = reader.ReadInt32();
            offset2 = reader.ReadInt32();
            offset3 = reader.ReadInt32();
        }
        protected override void WriteTo(BinaryWriter writer)
        {
            // The children are buffered first so their total size is known before the header,
            // which includes totalLength, is written.
            using (BinaryWriter buffer = new BinaryWriter(new MemoryStream()))
            {
                for (int i = 0; i < children.Count; i++)
                {
                    buffer.Write(Chunk.ToBytes(children[i]));
                }
                // A record with no positive header length, such as one built in code, takes 584 as
                // its default.
                if (headerLength <= 0) headerLength = 584;
                // Unlike the container, this stores a byte size: the buffered child bytes plus the
                // header. For example, two 100-byte children with a 584-byte header give 784.
                totalLength = (int)buffer.BaseStream.Length + headerLength;
                base.WriteTo(writer);
                writer.Write(((MemoryStream)buffer.BaseStream).ToArray());
            }
        }
        protected override void WriteHeaderFields(BinaryWriter writer)
        {
            base.WriteHeaderFields(writer);

            // The count is taken from the live list, so it matches the children that WriteTo
            // writes after the header.
            ChildTotal = children.Count;
            if (TagCode == null) TagCode = "";
            // This pads or truncates the tag to exactly four characters and updates the field
            // itself. For example, "ab" becomes "ab  " and "abcdef" becomes "abcd", and the
            // reversed array is what is written.
            TagCode = TagCode.PadRight(4).Substring(0, 4);
            char[] tagChars = TagCode.ToCharArray();
            Array.Reverse(tagChars);
            uint createdSeconds;
            // The conversion to uint is unchecked, so only times from 1904 up to about 136 years
            // later fit in the stored field.
            TimeSpan timeSpan = (CreatedStamp - new DateTime(1904, 1, 1));
            createdSeconds = (uint)timeSpan.TotalSeconds;
            // Arrays that are still null, as on a record never read from a stream, are replaced
            // with zero-filled arrays of the lengths the reader expects. This keeps the layout of
            // later fields aligned.
            if (HeaderPadding == null) HeaderPadding = new byte[28];
            uint modifiedSeconds = (uint)(modified - new DateTime(1904, 1, 1)).TotalSeconds;
            if (ExtraBytes == null) ExtraBytes = new byte[38];
            if (TrailingBytes == null) TrailingBytes = new byte[30];
            // When kind is Unknown, the rawKind stored earlier is written back. That is the value
            // read from the stream, or 0 for a new record. Setting Kind to a defined member
            // replaces it.
            if (kind != TrackType.Unknown)
            {
                rawKind = (int)kind;
            }
            if (ExtendedBytes == null) ExtendedBytes = new byte[76];
            // The write order must mirror ReadHeaderFields field for field. Adding, removing or
            // resizing any field on one side shifts every later field on the other.
            writer.Write(ChildTotal);
            writer.Write(SequenceNumber);
            writer.Write(Version);
            writer.Write(tagChars);
            writer.Write(flagOne);
            writer.Write(flagTwo);
            writer.Write(flagThree);
            writer.Write(flagFour);
            writer.Write(createdSeconds);
            writer.Write(value1);
            writer.Write(value2);
            writer.Write(value3);
            writer.Write(value4);
            writer.Write(value5);
            writer.Write(value6);
            // This restores the upper-half position of value7, leaving the lower 16 bits zero.
            writer.Write(value7 << 16);
            writer.Write(HeaderPadding);
            writer.Write(value8);
            writer.Write(value9);
            writer.Write(tally);
            writer.Write(modifiedSeconds);
            writer.Write(value10);
            writer.Write(value11);
            writer.Write(flagFive);
            writer.Write(flagSix);
            writer.Write(shortOne);
            writer.Write(shortTwo);
            writer.Write(ExtraBytes);
            writer.Write(flagSeven);
            writer.Write(flagEight);
            writer.Write(flagNine);
            writer.Write(flagTen);
            writer.Write(value12);
            writer.Write(flagEleven);
            writer.Write(flagTwelve);
            writer.Write(TrailingBytes);
            writer.Write(rawKind);

            writer.Write(ExtendedBytes);
            writer.Write(offset1);
            writer.Write(offset2);
            writer.Write(offset3);
        }
    }
}
