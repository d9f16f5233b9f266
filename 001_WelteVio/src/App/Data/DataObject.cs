using System;
using System.IO;
using Common.WinInterop.Compression.Zip.Compression.Streams;
using Common.WinInterop.Helpers;

namespace App.Data
{
    internal sealed class CompressedBlock : Database
    {
        #region Overrides of Database

        protected override void ReadChildren(BinaryReader reader)
        {
            MemoryStream mem = new MemoryStream();

            using (InflaterInputStream iis = new InflaterInputStream(reader.BaseStream))
            {
                iis.IsStreamOwner = false;
                StreamHelper.Copy(iis, mem, 4096);
            }

            mem.Position = 0;

            using (BinaryReader memRdr = new BinaryReader(mem))
            {
                base.ReadChildren(memRdr);
            }
        }

        protected override void WriteChildren(BinaryWriter writer)
        {
            MemoryStream mem = new MemoryStream();

            using (BinaryWriter memWriter = new BinaryWriter(mem))
            {
                base.WriteChildren(memWriter);

                using (DeflaterOutputStream dos = new DeflaterOutputStream(writer.BaseStream))
                {
                    dos.IsStreamOwner = false;
                    mem.Position = 0;
                    StreamHelper.Copy(mem, dos, 4096);
                }
            }
        }

        #endregion
    }


    /// <summary>
    /// A Data Object Child of a Block Child List
    /// </summary>
    internal sealed class DataObject : Chunk
    {
        #region Enums

        /// <summary>
        /// DataObject type
        /// </summary>
        public enum DataObjectType : int
        {
            /// <summary>
            /// Unknown Type
            /// </summary>
            Unknown = 0,

            /// <summary>
            /// Title of Track
            /// </summary>
            Title = 1,

            /// <summary>
            /// Filename Location
            /// </summary>
            Location = 2,

            /// <summary>
            /// Album Name
            /// </summary>
            Album = 3,

            /// <summary>
            /// Artist Name
            /// </summary>
            Artist = 4,

            /// <summary>
            /// Genre Name
            /// </summary>
            Genre = 5,

            /// <summary>
            /// File Type
            /// </summary>
            Filetype = 6,

            EQSetting = 7,

            /// <summary>
            /// Comment
            /// </summary>
            Comment = 8,

            Category = 9,

            /// <summary>
            /// Composer
            /// </summary>
            Composer = 12,

            Grouping = 13,

            /// <summary>
            /// Description
            /// </summary>
            Description = 14,

            /// <summary>
            /// Podcast Enclosure URL
            /// </summary>
            PodcastEnclosureURL = 15,

            /// <summary>
            /// Podcast RSS Feed URL
            /// </summary>
            PodcastRSSURL = 16,

            /// <summary>
            /// TV Show
            /// </summary>
            TVShow = 19,

            /// <summary>
            /// Album Artist
            /// </summary>
            AlbumArtist = 22,

            /// <summary>
            /// Artist Sort Order
            /// </summary>
            ArtistSort = 23,

            /// <summary>
            /// Sort Order of Title
            /// </summary>
            TitleSort = 27,

            /// <summary>
            /// Sort Order of Album
            /// </summary>
            AlbumSort = 28,

            /// <summary>
            /// Sort Order of Album Artist
            /// </summary>
            AlbumArtistSort = 29,

            /// <summary>
            /// Sort Order of Composer
            /// </summary>
            ComposerSort = 30,

            /// <summary>
            /// Sort Order of TV Show
            /// </summary>
            TVShowSort = 31,

            /// <summary>
            /// Track position in playlist
            /// </summary>
            PlaylistItemPosition = 100,

            /// <summary>
            /// Album Name in Album List
            /// </summary>
            AlbumInAlbumList = 200,

            /// <summary>
            /// Artist Name in Album List
            /// </summary>
            ArtistInAlbumList = 201,

            /// <summary>
            /// Sort Order of Artist Name in Album List
            /// </summary>
            ArtistSortInAlbumList = 202,

            /// <summary>
            /// Podcast URL in Album List
            /// </summary>
            PodcastURLInAlbumList = 203,

            /// <summary>
            /// TV Show Name in Album List
            /// </summary>
            TVShowInAlbumList = 204,
        }

        #endregion

        #region Fields

        private int _mhodType;
        private DataObjectType _pType;
        private long _pos;
        private DataItem _strStringChild;
        private byte[] _data;

        #endregion

        #region Properties

        public override string Tag
        {
            get { return StringTable.ReadString(9437); }
        }

        public DataObjectType ObjectType
        {
            get { return _pType; }
            set { _pType = value; }
        }

        public DataItem Payload
        {
            get { return _strStringChild; }
            set { _strStringChild = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public DataObject()
        {
        }
        #endregion

        #region Overrides of Chunk

        protected override void ReadFrom(BinaryReader reader)
        {
            base.ReadFrom(reader);

            _strStringChild = DataItem.ReadItem(_pType, reader);

            _data = reader.ReadBytes(totalLength - (int)(reader.BaseStream.Position - headerOffset));
        }

        protected override void ReadHeaderFields(BinaryReader reader)
        {
            base.ReadHeaderFields(reader);

            _mhodType = reader.ReadInt32();
            if (Enum.IsDefined(typeof(DataObjectType), _mhodType))
                _pType = (DataObjectType)_mhodType;
            else
                _pType = DataObjectType.Unknown;

            _pos = reader.ReadInt64();
        }

        protected override void WriteTo(BinaryWriter writer)
        {
            // Write the data at the end for get the correct sizes

            byte[] strStringData;

            // write the payload data
            if (_strStringChild != null)
                strStringData = DataItem.ToBytes(_strStringChild);
            else
                strStringData = new byte[0];

            if (_data == null)
                _data = new byte[0];

            // set the correct total size
            if (headerLength <= 0)
                headerLength = 24;

            totalLength = strStringData.Length + _data.Length + headerLength;

            base.WriteTo(writer);

            writer.Write(strStringData);
            writer.Write(_data);
        }

        protected override void WriteHeaderFields(BinaryWriter writer)
        {
            base.WriteHeaderFields(writer);


            if (_pType != DataObjectType.Unknown)
                _mhodType = (int)_pType;

            writer.Write(_mhodType);
            writer.Write(_pos);
        }

        #endregion
    }
}
