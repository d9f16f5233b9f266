/*
 * Tracks one cached file: its key, display name, derived storage file name, kind (taken from the
 * file extension), content stream, length, timestamp and dirty, pending and deleted flags. Setting
 * Name, IsCompressed or SourcePath recomputes the storage name. A ZipFileStream used as content is
 * wired to ReadEntry, which builds a path and forwards the request to ReadCallback. BeginSave runs
 * Save on a background thread and allows only one save at a time per item. Save deletes, rehashes
 * or re-extracts the item through BookSyncService, refreshes the metadata dictionary, runs the
 * Validating handlers in order, and raises Saving and Saved around that work. Dirty and pending
 * are cleared only when every step succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Common.Core.Synchronization;

namespace App.Data
{
    public class CacheItem
    {
        /// <summary>
        /// Identity of the content: a fresh GUID when none is given, replaced by the hash or
        /// extraction key after a successful save of dirty content.
        /// </summary>
        private string key;
        private string name;
        private bool isCompressed;
        private Visibility kind;
        /// <summary>
        /// Sanitized Name plus the extension of sourcePath, with a prefix when compressed; null
        /// while either name or sourcePath is null.
        /// </summary>
        private string storageName;
        private string sourcePath;
        private Stream content;
        private long length;
        private DateTime timestamp;
        private bool isDirty;
        private bool isPending;
        private bool isDeleted;
        private object metadata;
        /// <summary>
        /// Delegate that returns bytes for a path, offset and count; ReadEntry forwards to it and
        /// yields null while it is unset.
        /// </summary>
        private Common.Core.Func<byte[], string, uint, uint> readCallback;
        /// <summary>
        /// 1 while a save runs and 0 otherwise; BeginSave swaps it atomically and Save resets it at
        /// its end.
        /// </summary>
        private int saveInProgress;

        /// <summary>
        /// Handlers of the Validating event, in subscription order; Save runs them after its own
        /// work.
        /// </summary>
        private List<Common.Core.Func<bool, CacheItem,
            AfcClient>> validators =
            new List<Common.Core.Func<bool, CacheItem, AfcClient>>();

        protected CacheItem(
            string name, string key, bool isCompressed,
            string sourcePath, long length, DateTime? timestamp,
            object metadata)
        {
            // Order matters here: Name and IsCompressed call UpdateStorageName while sourcePath is
            // still null, which leaves storageName null, and only the SourcePath assignment below
            // produces the storage name and the kind.
            Name = name;
            // Without a key the item gets a random GUID and starts dirty, so the first save
            // computes a real key.
            if (string.IsNullOrEmpty(key))
            {
                this.key = Guid.NewGuid().ToString();
                this.isDirty = true;
            }
            else
            {
                this.key = key;
            }
            IsCompressed = isCompressed;
            SourcePath = sourcePath;
            this.length = length;
            if (timestamp != null)
            {
                this.timestamp = timestamp.Value;
            }
            else
            {
                // Local time, matching what MarkDirty stamps.
                this.timestamp = DateTime.Now;
            }
            this.metadata = metadata;
        }

        /// <summary>
        /// Typed overload for dictionary metadata; the cast selects the protected object
        /// constructor instead of recursing into this one.
        /// </summary>
        internal CacheItem(
            string name, string key, bool isCompressed,
            string sourcePath, long length, DateTime? timestamp,
            Dictionary<object, object> metadata)
            : this(name, key, isCompressed,
            sourcePath, length, timestamp, (object)metadata)
        {
        }

        private static char[] invalidChars = Path.GetInvalidFileNameChars();

        public string Key
            {
                get { return key; }
            }

        public string Name
            {
                get { return name; }
                private set
                {
                    name = value;
                    UpdateStorageName();
                }
            }

        public bool IsCompressed
            {
                get { return isCompressed; }
                private set
                {
                    isCompressed = value;
                    UpdateStorageName();
                }
            }

        public Visibility Kind
            {
                get { return kind; }
            }

        public string StorageName
            {
                get { return storageName; }
            }

        public string SourcePath
            {
                get { return sourcePath; }
                private set
                {
                    sourcePath = value;
                    UpdateStorageName();
                    // Kind follows the extension of the storage name, which comes from sourcePath,
                    // so only this setter refreshes it and renaming leaves it unchanged.
                    kind = DetectKind(storageName);
                }
            }

        public Stream Content
            {
                get { return content; }
                set
                {
                    // Reassigning the same stream does nothing; otherwise the old ZipFileStream is
                    // detached from ReadEntry before the new one is attached, so a replaced stream
                    // no longer reads through this item.
                    if (content != value)
                    {
                        ZipFileStream zipStream = content as ZipFileStream;
                        if (zipStream != null)
                        {
                            zipStream.ContentReader = null;
                        }
                        zipStream = value as ZipFileStream;
                        if (zipStream != null)
                        {
                            zipStream.ContentReader = ReadEntry;
                        }
                        content = value;
                    }
                }
            }

        public long Length
            {
                get { return length; }
                set
                {
                    if (length != value)
                    {
                        long oldLength = length;
                        length = value;
                        // LengthChanged is raised before MarkDirty, so handlers see the new length
                        // together with the old dirty state and timestamp.
                        OnLengthChanged(value, oldLength);
                        MarkDirty();
                    }
                }
            }

        public DateTime Timestamp
            {
                get { return timestamp; }
            }

        public bool IsDirty
            {
                get { return isDirty; }
            }

        /// <summary>
        /// Also stamps the current time, so every change made through here moves Timestamp forward.
        /// </summary>
        public void MarkDirty()
        {
            this.isDirty = true;
            this.timestamp = DateTime.Now;
        }

        public bool IsPending
            {
                get { return isPending; }
            }

        public void Rename(string newName)
        {
            Name = newName;
        }

        public bool IsDeleted
            {
                get { return isDeleted; }
            }

        public void MarkDeleted()
        {
            this.isDeleted = true;
        }

        internal object Metadata
            {
                get { return metadata; }
            }

        public virtual bool IsReadOnly
            {
                get { return false; }
            }

        private void UpdateStorageName()
        {
            if (name == null || sourcePath == null)
            {
                this.storageName = null;
                return;
            }
            // Each invalid file name character becomes an underscore; for example, name "a/b" with
            // sourcePath "x/y.ext" gives "a_b.ext", plus the prefix when compressed.
            string safeName = name;
            for (int i = 0; i < invalidChars.Length; i++)
            {
                safeName = safeName.Replace(invalidChars[i], '_');
            }
            this.storageName = (isCompressed ? StringTable.ReadString(24554) : "") + safeName +
                Path.GetExtension(sourcePath);
        }

        /// <summary>
        /// Builds a new dirty item for a file whose extension gives a recognized kind. Any other
        /// file yields null, and every exception is also turned into null. Locked items start with
        /// an empty MemoryStream as content.
        /// </summary>
        public static CacheItem FromFile(string storageName)
        {
            try
            {
                Visibility fileKind = DetectKind(storageName);
                if (fileKind != default(Visibility))
                {
                    string itemName = Path.GetFileNameWithoutExtension(storageName);
                    string uniqueName = BookSyncService.CreateUniqueName(storageName, fileKind);
                    // The source path is the unique name from BookSyncService, not storageName
                    // itself; the item name is the file name without its extension.
                    return new CacheItem(itemName, null, false, uniqueName, 0, null, (Dictionary<object, object>)null)
                    {
                        isDirty = true,
                        content = fileKind == Visibility.Locked ? new MemoryStream() : null,
                    };
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Null or empty names and unmatched extensions give Hidden; the two known extensions are
        /// compared ignoring case.
        /// </summary>
        public static Visibility DetectKind(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return Visibility.Hidden;
            }
            string extension = Path.GetExtension(fileName);
            if (string.Equals(extension, StringTable.ReadString(24463), StringComparison.OrdinalIgnoreCase))
            {
                return Visibility.Visible;
            }
            if (string.Equals(extension, StringTable.ReadString(24452), StringComparison.OrdinalIgnoreCase))
            {
                return Visibility.Locked;
            }
            return Visibility.Hidden;
        }

        private byte[] ReadEntry(string entryName, uint offset,
            uint count)
        {
            string path;
            // Locked content is addressed as an entry inside sourcePath, joined by a separator
            // string from the table; other kinds read sourcePath directly and ignore entryName.
            if (kind == Visibility.Locked)
            {
                path = sourcePath + StringTable.ReadString(6438) + entryName;
            }
            else
            {
                path = sourcePath;
            }
            if (readCallback != null)
            {
                return readCallback(path, offset, count);
            }
            return null;
        }

        internal Common.Core.Func<byte[], string, uint, uint> ReadCallback
            {
                get { return readCallback; }
                set { readCallback = value; }
            }

        internal event Common.Core.Func<bool, CacheItem, AfcClient> Validating
        {
            add { validators.Add(value); }
            remove { validators.Remove(value); }
        }

        public void BeginSave(AfcClient client, 
            CancelationObject cancelation)
        {
            // The first caller flips the flag to 1 and starts the worker. A caller arriving while
            // a save runs is not queued: its cancelation object is finished at once, so its waiter
            // is released.
            if (Interlocked.Exchange(ref saveInProgress, 1) == 0)
            {
                Thread thread;
                thread = new Thread(() => 
                    { Save(client, cancelation); });
                // Background, so a running save does not keep the process alive.
                thread.IsBackground = true;
                thread.Name = StringTable.ReadString(24573);
                thread.Start();
            }
            else
            {
                cancelation.SetFinished();
            }
        }

        private void Save(AfcClient client,
            CancelationObject cancelation)
        {
            OnSaving();
            bool success;
            // A deleted item is handed to ScanEntry, then loses its metadata and closes its
            // content; this branch counts as success.
            if (this.isDeleted)
            {
                BookSyncService.ScanEntry(sourcePath, 
                    client, cancelation.CreateNested());
                this.metadata = null;
                if (content != null)
                {
                    content.Close();
                    content = null;
                }
                success = true;
            }
            else
            {
                success = true;
                if (isDirty)
                {
                    string newKey;
                    // Locked content is re-extracted, which yields a new key and a new stream. The
                    // Content and Length setters rewire ReadEntry and, when the length differs,
                    // raise LengthChanged and mark the item dirty again; that flag is cleared
                    // below on success.
                    if (kind == Visibility.Locked)
                    {
                        Stream extracted;
                        success = BookSyncService.ExtractArchive(content, sourcePath, 
                            client, cancelation.CreateNested(), out newKey, out extracted);
                        if (success)
                        {
                            Content = extracted;
                            Length = extracted.Length;
                        }
                    }
                    else
                    {
                        // Other kinds take the MD5 hash of the source as the key; a null hash
                        // fails the save and keeps the old key.
                        newKey = BookSyncService.GetMd5Hash(sourcePath, 
                            client, cancelation.CreateNested());
                        success = (newKey != null);
                    }
                    if (success)
                    {
                        this.key = newKey;
                    }
                }
                if (success)
                {
                    UpdateMetadata();
                }
            }
            // Validators run in order and stop at the first false; none run if an earlier step
            // already failed.
            for (int i = 0; i < this.validators.Count && success; i++)
            {
                success = this.validators[i](this, client);
            }
            if (success)
            {
                this.isDirty = false;
                this.isPending = false;
            }
            // Saved fires before the cancelation object finishes, so handlers complete before a
            // waiter resumes. The flag is reset last, so a BeginSave during these calls is still
            // turned away.
            OnSaved(success);
            cancelation.SetFinished();
            Interlocked.Exchange(ref this.saveInProgress, 0);
        }

        /// <summary>
        /// Mutates an existing metadata dictionary in place. Any other metadata, whether null or a
        /// non-dictionary object such as a media item, is replaced by a new dictionary that also
        /// carries one extra entry set to true.
        /// </summary>
        private void UpdateMetadata()
        {
            Dictionary<object, object> existing = this.metadata as Dictionary<object, object>;
            Dictionary<object, object> values;
            if (existing != null)
            {
                values = existing;
            }
            else
            {
                values = new Dictionary<object, object>();
                values[StringTable.ReadString(24606)] = true;
            }
            values[StringTable.ReadString(24409)] = this.name;
            values[StringTable.ReadString(24384)] = this.key;
            // Stored relative to the books root.
            values[StringTable.ReadString(2010)] = BookSyncService.RemoveBooksRoot(this.sourcePath);
            this.metadata = values;
        }

        internal event System.Action<CacheItem> Saving;

        private void OnSaving()
        {
            // Copying the delegate first keeps a concurrent unsubscribe from nulling it between
            // the check and the call; the handler runs on the save thread.
            System.Action<CacheItem> handler = this.Saving;
            if (handler != null)
            {
                handler(this);
            }
        }

        internal event Common.Core.Action<CacheItem, bool> Saved;

        private void OnSaved(bool success)
        {
            Common.Core.Action<CacheItem, bool> handler = this.Saved;
            if (handler != null)
            {
                handler(this, success);
            }
        }

        /// <summary>
        /// Arguments are the item, the new length and the old length.
        /// </summary>
        internal event Common.Core.Action<CacheItem, long, long> LengthChanged;

        private void OnLengthChanged(long newLength, long oldLength)
        {
            Common.Core.Action<CacheItem, long, long> handler = this.LengthChanged;
            if (handler != null)
            {
                handler(this, newLength, oldLength);
            }
        }
    }
}
