/*
 * Reads three kinds of rows from a database into in-memory dictionaries, one per type, each keyed
 * by the row's own identifier. Each class has a static LoadAll that builds a command from query
 * text held in StringTable and runs it on the caller's connection, plus an optional transaction.
 * It looks up the column positions once by names also read from StringTable, then copies every row
 * into a new object through its private fields, which callers can only read. The three loaders
 * share no state and can be called in any order. MediaItem3 also turns its raw kind code into an
 * enum value.
 */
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
        /// <summary>
        /// Filled by unboxing the reader value directly, and used as this row's dictionary key.
        /// </summary>
        private long _key;
        internal long Key { get { return _key; } }

        /// <summary>
        /// Stays null when the column holds DBNull, and also when the value is not a boxed long,
        /// because the load uses "as long?".
        /// </summary>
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
            // A fresh dictionary on every call; if the query returns no rows, the caller gets it
            // back empty, not null.
            Dictionary<long, KeyMapping> data = new Dictionary<long, KeyMapping>();

            // The query text comes from string-table entry 10505, and the connection and
            // transaction go to CreateCommand as given, so the read joins the caller's transaction
            // when one is passed. The command is disposed when this block ends.
            using (DbCommand cmd = command.CreateCommand(StringTable.ReadString(10505), connection, tx))
            {
                // The using declaration disposes the reader at the end of the enclosing block,
                // which is before the command it came from is disposed.
                using var reader = cmd.ExecuteReader();
                // Column positions are found once, before the loop, and reused for every row
                // instead of being looked up by name per row.
                int keyOrdinal = reader.GetOrdinal(StringTable.ReadString(10568));
                int linkedKeyOrdinal = reader.GetOrdinal(StringTable.ReadString(10581));

                while (reader.Read())
                {
                    var item = new KeyMapping();

                    // The (long) cast is an unboxing, so it only succeeds for a boxed Int64; a
                    // DBNull or a boxed Int32 throws InvalidCastException and ends the whole load
                    // with no partial result returned.
                    if (keyOrdinal >= 0) item._key = (long)reader.GetValue(keyOrdinal);
                    // IsDBNull is checked first, so a database NULL becomes a C# null instead of
                    // reaching the "as" conversion.
                    if (linkedKeyOrdinal >= 0) item._linkedKey = reader.IsDBNull(linkedKeyOrdinal) ? null : reader.GetValue(linkedKeyOrdinal) as long?;

                    // Assigning through the indexer, unlike Add, never throws on a repeated key;
                    // if two rows share a key, the later row replaces the earlier one.
                    data[item.Key] = item;
                }
            }

            // Ownership of the dictionary and its objects passes to the caller; nothing here keeps
            // a reference.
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

        /// <summary>
        /// Starts as an empty string, but a DBNull in the name column sets it to null, so readers
        /// of Name must still allow null.
        /// </summary>
        private string _name = "";
        internal string Name { get { return _name; } }

        private string _artist;
        internal string Artist { get { return _artist; } }

        private long _duration;
        internal long Duration { get { return _duration; } }

        private long _size;
        internal long Size { get { return _size; } }

        /// <summary>
        /// Holds whatever byte array the reader returned, without copying it; null for DBNull or
        /// for any value that is not a byte[].
        /// </summary>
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

        /// <summary>
        /// Null both when no value was read and when the row holds DBNull; otherwise the stored
        /// integer as read.
        /// </summary>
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
            // Keyed by TrackId; an empty query result gives an empty dictionary.
            Dictionary<long, TrackRecord2> data = new Dictionary<long, TrackRecord2>();

            // Query text comes from string-table entry 10594; disposal and transaction handling
            // follow the same pattern as KeyMapping.LoadAll.
            using (DbCommand cmd = command.CreateCommand(StringTable.ReadString(10594), connection, tx))
            {
                // Disposed at the end of the using block, ahead of the command.
                using var reader = cmd.ExecuteReader();
                // All twelve column positions are resolved here, before any row is read.
                int trackIDOrdinal = reader.GetOrdinal(StringTable.ReadString(10633));
                int nameOrdinal = reader.GetOrdinal(StringTable.ReadString(10652));
                int artistOrdinal = reader.GetOrdinal(StringTable.ReadString(10663));
                int durationOrdinal = reader.GetOrdinal(StringTable.ReadString(10684));
                int sizeOrdinal = reader.GetOrdinal(StringTable.ReadString(9926));
                int artworkOrdinal = reader.GetOrdinal(StringTable.ReadString(9876));
                int ratingOrdinal = reader.GetOrdinal(StringTable.ReadString(9901));
                int playCountOrdinal = reader.GetOrdinal(StringTable.ReadString(10717));
                int yearOrdinal = reader.GetOrdinal(StringTable.ReadString(10750));
                int discNumberOrdinal = reader.GetOrdinal(StringTable.ReadString(10773));
                int genreOrdinal = reader.GetOrdinal(StringTable.ReadString(10806));
                int lastPlayedOrdinal = reader.GetOrdinal(StringTable.ReadString(10823));

                while (reader.Read())
                {
                    var item = new TrackRecord2();

                    // Same unboxing rule as KeyMapping: this column must hold a non-null 64-bit
                    // integer, or the load throws.
                    if (trackIDOrdinal >= 0) item._trackID = (long)reader.GetValue(trackIDOrdinal);
                    // A NULL name overrides the empty-string default with null.
                    if (nameOrdinal >= 0) item._name = reader.IsDBNull(nameOrdinal) ? null : reader.GetValue(nameOrdinal) as string;
                    if (artistOrdinal >= 0) item._artist = reader.IsDBNull(artistOrdinal) ? null : reader.GetValue(artistOrdinal) as string;
                    // Duration, size, rating, play count, year and disc number all use the strict
                    // unboxing cast, so a NULL in any of them throws.
                    if (durationOrdinal >= 0) item._duration = (long)reader.GetValue(durationOrdinal);
                    if (sizeOrdinal >= 0) item._size = (long)reader.GetValue(sizeOrdinal);
                    // Artwork is the only binary column; a NULL or a non-array value leaves it
                    // null.
                    if (artworkOrdinal >= 0) item._artwork = reader.IsDBNull(artworkOrdinal) ? null : reader.GetValue(artworkOrdinal) as byte[];
                    if (ratingOrdinal >= 0) item._rating = (long)reader.GetValue(ratingOrdinal);
                    if (playCountOrdinal >= 0) item._playCount = (long)reader.GetValue(playCountOrdinal);
                    if (yearOrdinal >= 0) item._year = (long)reader.GetValue(yearOrdinal);
                    if (discNumberOrdinal >= 0) item._discNumber = (long)reader.GetValue(discNumberOrdinal);
                    if (genreOrdinal >= 0) item._genre = reader.IsDBNull(genreOrdinal) ? null : reader.GetValue(genreOrdinal) as string;
                    // LastPlayed is the only nullable integer here; the IsDBNull check keeps a
                    // NULL from throwing.
                    if (lastPlayedOrdinal >= 0) item._lastPlayed = reader.IsDBNull(lastPlayedOrdinal) ? null : reader.GetValue(lastPlayedOrdinal) as long?;

                    // A repeated track id keeps only the last row read.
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

        /// <summary>
        /// The nullable time and date fields start at 0L, not null. They become null only when the
        /// column is read and holds DBNull, so 0 and null mean different things.
        /// </summary>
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
            /// <summary>
            /// Kind returns Unknown for any code that is not one of the members below.
            /// </summary>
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
                // IsDefined needs an exact match with a member, and bit combinations are not
                // split. Example: a code of 8 gives Audio and 1032 gives MusicVideo, but 12 (8 |
                // 4) and 16 both give Unknown.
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
            // Keyed by Id; starts empty for each call.
            Dictionary<long, MediaItem3> data = new Dictionary<long, MediaItem3>();

            // Query text comes from string-table entry 10850; the transaction is passed on as in
            // the other loaders.
            using (DbCommand cmd = command.CreateCommand(StringTable.ReadString(10850), connection, tx))
            {
                // Disposed when the using block ends, before the command.
                using var reader = cmd.ExecuteReader();
                // Twenty-eight positions are looked up once; several reuse entries the other
                // loaders use, such as 10633 and 10684.
                int idOrdinal = reader.GetOrdinal(StringTable.ReadString(10014));
                int kindCodeOrdinal = reader.GetOrdinal(StringTable.ReadString(10887));
                int parentIDOrdinal = reader.GetOrdinal(StringTable.ReadString(10908));
                int seriesIDOrdinal = reader.GetOrdinal(StringTable.ReadString(10931));
                int seasonIDOrdinal = reader.GetOrdinal(StringTable.ReadString(9733));
                int episodeNumberOrdinal = reader.GetOrdinal(StringTable.ReadString(10970));
                int trackNumberOrdinal = reader.GetOrdinal(StringTable.ReadString(11005));
                int discCountOrdinal = reader.GetOrdinal(StringTable.ReadString(11056));
                int bitrateOrdinal = reader.GetOrdinal(StringTable.ReadString(11091));
                // Same column-name entry as TrackRecord2's track id column, so both loaders read a
                // column of the same name.
                int trackIDOrdinal = reader.GetOrdinal(StringTable.ReadString(10633));
                int widthOrdinal = reader.GetOrdinal(StringTable.ReadString(11142));
                int heightOrdinal = reader.GetOrdinal(StringTable.ReadString(11165));
                // Shares the string-table entry with TrackRecord2's duration column.
                int durationOrdinal = reader.GetOrdinal(StringTable.ReadString(10684));
                int sampleRateOrdinal = reader.GetOrdinal(StringTable.ReadString(11204));
                int channelsOrdinal = reader.GetOrdinal(StringTable.ReadString(11241));
                int rankOrdinal = reader.GetOrdinal(StringTable.ReadString(10203));
                int fileSizeOrdinal = reader.GetOrdinal(StringTable.ReadString(11294));
                int playCountOrdinal = reader.GetOrdinal(StringTable.ReadString(11323));
                int skipCountOrdinal = reader.GetOrdinal(StringTable.ReadString(11368));
                int flagsOrdinal = reader.GetOrdinal(StringTable.ReadString(11385));
                int revisionOrdinal = reader.GetOrdinal(StringTable.ReadString(11408));
                // StartTime, StopTime, LastPlayedDate, AddedDate and ModifiedDate are the only
                // nullable reads in this loader.
                int startTimeOrdinal = reader.GetOrdinal(StringTable.ReadString(11447));
                int stopTimeOrdinal = reader.GetOrdinal(StringTable.ReadString(11470));
                int scoreOrdinal = reader.GetOrdinal(StringTable.ReadString(10116));
                int lastPlayedDateOrdinal = reader.GetOrdinal(StringTable.ReadString(11495));
                int userRatingOrdinal = reader.GetOrdinal(StringTable.ReadString(11526));
                int addedDateOrdinal = reader.GetOrdinal(StringTable.ReadString(11553));
                int modifiedDateOrdinal = reader.GetOrdinal(StringTable.ReadString(11576));

                while (reader.Read())
                {
                    var item = new MediaItem3();

                    // Id becomes the dictionary key, and a NULL here throws instead of producing a
                    // key.
                    if (idOrdinal >= 0) item._id = (long)reader.GetValue(idOrdinal);
                    // The raw code is stored unchanged; only the Kind getter interprets it, so
                    // unknown codes still load without error.
                    if (kindCodeOrdinal >= 0) item._kindCode = (long)reader.GetValue(kindCodeOrdinal);
                    if (parentIDOrdinal >= 0) item._parentID = (long)reader.GetValue(parentIDOrdinal);
                    if (seriesIDOrdinal >= 0) item._seriesID = (long)reader.GetValue(seriesIDOrdinal);
                    if (seasonIDOrdinal >= 0) item._seasonID = (long)reader.GetValue(seasonIDOrdinal);
                    if (episodeNumberOrdinal >= 0) item._episodeNumber = (long)reader.GetValue(episodeNumberOrdinal);
                    if (trackNumberOrdinal >= 0) item._trackNumber = (long)reader.GetValue(trackNumberOrdinal);
                    if (discCountOrdinal >= 0) item._discCount = (long)reader.GetValue(discCountOrdinal);
                    if (bitrateOrdinal >= 0) item._bitrate = (long)reader.GetValue(bitrateOrdinal);
                    if (trackIDOrdinal >= 0) item._trackID = (long)reader.GetValue(trackIDOrdinal);
                    if (widthOrdinal >= 0) item._width = (long)reader.GetValue(widthOrdinal);
                    if (heightOrdinal >= 0) item._height = (long)reader.GetValue(heightOrdinal);
                    if (durationOrdinal >= 0) item._duration = (long)reader.GetValue(durationOrdinal);
                    if (sampleRateOrdinal >= 0) item._sampleRate = (long)reader.GetValue(sampleRateOrdinal);
                    if (channelsOrdinal >= 0) item._channels = (long)reader.GetValue(channelsOrdinal);
                    if (rankOrdinal >= 0) item._rank = (long)reader.GetValue(rankOrdinal);
                    if (fileSizeOrdinal >= 0) item._fileSize = (long)reader.GetValue(fileSizeOrdinal);
                    if (playCountOrdinal >= 0) item._playCount = (long)reader.GetValue(playCountOrdinal);
                    if (skipCountOrdinal >= 0) item._skipCount = (long)reader.GetValue(skipCountOrdinal);
                    if (flagsOrdinal >= 0) item._flags = (long)reader.GetValue(flagsOrdinal);
                    if (revisionOrdinal >= 0) item._revision = (long)reader.GetValue(revisionOrdinal);
                    // A NULL start time replaces the 0L default with null.
                    if (startTimeOrdinal >= 0) item._startTime = reader.IsDBNull(startTimeOrdinal) ? null : reader.GetValue(startTimeOrdinal) as long?;
                    if (stopTimeOrdinal >= 0) item._stopTime = reader.IsDBNull(stopTimeOrdinal) ? null : reader.GetValue(stopTimeOrdinal) as long?;
                    if (scoreOrdinal >= 0) item._score = (long)reader.GetValue(scoreOrdinal);
                    if (lastPlayedDateOrdinal >= 0) item._lastPlayedDate = reader.IsDBNull(lastPlayedDateOrdinal) ? null : reader.GetValue(lastPlayedDateOrdinal) as long?;
                    if (userRatingOrdinal >= 0) item._userRating = (long)reader.GetValue(userRatingOrdinal);
                    if (addedDateOrdinal >= 0) item._addedDate = reader.IsDBNull(addedDateOrdinal) ? null : reader.GetValue(addedDateOrdinal) as long?;
                    if (modifiedDateOrdinal >= 0) item._modifiedDate = reader.IsDBNull(modifiedDateOrdinal) ? null : reader.GetValue(modifiedDateOrdinal) as long?;

                    // Rows with the same Id collapse to the last one read.
                    data[item.Id] = item;
                }
            }

            // The caller receives every row read, each as a separate MediaItem3.
            return data;
        }
    }
}
