/*
 * Models a node in a tree of cached files: it keeps the name it was given alongside a sanitized
 * copy, a list of CachedFile children, and two running aggregates over them, the total size and
 * the newest timestamp. AddChild and RemoveChild change the list and update both aggregates in the
 * same step, so the aggregates match the children. Subclasses supply the fallback name through
 * GetDefaultName and may override the child operations. Parent links let FindLibraryRoot climb
 * from a node to the enclosing LibraryRoot.
 */
using System;
using System.Collections.Generic;

namespace App.Data
{
    public abstract class FileSystemNode2
    {
        private FileSystemNode2 parent;
        private string name;
        private string originalName;
        private readonly bool isDefaultName = false;
        private long totalSize;

        public FileSystemNode2() : this(null) { }
        protected readonly List<CachedFile> children = new List<CachedFile>();
        /// <summary>
        /// Floor for LatestModified: it is the value while there are no children and the value
        /// RemoveChild falls back to when none remain.
        /// </summary>
        private DateTime latestModified = new DateTime(1904, 1, 1);
        public FileSystemNode2(string name)
        {
            if (name == null)
            {
                isDefaultName = true;
                // GetDefaultName is virtual and is called during base construction, so a subclass
                // override such as FolderNode's is used before the subclass constructor body runs.
                name = GetDefaultName();
            }
            OriginalName = name;
        }
        private static char[] invalidNameChars = System.IO.Path.GetInvalidFileNameChars();
        internal virtual FileSystemNode2 Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public virtual string Name
        {
            get { return name; }
            private set
            {
                string sanitized = value;

                // Each character that is invalid in a file name on the current platform becomes
                // '_', and surrounding whitespace is then trimmed, so " a/b " becomes "a_b".
                for (Int32 i = 0; i < invalidNameChars.Length; i++)
                {
                    sanitized = sanitized.Replace(invalidNameChars[i], '_');
                }

                sanitized = sanitized.Trim();

                name = sanitized;
            }
        }
        public string OriginalName
        {
            get { return originalName; }
            private set
            {
                originalName = value;
                Name = value;
            }
        }
        public Boolean IsDefaultName
        {
            get { return isDefaultName; }
        }
        public IList<CachedFile> Children
        {
            get { return children.AsReadOnly(); }
        }
        public Int64 TotalSize
        {
            get { return totalSize; }
        }
        public DateTime LatestModified { get { return latestModified; } }
        protected virtual string GetDefaultName() { return "Station"; }
        internal virtual void AddChild(CachedFile file)
        {
            children.Add(file);
            totalSize += file.Size;

            if (latestModified < file.Timestamp)
            {
                latestModified = file.Timestamp;
            }
        }
        internal virtual Boolean RemoveChild(CachedFile file)
        {
            Boolean removed = children.Remove(file);

            if (removed)
            {
                totalSize -= file.Size;

                // The newest timestamp is rescanned only when the removed file held it; with
                // children at T1 < T2, removing T2 leaves T1, and removing the last child resets
                // to the floor value.
                if (latestModified == file.Timestamp)
                {
                    DateTime latest = new DateTime(1904, 1, 1);
                    for (Int32 i = 0; i < children.Count; i++)
                    {
                        if (latest < children[i].Timestamp)
                        {
                            latest = children[i].Timestamp;
                        }
                    }
                    latestModified = latest;
                }
            }

            return removed;
        }

        private void OnChildSizeChanged(CachedFile file, long newSize, long oldSize)
        {
            totalSize += newSize - oldSize;
        }

        public virtual CachedFile FindChild(Predicate<CachedFile> match)
        {
            return children.Find(match);
        }

        public virtual List<CachedFile> FindChildren(Predicate<CachedFile> match)
        {
            return children.FindAll(match);
        }

        internal virtual LibraryRoot FindLibraryRoot()
        {
            LibraryRoot root = null;

            FileSystemNode2 node = this;

            // Returns the first LibraryRoot met while walking up Parent links, or null if the
            // chain ends first.
            while ((root = node as LibraryRoot) == null && node != null)
            {
                node = node.Parent;
            }

            return root;
        }
    }
}
