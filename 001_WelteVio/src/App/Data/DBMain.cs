using System;
using System.Collections.Generic;
using System.Data.Common;

namespace App.Data
{
    /// <summary>
    /// Represents a row that links one key to another, optional key.
    /// </summary>
    internal sealed class KeyMapping
    {
        private long _key;
        internal long Key { get { return _key; } }

        private long? _linkedKey = null;
        internal long? LinkedKey { get { return _linkedKey; } }

        /// <summary>
        /// Builds a dictionary of KeyMapping objects keyed by their key.
        /// </summary>
        /// <param name="command">A valid DB command object.</param>
        /// <param name="connection">A valid DB connection object.</param>
        /// <param name="tx">A valid DB transaction object.</param>
        /// <returns>A dictionary of KeyMapping objects.</returns>
        internal static Dictionary<long, KeyMapping> LoadAll(DatabaseConnector command, DbConnection connection,
            DbTransaction tx = null)
        {
            Dictionary<long, KeyMapping> data = new Dictionary<long, KeyMapping>();

            using (DbCommand cmd = command.CreateCommand(StringTable.ReadString(10505), connection, tx))
            {
                using var reader = cmd.ExecuteReader();
                int o0 = reader.GetOrdinal(StringTable.ReadString(10568));
                int o1 = reader.GetOrdinal(StringTable.ReadString(10581));

                while (reader.Read())
                {
                    var item = new KeyMapping();

                    if (o0 >= 0) item._key = (long)reader.GetValue(o0);
                    if (o1 >= 0) item._linkedKey = reader.IsDBNull(o1) ? null : reader.GetValue(o1) as long?;

                    data[item.Key] = item;
                }
            }

            return data;
        }
    }

    /// <summary>
    /// Represents a track row with its descriptive and playback details.
    /// </summary>
    internal sealed class TrackRecord2
    {
        private long _trackID;
        internal long TrackId { get { return _trackID; } }

        private string _name = "";
        internal string Name { get { return _name; } }

        private string _artist;
        internal string Artist { get { return _artist; } }

        private long _duration;
        internal long Duration { get { return _duration; } }

        private long _size;
        internal long Size { get { return _size; } }

        private byte[] _artwork;
        internal byte[] Artwork { get { return _artwork; } }

        private long _rating;
        internal long Rating { get { return _rating; } }

        private long _playCount;
        internal long PlayCount { get { return _playCount; } }

        private long _year;
        internal long Year { get { return _year; } }

        private long _discNumber;
        internal long DiscNumber { get { return _discNumber; } }

        private string _genre;
        internal string Genre { get { return _genre; } }

        private long? _lastPlayed = null;
        internal long? LastPlayed { get { return _lastPlayed; } }

        /// <summary>
        /// Builds a dictionary of TrackRecord2 objects keyed by the track id.
        /// </summary>
        /// <param name="command">A valid DB command object.</param>
        /// <param name="connection">A valid DB connection object.</param>
        /// <param name="tx">A valid DB transaction object.</param>
        /// <returns>A dictionary of TrackRecord2 objects.</returns>
        internal static Dictionary<long, TrackRecord2> LoadAll(DatabaseConnector command, DbConnection connection,
            DbTransaction tx = null)
        {
            Dictionary<long, TrackRecord2> data = new Dictionary<long, TrackRecord2>();

            using (DbCommand cmd = command.CreateCommand(StringTable.ReadString(10594), connection, tx))
            {
                using var reader = cmd.ExecuteReader();
                int o0 = reader.GetOrdinal(StringTable.ReadString(10633));
                int o1 = reader.GetOrdinal(StringTable.ReadString(10652));
                int o2 = reader.GetOrdinal(StringTable.ReadString(10663));
                int o3 = reader.GetOrdinal(StringTable.ReadString(10684));
                int o4 = reader.GetOrdinal(StringTable.ReadString(9926));
                int o5 = reader.GetOrdinal(StringTable.ReadString(9876));
                int o6 = reader.GetOrdinal(StringTable.ReadString(9901));
                int o7 = reader.GetOrdinal(StringTable.ReadString(10717));
                int o8 = reader.GetOrdinal(StringTable.ReadString(10750));
                int o9 = reader.GetOrdinal(StringTable.ReadString(10773));
                int o10 = reader.GetOrdinal(StringTable.ReadString(10806));
                int o11 = reader.GetOrdinal(StringTable.ReadString(10823));

                while (reader.Read())
                {
                    var item = new TrackRecord2();

                    if (o0 >= 0) item._trackID = (long)reader.GetValue(o0);
                    if (o1 >= 0) item._name = reader.IsDBNull(o1) ? null : reader.GetValue(o1) as string;
                    if (o2 >= 0) item._artist = reader.IsDBNull(o2) ? null : reader.GetValue(o2) as string;
                    if (o3 >= 0) item._duration = (long)reader.GetValue(o3);
                    if (o4 >= 0) item._size = (long)reader.GetValue(o4);
                    if (o5 >= 0) item._artwork = reader.IsDBNull(o5) ? null : reader.GetValue(o5) as byte[];
                    if (o6 >= 0) item._rating = (long)reader.GetValue(o6);
                    if (o7 >= 0) item._playCount = (long)reader.GetValue(o7);
                    if (o8 >= 0) item._year = (long)reader.GetValue(o8);
                    if (o9 >= 0) item._discNumber = (long)reader.GetValue(o9);
                    if (o10 >= 0) item._genre = reader.IsDBNull(o10) ? null : reader.GetValue(o10) as string;
                    if (o11 >= 0) item._lastPlayed = reader.IsDBNull(o11) ? null : reader.GetValue(o11) as long?;

                    data[item.TrackId] = item;
                }
            }

            return data;
        }
    }

    /// <summary>
    /// Represents a media item row with its kind, position, timing and technical details.
    /// </summary>
    internal sealed class MediaItem3
    {
        private long _id;
        internal long Id { get { return _id; } }

        private long _kindCode;
        internal long KindCode { get { return _kindCode; } }

        private long _parentID;
        internal long ParentId { get { return _parentID; } }

        private long _seriesID;
        internal long SeriesId { get { return _seriesID; } }

        private long _seasonID;
        internal long SeasonId { get { return _seasonID; } }

        private long _episodeNumber;
        internal long EpisodeNumber { get { return _episodeNumber; } }

        private long _trackNumber;
        internal long TrackNumber { get { return _trackNumber; } }

        private long _discCount;
        internal long DiscCount { get { return _discCount; } }

        private long _bitrate;
        internal long Bitrate { get { return _bitrate; } }

        private long _trackID;
        internal long TrackId { get { return _trackID; } }

        private long _width;
        internal long Width { get { return _width; } }

        private long _height;
        internal long Height { get { return _height; } }

        private long _duration;
        internal long Duration { get { return _duration; } }

        private long _sampleRate;
        internal long SampleRate { get { return _sampleRate; } }

        private long _channels;
        internal long Channels { get { return _channels; } }

        private long _rank;
        internal long Rank { get { return _rank; } }

        private long _fileSize;
        internal long FileSize { get { return _fileSize; } }

        private long _playCount;
        internal long PlayCount { get { return _playCount; } }

        private long _skipCount;
        internal long SkipCount { get { return _skipCount; } }

        private long _flags;
        internal long Flags { get { return _flags; } }

        private long _revision;
        internal long Revision { get { return _revision; } }

        private long _score;
        internal long Score { get { return _score; } }

        private long _userRating;
        internal long UserRating { get { return _userRating; } }

        private long? _startTime = 0L;
        internal long? StartTime { get { return _startTime; } }

        private long? _stopTime = 0L;
        internal long? StopTime { get { return _stopTime; } }

        private long? _lastPlayedDate = 0L;
        internal long? LastPlayedDate { get { return _lastPlayedDate; } }

        private long? _addedDate = 0L;
        internal long? AddedDate { get { return _addedDate; } }

        private long? _modifiedDate = 0L;
        internal long? ModifiedDate { get { return _modifiedDate; } }

        /// <summary>
        /// Stores an enumerator for the media item kinds. The kind code of a row
        /// matches items in this enumerator.
        /// </summary>
        public enum ItemType : long
        {
            Unknown = -1,
            Audiobook = 2,
            Podcast = 4,
            Audio = 8,
            ItunesU = 32,
            ItunesU2 = 36,
            VideoPodcast = 256,
            TVShow = 512,
            MusicVideo = 1032,
            Video = 2048,
            ItunesUVideo2 = 4352,
            ItunesUVideo = 6144
        }

        /// <summary>
        /// Get an enumerator for the item kind.
        /// </summary>
        public ItemType Kind
        {
            get
            {
                return Enum.IsDefined(typeof(ItemType), _kindCode) ? (ItemType)_kindCode : ItemType.Unknown;
            }
        }

        /// <summary>
        /// Builds a dictionary of MediaItem3 objects keyed by their id.
        /// </summary>
        /// <param name="command">A valid DB command object.</param>
        /// <param name="connection">A valid DB connection object.</param>
        /// <param name="tx">A valid DB transaction object.</param>
        /// <returns>A dictionary of MediaItem3 objects.</returns>
        internal static Dictionary<long, MediaItem3> LoadAll(DatabaseConnector command, DbConnection connection,
            DbTransaction tx = null)
        {
            Dictionary<long, MediaItem3> data = new Dictionary<long, MediaItem3>();

            using (DbCommand cmd = command.CreateCommand(StringTable.ReadString(10850), connection, tx))
            {
                using var reader = cmd.ExecuteReader();
                int o0 = reader.GetOrdinal(StringTable.ReadString(10014));
                int o1 = reader.GetOrdinal(StringTable.ReadString(10887));
                int o2 = reader.GetOrdinal(StringTable.ReadString(10908));
                int o3 = reader.GetOrdinal(StringTable.ReadString(10931));
                int o4 = reader.GetOrdinal(StringTable.ReadString(9733));
                int o5 = reader.GetOrdinal(StringTable.ReadString(10970));
                int o6 = reader.GetOrdinal(StringTable.ReadString(11005));
                int o7 = reader.GetOrdinal(StringTable.ReadString(11056));
                int o8 = reader.GetOrdinal(StringTable.ReadString(11091));
                int o9 = reader.GetOrdinal(StringTable.ReadString(10633));
                int o10 = reader.GetOrdinal(StringTable.ReadString(11142));
                int o11 = reader.GetOrdinal(StringTable.ReadString(11165));
                int o12 = reader.GetOrdinal(StringTable.ReadString(10684));
                int o13 = reader.GetOrdinal(StringTable.ReadString(11204));
                int o14 = reader.GetOrdinal(StringTable.ReadString(11241));
                int o15 = reader.GetOrdinal(StringTable.ReadString(10203));
                int o16 = reader.GetOrdinal(StringTable.ReadString(11294));
                int o17 = reader.GetOrdinal(StringTable.ReadString(11323));
                int o18 = reader.GetOrdinal(StringTable.ReadString(11368));
                int o19 = reader.GetOrdinal(StringTable.ReadString(11385));
                int o20 = reader.GetOrdinal(StringTable.ReadString(11408));
                int o21 = reader.GetOrdinal(StringTable.ReadString(11447));
                int o22 = reader.GetOrdinal(StringTable.ReadString(11470));
                int o23 = reader.GetOrdinal(StringTable.ReadString(10116));
                int o24 = reader.GetOrdinal(StringTable.ReadString(11495));
                int o25 = reader.GetOrdinal(StringTable.ReadString(11526));
                int o26 = reader.GetOrdinal(StringTable.ReadString(11553));
                int o27 = reader.GetOrdinal(StringTable.ReadString(11576));

                while (reader.Read())
                {
                    var item = new MediaItem3();

                    if (o0 >= 0) item._id = (long)reader.GetValue(o0);
                    if (o1 >= 0) item._kindCode = (long)reader.GetValue(o1);
                    if (o2 >= 0) item._parentID = (long)reader.GetValue(o2);
                    if (o3 >= 0) item._seriesID = (long)reader.GetValue(o3);
                    if (o4 >= 0) item._seasonID = (long)reader.GetValue(o4);
                    if (o5 >= 0) item._episodeNumber = (long)reader.GetValue(o5);
                    if (o6 >= 0) item._trackNumber = (long)reader.GetValue(o6);
                    if (o7 >= 0) item._discCount = (long)reader.GetValue(o7);
                    if (o8 >= 0) item._bitrate = (long)reader.GetValue(o8);
                    if (o9 >= 0) item._trackID = (long)reader.GetValue(o9);
                    if (o10 >= 0) item._width = (long)reader.GetValue(o10);
                    if (o11 >= 0) item._height = (long)reader.GetValue(o11);
                    if (o12 >= 0) item._duration = (long)reader.GetValue(o12);
                    if (o13 >= 0) item._sampleRate = (long)reader.GetValue(o13);
                    if (o14 >= 0) item._channels = (long)reader.GetValue(o14);
                    if (o15 >= 0) item._rank = (long)reader.GetValue(o15);
                    if (o16 >= 0) item._fileSize = (long)reader.GetValue(o16);
                    if (o17 >= 0) item._playCount = (long)reader.GetValue(o17);
                    if (o18 >= 0) item._skipCount = (long)reader.GetValue(o18);
                    if (o19 >= 0) item._flags = (long)reader.GetValue(o19);
                    if (o20 >= 0) item._revision = (long)reader.GetValue(o20);
                    if (o21 >= 0) item._startTime = reader.IsDBNull(o21) ? null : reader.GetValue(o21) as long?;
                    if (o22 >= 0) item._stopTime = reader.IsDBNull(o22) ? null : reader.GetValue(o22) as long?;
                    if (o23 >= 0) item._score = (long)reader.GetValue(o23);
                    if (o24 >= 0) item._lastPlayedDate = reader.IsDBNull(o24) ? null : reader.GetValue(o24) as long?;
                    if (o25 >= 0) item._userRating = (long)reader.GetValue(o25);
                    if (o26 >= 0) item._addedDate = reader.IsDBNull(o26) ? null : reader.GetValue(o26) as long?;
                    if (o27 >= 0) item._modifiedDate = reader.IsDBNull(o27) ? null : reader.GetValue(o27) as long?;

                    data[item.Id] = item;
                }
            }

            return data;
        }
    }
}
