/*
 * Holds one media entry's metadata, taken either from an ITrack source or from a file-system node
 * through Import, and raises a change event for each tracked property whose value really changes.
 * Import checks the node's volume and section, builds the item, links it to at most one typed node
 * and adds it to the volume root. ReadTags and ExtractBasicRecord later produce a TrackMetadata,
 * raising Closed first. ApplyRecord and ResetPendingPath copy results back and raise Completed.
 * Callers coordinate through a close-request flag, a pending-path flag and an interlocked lock
 * word, while FilePath and SourceFileName together derive SafeFileName.
 */
namespace App.Data
{
    using WelteVio.Media;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Change events pass the item, then the new value, then the old value. Link properties such as
    /// Album keep both sides of a parent/child link in step.
    /// </summary>
    public sealed class MediaItem
    {
        private TracksSectionType _sectionType;
        private System.IO.Stream _mainArtwork;
        private string _tvShowName;
        private string _albumName;
        private FileHeader _composer;
        private FileFooter _genre;
        private DeviceResource _tvEpisode;
        /// <summary>
        /// Zero means unlocked and any other value means locked. It is read and written only
        /// through Interlocked so that threads see a consistent value.
        /// </summary>
        private int _lockState;
        private TimeSpan _duration;
        private ArtistNode _artist;
        private Nullable<int> _tvShowSeries;
        private DeviceApiException _album;
        private Nullable<int> _tvShowSeason;
        private string _title;
        private ITrack _source;
        private System.DateTime _timestamp;
        private string _filePath;
        private string _safeFileName;
        private FileStream _sourceStream;
        private string _genreName;
        /// <summary>
        /// Computed once for the type and walked by UpdateSafeFileName, which swaps each listed
        /// character for an underscore.
        /// </summary>
        private static char[] InvalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
        private string _artistName;
        private bool _isModified;
        /// <summary>
        /// Filled from source.GetSize() in the constructor, and written out as Size by ReadTags.
        /// </summary>
        private long _durationTicks;
        /// <summary>
        /// Set by RequestClose and acted on by CloseIfRequested. Nothing in this class clears it
        /// again.
        /// </summary>
        private bool _closeRequested;
        private uint _trackNumber;
        private bool _isComplete;
        private string _sourceFileName;
        /// <summary>
        /// Set by SetPendingPath and cleared by ResetPendingPath on success. While it is set,
        /// ExtractBasicRecord returns a record instead of null.
        /// </summary>
        private bool _hasPendingPath;
        private string _albumArtistName;

        internal event System.Action<MediaItem> Closed;

        internal event Common.Core.Action<MediaItem, bool> Completed;

        internal event Common.Core.Action<MediaItem, long, long> DurationChanged;

        internal event Common.Core.Action<MediaItem, string, string> TitleChanged;

        internal event Common.Core.Action<MediaItem, string, string> ArtistNameChanged;

        internal event Common.Core.Action<MediaItem, string, string> AlbumArtistNameChanged;

        internal event Common.Core.Action<MediaItem, string, string> AlbumNameChanged;

        internal event Common.Core.Action<MediaItem, string, string> GenreNameChanged;

        internal event Common.Core.Action<MediaItem, uint, uint> TrackNumberChanged;

        internal event Common.Core.Action<MediaItem, TracksSectionType, TracksSectionType> SectionTypeChanged;

        /// <summary>
        /// Each property is set through its setter, but no handler can be subscribed yet, so no
        /// change event fires during construction.
        /// </summary>
        internal MediaItem(string sourceFileName, ITrack source)
        {
            this._source = source;
            // Assigned before FilePath, so UpdateSafeFileName can build SafeFileName once both
            // values are present.
            this.SourceFileName = sourceFileName;
            if (source != null)
            {
                this._durationTicks = source.GetSize();
                this._timestamp = source.GetDateAdded();
                this.SectionType = source.GetSection();
                // Each ?? falls back to the second getter only when the first returns null. An
                // empty string is kept as it is.
                this.FilePath = source.GetTitle() ?? source.GetArtist();
                this.Title = source.GetAlbum() ?? source.GetGenre();
                string primaryName = source.GetComposer() ?? source.GetComment();
                string secondaryName = source.GetLocation() ?? source.GetKind();
                // When primaryName is null, both names take secondaryName. For example, with
                // composer and comment both null and location "X", ArtistName and AlbumArtistName
                // both become "X".
                if (primaryName != null)
                {
                    this.ArtistName = primaryName;
                    this.AlbumArtistName = secondaryName;
                }
                else
                {
                    this.ArtistName = this.AlbumArtistName = secondaryName;
                }
                this.AlbumName = source.GetFormat();
                this.GenreName = source.GetDescription() ?? source.GetGrouping();
                this.TrackNumber = (uint) source.GetTrackNumber();
                // Written to the field directly, so no event fires and nothing is marked modified.
                this._isComplete = source.IsVideo();
            }
            else
            {
                // Defaults for a sourceless item. Timestamp is the creation time, and IsSourceless
                // and IsDirty will report true.
                this._durationTicks = 0L;
                this._timestamp = System.DateTime.Now;
                this.SectionType = TracksSectionType.Unknown;
                this.FilePath = null;
                this.Title = null;
                this.ArtistName = this.AlbumArtistName = null;
                this.AlbumName = null;
                this.GenreName = null;
                this.TrackNumber = 0;
                this._isComplete = false;
            }
        }

        /// <summary>
        /// The parameter order differs from the internal constructor. Chaining with a null source
        /// applies every default first, and then FilePath is overwritten.
        /// </summary>
        private MediaItem(string filePath, string sourceFileName) : this(sourceFileName, (ITrack) null)
        {
            this.FilePath = filePath;
        }

        /// <summary>
        /// All three fields are assigned before any event fires, so each handler already sees the
        /// full new state. Values are compared with !=, so null and "" count as different.
        /// </summary>
        public void SetTrackInfo(string albumArtistName, string title, uint trackNumber)
        {
            string previousAlbumArtistName = this._albumArtistName;
            string previousTitle = this._title;
            uint num = this._trackNumber;
            bool flag = albumArtistName != previousAlbumArtistName;
            bool flag2 = title != previousTitle;
            bool flag3 = trackNumber != num;
            if (flag)
            {
                this._albumArtistName = albumArtistName;
            }
            if (flag2)
            {
                this._title = title;
            }
            if (flag3)
            {
                this._trackNumber = trackNumber;
            }
            if (flag)
            {
                this.OnAlbumArtistNameChanged(albumArtistName, previousAlbumArtistName);
            }
            if (flag2)
            {
                this.OnTitleChanged(title, previousTitle);
            }
            if (flag3)
            {
                this.OnTrackNumberChanged(trackNumber, num);
            }
        }

        /// <summary>
        /// Returns null when the node has no volume, when the section type is not in the root's
        /// supported list, when the extension does not match that section, or when anything in the
        /// body throws.
        /// </summary>
        public static MediaItem Import(string filePath, FileSystemNode node)
        {
            MediaItem item;
            try
            {
                SyncRoot root = node.FindVolume();
                if (root == null)
                {
                    return null;
                }
                DirectoryNode directory = node as DirectoryNode;
                TracksSection section = (directory == null) ? null : directory.FindParentFolder();
                // The section type is Unknown unless the node is a DirectoryNode with a parent
                // folder. Import can still go ahead if the root supports Unknown.
                TracksSectionType sectionType = (section != null) ? section.SectionType : TracksSectionType.Unknown;
                List<TracksSectionType> list = root.SupportedSectionTypes;
                if (list.Contains(sectionType) && MediaLibraryUtil.HasSectionExtension(filePath, sectionType))
                {
                    string name = System.IO.Path.GetFileNameWithoutExtension(filePath);
                    // The private constructor receives the file name without extension as FilePath
                    // and this temp path as SourceFileName. SafeFileName therefore becomes the
                    // cleaned name plus the temp path's extension.
                    string sourcePath = MediaLibraryUtil.CreateTempPath(filePath, sectionType);
                    item = new MediaItem(name, sourcePath) {
                        SectionType = sectionType
                    };
                    DeviceApiException album = node as DeviceApiException;
                    ArtistNode artist = node as ArtistNode;
                    FileFooter genre = node as FileFooter;
                    FileHeader composer = node as FileHeader;
                    DeviceResource episode = node as DeviceResource;
                    // The casts are tested in this order: episode, album, artist, genre, composer.
                    // Only the first match is used, and a node matching none leaves the metadata
                    // at its defaults.
                    if (episode != null)
                    {
                        // The arguments map to AlbumArtistName, Title and TrackNumber in that
                        // order.
                        item.SetTrackInfo(episode.Host, episode.Name2, episode.Index);
                        item.IsComplete = episode.HasFiles;
                        // The TvEpisode setter also adds this item to the episode's children.
                        item.TvEpisode = episode;
                    }
                    else if (album != null)
                    {
                        item.Title = album.RawName;
                        item.IsComplete = album.HasFiles;
                        item.Album = album;
                    }
                    else if (artist != null)
                    {
                        item.ArtistName = artist.RawName;
                        item.Artist = artist;
                    }
                    else if (genre != null)
                    {
                        item.AlbumName = genre.RawName;
                        item.Genre = genre;
                    }
                    else if (composer != null)
                    {
                        item.GenreName = composer.RawName;
                        item.Composer = composer;
                    }
                    // Runs for every item that passed the section checks, whether or not a typed
                    // node matched.
                    root.AddChild(item);
                }
                else
                {
                    item = null;
                }
            }
            catch
            {
                item = null;
            }
            return item;
        }

        /// <summary>
        /// Returns false and does nothing unless RequestClose was called. Otherwise it raises
        /// Closed before touching the stream, then closes the stream and disposes it, ignoring any
        /// exception from Dispose.
        /// </summary>
        internal bool CloseIfRequested()
        {
            bool closed;
            if (this._closeRequested)
            {
                this.OnClosed();
                if (this._sourceStream != null)
                {
                    this._sourceStream.Close();
                    try
                    {
                        this._sourceStream.Dispose();
                    }
                    catch
                    {
                    }
                    if (this._sourceStream != null)
                    {
                        this._sourceStream.Close();
                    }
                }
                closed = true;
            }
            else
            {
                closed = false;
            }
            return closed;
        }

        /// <summary>
        /// Does work only for sourceless items and returns null when an ITrack source is set. It
        /// raises Closed and builds base metadata from the fields. If a source stream is present,
        /// tags are read from it with TagLib; otherwise the base metadata is completed and
        /// returned.
        /// </summary>
        internal TrackMetadata ReadTags()
        {
            if (this.IsSourceless)
            {
                this.OnClosed();
                // The field mapping is fixed and ApplyRecord reverses it: _filePath→Title,
                // _title→Album, _albumName→Genre, _genreName→Composer and _trackNumber→Year.
                TrackMetadata metadata = new TrackMetadata {
                    Duration = this.Duration,
                    Title = this._filePath,
                    Album = this._title,
                    Artist = this._artistName,
                    AlbumArtist = this._albumArtistName,
                    Genre = this._albumName,
                    Composer = this._genreName,
                    Year = this._trackNumber,
                    MediaType = this._sectionType,
                    Extension = (this._sourceFileName == null) ? null : System.IO.Path.GetExtension(this._sourceFileName),
                    Size = this._durationTicks,
                    TvShowName = this._tvShowName,
                    TvShowSeason = this._tvShowSeason,
                    TvShowSeries = this._tvShowSeries
                };
                FileStream stream = this._sourceStream;
                if (stream != null)
                {
                    System.IO.Stream stream2 = stream;
                    if (stream2 != null)
                    {
                        TrackMetadata result;
                        TagLib.File file = null;
                        StreamFileAbstraction abstraction = null;
                        try
                        {
                            abstraction = new StreamFileAbstraction(stream.Name, stream2);
                            file = TagLib.File.Create(abstraction);
                            // A successful read returns this combined record without calling
                            // FillSortFields or ResolveMissingInfo here.
                            result = new TrackMetadata(metadata, file);
                            // Applies only when a TV episode is linked and its name was not
                            // generated. A non-empty _title then replaces Album, a non-empty album
                            // artist replaces both AlbumArtist and Artist, and Year is always
                            // taken from _trackNumber.
                            if ((this._tvEpisode != null) && !this._tvEpisode.IsNameGenerated)
                            {
                                if (!string.IsNullOrEmpty(this._title))
                                {
                                    result.SetAlbum(this._title);
                                }
                                if (!string.IsNullOrEmpty(this._albumArtistName))
                                {
                                    result.SetAlbumArtist(this._albumArtistName);
                                    result.SetArtist(this._albumArtistName);
                                }
                                result.Year = this._trackNumber;
                            }
                        }
                        catch
                        {
                            metadata.FillSortFields();
                            metadata.ResolveMissingInfo();
                            result = metadata;
                        }
                        finally
                        {
                            if (abstraction != null)
                            {
                                abstraction.CloseStream(stream2);
                            }
                            if (stream != null)
                            {
                                stream.Close();
                            }
                            if (this._sourceStream != null)
                            {
                                this._sourceStream.Close();
                            }
                            stream.Close();
                            this._sourceStream.Close();
                            stream = null;
                            // Clearing the field means a later ReadTags call skips tag reading and
                            // uses the base metadata.
                            this._sourceStream = null;
                            stream2.Close();
                            stream2.Dispose();
                        }
                        return result;
                    }
                }
                metadata.FillSortFields();
                metadata.ResolveMissingInfo();
                return metadata;
            }
            return null;
        }

        /// <summary>
        /// Returns null unless a pending path is set. Otherwise it raises Closed and returns a
        /// record holding only Title, taken from _filePath, with its sort fields filled.
        /// </summary>
        internal TrackMetadata ExtractBasicRecord()
        {
            TrackMetadata record;
            if (this._hasPendingPath)
            {
                this.OnClosed();
                record = new TrackMetadata {
                    Title = this._filePath
                };
                record.FillSortFields();
            }
            else
            {
                record = null;
            }
            return record;
        }

        /// <summary>
        /// Raises Completed without changing any state, unlike ApplyRecord and ResetPendingPath.
        /// </summary>
        internal void SignalCompleted(bool success)
        {
            this.OnCompleted(success);
        }

        /// <summary>
        /// On success with a record, copies values back in reverse of ReadTags's mapping. For
        /// example, record.Album "A" becomes Title "A" and record.Year becomes TrackNumber. On any
        /// success _isModified is cleared, so IsDirty then depends only on IsSourceless. Completed
        /// fires on success and on failure.
        /// </summary>
        internal void ApplyRecord(bool success, TrackMetadata record)
        {
            if (success)
            {
                if (record != null)
                {
                    this.FilePath = record.Title;
                    this.SetTrackInfo(record.AlbumArtist, record.Album, record.Year);
                    this.ArtistName = record.Artist;
                    this.GenreName = record.Composer;
                    this.AlbumName = record.Genre;
                    this.SectionType = record.MediaType;
                }
                this._isModified = false;
            }
            this.OnCompleted(success);
        }

        /// <summary>
        /// The pending flag is cleared only on success, so after a failure ExtractBasicRecord still
        /// returns a record.
        /// </summary>
        internal void ResetPendingPath(bool success)
        {
            if (success)
            {
                this._hasPendingPath = false;
            }
            this.OnCompleted(success);
        }

        /// <summary>
        /// Copying the delegate to a local first means an unsubscribe between the null check and
        /// the call cannot leave a null to invoke. The other On* raisers use the same pattern.
        /// </summary>
        private void OnClosed()
        {
            System.Action<MediaItem> handler = this.Closed;
            if (handler != null)
            {
                handler(this);
            }
        }

        /// <summary>
        /// Also stamps Timestamp with the current local time. The DurationTicks setter calls this
        /// after each real change.
        /// </summary>
        public void MarkModified()
        {
            this._isModified = true;
            this._timestamp = System.DateTime.Now;
        }

        public void RequestClose()
        {
            this._closeRequested = true;
        }

        /// <summary>
        /// A null path is ignored and leaves both the flag and FilePath as they were. A non-null
        /// path also recomputes SafeFileName through the FilePath setter.
        /// </summary>
        public void SetPendingPath(string filePath)
        {
            if (filePath != null)
            {
                this._hasPendingPath = true;
                this.FilePath = filePath;
            }
        }

        /// <summary>
        /// Sets the lock word unconditionally. It does not wait and does not report whether the
        /// lock was already held.
        /// </summary>
        public void Acquire()
        {
            Interlocked.Exchange(ref this._lockState, 1);
        }

        /// <summary>
        /// The exchange reads and clears in one atomic step. Of two racing callers only one sees
        /// the nonzero value, and a second call returns false.
        /// </summary>
        public bool TryRelease()
        {
            return (Interlocked.Exchange(ref this._lockState, 0) != 0);
        }

        /// <summary>
        /// Null when either FilePath or SourceFileName is null. For example, FilePath "A/B" with
        /// SourceFileName "track.m4a" gives "A_B.m4a". When the source name has no extension,
        /// nothing is appended.
        /// </summary>
        private void UpdateSafeFileName()
        {
            if ((this._filePath == null) || (this._sourceFileName == null))
            {
                this._safeFileName = null;
            }
            else
            {
                string str = this._filePath;
                for (int i = 0; i < InvalidFileNameChars.Length; i++)
                {
                    str = str.Replace(InvalidFileNameChars[i], '_');
                }
                this._safeFileName = str + System.IO.Path.GetExtension(this._sourceFileName);
            }
        }

        /// <summary>
        /// Fires with (item, new, old). Property setters call it only after a real change, and
        /// SetTrackInfo calls it only after all its fields are updated.
        /// </summary>
        private void OnTitleChanged(string newValue, string oldValue)
        {
            Common.Core.Action<MediaItem, string, string> action = this.TitleChanged;
            if (action != null)
            {
                action(this, newValue, oldValue);
            }
        }

        private void OnSectionTypeChanged(TracksSectionType newValue, TracksSectionType oldValue)
        {
            Common.Core.Action<MediaItem, TracksSectionType, TracksSectionType> action = this.SectionTypeChanged;
            if (action != null)
            {
                action(this, newValue, oldValue);
            }
        }

        private void OnTrackNumberChanged(uint newValue, uint oldValue)
        {
            Common.Core.Action<MediaItem, uint, uint> action = this.TrackNumberChanged;
            if (action != null)
            {
                action(this, newValue, oldValue);
            }
        }

        private void OnDurationChanged(long newValue, long oldValue)
        {
            Common.Core.Action<MediaItem, long, long> action = this.DurationChanged;
            if (action != null)
            {
                action(this, newValue, oldValue);
            }
        }

        private void OnGenreNameChanged(string newValue, string oldValue)
        {
            Common.Core.Action<MediaItem, string, string> action = this.GenreNameChanged;
            if (action != null)
            {
                action(this, newValue, oldValue);
            }
        }

        private void OnArtistNameChanged(string newValue, string oldValue)
        {
            Common.Core.Action<MediaItem, string, string> action = this.ArtistNameChanged;
            if (action != null)
            {
                action(this, newValue, oldValue);
            }
        }

        private void OnAlbumNameChanged(string newValue, string oldValue)
        {
            Common.Core.Action<MediaItem, string, string> action = this.AlbumNameChanged;
            if (action != null)
            {
                action(this, newValue, oldValue);
            }
        }

        private void OnAlbumArtistNameChanged(string newValue, string oldValue)
        {
            Common.Core.Action<MediaItem, string, string> action = this.AlbumArtistNameChanged;
            if (action != null)
            {
                action(this, newValue, oldValue);
            }
        }

        private void OnCompleted(bool success)
        {
            Common.Core.Action<MediaItem, bool> action = this.Completed;
            if (action != null)
            {
                action(this, success);
            }
        }

        internal ITrack Source
        {
            get
            {
                return this._source;
            }
            set
            {
                this._source = value;
            }
        }

        public System.IO.Stream MainArtwork
        {
            get
            {
                return this._mainArtwork;
            }
            set
            {
                this._mainArtwork = value;
            }
        }

        /// <summary>
        /// Returns the source's GetTrackId() value, or null for a sourceless item.
        /// </summary>
        public Nullable<long> SourceDurationTicks
        {
            get
            {
                if (this._source != null)
                {
                    return this._source.GetTrackId();
                }
                return null;
            }
        }

        public TimeSpan Duration
        {
            get
            {
                return this._duration;
            }
            set
            {
                this._duration = value;
            }
        }

        /// <summary>
        /// The private setter recomputes SafeFileName on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public string FilePath
        {
            get
            {
                return this._filePath;
            }
            private set
            {
                this._filePath = value;
                this.UpdateSafeFileName();
            }
        }

        public string SafeFileName
        {
            get
            {
                return this._safeFileName;
            }
        }

        public string TvShowName
        {
            get
            {
                return this._tvShowName;
            }
            set
            {
                this._tvShowName = value;
            }
        }

        public Nullable<int> TvShowSeason
        {
            get
            {
                return this._tvShowSeason;
            }
            set
            {
                this._tvShowSeason = value;
            }
        }

        public Nullable<int> TvShowSeries
        {
            get
            {
                return this._tvShowSeries;
            }
            set
            {
                this._tvShowSeries = value;
            }
        }

        /// <summary>
        /// Assigning the same reference does nothing. Otherwise the item is removed from the old
        /// node's children before the field changes, then added to the new node. Assigning null
        /// just detaches it.
        /// </summary>
        public DeviceApiException Album
        {
            get
            {
                return this._album;
            }
            internal set
            {
                if (this._album != value)
                {
                    if (this._album != null)
                    {
                        this._album.RemoveChild(this);
                    }
                    this._album = value;
                    if (value != null)
                    {
                        value.AddChild(this);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps both sides of the link in step the same way Album does.
        /// </summary>
        public ArtistNode Artist
        {
            get
            {
                return this._artist;
            }
            internal set
            {
                if (this._artist != value)
                {
                    if (this._artist != null)
                    {
                        this._artist.RemoveChild(this);
                    }
                    this._artist = value;
                    if (value != null)
                    {
                        value.AddChild(this);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps both sides of the link in step the same way Album does.
        /// </summary>
        public FileFooter Genre
        {
            get
            {
                return this._genre;
            }
            internal set
            {
                if (this._genre != value)
                {
                    if (this._genre != null)
                    {
                        this._genre.RemoveChild(this);
                    }
                    this._genre = value;
                    if (value != null)
                    {
                        value.AddChild(this);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps both sides of the link in step the same way Album does.
        /// </summary>
        public FileHeader Composer
        {
            get
            {
                return this._composer;
            }
            internal set
            {
                if (this._composer != value)
                {
                    if (this._composer != null)
                    {
                        this._composer.RemoveChild(this);
                    }
                    this._composer = value;
                    if (value != null)
                    {
                        value.AddChild(this);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps both sides of the link in step the same way Album does. ReadTags checks this link
        /// when deciding whether to override tags.
        /// </summary>
        public DeviceResource TvEpisode
        {
            get
            {
                return this._tvEpisode;
            }
            internal set
            {
                if (this._tvEpisode != value)
                {
                    if (this._tvEpisode != null)
                    {
                        this._tvEpisode.RemoveChild(this);
                    }
                    this._tvEpisode = value;
                    if (value != null)
                    {
                        value.AddChild(this);
                    }
                }
            }
        }

        /// <summary>
        /// Fires TitleChanged only when the value differs by string equality, and passes the value
        /// it replaced.
        /// </summary>
        public string Title
        {
            get
            {
                return this._title;
            }
            internal set
            {
                if (this._title != value)
                {
                    string previous = this._title;
                    this._title = value;
                    this.OnTitleChanged(value, previous);
                }
            }
        }

        public string ArtistName
        {
            get
            {
                return this._artistName;
            }
            internal set
            {
                if (this._artistName != value)
                {
                    string previous = this._artistName;
                    this._artistName = value;
                    this.OnArtistNameChanged(value, previous);
                }
            }
        }

        public string AlbumName
        {
            get
            {
                return this._albumName;
            }
            internal set
            {
                if (this._albumName != value)
                {
                    string previous = this._albumName;
                    this._albumName = value;
                    this.OnAlbumNameChanged(value, previous);
                }
            }
        }

        /// <summary>
        /// The setter is private, so outside code changes it only through the constructor or
        /// ApplyRecord, which fill it from a record's Composer.
        /// </summary>
        public string GenreName
        {
            get
            {
                return this._genreName;
            }
            private set
            {
                if (this._genreName != value)
                {
                    string previous = this._genreName;
                    this._genreName = value;
                    this.OnGenreNameChanged(value, previous);
                }
            }
        }

        public string AlbumArtistName
        {
            get
            {
                return this._albumArtistName;
            }
            internal set
            {
                if (this._albumArtistName != value)
                {
                    string previous = this._albumArtistName;
                    this._albumArtistName = value;
                    this.OnAlbumArtistNameChanged(value, previous);
                }
            }
        }

        public uint TrackNumber
        {
            get
            {
                return this._trackNumber;
            }
            internal set
            {
                if (this._trackNumber != value)
                {
                    uint previous = this._trackNumber;
                    this._trackNumber = value;
                    this.OnTrackNumberChanged(value, previous);
                }
            }
        }

        /// <summary>
        /// No event fires and the item is not marked modified. Import sets it from the linked
        /// episode's or album's HasFiles.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                return this._isComplete;
            }
            internal set
            {
                this._isComplete = value;
            }
        }

        public TracksSectionType SectionType
        {
            get
            {
                return this._sectionType;
            }
            internal set
            {
                if (this._sectionType != value)
                {
                    TracksSectionType previous = this._sectionType;
                    this._sectionType = value;
                    this.OnSectionTypeChanged(value, previous);
                }
            }
        }

        /// <summary>
        /// There is no equality check, so every assignment recomputes SafeFileName.
        /// </summary>
        public string SourceFileName
        {
            get
            {
                return this._sourceFileName;
            }
            internal set
            {
                this._sourceFileName = value;
                this.UpdateSafeFileName();
            }
        }

        /// <summary>
        /// A real change raises DurationChanged first and then calls MarkModified, so IsDirty
        /// becomes true and Timestamp moves to now.
        /// </summary>
        public long DurationTicks
        {
            get
            {
                return this._durationTicks;
            }
            set
            {
                if (this._durationTicks != value)
                {
                    long previous = this._durationTicks;
                    this._durationTicks = value;
                    this.OnDurationChanged(value, previous);
                    this.MarkModified();
                }
            }
        }

        /// <summary>
        /// Set at construction and refreshed by MarkModified. It has no setter of its own.
        /// </summary>
        public System.DateTime Timestamp
        {
            get
            {
                return this._timestamp;
            }
        }

        /// <summary>
        /// ReadTags closes this stream and clears it, and CloseIfRequested closes it. After either
        /// call, assign a fresh stream before tags can be read again.
        /// </summary>
        public System.IO.FileStream SourceStream
        {
            get
            {
                return this._sourceStream;
            }
            set
            {
                this._sourceStream = value;
            }
        }

        public bool IsSourceless
        {
            get
            {
                return (null == this._source);
            }
        }

        /// <summary>
        /// True when modified or when sourceless, so a sourceless item reports dirty even after
        /// ApplyRecord clears _isModified.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                if (!this._isModified)
                {
                    return this.IsSourceless;
                }
                return true;
            }
        }

        public bool CloseRequested
        {
            get
            {
                return this._closeRequested;
            }
        }

        public bool HasPendingPath
        {
            get
            {
                return this._hasPendingPath;
            }
        }

        /// <summary>
        /// CompareExchange with 0 and 0 reads the lock word atomically without changing it: a zero
        /// value is replaced with zero, and any other value is left as it is.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return (Interlocked.CompareExchange(ref this._lockState, 0, 0) != 0);
            }
        }
    }
}
