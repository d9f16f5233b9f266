/*
 * Forms the top of the node tree: it fills itself from a playlist provider and sorts each cached
 * file into folders named by the file's aliases. Each add goes through the locked AddChild, which
 * updates the base totals and then registers the chosen folders as listeners on the file;
 * RemoveChild clears those listeners. GetOrCreateFolder creates folders on demand, with one
 * default-named folder catching files that have no aliases. VisibleChildren, FindFolder and
 * FindFolders read the default folder's children, not the root's own list.
 */
using System;
using System.Collections.Generic;

namespace App.Data
{
    public sealed class LibraryRoot : FileSystemNode2
    {
        private IPlaylistProvider playlistProvider;
        private NamedCollection<FolderNode> folders = new NamedCollection<FolderNode>();
        internal LibraryRoot(string name, IPlaylistProvider provider) : base(name)
        {
            playlistProvider = provider;
            // A playlist whose path lookup or file creation throws is skipped by the empty catch,
            // so one bad entry does not stop construction; playlists with a null path are skipped
            // as well.
            foreach (KeyValuePair<Int64, IPlaylist> pair in provider.GetPlaylists())
            {
                try
                {
                    IPlaylist playlist = pair.Value;
                    String filePath = playlist.GetFilePath();
                    if (filePath != null)
                    {
                        CachedFile file = new CachedFile(filePath, playlist);
                        AddChild(file);
                    }
                }
                catch { }
            }
        }
        private static IList<CachedFile> EmptyChildren = new CachedFile[0];
        public NamedCollection<FolderNode> Folders
        {
            get { return folders; }
        }
        internal override void AddChild(CachedFile file)
        {
            // Locking the base list makes the add and the listener wiring one step relative to
            // RemoveChild.
            lock (children)
            {
                base.AddChild(file);
                List<FolderNode> fileFolders = GetFoldersForAliases(file.Aliases);
                for (int i = 0; i < fileFolders.Count; i++)
                {
                    file.AddListener(fileFolders[i]);
                }
            }
        }
        private List<FolderNode> GetFoldersForAliases(IList<String> aliases)
        {
            // Loop through all possible source lists
            List<FolderNode> result = new List<FolderNode>();
            // Duplicate aliases, or aliases that resolve to the same folder, give that folder
            // once.
            for (int i = 0; i < aliases.Count; i++)
            {
                FolderNode s = GetOrCreateFolder(aliases[i]);
                if (!result.Contains(s))
                {
                    result.Add(s);
                }
            }
            // With no aliases the file goes to the default folder; with several folders,
            // default-named ones are dropped, so ["Rock","Rock"] gives Rock alone and
            // ["Rock","Jazz"] gives both folders without the default.
            if (result.Count <= 0)
            {
                result.Add(GetOrCreateFolder(null));
            }
            else if (result.Count > 1)
            {
                result.RemoveAll(IsDefaultFolder);
            }
            return result;
        }
        private FolderNode GetOrCreateFolder(String folderName)
        {
            FolderNode folder = null;
            FolderNode requested = (folderName == null) ? null : new FolderNode(folderName);

            // A missing default folder is built in memory but joins the collection only if it is
            // the folder returned; a hit on an existing named folder resets isNew.
            FolderNode defaultFolder = (FolderNode)folders.FindDefault();
            bool isNew = defaultFolder == null;
            if (isNew)
            {
                defaultFolder = new FolderNode();
            }

            // A name equal to the default folder's name under the collection's comparer maps to
            // the default folder, so no second folder with that name is created.
            if (requested == null || folders.Comparer.Equals(requested.Name, defaultFolder.Name))
            {
                folder = defaultFolder;
            }
            else if (folders.TryGetValue(requested.Name, out folder))
            {
                isNew = false;
            }
            else
            {
                folder = requested;
                isNew = true;
            }

            // Only newly made folders get this root as Parent and join the collection.
            if (isNew)
            {
                folder.Parent = this;
                folders.Add(folder);
            }
            return folder;
        }
        internal override Boolean RemoveChild(CachedFile file)
        {
            lock (children)
            {
                Boolean removed = base.RemoveChild(file);
                if (removed)
                {
                    // Listeners are cleared only after a successful removal, so a file that was
                    // never a child is left as it was.
                    file.ClearListeners();
                }
                return removed;
            }
        }
        public IList<CachedFile> VisibleChildren
        {
            get
            {
                FileSystemNode2 defaultFolder = folders.FindDefault();
                if (defaultFolder == null)
                {
                    // A shared zero-length array; as an IList it rejects any add.
                    return EmptyChildren;
                }
                return defaultFolder.Children;
            }
        }
        public CachedFile FindFolder(Predicate<CachedFile> match)
        {
            FileSystemNode2 defaultFolder = folders.FindDefault();
            if (defaultFolder == null)
            {
                return null;
            }
            return defaultFolder.FindChild(match);
        }
        public List<CachedFile> FindFolders(Predicate<CachedFile> match)
        {
            FileSystemNode2 defaultFolder = folders.FindDefault();
            if (defaultFolder == null)
            {
                return new List<CachedFile>();
            }
            return defaultFolder.FindChildren(match);
        }
        internal override LibraryRoot FindLibraryRoot()
        {
            return this;
        }
        private static bool IsDefaultFolder(FolderNode folder)
        {
            return folder.IsDefaultName;
        }
    }
}
