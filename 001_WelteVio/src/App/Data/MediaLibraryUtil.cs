/*
 * Works out which library section a file extension belongs to, and reads, edits and writes the
 * device's track database and artwork list. ReadLegacyRoot and ReadLibraryPackage load a file into
 * a MemoryStream and parse it into an artwork list or a Database. ReadLibraryPackage wraps the
 * Database in a SyncRoot. AddTrackToLibrary, UpdateTrackMetadata and RemoveTrackFromPlaylists then
 * change the Database that library.GetSummary returns. Each track record is keyed by Value11, the
 * media item's id. A playlist chunk links back to its record through Size (the id) and SortOrder
 * (the record's Sequence). WriteEncryptedLibrary and WriteBlockPair serialize the edited
 * structures back out through AfcFileStream.
 */
namespace App.Data {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using WelteVio.Media;

    public sealed class MediaLibraryUtil {

        private const string MediaFolderPath = "/Airlock/Media";

        internal const string TempFolderPath = "/AirlockTemp";

        /// <summary>
        /// Returns null on every failure: a null file, a failed copy, or any exception while
        /// parsing, since the catch swallows everything. The bool passed to ReadArtworkList is true
        /// when the file path ends with a particular table string.
        /// </summary>
        internal static ArtworkListChunk ReadLegacyRoot(AfcFileStream file) {
            ArtworkListChunk result = null;
            if (file != null) {
                try {
                    using (MemoryStream buffer = new MemoryStream()) {
                        if (file.CopyFrom(buffer, 102400, false)) {
                            // The copy leaves the stream position at the end, so it is reset to
                            // zero; without this the reader would start past the data and parsing
                            // would fail.
                            buffer.Position = 0;
                            using (BinaryReader reader = new BinaryReader(buffer)) {
                                result = ArtworkListChunk.ReadArtworkList(reader, file.FilePath.EndsWith(StringTable.ReadString(26348)));
                            }
                        }
                    }
                }
                catch {
                    result = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Parses the file into a Database and returns it wrapped in a SyncRoot with the given name
        /// and version, or null if the file is null, the copy fails or parsing throws. The path
        /// argument takes no part in the result.
        /// </summary>
        internal static SyncRoot ReadLibraryPackage(AfcFileStream file, string path, string name, int version) {
            Database database = null;
            if (file != null) {
                try {
                    MemoryStream buffer = new MemoryStream();
                    if (file.CopyFrom(buffer, 102400, false)) {
                        buffer.Position = 0;
                        using (BinaryReader reader = new BinaryReader(buffer)) {
                            // The bool flag comes from the file path's ending, in the same way as
                            // in ReadLegacyRoot but with a different table string.
                            database = Database.ReadBlock(reader, file.FilePath.EndsWith(StringTable.ReadString(26355)));
                        }
                    }
                }
                catch {
                    database = null;
                }
            }
            SyncRoot result = null;
            if (database != null) {
                // The Database is handed to SyncRoot through its ITrackLibrary interface. The same
                // object is what later calls get back from library.GetSummary and change in place.
                ITrackLibrary library = database;
                result = new SyncRoot(name, library, version);
            }
            return result;
        }

        /// <summary>
        /// Builds a unique name from a table string prefix, a new GUID and the source file's
        /// extension. For example, "dir/song.abc" gives prefix + "3f2e…-….abc", and a path with no
        /// extension gives a name with no extension. The sectionType argument does not affect the
        /// result.
        /// </summary>
        internal static string CreateTempPath(string filePath, TracksSectionType sectionType) {
            string result = (StringTable.ReadString(26374)
                        + (Guid.NewGuid().ToString() + Path.GetExtension(filePath)));
            return result;
        }

        /// <summary>
        /// Sorts an extension into one of six groups in a fixed order, setting both out flags on
        /// every branch so the compiler's definite-assignment rule holds. The extension is
        /// lower-cased first, so a null argument throws NullReferenceException before any
        /// comparison. The first matching branch wins, and anything unmatched becomes Unknown with
        /// both flags false.
        /// </summary>
        public static TracksSectionType ParseSectionTypeWithFlags(string extension, out bool needsConversion, out bool isAudio) {
            extension = extension.ToLower();
            TracksSectionType result;
            if (string.Equals(extension, StringTable.ReadString(26401), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26410), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26419), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26428), StringComparison.OrdinalIgnoreCase)) {
                result = TracksSectionType.Audio;
                needsConversion = false;
                isAudio = true;
            }
            else if (string.Equals(extension, StringTable.ReadString(26437), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26448), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26457), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26468), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26477), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26486), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26495), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26504), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26513), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26522), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26529), StringComparison.OrdinalIgnoreCase)) {
                result = TracksSectionType.Audio;
                needsConversion = true;
                isAudio = true;
            }
            else if (string.Equals(extension, StringTable.ReadString(26538), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26547), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26556), StringComparison.OrdinalIgnoreCase)) {
                result = TracksSectionType.Video;
                needsConversion = false;
                isAudio = false;
            }
            else if (string.Equals(extension, StringTable.ReadString(26565), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26574), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26583), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26592), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26601), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26612), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26619), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26628), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26635), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26644), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26655), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26666), StringComparison.OrdinalIgnoreCase)) {
                result = TracksSectionType.Video;
                needsConversion = true;
                isAudio = false;
            }
            else if (string.Equals(extension, StringTable.ReadString(26675), StringComparison.OrdinalIgnoreCase)) {
                result = TracksSectionType.Audiobook;
                isAudio = true;
                needsConversion = false;
            }
            else if (string.Equals(extension, StringTable.ReadString(26684), StringComparison.OrdinalIgnoreCase)) {
                result = TracksSectionType.Ringtone;
                isAudio = true;
                needsConversion = false;
            }
            else if (string.Equals(extension, StringTable.ReadString(24463), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(24452), StringComparison.OrdinalIgnoreCase)) {
                result = TracksSectionType.Book;
                needsConversion = false;
                isAudio = false;
            }
            else {
                result = TracksSectionType.Unknown;
                needsConversion = false;
                isAudio = false;
            }
            return result;
        }

        /// <summary>
        /// Uses the same comparisons as ParseSectionTypeWithFlags, minus both needs-conversion
        /// groups and without lower-casing. It therefore recognizes only extensions that can be
        /// stored as they are. Because string.Equals is static and no ToLower call is made, a null
        /// extension does not throw here.
        /// </summary>
        public static TracksSectionType ParseSectionType(string extension) {
            TracksSectionType result;
            if (string.Equals(extension, StringTable.ReadString(26401), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26410), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26419), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26428), StringComparison.OrdinalIgnoreCase)) {
                result = TracksSectionType.Audio;
            }
            else if (string.Equals(extension, StringTable.ReadString(26538), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26547), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26556), StringComparison.OrdinalIgnoreCase)) {
                result = TracksSectionType.Video;
            }
            else if (string.Equals(extension, StringTable.ReadString(26675), StringComparison.OrdinalIgnoreCase)) {
                result = TracksSectionType.Audiobook;
            }
            else if (string.Equals(extension, StringTable.ReadString(26684), StringComparison.OrdinalIgnoreCase)) {
                result = TracksSectionType.Ringtone;
            }
            else if (string.Equals(extension, StringTable.ReadString(24463), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(24452), StringComparison.OrdinalIgnoreCase)) {
                result = TracksSectionType.Book;
            }
            else {
                result = TracksSectionType.Unknown;
            }
            return result;
        }

        /// <summary>
        /// Maps each directly supported extension to a keyword string, returning null for anything
        /// else, including the extensions that need conversion. Some extensions share a keyword.
        /// The second and third audio extensions and the Audiobook extension all return the same
        /// table string, as do the first two video extensions.
        /// </summary>
        internal static string GetSectionKeyword(string extension) {
            string result;
            if (string.Equals(extension, StringTable.ReadString(26401), StringComparison.OrdinalIgnoreCase)) {
                result = StringTable.ReadString(26693);
            }
            else if (string.Equals(extension, StringTable.ReadString(26410), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26419), StringComparison.OrdinalIgnoreCase)) {
                result = StringTable.ReadString(26724);
            }
            else if (string.Equals(extension, StringTable.ReadString(26428), StringComparison.OrdinalIgnoreCase)) {
                result = StringTable.ReadString(26753);
            }
            else if (string.Equals(extension, StringTable.ReadString(26538), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(extension, StringTable.ReadString(26547), StringComparison.OrdinalIgnoreCase)) {
                result = StringTable.ReadString(26782);
            }
            else if (string.Equals(extension, StringTable.ReadString(26556), StringComparison.OrdinalIgnoreCase)) {
                result = StringTable.ReadString(26817);
            }
            else if (string.Equals(extension, StringTable.ReadString(26675), StringComparison.OrdinalIgnoreCase)) {
                result = StringTable.ReadString(26724);
            }
            else if (string.Equals(extension, StringTable.ReadString(26684), StringComparison.OrdinalIgnoreCase)) {
                result = StringTable.ReadString(6960);
            }
            else if (string.Equals(extension, StringTable.ReadString(24463), StringComparison.OrdinalIgnoreCase)) {
                result = StringTable.ReadString(26858);
            }
            else if (string.Equals(extension, StringTable.ReadString(24452), StringComparison.OrdinalIgnoreCase)) {
                result = StringTable.ReadString(7036);
            }
            else {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Returns a fresh list on each call, so callers may add to it freely. Podcast shares the
        /// audio list. HomeVideos, AudioAndVideo, VideoPodcast and TVShow share the video list.
        /// VoiceMemo accepts only the second audio extension.
        /// </summary>
        internal static List<string> GetSectionExtensions(TracksSectionType sectionType) {
            List<string> result = new List<string>();
            switch (sectionType) {
                case TracksSectionType.Audio:
                case TracksSectionType.Podcast:
                    result.AddRange(new string[] {
                        StringTable.ReadString(26401),
                        StringTable.ReadString(26410),
                        StringTable.ReadString(26419),
                        StringTable.ReadString(26428)
                    });
                    break;
                case TracksSectionType.Video:
                case TracksSectionType.HomeVideos:
                case TracksSectionType.AudioAndVideo:
                case TracksSectionType.VideoPodcast:
                case TracksSectionType.TVShow:
                    result.AddRange(new string[] {
                        StringTable.ReadString(26538),
                        StringTable.ReadString(26547),
                        StringTable.ReadString(26556)
                    });
                    break;
                case TracksSectionType.Book:
                    result.AddRange(new string[] {
                        StringTable.ReadString(24463),
                        StringTable.ReadString(24452)
                    });
                    break;
                case TracksSectionType.Audiobook:
                    result.AddRange(new string[] {
                        StringTable.ReadString(26675)
                    });
                    break;
                case TracksSectionType.Ringtone:
                    result.AddRange(new string[] {
                        StringTable.ReadString(26684)
                    });
                    break;
                case TracksSectionType.VoiceMemo:
                    result.AddRange(new string[] {
                        StringTable.ReadString(26410)
                    });
                    break;
                case TracksSectionType.ItunesU:
                    // ItunesU is built by recursion, so its list is the audio list followed by the
                    // video list.
                    result.AddRange(GetSectionExtensions(TracksSectionType.Audio));
                    result.AddRange(GetSectionExtensions(TracksSectionType.Video));
                    break;
                // Unknown and any other unlisted type take the union of the Audio, Video,
                // Audiobook and Ringtone lists. Book extensions are not part of this default.
                default:
                    result.AddRange(GetSectionExtensions(TracksSectionType.Audio));
                    result.AddRange(GetSectionExtensions(TracksSectionType.Video));
                    result.AddRange(GetSectionExtensions(TracksSectionType.Audiobook));
                    result.AddRange(GetSectionExtensions(TracksSectionType.Ringtone));
                    break;
            }
            return result;
        }

        /// <summary>
        /// The path's extension is lower-cased and matched with List.Contains, which compares
        /// case-sensitively. A table entry with upper-case letters would therefore never match
        /// here, even though the other methods compare ignoring case. A path with no extension
        /// yields an empty string, which matches nothing unless a table entry is empty.
        /// </summary>
        internal static bool HasSectionExtension(string filePath, TracksSectionType sectionType) {
            string extension = Path.GetExtension(filePath).ToLower();
            List<string> extensions = GetSectionExtensions(sectionType);
            return extensions.Contains(extension);
        }

        /// <summary>
        /// Builds a new TrackRecord from the item's metadata and appends it to the Tracks block of
        /// the library's Database. If the Database has a playlist entry block, it also appends a
        /// matching playlist chunk. It returns the track looked up by the new record's id, or null
        /// when there is no Database or the Tracks block's Items is not a BlockContainer.
        /// </summary>
        internal static ITrack AddTrackToLibrary(ITrackLibrary library, MediaItem2 item) {
            long id = item.Id;
            TrackMetadata metadata = item.Metadata;
            string pathInLibrary = item.PathInLibrary;
            bool hasArtwork = (item.Artwork != null);
            bool flagThree = item.Track.FlagThree;
            ITrack result = null;
            Database database = library.GetSummary();
            if (database != null) {
                // Takes the first child whose type is Tracks and casts its Items to
                // BlockContainer; the as-cast gives null when Items is another type.
                BlockContainer tracks = (database.Children.Find(block => block.ObjectType == ListBlock.ListBlockType.Tracks).Items as BlockContainer);
                if (tracks != null) {
                    TrackRecord record = new TrackRecord();
                    record.Value5 = metadata.Year;
                    record.Value3 = metadata.Track;
                    record.Value4 = metadata.TrackCount;
                    record.Value8 = metadata.Disc;
                    record.Value9 = metadata.DiscCount;
                    // The duration is stored as whole milliseconds. For example, 215.5 seconds
                    // becomes 215500; the cast to uint drops any fraction.
                    record.Value2 = ((uint)(metadata.Duration.TotalMilliseconds));
                    record.Value7 = ((uint)(metadata.SampleRate));
                    record.FlagTwelve = ((byte)((metadata.IsVideo == true) ? 1 : 0));
                    record.ShortTwo = ((ushort)((hasArtwork ? 1 : 0)));
                    // FlagSeven is 1 when the item carries artwork and 2 when it does not, while
                    // ShortTwo is simply 1 or 0 for the same condition.
                    record.FlagSeven = ((byte)((hasArtwork ? 1 : 2)));
                    bool isPodcast = ((metadata.MediaType == TracksSectionType.Podcast)
                                || (metadata.MediaType == TracksSectionType.VideoPodcast));
                    record.FlagTen = ((byte)((isPodcast ? 1 : 0)));
                    record.FlagThree = ((byte)((flagThree ? 1 : 0)));
                    // Drops the leading character and upper-cases the rest, so ".abc" becomes
                    // "ABC". An empty Extension would make Substring(1) throw
                    // ArgumentOutOfRangeException.
                    record.Tag2 = metadata.Extension.Substring(1).ToUpper();
                    record.Value1 = ((uint)(metadata.Size));
                    // Value11 holds the media item's id. RemoveTrackFromPlaylists and
                    // UpdateTrackMetadata find the record by this value, and it is also copied
                    // into the playlist chunk's Size.
                    record.Value11 = id;
                    // The new Sequence is one more than the largest existing Sequence, with a
                    // floor of 1. Existing sequences 3, 7 and 5 give 8, and an empty Tracks list
                    // gives 2, not 1.
                    int maxSequence = 1;
                    for (int i = 0; i < tracks.Items.Count; i++) {
                        if ((tracks.Items[i].Sequence > maxSequence)) {
                            maxSequence = tracks.Items[i].Sequence;
                        }
                    }
                    record.Sequence = (maxSequence + 1);
                    // Created and Modified both take the metadata timestamp, and Modified is then
                    // copied into the playlist chunk.
                    record.Modified = record.Created = metadata.Timestamp;
                    switch (metadata.MediaType) {
                        case TracksSectionType.Audio:
                            record.Kind = TrackRecord.TrackType.Audio;
                            break;
                        case TracksSectionType.Video:
                            record.Kind = TrackRecord.TrackType.Video;
                            break;
                        case TracksSectionType.HomeVideos:
                            record.Kind = TrackRecord.TrackType.HomeVideos;
                            break;
                        case TracksSectionType.AudioAndVideo:
                            record.Kind = TrackRecord.TrackType.MusicVideo;
                            break;
                        case TracksSectionType.Podcast:
                            record.Kind = TrackRecord.TrackType.Podcast;
                            break;
                        case TracksSectionType.VideoPodcast:
                            record.Kind = TrackRecord.TrackType.VideoPodcast;
                            break;
                        case TracksSectionType.TVShow:
                            record.Kind = TrackRecord.TrackType.TVShow;
                            break;
                        // Book records are split by extension: a match on the first Book extension
                        // gives PdfBook, and any other extension, including the second Book
                        // extension, gives EpubBook.
                        case TracksSectionType.Book:
                            if (string.Equals(metadata.Extension, StringTable.ReadString(24463), StringComparison.OrdinalIgnoreCase)) {
                                record.Kind = TrackRecord.TrackType.PdfBook;
                            }
                            else {
                                record.Kind = TrackRecord.TrackType.EpubBook;
                            }
                            break;
                        case TracksSectionType.Audiobook:
                            record.Kind = TrackRecord.TrackType.Audiobook;
                            break;
                        case TracksSectionType.Ringtone:
                            record.Kind = TrackRecord.TrackType.Ringtone;
                            break;
                        // ItunesU is split on IsVideo. Only an explicit true selects ITunesUVideo;
                        // false and null both give ITunesU.
                        case TracksSectionType.ItunesU:
                            if ((metadata.IsVideo == true)) {
                                record.Kind = TrackRecord.TrackType.ITunesUVideo;
                            }
                            else {
                                record.Kind = TrackRecord.TrackType.ITunesU;
                            }
                            break;
                        case TracksSectionType.VoiceMemo:
                            record.Kind = TrackRecord.TrackType.VoiceMemo;
                            break;
                        // Unknown and any unlisted media type are stored as Audio.
                        default:
                            record.Kind = TrackRecord.TrackType.Audio;
                            break;
                    }
                    // Null fields add no object at all. Sort objects are added only when the sort
                    // value differs from the plain value and is itself non-null.
                    AddStringObject(record.Children, DataObject.DataObjectType.Title, metadata.Title);
                    AddSortObject(record.Children, DataObject.DataObjectType.TitleSort, metadata.TitleSort, metadata.Title);
                    AddStringObject(record.Children, DataObject.DataObjectType.Album, metadata.Album);
                    AddSortObject(record.Children, DataObject.DataObjectType.AlbumSort, metadata.AlbumSort, metadata.Album);
                    AddStringObject(record.Children, DataObject.DataObjectType.Artist, metadata.Artist);
                    AddSortObject(record.Children, DataObject.DataObjectType.ArtistSort, metadata.ArtistSort, metadata.Artist);
                    AddStringObject(record.Children, DataObject.DataObjectType.AlbumArtist, metadata.AlbumArtist);
                    AddSortObject(record.Children, DataObject.DataObjectType.AlbumArtistSort, metadata.AlbumArtistSort, metadata.AlbumArtist);
                    AddStringObject(record.Children, DataObject.DataObjectType.Composer, metadata.Composer);
                    AddSortObject(record.Children, DataObject.DataObjectType.ComposerSort, metadata.ComposerSort, metadata.Composer);
                    AddStringObject(record.Children, DataObject.DataObjectType.Genre, metadata.Genre);
                    AddStringObject(record.Children, DataObject.DataObjectType.Comment, metadata.Comment);
                    // The library path's slashes become colons, with a table string prefix, so
                    // "a/b/c" is stored as prefix + "a:b:c".
                    AddStringObject(record.Children, DataObject.DataObjectType.Location, (StringTable.ReadString(26883) + pathInLibrary.Replace('/', ':')));
                    AddStringObject(record.Children, DataObject.DataObjectType.Filetype, metadata.MimeType);
                    TrackBlock playlistEntry = database.FindPlaylistEntry();
                    if ((playlistEntry != null)) {
                        // The chunk copies the record's Sequence into SortOrder and its id into
                        // Size. RemoveTrackFromPlaylistBlock matches entries on these two fields
                        // later, so they must stay in step with the record.
                        ListChunk chunk = new ListChunk();
                        chunk.SortOrder = record.Sequence;
                        chunk.Size = record.Value11;
                        chunk.Timestamp = record.Modified;
                        // The new position is one past the largest existing PlaylistItemPosition,
                        // starting from 0. Entries with no position object or a payload of another
                        // type are skipped. Positions 1, 4 and 2 give 5, and an empty playlist
                        // gives 1.
                        int maxPosition = 0;
                        for (int i = 0; i < playlistEntry.Entries.Count; i++) {
                            DataObject positionObject = playlistEntry.Entries[i].Items.Find(dataObject => dataObject.ObjectType == DataObject.DataObjectType.PlaylistItemPosition);
                            if ((positionObject != null)) {
                                PlaylistPosition position = (positionObject.Payload as PlaylistPosition);
                                if ((position != null)) {
                                    if ((position.Position > maxPosition)) {
                                        maxPosition = position.Position;
                                    }
                                }
                            }
                        }
                        AddPositionObject(chunk.Items, (maxPosition + 1));
                        playlistEntry.Entries.Add(chunk);
                    }
                    // The record is added after the playlist chunk is built, so the Sequence scan
                    // above never sees the new record.
                    tracks.Items.Add(record);
                    // The result is fetched back through the library by id rather than built here,
                    // so it reflects whatever the library exposes for the record just added.
                    result = library.GetTrack(record.Value11);
                }
            }
            return result;
        }

        /// <summary>
        /// Wraps a non-null string in a StringBlock payload under the given object type and appends
        /// it. A null value adds nothing, so callers need not test for missing metadata.
        /// </summary>
        private static void AddStringObject(List<DataObject> objects, DataObject.DataObjectType objectType, string value) {
            if ((value != null)) {
                DataObject dataObject = new DataObject();
                dataObject.ObjectType = objectType;
                StringBlock text = new StringBlock();
                text.Text = value;
                dataObject.Payload = text;
                objects.Add(dataObject);
            }
        }

        /// <summary>
        /// Compares with the != operator, which tests string contents in C#. Equal values,
        /// including two nulls, add nothing. A differing null sort value is dropped by
        /// AddStringObject, so a sort object appears only for a non-null sort value that differs
        /// from the main one.
        /// </summary>
        private static void AddSortObject(List<DataObject> objects, DataObject.DataObjectType objectType, string sortValue, string value) {
            if ((value != sortValue)) {
                AddStringObject(objects, objectType, sortValue);
            }
        }

        /// <summary>
        /// Appends a PlaylistItemPosition object with the given position as its payload; unlike
        /// AddStringObject it has no null or range check.
        /// </summary>
        private static void AddPositionObject(List<DataObject> objects, int position) {
            DataObject dataObject = new DataObject();
            dataObject.ObjectType = DataObject.DataObjectType.PlaylistItemPosition;
            PlaylistPosition payload = new PlaylistPosition();
            payload.Position = position;
            dataObject.Payload = payload;
            objects.Add(dataObject);
        }

        /// <summary>
        /// Removes every object of the given type, not just the first, so duplicates left by
        /// earlier edits are cleared too.
        /// </summary>
        private static void RemoveObjects(List<DataObject> objects, DataObject.DataObjectType objectType) {
            objects.RemoveAll(dataObject => dataObject.ObjectType == objectType);
        }

        /// <summary>
        /// Returns true only when the source, target and artwork list are all non-null, the source
        /// copy succeeds and the target copy succeeds. Any exception in between is caught and
        /// reported as false.
        /// </summary>
        internal static bool WriteBlockPair(AfcFileStream source, AfcFileStream target, ArtworkListChunk artworkList) {
            bool result = false;
            if ((source != null)) {
                if (((target != null)
                            && (artworkList != null))) {
                    try {
                        MemoryStream buffer = new MemoryStream();
                        bool read = source.CopyTo(buffer, 4096, false);
                        using (BinaryWriter writer = new BinaryWriter(buffer)) {
                            // The artwork list writes through the writer into the same buffer that
                            // the source copy used, before the buffer is passed to the target.
                            artworkList.UpdateMaxArtworkId(writer);
                            // The && short-circuits, so target.CopyFrom is not called when the
                            // source copy returned false.
                            result = read && target.CopyFrom(buffer, 4096, true);
                            // CanFlush is called whether or not the copies succeeded, and its
                            // return value is not used.
                            target.CanFlush();
                        }
                    }
                    catch (Exception) {
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Serializes the library's Database into a buffer through WriteWithHash, keyed by bytes
        /// derived from the device's unique id, then hands the buffer to the file. The hashWritten
        /// out value comes from WriteWithHash on success and is set to false whenever the method
        /// returns false.
        /// </summary>
        internal static bool WriteEncryptedLibrary(AfcFileStream file, ITrackLibrary library, Common.Core.Func<byte[], byte[], byte[]> hashFunction, out bool hashWritten) {
            bool result;
            Database database = library.GetSummary();
            if ((database != null)) {
                try {
                    string deviceId = file.Client.DeviceInfo.UniqueId;
                    // The unique id is read as hex, two characters per byte. For example, "0a1b"
                    // gives { 0x0A, 0x1B }. With an odd length the last character is ignored,
                    // because the array size uses integer division. A non-hex pair throws
                    // FormatException, which the catch turns into false.
                    byte[] deviceKey = new byte[(deviceId.Length / 2)];
                    for (int i = 0; (i < deviceKey.Length); i = (i + 1)) {
                        deviceKey[i] = Convert.ToByte(deviceId.Substring((2 * i), 2), 16);
                    }
                    MemoryStream buffer = new MemoryStream();
                    using (BinaryWriter writer = new BinaryWriter(buffer)) {
                        // WriteWithHash runs before the buffer goes to the file, so the hash step
                        // finishes its writes into the buffer first.
                        database.WriteWithHash(writer, deviceKey, hashFunction, out hashWritten);
                        file.CopyTo(buffer, 4096, true);
                    }
                    // Success here means the steps above ran without throwing, because the bool
                    // from file.CopyTo is not consulted.
                    result = true;
                }
                catch {
                    result = false;
                    hashWritten = false;
                }
            }
            else {
                result = false;
                hashWritten = false;
            }
            return result;
        }

        /// <summary>
        /// Removes the record whose Value11 equals trackId from the Tracks block, then strips
        /// matching entries from both the Playlists and Playlists2 blocks. Returns true only when
        /// such a record was found; a missing record leaves the Database unchanged and returns
        /// false.
        /// </summary>
        internal static bool RemoveTrackFromPlaylists(ITrackLibrary library, long trackId) {
            bool result = false;
            Database database = library.GetSummary();
            if ((database != null)) {
                BlockContainer tracks = (database.Children.Find(block => block.ObjectType == ListBlock.ListBlockType.Tracks).Items as BlockContainer);
                if ((tracks != null)) {
                    TrackRecord record = tracks.Items.Find(track => track.Value11 == trackId);
                    if ((record != null)) {
                        // The record is taken out of Tracks first, but it is still needed for its
                        // id and Sequence when the playlist blocks are cleaned below.
                        tracks.Items.Remove(record);
                        RemoveTrackFromPlaylistBlock(record, database.Children.Find(block => block.ObjectType == ListBlock.ListBlockType.Playlists));
                        RemoveTrackFromPlaylistBlock(record, database.Children.Find(block => block.ObjectType == ListBlock.ListBlockType.Playlists2));
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A null block, or one whose Items is not a RecordContainer, is left alone. Otherwise
        /// every playlist in the container is scanned.
        /// </summary>
        private static void RemoveTrackFromPlaylistBlock(TrackRecord record, ListBlock playlistBlock) {
            if ((playlistBlock != null)) {
                RecordContainer playlists = (playlistBlock.Items as RecordContainer);
                if ((playlists != null)) {
                    for (int i = 0; i < playlists.Children.Count; i++) {
                        TrackBlock playlist = playlists.Children[i];
                        // The loop runs from the end so RemoveAt does not shift entries that are
                        // still to be visited; a forward loop would skip the entry after each
                        // removal.
                        for (int j = (playlist.Entries.Count - 1); (j >= 0); j = (j - 1)) {
                            ListChunk entry = playlist.Entries[j];
                            // An entry is removed when either its Size equals the track id or its
                            // SortOrder equals the record's Sequence. An entry with Size 42 and a
                            // different SortOrder is still removed for track 42. These are the two
                            // fields AddTrackToLibrary fills from the record.
                            if (((entry.Size != record.Value11)
                                        && (entry.SortOrder != record.Sequence))) {
                                continue;
                            }
                            playlist.Entries.RemoveAt(j);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces only the title and the title sort of the record whose Value11 equals the item's
        /// id. All other metadata is left as it was. Returns the track looked up by that id, or
        /// null when no Database, Tracks container or matching record exists.
        /// </summary>
        internal static ITrack UpdateTrackMetadata(ITrackLibrary library, MediaItem2 track) {
            ITrack result = null;
            Database database = library.GetSummary();
            if ((database != null)) {
                BlockContainer tracks = (database.Children.Find(block => block.ObjectType == ListBlock.ListBlockType.Tracks).Items as BlockContainer);
                if ((tracks != null)) {
                    TrackRecord record = tracks.Items.Find(existing => existing.Value11 == track.Id);
                    if ((record != null)) {
                        // The old Title and TitleSort objects are removed before new ones are
                        // added. Without this, each update would append another pair, and the
                        // record would hold several titles.
                        RemoveObjects(record.Children, DataObject.DataObjectType.Title);
                        RemoveObjects(record.Children, DataObject.DataObjectType.TitleSort);
                        AddStringObject(record.Children, DataObject.DataObjectType.Title, track.Metadata.Title);
                        AddSortObject(record.Children, DataObject.DataObjectType.TitleSort, track.Metadata.TitleSort, track.Metadata.Title);
                        result = library.GetTrack(record.Value11);
                    }
                }
            }
            return result;
        }
    }
}
