/*
 * Keeps a set of media items read from a track library, files each one into a section by its
 * section type, and pushes pending additions, deletions and metadata edits to a connected device.
 * The constructor creates sections for the types that are not excluded and adds an item for each
 * track that has a file path. AddChild, RemoveChild and the section-change handler keep the child
 * list, the sections and the item event subscriptions in step, with the first two working under a
 * lock on ChildNodes. SynchronizeTracks calls CollectPendingItems until a pass finds nothing new,
 * then sends operation dictionaries grouped by Notice over the host connection, transfers files,
 * updates the track library and rewrites the database and artwork files through the file client.
 * Item events are forwarded as TrackRemoved and TrackFlagChanged, a failed sync raises Finished,
 * and connection state changes during a sync are relayed as PauseChanged.
 */
using WelteVio.Media;
using Common.Core;
using Common.Core.Synchronization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace App.Data
{
    /// <summary>
    /// A collection of tracks, grouped in sections, representing an iPod library.
    /// </summary>
    public sealed class SyncRoot : FileSystemNode
    {
        /// <summary>
        /// Shared result for Children2 when no section is active, so callers get a non-null list;
        /// it is a zero-length array, so adding to it through IList throws instead of growing.
        /// </summary>
        private static IList<MediaItem> emptyTracks = new MediaItem[0];

        /// <summary>
        /// Track database read by the constructor, updated in the commit step of SynchronizeTracks,
        /// and queried by CreateArtworkInfo for its count and size.
        /// </summary>
        private ITrackLibrary trackLibrary;
        /// <summary>
        /// Makes whole SynchronizeTracks runs take turns; it is separate from the ChildNodes lock,
        /// which guards the child list itself.
        /// </summary>
        private object syncLock=new object();

        /// <summary>
        /// Last artwork identifier handed out. CollectPendingItems gives a new item this value plus
        /// one and stores that back only when the item ends up with at least one picture; with the
        /// default start of 101, the next such item gets 102 and the counter becomes 102.
        /// </summary>
        private long artworkIdCounter;
        /// <summary>
        /// Polled by the wait loop in SynchronizeTracks; while it is true the sync keeps sleeping
        /// before collecting again.
        /// </summary>
        private bool isPaused;

        /// <summary>
        /// Sections looked up by TryGetSection through their title text; each one is given this
        /// object as its parent when created.
        /// </summary>
        private ItemCollection<TracksSection> sections =
            new ItemCollection<TracksSection>();

        /// <summary>
        /// Section types for which the constructor creates no section up front; GetOrCreateSection
        /// and the section-change handler can still create a section of one of these types later
        /// when an item of that type arrives.
        /// </summary>
        private List<TracksSectionType> excludedSectionTypes=new List<TracksSectionType>()
        {
             TracksSectionType.Book,TracksSectionType.ItunesU,
             TracksSectionType.Podcast,TracksSectionType.VideoPodcast,TracksSectionType.VoiceMemo 
             };

        /// <summary>
        /// Creates an iPod library.
        /// </summary>
        /// <param name="stringRepresentation">The string representation of the <see cref="SyncRoot"/> object.</param>
        /// <param name="library">The iPod library database.</param>
        /// <param name="initialArtworkId">The initial artwork identifier, or -1 to use the default one.</param>
        internal SyncRoot(string stringRepresentation, ITrackLibrary library,
            int initialArtworkId = -1) : base(stringRepresentation)
        {
            this.trackLibrary = library;
            // -1 selects the starting counter of 101; any other value, including 0 or a negative
            // one, is used as given.
            if (initialArtworkId == -1)
            {
                this.artworkIdCounter = 101;
            }
            else
            {
                this.artworkIdCounter = initialArtworkId;
            }
            // Enum.GetValues yields each defined value of the enum, so every type outside the
            // excluded list gets its (empty) section before any item is added.
            TracksSectionType[] types = (TracksSectionType[])(Enum.GetValues(typeof(TracksSectionType)));
            for (int i = 0; i < types.Length; i++)
            {
                if(!excludedSectionTypes.Contains(types[i]))
                GetOrCreateSection(types[i]);
            }

            // Each map entry becomes at most one child item, built from the entry's value.
            var tracks = library.GetTrackMap();

            foreach (var track in tracks)
            {
                // An exception while building or adding one item is swallowed, so that track is
                // skipped and loading goes on with the rest.
                try
                {
                    ITrack playlistItem = track.Value;
                    string pl = playlistItem.GetFilePath();

                    // Tracks with no file path get no item at all.
                    if (pl != null)
                    {
                        MediaItem t = new MediaItem(pl, playlistItem);

                        if (t.SourceDurationTicks.HasValue)
                        {
                            // When the library reports the item's SourceDurationTicks as a
                            // contained id, RequestClose runs before AddChild, and AddChild checks
                            // CloseRequested to decide whether the item goes into a section.
                            if (library.ContainsTrack(t.SourceDurationTicks.Value))
                            {
                                t.RequestClose();
                                t.Acquire();
                            }
                        }

                        AddChild(t);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Gets or sets if the synchronization is paused or not
        /// </summary>
        public bool IsPaused
        {
            get { return isPaused; }
            set { isPaused = value; }
        }

        /// <summary>
        /// Gets a list of all the iPod library sections.
        /// </summary>
        public ItemCollection<TracksSection> Sections
        {
            get { return sections; }
        }
        /// <summary>
        /// Returns the same list instance as excludedSectionTypes, the types the constructor
        /// skipped when creating sections.
        /// </summary>
        public List<TracksSectionType> SupportedSectionTypes
        {
            get { return excludedSectionTypes; }
        }

        /// <summary>
        /// Adds a new track to this iPod library.
        /// </summary>
        /// <param name="track">The track to add.</param>
        internal override void AddChild(MediaItem track)
        {
            // The same ChildNodes lock is taken by RemoveChild, CollectPendingItems and the commit
            // step of SynchronizeTracks; C# locks are reentrant, so RemoveChild called from inside
            // those blocks does not deadlock.
            lock (ChildNodes)
            {
                base.AddChild(track);

                // These three subscriptions are undone in RemoveChild, but only when the base
                // removal reports success.
                track.SectionTypeChanged += OnTrackSectionTypeChanged;
                track.Closed += OnTrackClosed;
                track.Completed += OnTrackCompleted;

                // A close-requested item stays in ChildNodes, where the next sync can queue its
                // delete, but is placed in no section.
                if (!track.CloseRequested)
                {
                    var category = GetOrCreateSection(track.SectionType);
                    category.AddChild(track);
                }
            }
        }

        /// <summary>
        /// Gets a section based on it's type. If the section doesn't exist, it is created.
        /// </summary>
        /// <param name="sectionType">The type of section to get or create.</param>
        /// <returns>The section that was requested.</returns>
        private TracksSection GetOrCreateSection(TracksSectionType sectionType)
        {
            TracksSection section;
            // Lookup goes through TryGetSection, which keys by title text rather than by the enum
            // value.
            if (!TryGetSection(sectionType, out section))
            {
                TracksSection newSection = new TracksSection(sectionType);
                // The parent is set before the section is added to the collection, so it is never
                // visible without one.
                newSection.Parent = this;
                section = newSection;

                ((Collection<TracksSection>)sections).Add(section);
            }
            
            return section;
        }

        private void OnTrackSectionTypeChanged(MediaItem track,
            TracksSectionType newType, TracksSectionType oldType)
        {
            TracksSection oldSection;
            TracksSection newSection;
            // When no section exists for the old type, the removal is skipped; the result of
            // RemoveChild is not used either way.
            if (TryGetSection(oldType, out oldSection))
            {
                bool removed = oldSection.RemoveChild(track);
            }

            // Same creation steps as GetOrCreateSection: a missing section for the new type is
            // created, parented and added.
            if (!TryGetSection(newType, out newSection))
            {
                TracksSection createdSection = new TracksSection(newType);
                createdSection.Parent = this;
                newSection = createdSection;

                ((Collection<TracksSection>)sections).Add(newSection);
            }
            // The item is added to the new section whether or not its close was requested, unlike
            // in AddChild.
            newSection.AddChild(track);
        }

        internal override bool RemoveChild(MediaItem track)
        {
            lock (ChildNodes)
            {
                // Handlers are detached and the section updated only when the base removal
                // succeeds; an item not in ChildNodes yields false with nothing changed.
                bool removed = base.RemoveChild(track);

                if (removed)
                {
                    track.SectionTypeChanged -= OnTrackSectionTypeChanged;
                    track.Closed -= OnTrackClosed;
                    track.Completed -= OnTrackCompleted;

                    // The section is found from the item's current SectionType, so it is taken out
                    // of the section for that type.
                    if (TryGetSection(track.SectionType, out TracksSection section))
                        section.RemoveChild(track);
                }

                return removed;
            }
        }

        /// <summary>
        /// Gets an iPod library section based on its type.
        /// </summary>
        /// <param name="sectionType">The type of section to get.</param>
        /// <param name="section">When this method returns, contains the requested section. This parameter is passed uninitialized.</param>
        /// <returns>true if the section was found; otherwise, false.</returns>
        public bool TryGetSection(TracksSectionType sectionType, out TracksSection section)
        {
            // The second argument of GetSectionTitle is passed as true here, and the resulting
            // title is the key used in Sections.
            string key = TracksSection.GetSectionTitle(sectionType, true);

            return Sections.TryGetValue(key, out section);
        }

        /// <summary>
        /// Gets the tracks in the first active section.
        /// </summary>
        public IList<MediaItem> Children2
        {
            get
            {
                // Only the first section that FindFirstActive returns is consulted, so items in
                // other sections do not appear in this list.
                FileSystemNode section = sections.FindFirstActive();

                if (section == null)
                {
                    return SyncRoot.emptyTracks;
                }

                return section.Children;
            }
        }

        /// <summary>
        /// Returns the track matching the specified conditions.
        /// </summary>
        /// <param name="match">The delegate that defines the conditions of the element to search for.</param>
        /// <returns>The item matching the specified conditions, or null if it wasn't found.</returns>
        public MediaItem FindTrack(Predicate<MediaItem> match)
        {
            // Searches only the first active section; with none active the result is null, the
            // same as no match.
            var section = sections.FindFirstActive();

            if (section == null)
            {
                return null;
            }

            return section.FindChild(match);
        }

        /// <summary>
        /// Returns all the tracks matching the specified conditions.
        /// </summary>
        /// <param name="match">The delegate that defines the conditions of the element to search for.</param>
        /// <returns>All the items matching the specified conditions.</returns>
        public List<MediaItem> FindTracks(Predicate<MediaItem> match)
        {
            // With no active section a new empty list is returned, so callers never get null here.
            var section = sections.FindFirstActive();

            if (section == null)
            {
                return new List<MediaItem>();
            }

            return section.FindChildren(match);
        }

        [Obsolete("This object is already an iPod library.")]
        internal override SyncRoot FindVolume()
        {
            // The object is itself the root, so the search for the enclosing library ends
            // immediately.
            return this;
        }

        /// <summary>
        /// Removes stale files and folders from the device.
        /// </summary>
        /// <param name="client">The device file service to use.</param>
        /// <returns>Always true.</returns>
        public bool UpdatePlaylists(AfcClient client)
        {
            // Every entry in this listing is passed to DeleteFile and the results are ignored; a
            // null listing skips the step.
            List<string> lstMusic = client.ListDirectory(
                StringTable.ReadString(25348));

            if (lstMusic != null)
            {
                foreach (string sMusicDir in lstMusic)
                {
                    bool ret = client.DeleteFile(sMusicDir);
                }
            }

            List<string> lstIPodNotesArtworkDir = client.ListDirectory(
                StringTable.ReadString(25371));
            if (lstIPodNotesArtworkDir != null)
            {
                foreach (string sDir in lstIPodNotesArtworkDir)
                {
                    // Only entries equal to one of two table names are removed, each with its
                    // whole tree, at a path formed by prefixing another table string to the entry
                    // name.
                    if (sDir.Equals(StringTable.ReadString(6898)) ||
                        sDir.Equals(StringTable.ReadString(6960)))
                    {
                        string sDownloadedNotesPath = StringTable.ReadString(6593) + sDir;
                        var ret = client.DeleteDirectoryTree(sDownloadedNotesPath);
                    }
                }
            }

            // The listing serves only as a presence check: when it is non-null, the whole tree at
            // that same path is deleted.
            var createFullScanFile = client.ListDirectory(
                    StringTable.ReadString(25386));

            if (createFullScanFile != null)
            {
                client.DeleteDirectoryTree(StringTable.ReadString(25386));
            }

            // Returns true whatever the deletions above returned.
            return true;
        }

        /// <summary>
        /// Syncs the iPod library. This method
        /// adds, removes and updates all the audio
        /// and video tracks, and also
        /// updates and sets all the artwork assigned
        /// to those tracks.
        /// </summary>
        /// <param name="client">The iPod to sync to.</param>
        /// <param name="fileCallback">The callback used while transferring the files.</param>
        /// <param name="artworkTransform">The transform applied to the artwork data.</param>
        /// <param name="libraryTransform">The transform applied to the library database.</param>
        /// <param name="streamCallback">The callback used while transferring the file streams.</param>
        /// <param name="cancelation">The cancelation object relative to this sync operation.</param>
        /// <param name="pollInterval">The time, in milliseconds, to wait between checks for pending items.</param>
        /// <returns>true if the sync succeeded or there was nothing to sync; otherwise, false.</returns>
        public bool SynchronizeTracks(AfcClient client, Common.Core.Func<bool, string, string, string> fileCallback,
            Common.Core.Func<byte[], byte[], byte[]> artworkTransform, Common.Core.Func<byte[], byte[], byte[]> libraryTransform,
            System.Action<Stream> streamCallback, CancelationObject cancelation, int pollInterval = 0)
        {
            // Stays false when cancellation was already requested on entry; in that case only
            // SetFinished runs below.
            bool result = false;

            if (!cancelation.IsCancelationRequested)
            {
                // A second concurrent call blocks here until the first sync has finished and
                // released the lock.
                lock (syncLock)
                {
                    var tracks = new List<MediaItem2>();
                    // Holds the operation dictionaries grouped by Notice; the same dictionary is
                    // passed to SendSyncRequest and SendSyncFiles.
                    var artworks = new Dictionary<Notice, List<Dictionary<string, object>>>();

                    // hasItems records whether the first pass found anything; later passes only
                    // decide whether to keep polling.
                    bool hasItems = CollectPendingItems(tracks, artworks, cancelation);
                    bool pending = hasItems;

                    // Keeps collecting until a pass queues nothing new, so items edited between
                    // passes are picked up in the same sync. The default pollInterval of 0 makes
                    // Thread.Sleep only yield the thread.
                    while (pending)
                    {
                        Thread.Sleep(pollInterval);

                        // Nothing here ends the wait except IsPaused becoming false; cancellation
                        // is not checked inside this loop.
                        while (this.IsPaused)
                            Thread.Sleep(pollInterval);

                        pending = CollectPendingItems(tracks, artworks, cancelation);
                    }

                    // When the first pass found nothing, the sync counts as a success without
                    // contacting the device.
                    if (!hasItems)
                    {
                        result = true;
                    }
                    else if (!cancelation.IsCancelationRequested)
                    {
                        HostConnection connection = client.Device.Connection;

                        // Connection state changes are relayed as PauseChanged only for the span
                        // of this sync; the handler is detached after the result handling below.
                        connection.ConnectionStateChanged += RaisePauseChanged;

                        // The steps run in order and each must succeed before the next: the sync
                        // request with the grouped operations, then the artwork files through
                        // artworkTransform, then the track transfer.
                        if (connection.SendSyncRequest(artworks))
                        {
                            if (connection.SendSyncFiles(artworks, artworkTransform))
                            {
                                List<MediaItem2> addedTracks;

                                // The single | evaluates both calls, so SendHostInfo runs even
                                // when TransferFiles succeeded, and the commit proceeds when
                                // either returns true. addedTracks receives the items whose files
                                // were transferred.
                                if (connection.TransferFiles(tracks, fileCallback, streamCallback,
                                    out addedTracks) | connection.SendHostInfo())
                                {
                                    // The two database targets are created for writing, truncating
                                    // any existing file, while the third is opened for reading and
                                    // must already exist; the later steps check for null results
                                    // where they use them.
                                    AfcFileStream songDB = client.OpenFile(StringTable.ReadString(25427), FileAccess.Write, FileShare.ReadWrite, FileMode.Create);
                                    AfcFileStream artworkDB = client.OpenFile(StringTable.ReadString(25496), FileAccess.Write, FileShare.ReadWrite, FileMode.Create);
                                    AfcFileStream artworkSD = client.OpenFile(StringTable.ReadString(1067), FileAccess.Read, FileShare.ReadWrite, FileMode.Open);

                                    lock (ChildNodes)
                                    {
                                        // Each collected item is committed by the first case that
                                        // fits: close-requested items are dropped from playlists,
                                        // signalled as completed and removed; new items without a
                                        // source are added to the library if their file was
                                        // transferred; items with a pending path have their
                                        // library metadata updated.
                                        for (int i = 0; i < tracks.Count; i++)
                                        {
                                            if (tracks[i].Track.CloseRequested)
                                            {
                                                MediaLibraryUtil.RemoveTrackFromPlaylists(trackLibrary, tracks[i].Id);
                                                tracks[i].Track.SignalCompleted(true);
                                                // RemoveChild takes the ChildNodes lock again, which
                                                // is allowed because this thread already holds it.
                                                bool removed = RemoveChild(tracks[i].Track);
                                            }
                                            else if (tracks[i].Track.IsSourceless)
                                            {
                                                if (addedTracks.Contains(tracks[i]))
                                                {
                                                    // The item's Source is replaced by the new library
                                                    // record, and SourceFileName takes the generated
                                                    // library path.
                                                    tracks[i].Track.Source = MediaLibraryUtil.AddTrackToLibrary(trackLibrary, tracks[i]);
                                                    tracks[i].Track.SourceFileName = tracks[i].PathInLibrary;
                                                    tracks[i].Track.ApplyRecord(true, tracks[i].Metadata);
                                                }
                                                else
                                                {
                                                    // A new item whose file was not transferred has its
                                                    // record applied with false and is not added to the
                                                    // library.
                                                    tracks[i].Track.ApplyRecord(false, tracks[i].Metadata);
                                                }
                                            }
                                            else if (tracks[i].Track.HasPendingPath)
                                            {
                                                tracks[i].Track.Source = MediaLibraryUtil.UpdateTrackMetadata(trackLibrary, tracks[i]);
                                                tracks[i].Track.ResetPendingPath(true);
                                            }
                                        }

                                        if (songDB != null)
                                        {
                                            bool notGrouping;
                                            // The database file is renamed only after the
                                            // encrypted write succeeds; notGrouping decides
                                            // whether an extra table segment is inserted into the
                                            // target name.
                                            if (MediaLibraryUtil.WriteEncryptedLibrary(songDB, trackLibrary, libraryTransform, out notGrouping))
                                            {
                                                string sMusicDir = StringTable.ReadString(25569) + (notGrouping == true ? StringTable.ReadString(25626) : "") + StringTable.ReadString(25629);

                                                client.RenameFile(StringTable.ReadString(25427), sMusicDir);
                                            }
                                        }

                                        // Highest ArtworkId among this sync's items, or 0 when
                                        // there are none or all are zero or negative.
                                        long lastArtworkId = 0;

                                        foreach (MediaItem2 track in tracks)
                                        {
                                            if (track.ArtworkId > lastArtworkId)
                                                lastArtworkId = track.ArtworkId;
                                        }

                                        ArtworkListChunk prevArtworkId = MediaLibraryUtil.ReadLegacyRoot(artworkSD);

                                        if (prevArtworkId != null)
                                        {
                                            // The stored maximum is only raised, never lowered:
                                            // with a stored 150 and items up to 160 it becomes
                                            // 160, while items up to 120 leave it at 150. The
                                            // value is cast to uint when stored.
                                            if (lastArtworkId > prevArtworkId.MaxArtworkId)
                                            {
                                                prevArtworkId.MaxArtworkId = (uint)lastArtworkId;
                                            }
                                        }

                                        // The artwork block pair is written only when both streams
                                        // opened and the existing root could be read; on success
                                        // the new file is renamed over the old path and both
                                        // streams are closed.
                                        if (artworkSD != null && artworkDB != null && prevArtworkId != null)
                                        {
                                            if (MediaLibraryUtil.WriteBlockPair(artworkSD, artworkDB, prevArtworkId))
                                            {
                                                client.RenameFile(StringTable.ReadString(25496), StringTable.ReadString(1067));

                                                if (artworkSD != null)
                                                {
                                                    if (!artworkSD.IsClosed)
                                                    {
                                                        artworkSD.Close();
                                                    }
                                                }
                                                if (artworkDB != null)
                                                {
                                                    if (!artworkDB.IsClosed)
                                                    {
                                                        artworkDB.Close();
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Reaching this point counts as success even when the database
                                    // or artwork writes above did not happen.
                                    result = true;
                                    addedTracks.Clear();
                                    addedTracks = null;
                                    // Forces a garbage collection after the transferred-item list
                                    // is dropped.
                                    GC.Collect(5);
                                }
                            }
                        }

                        // On failure the connection is told, Finished is raised, and each item's
                        // state is unwound with false flags, mirroring the three commit cases
                        // above.
                        if (!result)
                        {
                            connection.ReportSyncFailed();

                            RaiseFinished(this, EventArgs.Empty);

                            for (int i = 0; i < tracks.Count; i++)
                            {
                                if (tracks[i].Track.CloseRequested)
                                {
                                    tracks[i].Track.SignalCompleted(false);
                                }
                                else if (tracks[i].Track.IsSourceless)
                                {
                                    tracks[i].Track.ApplyRecord(false, tracks[i].Metadata);
                                }
                                else if (tracks[i].Track.HasPendingPath)
                                {
                                    tracks[i].Track.ResetPendingPath(false);
                                }
                            }

                            result = false;
                        }

                        // Detached here on both the success and failure paths of a sync that
                        // reached the device.
                        connection.ConnectionStateChanged -= RaisePauseChanged;
                    }

                    // Each collected item's artwork stream is closed whether the sync succeeded,
                    // failed or was cancelled after collection.
                    foreach (var track in tracks)
                    {
                        if (track.Artwork != null)
                            track.Artwork.Close();
                    }

                    tracks.Clear();
                    tracks = null;
                    GC.Collect(5);
                }
            }

            // Called on every return, including when cancellation was requested before anything
            // ran.
            cancelation.SetFinished();
            return result;
        }

        /// <summary>
        /// Collects the items that need to be synced.
        /// </summary>
        /// <param name="items">The tracks to sync.</param>
        /// <param name="artworks">The artworks to sync.</param>
        /// <param name="cancelation">The cancelation object relative to this sync operation.</param>
        /// <returns>true if there are items to be synced; false if the library is actually syncing/synced.</returns>
        private bool CollectPendingItems(List<MediaItem2> items,
            Dictionary<Notice, List<Dictionary<string, object>>> artworks, 
            CancelationObject cancelation)
        {
            // Becomes true only when this pass queues at least one operation; a pass that only
            // removes items or rolls them back returns false.
            bool result = false;

            lock (ChildNodes)
            {
                // The scan stops early once cancellation is requested, which ends the polling loop
                // in SynchronizeTracks.
                for (int i = 0; i < ChildNodes.Count &&
                    !cancelation.IsCancelationRequested; i++)
                {
                    var track = ChildNodes[i];
                    MediaItem2 item = null;

                    if (track != null)
                    {
                        // Only items for which TryRelease succeeds are handled in this pass; all
                        // others are left for a later pass or sync.
                        if (track.TryRelease()) /*Check if the track just added/edited*/
                        {
                            // An item collected in an earlier pass of the same sync; a new entry
                            // for the same track replaces it, along with its operation.
                            MediaItem2 existingItem = items.Find(
                                x => x.Track == track);

                            if (track.CloseRequested)
                            {
                                // When the close goes ahead, any state set for an earlier entry of
                                // the same sync is rolled back first.
                                if (track.CloseIfRequested())
                                {
                                    if (existingItem != null)
                                    {
                                        if (track.IsSourceless)
                                        {
                                            track.ApplyRecord(false,
                                                existingItem.Metadata);
                                        }
                                        else
                                        {
                                            if (track.HasPendingPath)
                                            {
                                                track.ResetPendingPath(false);
                                            }
                                        }
                                    }

                                    /*Delete the track*/
                                    long? id = track.SourceDurationTicks;

                                    // SourceDurationTicks serves as the device id; an item with an
                                    // id gets a delete operation, and one without it is completed
                                    // and removed at once.
                                    if (id != null)
                                    {
                                        item = new MediaItem2();
                                        item.Track = track;
                                        item.Id = (long)id;
                                        item.DataClass = GetNotice(track.SectionType);
                                        item.FilePathOnDevice = track.SourceFileName;
                                        item.PathInLibrary = null;
                                        item.Operation = CreateDeleteOperation(item.Id);
                                    }
                                    else
                                    {
                                        track.SignalCompleted(true);
                                        bool removed = RemoveChild(track);
                                        // Removal shifts the following children down by one, so
                                        // stepping i back makes the loop revisit the same index:
                                        // removing index 3 moves index 4 to 3, and i-- followed by
                                        // i++ lands on 3 again.
                                        if (removed) i--;
                                    }
                                }
                            }
                            else if (track.IsSourceless && existingItem == null)
                            {
                                //Read the track tags.
                                TrackMetadata artwork = track.ReadTags();

                                //Set the already loaded track artwork as the main artwork.
                                if (artwork != null)
                                {
                                    // Add appends, so the Pictures[0] taken below is this main
                                    // artwork only when the tags supplied no pictures of their
                                    // own.
                                    artwork.Pictures.Add(track.MainArtwork);

                                    // CreateSyncItem picks an id and a library path that collide
                                    // with no child and no already-collected item.
                                    CreateSyncItem(artwork, items, out item);
                                    item.Track = track;
                                    item.ArtworkId = artworkIdCounter + 1;
                                    // The operation is built with the candidate ArtworkId before
                                    // the counter is advanced.
                                    item.Operation = CreateTrackOperation(item.Id, item.Metadata, item.ArtworkId,
                                        track.IsComplete);

                                    item.FilePathOnDevice = track.SourceFileName;

                                    if (artwork.Pictures.Count > 0)
                                    {
                                        item.Artwork = artwork.Pictures[0];
                                        artworkIdCounter = item.ArtworkId;
                                    }
                                }
                            }
                            else if (track.HasPendingPath)
                            {
                                // An item queued earlier in this sync is copied, given the new
                                // title and title sort, and its full add operation is rebuilt. If
                                // either record is null, Operation stays null, nothing is queued
                                // and the earlier entry is kept.
                                if (existingItem != null && track.IsSourceless)
                                {
                                    item = new MediaItem2();
                                    item.Artwork = existingItem.Artwork;
                                    item.ArtworkId = existingItem.ArtworkId;
                                    item.DataClass = existingItem.DataClass;
                                    item.FilePathOnDevice = existingItem.FilePathOnDevice;
                                    item.Id = existingItem.Id;
                                    item.Metadata = existingItem.Metadata;
                                    item.Operation = null;
                                    item.PathInLibrary = existingItem.PathInLibrary;
                                    item.Track = existingItem.Track;

                                    TrackMetadata metadata = track.ExtractBasicRecord();
                                    // The pending path is reset as accepted right away, before the
                                    // new operation is queued.
                                    track.ResetPendingPath(true);

                                    if (metadata != null && item.Metadata != null)
                                    {
                                        item.Metadata.Title = metadata.Title;
                                        item.Metadata.TitleSort = metadata.TitleSort;
                                        item.Operation = CreateTrackOperation(item.Id, item.Metadata, item.ArtworkId,
                                            track.IsComplete);
                                    }
                                }
                                else
                                {
                                    // For items already on the device, only the title fields are
                                    // sent as an update. An item without an id has its pending
                                    // path reset with false and nothing is queued; a null record
                                    // leaves the pending path untouched.
                                    TrackMetadata artwork = track.ExtractBasicRecord();

                                    if (artwork != null)
                                    {
                                        long? id = track.SourceDurationTicks;
                                        if (id != null)
                                        {
                                            item = new MediaItem2();
                                            item.Track = track;
                                            item.Id = (long)id;
                                            item.DataClass = GetNotice(
                                                track.SectionType);
                                            item.Metadata = artwork;
                                            item.FilePathOnDevice = track.SourceFileName;
                                            item.PathInLibrary = track.SourceFileName;
                                            item.Operation = CreateUpdateOperation(item.Id, item.Metadata);
                                        }
                                        else
                                        {
                                            track.ResetPendingPath(false);
                                        }
                                    }
                                }
                            }

                            // An item is queued only with a non-null operation; the earlier entry
                            // and its operation are removed first, and the operation is found in
                            // its Notice list by reference.
                            if (item != null)
                            {
                                if (item.Operation != null)
                                {
                                    if (existingItem != null)
                                    {
                                        items.Remove(existingItem);

                                        List<Dictionary<string, object>> existingOperations;
                                        if (artworks.TryGetValue(existingItem.DataClass, out existingOperations) && existingOperations != null)
                                        {
                                            existingOperations.Remove(existingItem.Operation);
                                        }
                                    }

                                    result = true;

                                    List<Dictionary<string, object>> operations;
                                    // The list for a Notice is created on first use, so artworks
                                    // only ever holds groups that received an operation.
                                    if (!artworks.TryGetValue(item.DataClass, out operations))
                                    {
                                        operations = new List<Dictionary<string, object>>();
                                        artworks[item.DataClass] = operations;
                                    }
                                    operations.Add(item.Operation);

                                    items.Add(item);
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Creates a sync item for the specified metadata, with an identifier and a library path that are not in use yet.
        /// </summary>
        /// <param name="metadata">The metadata of the track.</param>
        /// <param name="items">The items already collected. May be null.</param>
        /// <param name="result">The resulting item.</param>
        private void CreateSyncItem(TrackMetadata metadata,
            List<MediaItem2> items, out MediaItem2 result)
        {
            // A fresh Random on each call; duplicate ids or paths are caught by the collision
            // checks below rather than prevented by the generator.
            Random r = new Random();
            byte[] bytes = new byte[8];
            int length;
            char[] letters = new char[4];
            string di = metadata.Extension;
            // The Notice comes from the metadata's MediaType and picks the path template; kinds
            // other than Information and Warning get an empty path.
            Notice set = GetNotice(metadata.MediaType);
            long id = -1;

            /*Generate a relative path for the file in the library*/
            string pathOnPC;

            switch (set.Kind)
            {
                case Notice.NoticeKind.Information:
                    {
                        pathOnPC = StringTable.ReadString(25634) + di;
                    }
                    break;
                case Notice.NoticeKind.Warning:
                    {
                        pathOnPC = StringTable.ReadString(25693) + di;
                    }
                    break;
                default:
                    {
                        pathOnPC = "";
                    }
                    break;
            }


            bool collision = true;
            // At most 10000 attempts; if every attempt collides, the last id and path are used
            // anyway.
            for (int attempt = 0; attempt < 10000 && collision != false; attempt++)
            {
                r.NextBytes(bytes);
                // Eight random bytes give any long value, including zero and negative ones.
                id = BitConverter.ToInt64(bytes, 0);

                switch (set.Kind)
                {
                    case Notice.NoticeKind.Information:
                        {
                            // r.Next(50) gives 0 to 49, formatted with a table format string;
                            // r.Next(65, 91) excludes 91, so each of the four letters is an
                            // uppercase ASCII letter from A to Z.
                            length = r.Next(50);

                            for (int i = 0; i < letters.Length; i++)
                            {
                                letters[i] = (char)r.Next(65, 91);
                            }

                            pathOnPC = StringTable.ReadString(25752) + length.ToString(StringTable.ReadString(25797)) + StringTable.ReadString(6438) + new string(letters) + di;
                        }
                        break;
                    case Notice.NoticeKind.Warning:
                        {
                            for (int i = 0; i < letters.Length; i++)
                            {
                                letters[i] = (char)r.Next(65, 91);
                            }

                            // Warning-kind paths vary only in their four letters, and no number is
                            // included.
                            pathOnPC = StringTable.ReadString(25802) + new string(letters) + di;
                        }
                        break;
                }

                // Checks each child's id and its SourceFileName with leading slashes trimmed,
                // ignoring case. The caller already holds the ChildNodes lock, so the list does
                // not change during the scan.
                collision = false;
                for (int j = 0; j < ChildNodes.Count; j++)
                {
                    MediaItem cj = ChildNodes[j];

                    if (cj.SourceDurationTicks == id ||
                        (cj.SourceFileName != null && string.Equals(cj.SourceFileName.TrimStart('/'), pathOnPC, StringComparison.OrdinalIgnoreCase)))
                    {
                        collision = true;
                        break;
                    }
                }

                // Items collected earlier in this sync are checked the same way, so two new items
                // cannot share an id or a path before either reaches ChildNodes.
                if (!collision && items != null)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (items[i].Id == id ||
                            (items[i].PathInLibrary != null && string.Equals(items[i].PathInLibrary.TrimStart('/'), pathOnPC, StringComparison.OrdinalIgnoreCase)))
                        {
                            collision = true;
                            break;
                        }
                    }
                }
            }

            result = new MediaItem2();
            result.Id = id;
            result.PathInLibrary = pathOnPC;
            result.DataClass = set;
            result.Metadata = metadata;
        }

        private Notice GetNotice(TracksSectionType sectionType)
        {
            // Book, Ringtone and VoiceMemo each have their own Notice; every other type falls
            // through to Information.
            switch (sectionType)
            {
                //If it's a book.
                case TracksSectionType.Book:
                    {
                        return Notice.Critical;
                    }
                //If it's a rington
                case TracksSectionType.Ringtone:
                    {
                        return Notice.Warning;
                    }
                //If it's a voice memo.
                case TracksSectionType.VoiceMemo:
                    {
                        return Notice.Debug;
                    }
                //If it's a generic track.
                default:
                    {
                        return Notice.Information;
                    }
            }
        }

        /// <summary>
        /// Creates a Dictionary containing information about an artwork file.
        /// </summary>
        /// <returns>A Dictionary containing information about an artwork file.</returns>
        private Dictionary<string, object> CreateArtworkInfo()
        {
            // The count and total size are read from trackLibrary at call time, so the dictionary
            // reflects the library as it is when the method runs.
            return new Dictionary<string, object>()
            {
                { StringTable.ReadString(25853), StringTable.ReadString(25872) },
                { StringTable.ReadString(25901), trackLibrary.TrackCount },
                { StringTable.ReadString(25908), new Dictionary<string, object>()
                {
                    { StringTable.ReadString(10404), -1 },
                    { StringTable.ReadString(10328), trackLibrary.TotalSize },
                    { StringTable.ReadString(10433), -1 }
                } }
            };
        }

        private Dictionary<string, object> CreateTrackOperation(
            long id, TrackMetadata metadata, long artworkId, bool isComplete)
        {
            // The title is always included, even when null or empty; each text field below is
            // added only when it is non-empty.
            Dictionary<string, object> ari = new Dictionary<string, object>()
            {
                { StringTable.ReadString(14291), metadata.Title }
            };

            if (!string.IsNullOrEmpty(metadata.TitleSort))
            { 
                ari[StringTable.ReadString(25923)] = metadata.TitleSort;
            }

            if (!string.IsNullOrEmpty(metadata.Album))
            { 
                ari[StringTable.ReadString(10652)] = metadata.Album;
            }

            if (!string.IsNullOrEmpty(metadata.AlbumSort))
            { 
                ari[StringTable.ReadString(10663)] = metadata.AlbumSort;
            }

            if (!string.IsNullOrEmpty(metadata.Artist))
            { 
                ari[StringTable.ReadString(25942)] = metadata.Artist;
            }

            if (!string.IsNullOrEmpty(metadata.ArtistSort))
            { 
                ari[StringTable.ReadString(25955)] = metadata.ArtistSort;
            }

            if (!string.IsNullOrEmpty(metadata.AlbumArtist))
            { 
                ari[StringTable.ReadString(14182)] = metadata.AlbumArtist;
            }

            if (!string.IsNullOrEmpty(metadata.AlbumArtistSort))
            { 
                ari[StringTable.ReadString(14207)] = metadata.AlbumArtistSort;
            }

            if (!string.IsNullOrEmpty(metadata.Composer))
            { 
                ari[StringTable.ReadString(10228)] = metadata.Composer;
            }

            if (!string.IsNullOrEmpty(metadata.ComposerSort))
            { 
                ari[StringTable.ReadString(10245)] = metadata.ComposerSort;
            }

            if (!string.IsNullOrEmpty(metadata.Genre))
            { 
                ari[StringTable.ReadString(12432)] = metadata.Genre;
            }

            if (!string.IsNullOrEmpty(metadata.Comment))
            { 
                ari[StringTable.ReadString(14970)] = metadata.Comment;
            }

            // The artwork id is sent only when the metadata holds at least one picture.
            if (metadata.Pictures.Count > 0)
            { 
                ari[StringTable.ReadString(10717)] = artworkId;
            }

            ulong duration = 0;

            if (metadata.Year > 0)
            {
                ari[StringTable.ReadString(14609)] = metadata.Year;
            }

            if (metadata.Duration > TimeSpan.Zero)
            {
                TimeSpan trackDuration = metadata.Duration;
                // Milliseconds truncated by the cast: 3 minutes 25.7 seconds gives 205700.
                duration = (ulong)trackDuration.TotalMilliseconds;
            }

            if (metadata.Track > 0)
            {
                ari[StringTable.ReadString(11470)] = metadata.Track;
            }

            if (metadata.TrackCount > 0)
            {
                ari[StringTable.ReadString(14344)] = metadata.TrackCount;
            }

            if (metadata.Disc > 0)
            {
                ari[StringTable.ReadString(11447)] = metadata.Disc;
            }

            if (metadata.DiscCount > 0)
            {
                ari[StringTable.ReadString(14323)] = metadata.DiscCount;
            }

            // Whole seconds since 1 January 2001, truncated; a timestamp earlier than that gives a
            // negative value.
            ari[StringTable.ReadString(13143)] = (long)(metadata.Timestamp - new DateTime(2001, 1, 1)).TotalSeconds;

            // Each media type sets its own pair or trio of flags; types not listed fall back on
            // IsVideo in the default case.
            switch (metadata.MediaType)
            {
                case TracksSectionType.Audio:
                    {
                        ari[StringTable.ReadString(25978)] = true;
                        ari[StringTable.ReadString(14721)] = false;
                    }
                    break;

                case TracksSectionType.Video:
                    {
                        ari[StringTable.ReadString(25993)] = true;
                        ari[StringTable.ReadString(14721)] = true;
                    }
                    break;
                case TracksSectionType.HomeVideos:
                    {
                        ari[StringTable.ReadString(26010)] = true;
                        ari[StringTable.ReadString(25993)] = true;
                        ari[StringTable.ReadString(14721)] = true;
                    }
                    break;

                case TracksSectionType.AudioAndVideo:
                    {
                        ari[StringTable.ReadString(26037)] = true;
                        ari[StringTable.ReadString(14721)] = true;
                    }
                    break;

                case TracksSectionType.Podcast:
                    {
                        ari[StringTable.ReadString(15321)] = true;
                        ari[StringTable.ReadString(14721)] = true;
                    }
                    break;

                case TracksSectionType.VideoPodcast:
                    {
                        ari[StringTable.ReadString(15321)] = true;
                        ari[StringTable.ReadString(25993)] = true;
                        ari[StringTable.ReadString(14721)] = true;
                    }
                    break;
                case TracksSectionType.TVShow:
                    {
                        ari[StringTable.ReadString(26066)] = true;
                        ari[StringTable.ReadString(16770)] = metadata.TvShowSeries;
                        ari[StringTable.ReadString(11495)] = metadata.TvShowSeries;
                        ari[StringTable.ReadString(14721)] = true;
                    }
                    break;
                case TracksSectionType.Book:
                    {
                        ari[StringTable.ReadString(26087)] = true;
                        ari[StringTable.ReadString(14721)] = false;
                    }
                    break;
                case TracksSectionType.Audiobook:
                    {
                        ari[StringTable.ReadString(26102)] = true;
                        ari[StringTable.ReadString(14721)] = true;
                    }
                    break;

                case TracksSectionType.Ringtone:
                    {
                        ari[StringTable.ReadString(26129)] = true;
                        ari[StringTable.ReadString(14721)] = true;
                        // Durations of 30000 ms or more are clamped: 45000 becomes 29978, while
                        // 29000 is kept.
                        if (duration >= 30000)
                        {
                            duration = 29978;
                        }
                    }
                    break;
                case TracksSectionType.ItunesU:
                    {
                        ari[StringTable.ReadString(15142)] = true;
                        // True only when IsVideo has a value and that value is true;
                        // GetValueOrDefault returns false for null.
                        if (metadata.IsVideo.GetValueOrDefault() == true && metadata.IsVideo.HasValue == true)
                        {
                            ari[StringTable.ReadString(25993)] = true;
                        }
                        ari[StringTable.ReadString(14721)] = true;
                    }
                    break;
                case TracksSectionType.VoiceMemo:
                    {
                        ari[StringTable.ReadString(25978)] = true;
                        ari[StringTable.ReadString(14721)] = false;
                    }
                    break;

                default:
                    {
                        if (metadata.IsVideo.GetValueOrDefault() == true && metadata.IsVideo.HasValue == true)
                        {
                            ari[StringTable.ReadString(25993)] = true;
                            ari[StringTable.ReadString(14721)] = true;
                        }
                        else
                        {
                            ari[StringTable.ReadString(25978)] = true;
                            ari[StringTable.ReadString(14721)] = false;
                        }
                    }
                    break;
            }

            // The duration is stored only when it is above zero, after the ringtone clamp.
            if (duration > 0)
            {
                ari[StringTable.ReadString(14849)] = duration;
            }

            if (isComplete)
            {
                ari[StringTable.ReadString(15113)] = true;
            }

            Dictionary<string, object> sortOptions = new Dictionary<string, object>();
            {
                // MimeType is stored even when it is null; the braces around this line only form a
                // plain block.
                sortOptions[StringTable.ReadString(10149)] = metadata.MimeType;
            }

            Dictionary<string, object> playcountSyncInfo = new Dictionary<string, object>();

            // A MimeType that contains either table string, ignoring case, gives 502; otherwise
            // two or more channels give 301 and a mono track gives 302.
            if (metadata.MimeType != null && (metadata.MimeType.IndexOf(StringTable.ReadString(26152), StringComparison.OrdinalIgnoreCase) >= 0 || metadata.MimeType.IndexOf(StringTable.ReadString(6960), StringComparison.OrdinalIgnoreCase) >= 0))
            {
                playcountSyncInfo[StringTable.ReadString(15955)] = 502;
            }
            else
            {
                playcountSyncInfo[StringTable.ReadString(15955)] = metadata.Channels >= 2 ? 301 : 302;
            }
            playcountSyncInfo[StringTable.ReadString(16884)] = metadata.Bitrate;
            playcountSyncInfo[StringTable.ReadString(16003)] = metadata.SampleCount;
            playcountSyncInfo[StringTable.ReadString(15980)] = metadata.SampleRate;

            // The add operation bundles the attribute dictionary, the sort options, the playcount
            // info and a fixed nested dictionary of one false and four zeros under the item's id.
            Dictionary<string, object> operation = new Dictionary<string, object>()
            {
                { StringTable.ReadString(25853), StringTable.ReadString(26159) },
                { StringTable.ReadString(25901), id },
                { StringTable.ReadString(26184), ari },
                { StringTable.ReadString(14394), sortOptions },
                { StringTable.ReadString(26193), playcountSyncInfo },
                {
                    StringTable.ReadString(26220), new Dictionary<string, object>()
                    {
                        { StringTable.ReadString(11658), false},
                        { StringTable.ReadString(11743), 0},
                        { StringTable.ReadString(11712), 0},
                        { StringTable.ReadString(11834), 0},
                        { StringTable.ReadString(11803), 0}
                    }
                }
            };

            if (metadata.MediaType == TracksSectionType.Ringtone)
            {
                // BitConverter.ToString renders the eight bytes of id in machine byte order as
                // hyphen-separated hex pairs, and Replace then strips a table string from that
                // text.
                operation[StringTable.ReadString(26241)] = new Dictionary<string, string>()
                {
                    { StringTable.ReadString(26268), BitConverter.ToString(BitConverter.GetBytes(id)).Replace(StringTable.ReadString(5532), "") }
                };
            }
            else if (metadata.MediaType == TracksSectionType.TVShow)
            {
                // The show name is stored under two keys, alongside the season.
                operation[StringTable.ReadString(26277)] = new Dictionary<string, object>()
                {
                    { StringTable.ReadString(10823), metadata.TvShowSeason },
                    { StringTable.ReadString(9820), metadata.TvShowName },
                    { StringTable.ReadString(9843), metadata.TvShowName }
                };
            }

            return operation;
        }

        private Dictionary<string, object> CreateDeleteOperation(long id)
        {
            // A delete carries only the operation kind and the id.
            return new Dictionary<string, object>()
            {
                { StringTable.ReadString(25853), StringTable.ReadString(26298) },
                {StringTable.ReadString(25901), (long)id}
            };
        }

        private Dictionary<string, object> CreateUpdateOperation(long id, TrackMetadata metadata)
        {
            // Only the title and, when non-empty, the title sort are sent, so other metadata
            // changes do not reach the device through an update.
            Dictionary<string, object> ari = new Dictionary<string, object>()
            {
                { StringTable.ReadString(14291), metadata.Title }
            };

            if (!string.IsNullOrEmpty(metadata.TitleSort))
            {
                ari[StringTable.ReadString(25923)] = metadata.TitleSort;
            }

            return new Dictionary<string, object>()
            {
                { StringTable.ReadString(25853), StringTable.ReadString(26323) },
                { StringTable.ReadString(25901), id},
                { StringTable.ReadString(26184), ari }
            };
        }

        /// <summary>
        /// Forwards the completion of a track.
        /// </summary>
        /// <param name="track">The track that completed.</param>
        /// <param name="flag">The completion flag.</param>
        private void OnTrackCompleted(MediaItem track, bool flag)
        {
            // The item's completion flag is passed through unchanged.
            RaiseTrackFlagChanged(track, flag);
        }

        private void OnTrackClosed(MediaItem track)
        {
            RaiseTrackRemoved(track);
        }

        /// <summary>
        /// Fires when a track has been closed.
        /// </summary>
        public event Common.Core.Action<SyncRoot, MediaItem> TrackRemoved;

        /// <summary>
        /// Triggers the TrackRemoved event.
        /// </summary>
        /// <param name="track">The track that was closed.</param>
        private void RaiseTrackRemoved(MediaItem track)
        {
            // The delegate is copied to a local before the null check, so a handler removed on
            // another thread between the check and the call cannot cause a null invocation.
            Common.Core.Action<SyncRoot,
                 MediaItem> v = this.TrackRemoved;

            if (v != null)
                v(this, track);
        }

        /// <summary>
        /// Fires when the sync could not be completed.
        /// </summary>
        public event EventHandler Finished;

        /// <summary>
        /// Triggers the Finished event.
        /// </summary>
        /// <param name="sender">The object this method is triggered from.</param>
        /// <param name="e">Arguments.</param>
        private void RaiseFinished(object sender, EventArgs e)
        {
            // Handlers always receive this object as the sender, whatever the sender argument
            // holds.
            EventHandler v = this.Finished;

            if (v != null)
                v(this, e);
        }

        /// <summary>
        /// Fires when a track has completed.
        /// </summary>
        public event Common.Core.Action<SyncRoot, MediaItem, bool> TrackFlagChanged;

        /// <summary>
        /// Triggers the TrackFlagChanged event.
        /// </summary>
        /// <param name="track">The track that completed.</param>
        /// <param name="flag">The completion flag.</param>
        private void RaiseTrackFlagChanged(MediaItem track, bool flag)
        {
            Common.Core.Action<SyncRoot,
                MediaItem, 
                bool> v = this.TrackFlagChanged;

            if (v != null)
                v(this, track, flag);
        }

        /// <summary>
        /// Fires when the state of the device connection changes during a sync.
        /// </summary>
        public event System.Action<bool> PauseChanged;

        /// <summary>
        /// Triggers the PauseChanged event.
        /// </summary>
        /// <param name="state">The new state.</param>
        private void RaisePauseChanged(bool state)
        {
            // Subscribed to the connection's state event only during a sync, so handlers receive
            // the connection's state value as it is.
            System.Action<bool> v = this.PauseChanged;

            if (v != null)
                v(state);
        }
    }
}
