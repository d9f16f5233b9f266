/*
 * Loads a media library from an SQLite file into memory and answers track queries from those
 * in-memory tables. Open builds a DatabaseConnector, and Load reads every table inside one
 * transaction into dictionaries keyed by long ids. Each track lookup wraps a MediaItem3 in a
 * TrackEntry, which joins the item to its related records once, when it is built. Library-wide
 * figures come from the first archive record, the DetailedRecord2 labels and the BoundsRecord
 * table. The database is not touched again after Load, so later changes to the file are not seen.
 */
namespace App.Data
{
    internal sealed class LibraryDatabase : ITrackLibrary
    {
        private DatabaseConnector connector;
        private ArchiveRecord2 archive;
        /// <summary>
        /// Every track the library exposes comes from this map; GetTrackMap and GetTrack only
        /// return items found here, keyed by MediaItem3.Id.
        /// </summary>
        private System.Collections.Generic.Dictionary<long, MediaItem3> items = new System.Collections.Generic.Dictionary<long, MediaItem3>();
        /// <summary>
        /// These maps start empty and are replaced wholesale by Load; TrackEntry reads them through
        /// its owner, so each join is a dictionary lookup.
        /// </summary>
        private System.Collections.Generic.Dictionary<long, DataRecord> dataRecords = new System.Collections.Generic.Dictionary<long, DataRecord>();
        private System.Collections.Generic.Dictionary<long, NameRecord> nameRecords = new System.Collections.Generic.Dictionary<long, NameRecord>();
        private System.Collections.Generic.Dictionary<long, TrackRecord2> trackRecords = new System.Collections.Generic.Dictionary<long, TrackRecord2>();
        private System.Collections.Generic.Dictionary<long, CompactRecord> compactRecords = new System.Collections.Generic.Dictionary<long, CompactRecord>();
        private System.Collections.Generic.Dictionary<long, DocumentRecord3> documentRecords3 = new System.Collections.Generic.Dictionary<long, DocumentRecord3>();
        private System.Collections.Generic.Dictionary<long, DocumentRecord> documentRecords = new System.Collections.Generic.Dictionary<long, DocumentRecord>();
        private System.Collections.Generic.Dictionary<long, ItemRecord2> itemRecords = new System.Collections.Generic.Dictionary<long, ItemRecord2>();
        private System.Collections.Generic.Dictionary<long, WideRecord> wideRecords = new System.Collections.Generic.Dictionary<long, WideRecord>();
        /// <summary>
        /// Held as a list rather than a map because TotalDuration only scans it in full and never
        /// looks records up by key.
        /// </summary>
        private System.Collections.Generic.List<DetailedRecord2> detailedRecords = new System.Collections.Generic.List<DetailedRecord2>();
        private System.Collections.Generic.Dictionary<long, BoundsRecord> boundsRecords = new System.Collections.Generic.Dictionary<long, BoundsRecord>();

        /// <summary>
        /// Private so that callers go through Open, which discards an instance whose load failed.
        /// </summary>
        private LibraryDatabase(DatabaseConnector connector)
        {
            this.connector = connector;
        }

        /// <summary>
        /// Returns null when the path is null, when no connection can be opened, or when any table
        /// fails to load; a non-null result has all tables loaded.
        /// </summary>
        internal static LibraryDatabase Open(string path)
        {
            LibraryDatabase database = null;
            if (path != null)
            {
                database = new LibraryDatabase(new DatabaseConnector(path));
                if (!database.Load())
                {
                    database = null;
                }
            }
            return database;
        }

        /// <summary>
        /// Reads all tables under one transaction and reports success; returns false both when
        /// OpenConnection gives null and when any loader throws.
        /// </summary>
        private bool Load()
        {
            bool loaded = false;
            using System.Data.Common.DbConnection connection = connector.OpenConnection();
            if (connection != null)
            {
                using (System.Data.Common.DbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // Only one archive record is kept: whichever entry the dictionary
                        // enumerates first, and the loop breaks right after it. With no rows,
                        // archive stays null and the archive-based properties return -1.
                        System.Collections.Generic.Dictionary<long, ArchiveRecord2> archives = ArchiveRecord2.LoadArchives(connector, connection, transaction);
                        foreach (System.Collections.Generic.KeyValuePair<long, ArchiveRecord2> entry in archives)
                        {
                            archive = entry.Value;
                            break;
                        }
                        // Each loader replaces a field as soon as it returns, so if a later loader
                        // throws, the maps loaded before it keep their new contents even though
                        // Load reports failure.
                        items = MediaItem3.LoadAll(connector, connection, transaction);
                        dataRecords = DataRecord.LoadAll(connector, connection, transaction);
                        nameRecords = NameRecord.LoadById(connector, connection, transaction);
                        trackRecords = TrackRecord2.LoadAll(connector, connection, transaction);
                        compactRecords = CompactRecord.LoadByKey(connector, connection, transaction);
                        documentRecords3 = DocumentRecord3.LoadDocuments(connector, connection, transaction);
                        documentRecords = DocumentRecord.LoadById(connector, connection, transaction);
                        itemRecords = ItemRecord2.LoadItems(connector, connection, transaction);
                        wideRecords = WideRecord.LoadByKey(connector, connection, transaction);
                        detailedRecords = DetailedRecord2.LoadAll(connector, connection, transaction);
                        boundsRecords = BoundsRecord.LoadAll(connector, connection, transaction);
                        transaction.Commit();
                        loaded = true;
                    }
                    catch
                    {
                        transaction.Rollback();
                    }
                }
                // Closed explicitly after the transaction is disposed; the using declaration also
                // disposes the connection when the method exits.
                connection.Close();
            }
            return loaded;
        }
        /// <summary>
        /// Builds a new TrackEntry for every item on each call, so every call pays for the full set
        /// of joins and returns fresh objects.
        /// </summary>
        System.Collections.Generic.Dictionary<long, ITrack> ITrackLibrary.GetTrackMap()
        {
            System.Collections.Generic.Dictionary<long, ITrack> map = new System.Collections.Generic.Dictionary<long, ITrack>();
            foreach (MediaItem3 item in items.Values)
            {
                map[item.Id] = new LibraryDatabase.TrackEntry(this, item);
            }
            return map;
        }
        /// <summary>
        /// Returns null for an unknown id rather than throwing; a hit creates a new TrackEntry, so
        /// two calls give two distinct objects.
        /// </summary>
        ITrack ITrackLibrary.GetTrack(long trackId)
        {
            ITrack track;
            MediaItem3 item;
            if (items.TryGetValue(trackId, out item))
            {
                track = new LibraryDatabase.TrackEntry(this, item);
            }
            else
            {
                track = null;
            }
            return track;
        }
        /// <summary>
        /// True when at least one BoundsRecord has End equal to the id and a non-zero Minimum. For
        /// example, records (End 5, Minimum 0) and (End 5, Minimum 3) make id 5 present; with only
        /// the first, it is absent. The item map is not consulted.
        /// </summary>
        bool ITrackLibrary.ContainsTrack(long trackId)
        {
            LibraryDatabase.MembershipFilter filter = new LibraryDatabase.MembershipFilter();
            filter.TrackId = trackId;
            // The values are copied into a list so that FindIndex can be used with the filter's
            // Matches as its predicate.
            System.Collections.Generic.List<BoundsRecord> bounds = new System.Collections.Generic.List<BoundsRecord>(boundsRecords.Values);
            return bounds.FindIndex(new System.Predicate<BoundsRecord>(filter.Matches)) >= 0;
        }
        /// <summary>
        /// Reports the Id of the stored archive record, or -1 when no archive row was loaded.
        /// </summary>
        long ITrackLibrary.TrackCount
        {
            get
            {
                if (archive != null)
                {
                    return archive.Id;
                }
                return -1L;
            }
        }
        /// <summary>
        /// Reports the archive record's StartDate; -1 stands for both a missing archive and a
        /// StartDate with no value.
        /// </summary>
        long ITrackLibrary.TotalSize
        {
            get
            {
                if (archive != null)
                {
                    System.Nullable<long> startDate = archive.StartDate;
                    if (!startDate.HasValue)
                    {
                        return -1L;
                    }
                    return startDate.Value;
                }
                return -1L;
            }
        }
        /// <summary>
        /// Returns the largest Label that parses as a long, or -1 when none do. Labels "12", "x"
        /// and "40" give 40; labels that fail to parse are skipped, and a list of only unparsable
        /// labels gives -1.
        /// </summary>
        long ITrackLibrary.TotalDuration
        {
            get
            {
                long highest = -1L;
                foreach (DetailedRecord2 record in detailedRecords)
                {
                    long value;
                    if (long.TryParse(record.Label, out value))
                    {
                        if (value > highest)
                        {
                            highest = value;
                        }
                    }
                }
                return highest;
            }
        }
        Database ITrackLibrary.GetSummary()
        {
            return null;
        }
        /// <summary>
        /// Read-only view of one MediaItem3 joined to its related records; every getter returns
        /// null, 0 or false when the record it needs was not found.
        /// </summary>
        private sealed class TrackEntry : ITrack
        {
            private LibraryDatabase owner;
            private MediaItem3 item;
            private DataRecord data;
            private NameRecord nameRecord;
            private TrackRecord2 track;
            private CompactRecord compact;
            private DocumentRecord3 document3;
            private DocumentRecord document;
            private ItemRecord2 itemRecord;

            /// <summary>
            /// The joins run once, here, against the owner's maps as they are at that moment.
            /// ResolveCompact must run after ResolveTrack, because it keys on the track record's
            /// Duration.
            /// </summary>
            public TrackEntry(LibraryDatabase owner, MediaItem3 item)
            {
                this.owner = owner;
                this.item = item;
                ResolveData();
                ResolveName();
                ResolveTrack();
                ResolveCompact();
                ResolveDocument3();
                ResolveDocument();
                ResolveItemRecord();
            }
            private void ResolveData()
            {
                // DataRecord shares the item's own Id as its key, which is why several getters
                // only need this one record.
                if (!owner.dataRecords.TryGetValue(item.Id, out data))
                {
                    data = null;
                }
            }
            private void ResolveName()
            {
                // The name record is keyed by the item's ModifiedDate value; when that value is
                // missing, no lookup is made and nameRecord is null.
                System.Nullable<long> nameKey = item.ModifiedDate;
                if (!nameKey.HasValue || !owner.nameRecords.TryGetValue(nameKey.Value, out nameRecord))
                {
                    nameRecord = null;
                }
            }
            private void ResolveTrack()
            {
                if (!owner.trackRecords.TryGetValue(item.TrackId, out track))
                {
                    track = null;
                }
            }
            private void ResolveCompact()
            {
                // A second-level join: with no track record there is nothing to key on, so compact
                // is null whenever track is null.
                if (track == null || !owner.compactRecords.TryGetValue(track.Duration, out compact))
                {
                    compact = null;
                }
            }
            private void ResolveDocument3()
            {
                if (!owner.documentRecords3.TryGetValue(item.SeasonId, out document3))
                {
                    document3 = null;
                }
            }
            private void ResolveDocument()
            {
                // Both this lookup and ResolveItemRecord key on item.SkipCount, in two different
                // maps.
                if (!owner.documentRecords.TryGetValue(item.SkipCount, out document))
                {
                    document = null;
                }
            }
            private void ResolveItemRecord()
            {
                if (!owner.itemRecords.TryGetValue(item.SkipCount, out itemRecord))
                {
                    itemRecord = null;
                }
            }
            public long GetTrackId()
            {
                return item.Id;
            }
            /// <summary>
            /// The path is nameRecord.Name, then a fixed string from StringTable, then
            /// data.FileName; if either part is null or empty, the result is null rather than a
            /// partial path.
            /// </summary>
            public string GetFilePath()
            {
                string path = null;
                if (nameRecord != null && !string.IsNullOrEmpty(nameRecord.Name) && data != null && !string.IsNullOrEmpty(data.FileName))
                {
                    path = nameRecord.Name + StringTable.ReadString(6438) + data.FileName;
                }
                return path;
            }
            public string GetTitle()
            {
                // Title and artist both come from the DataRecord joined on the item id.
                string title;
                if (data != null)
                {
                    title = data.Title;
                }
                else
                {
                    title = null;
                }
                return title;
            }
            public string GetArtist()
            {
                string artist;
                if (data != null)
                {
                    artist = data.Artist;
                }
                else
                {
                    artist = null;
                }
                return artist;
            }
            public string GetAlbum()
            {
                string album;
                // Album is taken from the track record's Name and genre, below, from that record's
                // Artist field.
                if (track != null)
                {
                    album = track.Name;
                }
                else
                {
                    album = null;
                }
                return album;
            }
            public string GetGenre()
            {
                string genre;
                if (track != null)
                {
                    genre = track.Artist;
                }
                else
                {
                    genre = null;
                }
                return genre;
            }
            public string GetComposer()
            {
                string composer;
                // Composer and comment both come from the DocumentRecord3 joined on SeasonId, from
                // its Summary and Title.
                if (document3 != null)
                {
                    composer = document3.Summary;
                }
                else
                {
                    composer = null;
                }
                return composer;
            }
            public string GetComment()
            {
                string comment;
                if (document3 != null)
                {
                    comment = document3.Title;
                }
                else
                {
                    comment = null;
                }
                return comment;
            }
            /// <summary>
            /// Location and kind are only given for items that are not video: a missing DataRecord
            /// counts as not video, while a non-zero VideoFlag yields null even when a compact
            /// record exists.
            /// </summary>
            public string GetLocation()
            {
                string location = null;
                if (data == null || data.VideoFlag == 0L)
                {
                    if (compact != null)
                    {
                        location = compact.Description;
                    }
                }
                return location;
            }
            public string GetKind()
            {
                string kind = null;
                if (data == null || data.VideoFlag == 0L)
                {
                    if (compact != null)
                    {
                        kind = compact.Name;
                    }
                }
                return kind;
            }
            public string GetFormat()
            {
                string format;
                // Format comes from the record joined on SkipCount; description and grouping use
                // the ItemRecord2 joined on that same key.
                if (document != null)
                {
                    format = document.Title;
                }
                else
                {
                    format = null;
                }
                return format;
            }
            public string GetDescription()
            {
                string description;
                if (itemRecord != null)
                {
                    description = itemRecord.Title;
                }
                else
                {
                    description = null;
                }
                return description;
            }
            public string GetGrouping()
            {
                string grouping;
                if (itemRecord != null)
                {
                    grouping = itemRecord.Description;
                }
                else
                {
                    grouping = null;
                }
                return grouping;
            }
            /// <summary>
            /// Returns 0 when there is no data record or when TrackNumber has no value, so 0 also
            /// stands for an unknown number.
            /// </summary>
            public int GetTrackNumber()
            {
                int number = 0;
                if (data != null)
                {
                    System.Nullable<long> trackNumber = data.TrackNumber;
                    if (trackNumber.HasValue)
                    {
                        // The stored long is narrowed to int by an explicit cast.
                        number = (int)trackNumber.Value;
                    }
                }
                return number;
            }
            /// <summary>
            /// A track counts as video only when its data record exists and VideoFlag is non-zero;
            /// every non-zero value counts the same.
            /// </summary>
            public bool IsVideo()
            {
                if (data != null)
                {
                    return data.VideoFlag != 0L;
                }
                return false;
            }
            public WelteVio.Media.TracksSectionType GetSection()
            {
                WelteVio.Media.TracksSectionType section;
                // Maps item kinds to sections. The two ItunesU kinds and the two ItunesUVideo
                // kinds all map to ItunesU, MusicVideo maps to AudioAndVideo, and any other kind
                // maps to Unknown.
                switch (item.Kind)
                {
                    case MediaItem3.ItemType.Audiobook:
                        section = WelteVio.Media.TracksSectionType.Audiobook;
                        break;
                    case MediaItem3.ItemType.Podcast:
                        section = WelteVio.Media.TracksSectionType.Podcast;
                        break;
                    case MediaItem3.ItemType.Audio:
                        section = WelteVio.Media.TracksSectionType.Audio;
                        break;
                    case MediaItem3.ItemType.ItunesU:
                    case MediaItem3.ItemType.ItunesU2:
                        section = WelteVio.Media.TracksSectionType.ItunesU;
                        break;
                    case MediaItem3.ItemType.VideoPodcast:
                        section = WelteVio.Media.TracksSectionType.VideoPodcast;
                        break;
                    case MediaItem3.ItemType.TVShow:
                        section = WelteVio.Media.TracksSectionType.TVShow;
                        break;
                    case MediaItem3.ItemType.MusicVideo:
                        section = WelteVio.Media.TracksSectionType.AudioAndVideo;
                        break;
                    case MediaItem3.ItemType.Video:
                        section = WelteVio.Media.TracksSectionType.Video;
                        break;
                    case MediaItem3.ItemType.ItunesUVideo2:
                    case MediaItem3.ItemType.ItunesUVideo:
                        section = WelteVio.Media.TracksSectionType.ItunesU;
                        break;
                    default:
                        section = WelteVio.Media.TracksSectionType.Unknown;
                        break;
                }
                return section;
            }
            /// <summary>
            /// Returns 0 when no data record was joined, so 0 does not tell an empty file from a
            /// missing record.
            /// </summary>
            public long GetSize()
            {
                long size;
                if (data != null)
                {
                    size = data.FileSize;
                }
                else
                {
                    size = 0L;
                }
                return size;
            }
            /// <summary>
            /// DateAdded is a count of seconds counted from 1 January 2001; for example, 86400
            /// gives 2 January 2001. The result's Kind is Unspecified.
            /// </summary>
            public System.DateTime GetDateAdded()
            {
                System.DateTime added;
                if (data != null)
                {
                    added = new System.DateTime(2001, 1, 1);
                    added = added.AddSeconds((double)data.DateAdded);
                }
                else
                {
                    // Without a data record the base date itself is returned, not
                    // DateTime.MinValue.
                    added = new System.DateTime(2001, 1, 1);
                }
                return added;
            }
        }
        /// <summary>
        /// Holds the id to match so that Matches can be passed as a Predicate; TrackId must be set
        /// before the filter is used.
        /// </summary>
        private sealed class MembershipFilter
        {
            public long TrackId;

            public bool Matches(BoundsRecord record)
            {
                // A record matches only when both tests hold: End equals the id and Minimum is
                // non-zero.
                if (record.End == TrackId)
                {
                    return record.Minimum != 0L;
                }
                return false;
            }
        }
    }
}
namespace App.Data
{
    /// <summary>
    /// Holds the database file path and creates SQLite connections and commands for the table
    /// loaders.
    /// </summary>
    internal sealed class DatabaseConnector
    {
        private string path;

        internal DatabaseConnector(string path)
        {
            this.path = path;
        }
        /// <summary>
        /// Returns an open connection, or null when construction or Open throws; Load treats null
        /// as a failed load.
        /// </summary>
        internal System.Data.Common.DbConnection OpenConnection()
        {
            System.Data.SQLite.SQLiteConnection connection;
            try
            {
                // The connection string is a fixed prefix from StringTable followed directly by
                // the path, with nothing added between them.
                connection = new System.Data.SQLite.SQLiteConnection(StringTable.ReadString(9503) + path);
                connection.Open();
            }
            catch
            {
                connection = null;
            }
            return connection;
        }
        /// <summary>
        /// Casts the arguments to the SQLite types, so it only accepts connections and transactions
        /// made by this connector; a null tran creates a command with no transaction.
        /// </summary>
        internal System.Data.Common.DbCommand CreateCommand(string sql, System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tran = null)
        {
            return new System.Data.SQLite.SQLiteCommand(sql, (System.Data.SQLite.SQLiteConnection)conn, (System.Data.SQLite.SQLiteTransaction)tran);
        }
    }
}
