/*
 * Opens and caches per-key AfcClient connections to a device and uses them to read files from it.
 * Clients live in cachedItems when IsConnected is true and in localEntries otherwise. CreateEntry
 * fills these dictionaries, FindCachedEntry reads them and the UnloadEntry overloads close and
 * remove them. LoadBundle, LoadModuleInfo and BuildDataInfo each get a client for the same key,
 * reuse it if it was already open or open one just for the call and unload it afterwards, then
 * pass the device data to parsers. Public members wrap the private workers in InvokeOnDispatcher
 * calls. GetMonitor creates a NotificationProxy on demand in the same two-slot way, and
 * OnMonitorStateChanged turns its events into session and sync actions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Common.Core.Logging;

namespace App.Data
{
    public sealed partial class DeviceInfo
    {
        /// <summary>
        /// Returns the SyncRoot parsed by MediaLibraryUtil.ReadLibraryPackage, or null when no
        /// client is available, no usable file is found or anything throws. It tries the file at
        /// 1132, falls back to 1195, and if neither has content it recreates 1132 from an embedded
        /// manifest resource. Before parsing it makes sure the directory at 1299 exists, and
        /// empties it when isEnabled is set.
        /// </summary>
        SyncRoot LoadBundle()
        {
            SyncRoot result = null;
            try
            {
                var key = StringTable.ReadString(1040);
                AfcClient client;
                // wasCached records whether the client existed before this call, so that only a
                // client opened here is unloaded at the end and one held by other callers stays
                // open.
                bool wasCached = (client = FindCachedEntry(key)) != null;
                // Because of short-circuiting, LoadOrRefreshEntry runs only when no cached client
                // was found, and it may open a new connection.
                bool found = wasCached || (client = LoadOrRefreshEntry(key)) != null;
                if (found)
                {
                    var stream =
                        client.OpenFile(
                            StringTable.ReadString(1132), FileAccess.Read, FileShare.ReadWrite,
                            FileMode.Open);
                    bool hasData;
                    // A stream that opens but reports zero size counts as missing, so it is closed
                    // and the second path is tried.
                    if (stream != null && stream.GetFileInfoSize() != 0)
                    {
                        hasData = true;
                    }
                    else
                    {
                        if (stream != null) client.CloseFile(stream);
                        stream =
                            client.OpenFile(
                                StringTable.ReadString(1195), FileAccess.Read, FileShare.ReadWrite,
                                FileMode.Open);
                        // The fallback file must also be non-empty for its stream to be parsed.
                        hasData = stream != null && stream.GetFileInfoSize() > 0;
                    }

                    if (!hasData)
                    {
                        // Whatever stream is still open is closed before the first path is
                        // reopened for writing with FileMode.Create, which starts that file empty.
                        if (stream != null) client.CloseFile(stream);
                        stream =
                            client.OpenFile(
                                StringTable.ReadString(1132), FileAccess.ReadWrite,
                                FileShare.None,
                                FileMode.Create);
                        Stream resource = null;
                        try
                        {
                            // The resource name is the executing assembly's simple name followed
                            // by a suffix from the string table.
                            resource =
                                Assembly.GetExecutingAssembly()
                                    .GetManifestResourceStream(
                                        Assembly.GetExecutingAssembly().GetName().Name +
                                        StringTable.ReadString(1256));
                            if (resource != null && resource.CanRead &&
                                resource.Length > 0)
                            {
                                // The buffer holds the whole resource, and the count returned by
                                // the single Read call, not the buffer length, is what WriteBlock
                                // receives.
                                var buffer = new byte[resource.Length];
                                var bytesRead =
                                    resource.Read(buffer, 0,
                                        buffer.Length);
                                stream.WriteBlock(
                                    buffer, 0, (uint) bytesRead);
                                stream.CanFlush();
                                // hasData becomes true only after the write. If the resource is
                                // missing, unreadable or empty, or any step throws, it stays
                                // false, the finally closes the stream and the method returns
                                // null.
                                hasData = true;
                            }
                        }
                        catch
                        {
                        }
                        finally
                        {
                            if (resource != null) resource.Close();
                            // On success the stream is left open because ReadLibraryPackage reads
                            // from it below; it is closed in the later finally.
                            if (!hasData && stream != null) client.CloseFile(stream);
                        }
                    }

                    if (hasData)
                        try
                        {
                            // If the path does not resolve to a directory, one is created. If it
                            // does and isEnabled is true, the whole tree is deleted and recreated,
                            // which leaves an empty directory.
                            if (!AfcClient.IsDirectoryInfo(client.GetFileInfo(StringTable.ReadString(1299))))
                                client.CreateDirectory(
                                    StringTable.ReadString(1299));
                            else if (isEnabled)
                            {
                                client.DeleteDirectoryTree(
                                    StringTable.ReadString(1299));
                                client.CreateDirectory(
                                    StringTable.ReadString(1299));
                            }

                            // Clearing isEnabled means later calls reuse the existing directory
                            // unless the flag is set again.
                            isEnabled = false;
                            var maxArtworkId = ReadMaxArtworkIdCore();
                            result = MediaLibraryUtil.ReadLibraryPackage(
                                hasData ? stream : null, null,
                                BundleName, maxArtworkId);
                        }
                        finally
                        {
                            // Closing is wrapped in its own try so that a failing close cannot
                            // reach the outer catch and turn a parsed result into null.
                            if (hasData)
                                try
                                {
                                    client.CloseFile(stream);
                                }
                                catch
                                {
                                }
                        }
                    else
                        result = null;
                }
                else
                {
                    result = null;
                }

                // A client opened only for this call is closed and removed here, on both the
                // success and the no-data paths.
                if (!wasCached)
                    UnloadEntry(key);
            }
            catch
            {
                // Every failure collapses to null, so callers cannot tell a missing file from an
                // exception.
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Runs LoadModuleInfo through InvokeOnDispatcher and returns its ItemStore, or null.
        /// </summary>
        public ItemStore GetBundle()
        {
            return InvokeOnDispatcher(new Common.Core.Func<ItemStore>(LoadModuleInfo));
        }

        /// <summary>
        /// Gets the client first and then calls LoadBundle. Because the client is now stored in a
        /// dictionary, LoadBundle finds it as cached and leaves it open, and this method alone
        /// unloads it at the end when it opened it. A null bundle is passed to
        /// BookSyncService.LoadBooks as is.
        /// </summary>
        ItemStore LoadModuleInfo()
        {
            ItemStore result;
            try
            {
                var key = StringTable.ReadString(1040);
                AfcClient client;
                bool wasCached = (client = FindCachedEntry(key)) != null;
                var found = wasCached || (client = LoadOrRefreshEntry(key)) != null;
                if (found)
                    result = BookSyncService.LoadBooks(
                        client, LoadBundle());
                else
                    result = null;
                if (!wasCached)
                    UnloadEntry(key);
            }
            catch
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Runs BuildDataInfo through InvokeOnDispatcher and returns the LibraryRoot, or null.
        /// </summary>
        public LibraryRoot GetDataInfo()
        {
            return InvokeOnDispatcher(new Common.Core.Func<LibraryRoot>(BuildDataInfo));
        }

        /// <summary>
        /// Copies a database file from the device into the folder given by ResolveDeviceFolder,
        /// along with two companion files when present. It builds a LibraryRoot from the local copy
        /// through DataSourceFactory, then deletes the copy and two suffixed siblings. A null
        /// folder, a missing device file, a failed copy or any exception gives null.
        /// </summary>
        LibraryRoot BuildDataInfo()
        {
            LibraryRoot result = null;
            try
            {
                var key = StringTable.ReadString(1040);
                AfcClient client;
                bool wasCached = (client = FindCachedEntry(key)) != null;
                var found = wasCached || (client = LoadOrRefreshEntry(key)) != null;
                if (found)
                {
                    string databasePath = null;
                    bool copied;
                    var deviceFolder = ResolveDeviceFolder();
                    if (deviceFolder != null)
                    {
                        var databaseStream =
                            client.OpenFile(
                                StringTable.ReadString(1324), FileAccess.Read,
                                FileShare.ReadWrite,
                                FileMode.Open);
                        if (databaseStream != null)
                        {
                            try
                            {
                                var folderPath = deviceFolder.FullName;
                                databasePath = Path.Combine(folderPath,
                                    StringTable.ReadString(1371));
                                using (
                                    var output =
                                        File.Open(databasePath, FileMode.Create, FileAccess.Write,
                                            FileShare.ReadWrite))
                                {
                                    // The bool from CopyFrom decides whether the companion files
                                    // are copied and whether a data source is built at all.
                                    copied = databaseStream.CopyFrom(output, 5242880, false);
                                }


                                if (copied)
                                {
                                    // The companion copies are best effort: a missing file or a
                                    // failed copy is ignored and does not change copied.
                                    var extraStream =
                                        client.OpenFile(
                                            StringTable.ReadString(1398), FileAccess.Read,
                                            FileShare.ReadWrite,
                                            FileMode.Open);
                                    if (extraStream != null)
                                        try
                                        {
                                            var extraPath = Path.Combine(
                                                folderPath,
                                                StringTable.ReadString(1453));
                                            using (
                                                var output =
                                                    File.Open(extraPath, FileMode.Create,
                                                        FileAccess.Write,
                                                        FileShare.ReadWrite))

                                            {
                                                extraStream.CopyFrom(output, 5242880, false);
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        finally
                                        {
                                            // The device stream is closed even when creating or
                                            // writing the local file throws.
                                            client.CloseFile(extraStream);
                                        }

                                    {
                                        var secondExtraStream =
                                            client.OpenFile(
                                                StringTable.ReadString(1488), FileAccess.Read,
                                                FileShare.ReadWrite,
                                                FileMode.Open);
                                        if (secondExtraStream != null)
                                            try
                                            {
                                                var secondExtraPath = Path.Combine(
                                                    folderPath,
                                                    StringTable.ReadString(1543));
                                                using (
                                                    var output =
                                                        File.Open(secondExtraPath, FileMode.Create,
                                                            FileAccess.Write,
                                                            FileShare.ReadWrite))

                                                {
                                                    secondExtraStream.CopyFrom(output, 5242880, false);
                                                }
                                            }
                                            catch
                                            {
                                            }
                                            finally
                                            {
                                                client.CloseFile(secondExtraStream);
                                            }

                                        copied = true;
                                    }
                                }
                                else
                                {
                                    copied = false;
                                }
                            }
                            catch
                            {
                                // Any exception during the main copy drops both the path and the
                                // flag, so no data source is built; the device stream is still
                                // closed in the finally.
                                databasePath = null;
                                copied = false;
                            }
                            finally
                            {
                                client.CloseFile(databaseStream);
                            }
                        }
                        else
                        {
                            databasePath = null;
                            copied = false;
                        }
                    }
                    else
                    {
                        databasePath = null;
                        copied = false;
                    }

                    if (copied)
                        try
                        {
                            // The version defaults to 5.0, and stays 5.0 when ReadBuildVersion
                            // returns null or returns text that Version cannot parse, because that
                            // exception is swallowed. For example "7.1.2" gives Version 7.1.2.
                            var version = new Version(5, 0);
                            try
                            {
                                var buildVersion = ReadBuildVersion();
                                version = buildVersion != null
                                    ? new Version(buildVersion)
                                    : new Version(5, 0);
                            }
                            catch
                            {
                            }

                            // The factory gets the local copy's path, so the device file is never
                            // read directly.
                            result = DataSourceFactory.CreateSource(
                                copied ? databasePath : null,
                                version,
                                BundleName);
                        }
                        finally
                        {
                            // The local copy and its two suffixed siblings are deleted whether
                            // CreateSource returns or throws. File.Delete does not throw for a
                            // missing file, and other delete errors are swallowed.
                            if (copied)
                                try
                                {
                                    File.Delete(databasePath);
                                    File.Delete(databasePath +
                                                StringTable.ReadString(1578));
                                    File.Delete(databasePath +
                                                StringTable.ReadString(1587));
                                }
                                catch
                                {
                                }
                        }
                    else
                        result = null;
                }
                else
                {
                    result = null;
                }

                // As in LoadBundle, only a client opened by this call is unloaded.
                if (!wasCached)
                    UnloadEntry(key);
            }
            catch
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Runs CheckAvailable through InvokeOnDispatcher with the same key and reload flag.
        /// </summary>
        public bool IsAvailable(string key,
            bool reload)
        {
            return InvokeOnDispatcher(new Common.Core.Func<bool, string, bool>(CheckAvailable), key,
                reload);
        }

        /// <summary>
        /// Reports whether a client for key exists or could be opened. With reload, any existing
        /// entry is closed and replaced. A key found only in localEntries while connected gets a
        /// new client. Any other existing entry returns true without touching the connection, and
        /// an unknown key triggers CreateEntry.
        /// </summary>
        bool CheckAvailable(string key,
            bool reload)
        {
            var inShared = cachedItems.ContainsKey(key);
            var inLocal = localEntries.ContainsKey(key);
            if (inShared || inLocal)
            {
                if (reload)
                {
                    // UnloadEntry removes the key from both dictionaries before CreateEntry stores
                    // the new client in whichever one matches IsConnected.
                    UnloadEntry(key);
                    return CreateEntry(key) != null;
                }

                // Example: the client was opened while disconnected and is now connected, so
                // inShared is false and IsConnected is true. A new client goes into cachedItems,
                // while the old one remains in localEntries.
                if (!inShared && IsConnected) return CreateEntry(key) != null;

                return true;
            }

            return CreateEntry(key) != null;
        }

        /// <summary>
        /// Opens a client only when CanRunLegacyCore allows it and stores it under key in
        /// cachedItems when connected or localEntries otherwise, replacing any client already
        /// stored there. RefreshCore2 runs after every attempt, including failures and exceptions.
        /// </summary>
        AfcClient CreateEntry(string key)
        {
            AfcClient result;
            try
            {
                if (CanRunLegacyCore())
                {
                    var client = AfcClient.Open(this,
                        key);
                    if (client != null)
                    {
                        if (IsConnected)
                            cachedItems[key] =
                                client;
                        else
                            localEntries[key] =
                                client;
                        result = client;
                    }
                    else
                    {
                        result = null;
                    }
                }
                else
                {
                    result = null;
                }
            }
            catch (Exception)
            {
                result = null;
            }

            RefreshCore2();
            return result;
        }

        /// <summary>
        /// Runs FindCachedEntry through InvokeOnDispatcher and returns only an already opened
        /// client, never opening one.
        /// </summary>
        public AfcClient GetEntry(string key)
        {
            return InvokeOnDispatcher(new Common.Core.Func<AfcClient, string>(FindCachedEntry), key);
        }

        /// <summary>
        /// Looks in cachedItems first and falls back to localEntries only while disconnected.
        /// Example: connected, with the key only in localEntries, gives null.
        /// </summary>
        AfcClient FindCachedEntry(string key)
        {
            AfcClient result;
            if (!cachedItems.TryGetValue(key,
                    out result))
                if (IsConnected ||
                    !localEntries.TryGetValue(key,
                        out result))
                    result = null;
            return result;
        }

        /// <summary>
        /// Looks only in cachedItems, whatever IsConnected is; used when removing entries.
        /// </summary>
        AfcClient FindSharedEntry(string key)
        {
            AfcClient result;
            if (!cachedItems.TryGetValue(key,
                    out result))
                result = null;

            return result;
        }

        /// <summary>
        /// Looks only in localEntries, whatever IsConnected is; used when removing entries.
        /// </summary>
        AfcClient FindLocalEntry(string key)
        {
            AfcClient result;
            if (!localEntries.TryGetValue(key,
                    out result))
                result = null;
            return result;
        }

        /// <summary>
        /// Runs LoadOrRefreshEntry through InvokeOnDispatcher, so unlike GetEntry it may open a
        /// connection.
        /// </summary>
        public AfcClient LoadEntry(string key)
        {
            return InvokeOnDispatcher(new Common.Core.Func<AfcClient, string>(LoadOrRefreshEntry), key);
        }

        /// <summary>
        /// Returns the stored client if its connection is still valid. Otherwise it closes and
        /// removes a stale one, asks CheckAvailable to open a new one, and reads it back with
        /// FindCachedEntry because CheckAvailable only returns a bool.
        /// </summary>
        AfcClient LoadOrRefreshEntry(string key)
        {
            var result = FindCachedEntry(key);
            if (result == null)
            {
                if (CheckAvailable(key, false))
                    result = FindCachedEntry(key);
            }
            else if (!result.IsConnectionValid())
            {
                UnloadEntry(result);
                if (CheckAvailable(key, false))
                    result = FindCachedEntry(key);
                else
                    result = null;
            }

            return result;
        }

        public void Unload(string key)
        {
            InvokeOnDispatcher(new Action<string>(UnloadEntry), key);
        }

        /// <summary>
        /// Closes and removes the key's client from both dictionaries; an absent key does nothing,
        /// since Remove on a missing key just returns false.
        /// </summary>
        void UnloadEntry(string key)
        {
            RemoveLocalEntry(key);
            RemoveSharedEntry(key);
        }

        void RemoveSharedEntry(string key)
        {
            var sharedEntry = FindSharedEntry(key);
            if (sharedEntry != null) sharedEntry.Close();
            cachedItems.Remove(key);
        }

        void RemoveLocalEntry(string key)
        {
            var localEntry = FindLocalEntry(key);
            if (localEntry != null) localEntry.Close();
            localEntries.Remove(key);
        }

        /// <summary>
        /// Runs the client overload of UnloadEntry through InvokeOnDispatcher.
        /// </summary>
        public void Unload(AfcClient client)
        {
            InvokeOnDispatcher(new Action<AfcClient>(UnloadEntry), client);
        }

        /// <summary>
        /// Closes the client, then removes it by its FilePath from cachedItems if it is there,
        /// otherwise from localEntries. Removal works only when FilePath matches the key the client
        /// was stored under.
        /// </summary>
        void UnloadEntry(AfcClient client)
        {
            client.Close();
            if (cachedItems.ContainsValue(client))
                cachedItems.Remove(client.FilePath);
            else if (localEntries.ContainsValue(client))
                localEntries.Remove(client.FilePath);
        }

        /// <summary>
        /// Returns primaryCallback if set; when disconnected it falls back to localMonitor. If
        /// neither is available, it creates a proxy, subscribes OnMonitorStateChanged and stores it
        /// in the slot that matches IsConnected.
        /// </summary>
        NotificationProxy GetMonitor()
        {
            NotificationProxy monitor;
            // Example: connected with primaryCallback null creates a proxy. Disconnected with
            // primaryCallback null and localMonitor set returns localMonitor without creating
            // anything. RefreshCore2 runs only when creation is attempted.
            if ((monitor = primaryCallback) == null && (IsConnected ||
                (monitor = localMonitor) == null))
                try
                {
                    if (CanRunLegacyCore())
                    {
                        var proxy = NotificationProxy.Create(this);
                        if (proxy != null)
                        {
                            proxy.NotificationReceived +=
                                OnMonitorStateChanged;
                            if (IsConnected)
                                primaryCallback = proxy;
                            else
                                localMonitor = proxy;
                            monitor = proxy;
                        }
                        else
                        {
                            monitor = null;
                        }
                    }
                    else
                    {
                        monitor = null;
                    }
                }
                catch (Exception)
                {
                    monitor = null;
                }
                finally
                {
                    RefreshCore2();
                }

            return monitor;
        }

        /// <summary>
        /// Logs every event with a string-table prefix. Event01, Event02 and Event03 raise session
        /// failed, opened and closed, and Event17 to Event19 call TrySyncApplications. Every other
        /// value, including ones not listed, is ignored.
        /// </summary>
        void OnMonitorStateChanged(NotificationProxy.NotificationEvent state)
        {
            Logger.Log(
                StringTable.ReadString(1596) + state, LogMessageLevel.Info);
            switch (state)
            {
                case NotificationProxy.NotificationEvent.Event01:
                    RaiseSessionFailed();
                    break;
                case NotificationProxy.NotificationEvent.Event02:
                    RaiseSessionOpened();
                    break;
                case NotificationProxy.NotificationEvent.Event03:
                    RaiseSessionClosed();
                    break;
                case NotificationProxy.NotificationEvent.Event17:
                case NotificationProxy.NotificationEvent.Event18:
                case NotificationProxy.NotificationEvent.Event19:
                    TrySyncApplications();
                    break;
                case NotificationProxy.NotificationEvent.Event04:
                case NotificationProxy.NotificationEvent.Event05:
                case NotificationProxy.NotificationEvent.Event06:
                case NotificationProxy.NotificationEvent.Event07:
                case NotificationProxy.NotificationEvent.Event08:
                case NotificationProxy.NotificationEvent.Event09:
                case NotificationProxy.NotificationEvent.Event10:
                case NotificationProxy.NotificationEvent.Event11:
                case NotificationProxy.NotificationEvent.Event12:
                case NotificationProxy.NotificationEvent.Event13:
                case NotificationProxy.NotificationEvent.Event14:
                case NotificationProxy.NotificationEvent.Event15:
                case NotificationProxy.NotificationEvent.Event16:
                case NotificationProxy.NotificationEvent.Event20:
                case NotificationProxy.NotificationEvent.Event21:
                case NotificationProxy.NotificationEvent.Event22:
                case NotificationProxy.NotificationEvent.Event23:
                case NotificationProxy.NotificationEvent.Event24:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each read runs CheckLoaded through InvokeOnDispatcher, so the value is not cached here.
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                return InvokeOnDispatcher(new Common.Core.Func<bool>(CheckLoaded));
            }
        }

        /// <summary>
        /// Returns whatever TryStartSession reports, run through InvokeOnDispatcher.
        /// </summary>
        public bool Verify()
        {
            return InvokeOnDispatcher(new Common.Core.Func<bool>(TryStartSession));
        }

    }
}
