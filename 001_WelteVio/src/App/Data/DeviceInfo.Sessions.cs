    /*
     * Manages a nested device session, a cached list of applications, and a lazily created device
     * object for DeviceInfo. StartSession, GetApplications, GetApplication, GetDevice and IsReady
     * run their private workers through InvokeOnDispatcher, while StopSession runs on the caller's
     * thread. The first successful TryStartSession opens and locks two files through an AfcClient
     * and keeps them in hostCertFile and pendingDisconnect until StopSession brings sessionDepth
     * back to zero, then unlocks, closes and deletes them. LoadApplications fills applicationCache
     * once from the native lookup, and SyncApplications later compares a fresh lookup with that
     * cache, raising ApplicationAdded and ApplicationRemoved on background threads. Every event
     * accessor here uses the same compare-exchange retry loop to update its delegate field.
     */
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.IO;
    using Common.Core.Logging;

    namespace App.Data
    {
        public sealed partial class DeviceInfo
        {
            /// <summary>
            /// Only the call that finds sessionDepth at zero does real work; nested calls succeed
            /// at once and just raise the depth. Depth changes only on success, so a failed start
            /// leaves the count where it was, e.g. depth 0 → failure → still 0, while depth 0 →
            /// success → 1 → second call → 2.
            /// </summary>
            private Boolean TryStartSession()
            {
                Boolean started;
                // A non-zero depth means the files are already held by an earlier start, so the
                // monitor and file steps are skipped entirely.
                if (sessionDepth == 0)
                {
                    try
                    {
                        // Without a monitor the start fails and nothing is opened.
                        NotificationProxy monitor = GetMonitor();
                        if (monitor != null)
                        {
                            // The three events are registered before Topic1 is posted, and the
                            // result of posting Topic1 decides whether the file steps run at all.
                            monitor.ObserveEvent(NotificationProxy.NotificationEvent.Event01);
                            monitor.ObserveEvent(NotificationProxy.NotificationEvent.Event03);
                            monitor.ObserveEvent(NotificationProxy.NotificationEvent.Event02);
                            started = monitor.PostTopic(NotificationProxy.NotificationTopic.Topic1);
                            if (started)
                            {
                                // Topic4 is posted before the files are touched; Topic2 is posted
                                // after them whatever the file outcome, so the two always come as
                                // a pair once Topic1 succeeds.
                                monitor.PostTopic(NotificationProxy.NotificationTopic.Topic4);
                                String entryKey = StringTable.ReadString(1040);
                                AfcClient client;
                                // The cached entry is tried first and LoadOrRefreshEntry only if
                                // that returns null; if neither yields a client, no files are
                                // opened and started keeps the Topic1 result.
                                if ((client = FindCachedEntry(entryKey)) != null || (client = LoadOrRefreshEntry(entryKey)) != null)
                                {
                                    String firstPath = StringTable.ReadString(1728);
                                    String secondPath = StringTable.ReadString(1783);
                                    // Both files are opened for read/write with no sharing and
                                    // FileMode.Create, and each must be non-null and lock
                                    // successfully before the next step runs.
                                    AfcFileStream firstStream = client.OpenFile(firstPath, FileAccess.ReadWrite, FileShare.None, FileMode.Create);
                                    Boolean firstLocked = firstStream != null && firstStream.Lock(true);
                                    started = firstLocked;
                                    if (firstLocked)
                                    {
                                        AfcFileStream secondStream = client.OpenFile(secondPath, FileAccess.ReadWrite, FileShare.None, FileMode.Create);
                                        // The pair is treated as all or nothing: if the second
                                        // file cannot be locked, the first is unlocked and closed
                                        // so it is not left held.
                                        Boolean secondLocked = secondStream != null && secondStream.Lock(true);
                                        started = secondLocked;
                                        if (secondLocked)
                                        {
                                            // The fields are set only when both files are locked,
                                            // and StopSession relies on both being non-null before
                                            // it releases them.
                                            hostCertFile = firstStream;
                                            pendingDisconnect = secondStream;
                                        }
                                        else
                                        {
                                            firstStream.Unlock();
                                            client.CloseFile(firstStream);
                                        }
                                    }
                                }

                                // Topic2 follows the file steps even when started has become false
                                // because a lock failed.
                                monitor.PostTopic(NotificationProxy.NotificationTopic.Topic2);
                            }
                        }
                        else
                        {
                            started = false;
                        }
                    }
                    catch
                    {
                        // Any exception counts as a failed start, so sessionDepth is not raised.
                        started = false;
                    }
                }
                else
                {
                    // A nested start always succeeds because the outer start already holds the
                    // files.
                    started = true;
                }

                if (started)
                {
                    sessionDepth++;
                }

                return started;
            }

            public void StartSession()
            {
                // The Boolean result of TryStartSession is discarded, so callers of StartSession
                // cannot tell whether the start failed.
                InvokeOnDispatcher(new Common.Core.Func<bool>(this.TryStartSession));
            }

            /// <summary>
            /// Calls beyond the number of successful starts do nothing because the depth never
            /// drops below zero, and only the call that brings the depth to zero releases anything.
            /// </summary>
            public void StopSession()
            {
                if (sessionDepth > 0)
                {
                    sessionDepth--;
                    if (sessionDepth == 0)
                    {
                        try
                        {
                            // Release happens only when both files are present and neither is
                            // closed; otherwise hostCertFile and pendingDisconnect keep their
                            // current values.
                            if (hostCertFile != null && pendingDisconnect != null)
                            {
                                if (!hostCertFile.IsClosed)
                                {
                                    if (!pendingDisconnect.IsClosed)
                                    {
                                        // Both files are unlocked before being closed, and each is
                                        // deleted by its FilePath after closing.
                                        hostCertFile.Unlock();
                                        pendingDisconnect.Unlock();
                                        String entryKey = StringTable.ReadString(1040);
                                        AfcClient client;
                                        // Only the cached client is looked up here, with no
                                        // refresh; when it is absent the files are not closed or
                                        // deleted, but both fields are still cleared below.
                                        if ((client = FindCachedEntry(entryKey)) != null)
                                        {
                                            client.CloseFile(hostCertFile);
                                            client.DeleteFile(hostCertFile.FilePath);
                                            client.CloseFile(pendingDisconnect);
                                            client.DeleteFile(pendingDisconnect.FilePath);
                                        }

                                        hostCertFile = null;
                                        pendingDisconnect = null;
                                    }
                                }
                            }

                            // Topic3 is posted whenever the depth reaches zero, even if the files
                            // were not released, and any exception is swallowed so StopSession
                            // never throws.
                            NotificationProxy monitor = GetMonitor();
                            if (monitor != null)
                            {
                                monitor.PostTopic(NotificationProxy.NotificationTopic.Topic3);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }

            /// <summary>
            /// Each accessor reads the field, builds the combined delegate, and installs it with
            /// CompareExchange only if the field still holds the value it read; if another thread
            /// changed it in between, the loop retries with the newer value, so concurrent
            /// subscriptions are not lost.
            /// </summary>
            public event Common.Core.Action SessionOpened
            {
                add
                {
                    Common.Core.Action current = connectedCallback;
                    Common.Core.Action previous;
                    do
                    {
                        previous = current;
                        Common.Core.Action combined = (Common.Core.Action)Delegate.Combine(previous, value);
                        current = Interlocked.CompareExchange(ref connectedCallback, combined, previous);
                    } while (current != previous);
                }
                remove
                {
                    Common.Core.Action current = connectedCallback;
                    Common.Core.Action previous;
                    do
                    {
                        previous = current;
                        Common.Core.Action combined = (Common.Core.Action)Delegate.Remove(previous, value);
                        current = Interlocked.CompareExchange(ref connectedCallback, combined, previous);
                    } while (current != previous);
                }
            }

            /// <summary>
            /// The field is copied to a local so that a concurrent unsubscribe between the null
            /// check and the call cannot leave a null delegate to invoke.
            /// </summary>
            private void RaiseSessionOpened()
            {
                Common.Core.Action handler = connectedCallback;
                if (handler != null)
                {
                    handler.Invoke();
                }
            }

            /// <summary>
            /// Uses the same compare-exchange loop as SessionOpened, over disconnectedCallback.
            /// </summary>
            public event Common.Core.Action SessionClosed
            {
                add
                {
                    Common.Core.Action current = disconnectedCallback;
                    Common.Core.Action previous;
                    do
                    {
                        previous = current;
                        Common.Core.Action combined = (Common.Core.Action)Delegate.Combine(previous, value);
                        current = Interlocked.CompareExchange(ref disconnectedCallback, combined, previous);
                    } while (current != previous);
                }
                remove
                {
                    Common.Core.Action current = disconnectedCallback;
                    Common.Core.Action previous;
                    do
                    {
                        previous = current;
                        Common.Core.Action combined = (Common.Core.Action)Delegate.Remove(previous, value);
                        current = Interlocked.CompareExchange(ref disconnectedCallback, combined, previous);
                    } while (current != previous);
                }
            }

            /// <summary>
            /// Reads disconnectedCallback once into a local for the same reason as
            /// RaiseSessionOpened.
            /// </summary>
            private void RaiseSessionClosed()
            {
                Common.Core.Action handler = disconnectedCallback;
                if (handler != null)
                {
                    handler.Invoke();
                }
            }

            /// <summary>
            /// Uses the same compare-exchange loop as SessionOpened, over pairedCallback.
            /// </summary>
            public event Common.Core.Action SessionFailed
            {
                add
                {
                    Common.Core.Action current = pairedCallback;
                    Common.Core.Action previous;
                    do
                    {
                        previous = current;
                        Common.Core.Action combined = (Common.Core.Action)Delegate.Combine(previous, value);
                        current = Interlocked.CompareExchange(ref pairedCallback, combined, previous);
                    } while (current != previous);
                }
                remove
                {
                    Common.Core.Action current = pairedCallback;
                    Common.Core.Action previous;
                    do
                    {
                        previous = current;
                        Common.Core.Action combined = (Common.Core.Action)Delegate.Remove(previous, value);
                        current = Interlocked.CompareExchange(ref pairedCallback, combined, previous);
                    } while (current != previous);
                }
            }

            /// <summary>
            /// Reads pairedCallback once into a local for the same reason as RaiseSessionOpened.
            /// </summary>
            private void RaiseSessionFailed()
            {
                Common.Core.Action handler = pairedCallback;
                if (handler != null)
                {
                    handler.Invoke();
                }
            }

            /// <summary>
            /// Returns a new dictionary copied from the cache, or null when the applications could
            /// not be loaded.
            /// </summary>
            public Dictionary<string, CachedResource> GetApplications()
            {
                return this.InvokeOnDispatcher<Dictionary<string, CachedResource>>(this.LoadApplications);
            }

            /// <summary>
            /// The cache is built once; while applicationCache stays null, for example because
            /// CanRunLegacyCore is false or the lookup fails, each call tries again and registers
            /// the three events again.
            /// </summary>
            private Dictionary<string, CachedResource> LoadApplications()
            {
                if (applicationCache == null)
                {
                    NotificationProxy monitor = GetMonitor();
                    if (monitor != null)
                    {
                        monitor.ObserveEvent(NotificationProxy.NotificationEvent.Event17);
                        monitor.ObserveEvent(NotificationProxy.NotificationEvent.Event18);
                        monitor.ObserveEvent(NotificationProxy.NotificationEvent.Event19);
                    }

                    if (CanRunLegacyCore())
                    {
                        DeviceHandle device = DeviceHandle;
                        IntPtr result;
                        Dictionary<String, Object> applications;
                        Dictionary<Object, Object> options = new Dictionary<Object, Object>();
                        // The lookup filter uses the same key and value that CreateApplicationInfo
                        // checks as the entry's type, so the lookup and the later check select the
                        // same kind of entry.
                        options.Add(StringTable.ReadString(1850), StringTable.ReadString(1881));
                        // A zero return from the native lookup means success; any other value
                        // leaves applicationCache null so a later call retries.
                        if (AMDeviceLookupApplications(device, NativeBridge.DictionaryToCFDictionary(options), out result) == 0)
                        {
                            if ((applications = NativeBridge.ManagedDictionaryFromCF(result, true)) != null)
                            {
                                // The capacity is sized to every returned entry, but entries whose
                                // properties fail the checks in CreateApplicationInfo are left
                                // out.
                                applicationCache = new Dictionary<String, CachedResource>(applications.Count);
                                foreach (KeyValuePair<String, Object> entry in applications)
                                {
                                    Dictionary<Object, Object> properties = entry.Value as Dictionary<Object, Object>;
                                    CachedResource resource = CreateApplicationInfo(entry.Key, properties);
                                    if (CachedResource.AreNotEqual(resource, null))
                                    {
                                        applicationCache[entry.Key] = resource;
                                    }
                                }
                            }
                        }

                        // RefreshCore2 runs after every attempt that passed CanRunLegacyCore,
                        // whether or not the lookup succeeded.
                        RefreshCore2();
                    }
                }

                if (applicationCache != null)
                {
                    // The copy protects the cache dictionary from callers adding or removing keys,
                    // but the CachedResource objects inside are the same instances as in the
                    // cache.
                    return new Dictionary<String, CachedResource>(applicationCache);
                }

                return null;
            }

            /// <summary>
            /// Returns null unless properties has the type key with the expected type value; every
            /// string field treats a missing, non-string or empty value as absent. The title falls
            /// back in order: the 1927 key, then the 1966 key, then category, then the key itself.
            /// For example, properties holding only a category "X" give title "X", and properties
            /// holding neither titles nor a category give title = key.
            /// </summary>
            private CachedResource CreateApplicationInfo(String key, Dictionary<Object, Object> properties)
            {
                if (properties != null)
                {
                    Object typeValue;
                    if (properties.TryGetValue(StringTable.ReadString(1850), out typeValue))
                    {
                        String type;
                        if (!String.IsNullOrEmpty(type = typeValue as String))
                        {
                            if (type == StringTable.ReadString(1881))
                            {
                                Object categoryValue;
                                String category;
                                if (!properties.TryGetValue(StringTable.ReadString(1890), out categoryValue) || String.IsNullOrEmpty(category = categoryValue as String))
                                {
                                    category = null;
                                }

                                Object titleValue;
                                String title;
                                if (!properties.TryGetValue(StringTable.ReadString(1927), out titleValue) || String.IsNullOrEmpty(title = titleValue as String))
                                {
                                    if (!properties.TryGetValue(StringTable.ReadString(1966), out titleValue) || String.IsNullOrEmpty(title = titleValue as String))
                                    {
                                        if (category != null)
                                        {
                                            title = category;
                                        }
                                        else
                                        {
                                            title = key;
                                        }
                                    }
                                }

                                Object authorValue;
                                String author;
                                if (!properties.TryGetValue(StringTable.ReadString(1991), out authorValue) || String.IsNullOrEmpty(author = authorValue as String))
                                {
                                    author = null;
                                }

                                Object locationValue;
                                String location;
                                if (!properties.TryGetValue(StringTable.ReadString(2010), out locationValue) || String.IsNullOrEmpty(location = locationValue as String))
                                {
                                    location = null;
                                }

                                Object tagsValue;
                                Object[] tagItems;
                                String[] tags;
                                // A tags value that is not an object array yields null tags; an
                                // array keeps only its non-empty strings, so an array with no
                                // strings yields an empty array rather than null.
                                if (!properties.TryGetValue(StringTable.ReadString(2019), out tagsValue) || (tagItems = tagsValue as Object[]) == null)
                                {
                                    tags = null;
                                }
                                else
                                {
                                    List<String> tagList = new List<String>(tagItems.Length);
                                    for (Int32 i = 0; i < tagItems.Length; i++)
                                    {
                                        String tag;
                                        if (!String.IsNullOrEmpty(tag = tagItems[i] as String))
                                        {
                                            tagList.Add(tag);
                                        }
                                    }

                                    tags = tagList.ToArray();
                                }

                                // The resource keeps a reference to this DeviceInfo along with its
                                // key.
                                CachedResource resource = new CachedResource(this, key);
                                resource.Title = title;
                                resource.Author = author;
                                resource.Location = location;
                                resource.Category = category;
                                resource.Tags = tags;
                                return resource;
                            }
                        }
                    }
                }

                return null;
            }

            public CachedResource GetApplication(String key)
            {
                return this.InvokeOnDispatcher<CachedResource, String>(this.FindApplication, key);
            }

            /// <summary>
            /// A null or empty key returns null without loading; otherwise the lookup goes through
            /// LoadApplications, which copies the whole cache on each call.
            /// </summary>
            private CachedResource FindApplication(String key)
            {
                CachedResource resource;
                if (!String.IsNullOrEmpty(key))
                {
                    Dictionary<String, CachedResource> applications = LoadApplications();
                    if (applications != null)
                    {
                        if (!applications.TryGetValue(key, out resource))
                        {
                            resource = null;
                        }
                    }
                    else
                    {
                        resource = null;
                    }
                }
                else
                {
                    resource = null;
                }

                return resource;
            }

            /// <summary>
            /// Runs SyncApplications on the dispatcher so it does not interleave with the other
            /// cache workers that also run there.
            /// </summary>
            private Boolean TrySyncApplications()
            {
                return this.InvokeOnDispatcher<Boolean>(this.SyncApplications);
            }

            /// <summary>
            /// When nothing is cached yet, this falls back to the first load and reports only
            /// whether it succeeded, raising no added or removed events. Otherwise it returns true
            /// only if a fresh lookup succeeded and was compared with the cache.
            /// </summary>
            private Boolean SyncApplications()
            {
                Boolean synced;
                if (applicationCache != null)
                {
                    if (CanRunLegacyCore())
                    {
                        DeviceHandle device = DeviceHandle;
                        IntPtr result;
                        Dictionary<String, Object> applications;
                        Dictionary<Object, Object> options = new Dictionary<Object, Object>();
                        options.Add(StringTable.ReadString(1850), StringTable.ReadString(1881));
                        if (AMDeviceLookupApplications(device, NativeBridge.DictionaryToCFDictionary(options), out result) == 0)
                        {
                            if ((applications = NativeBridge.ManagedDictionaryFromCF(result, true)) != null)
                            {
                                // The removal pass only reads applicationCache while enumerating
                                // it, so the additions happen in a separate pass over the fresh
                                // lookup; adding during this loop would break the enumeration.
                                foreach (KeyValuePair<String, CachedResource> cached in applicationCache)
                                {
                                    // A key missing from the fresh lookup is reported only if its
                                    // resource is not IsLoaded, and the entry stays in
                                    // applicationCache afterward.
                                    if (!applications.ContainsKey(cached.Key))
                                    {
                                        if (!cached.Value.IsLoaded)
                                        {
                                            cached.Value.MarkComplete();
                                            Logger.Log(StringTable.ReadString(2054) + cached.Value.Key, LogMessageLevel.Info);
                                            RaiseApplicationRemoved(cached.Value);
                                        }
                                    }
                                }

                                // Only keys new to the cache are added; an existing entry keeps
                                // its old CachedResource even if its properties have changed on
                                // the device.
                                foreach (KeyValuePair<String, Object> entry in applications)
                                {
                                    if (!applicationCache.ContainsKey(entry.Key))
                                    {
                                        Dictionary<Object, Object> properties = entry.Value as Dictionary<Object, Object>;
                                        CachedResource resource = CreateApplicationInfo(entry.Key, properties);
                                        if (CachedResource.AreNotEqual(resource, null))
                                        {
                                            applicationCache[entry.Key] = resource;
                                            Logger.Log(StringTable.ReadString(2196) + resource.Key, LogMessageLevel.Info);
                                            RaiseApplicationAdded(resource);
                                        }
                                    }
                                }

                                // Success means the comparison ran, even if no entry was added or
                                // removed.
                                synced = true;
                            }
                            else
                            {
                                synced = false;
                            }
                        }
                        else
                        {
                            synced = false;
                        }

                        // RefreshCore2 runs after every attempt that passed CanRunLegacyCore,
                        // matching LoadApplications.
                        RefreshCore2();
                    }
                    else
                    {
                        synced = false;
                    }
                }
                else
                {
                    synced = LoadApplications() != null;
                }

                return synced;
            }

            /// <summary>
            /// Uses the same compare-exchange loop as SessionOpened, over
            /// applicationRemovedHandlers.
            /// </summary>
            public event Common.Core.Action<DeviceInfo, CachedResource> ApplicationRemoved
            {
                add
                {
                    Common.Core.Action<DeviceInfo, CachedResource> current = applicationRemovedHandlers;
                    Common.Core.Action<DeviceInfo, CachedResource> previous;
                    do
                    {
                        previous = current;
                        Common.Core.Action<DeviceInfo, CachedResource> combined = (Common.Core.Action<DeviceInfo, CachedResource>)Delegate.Combine(previous, value);
                        current = Interlocked.CompareExchange(ref applicationRemovedHandlers, combined, previous);
                    } while (current != previous);
                }
                remove
                {
                    Common.Core.Action<DeviceInfo, CachedResource> current = applicationRemovedHandlers;
                    Common.Core.Action<DeviceInfo, CachedResource> previous;
                    do
                    {
                        previous = current;
                        Common.Core.Action<DeviceInfo, CachedResource> combined = (Common.Core.Action<DeviceInfo, CachedResource>)Delegate.Remove(previous, value);
                        current = Interlocked.CompareExchange(ref applicationRemovedHandlers, combined, previous);
                    } while (current != previous);
                }
            }

            /// <summary>
            /// Each notification runs the handlers on a new background thread, so the dispatcher
            /// does not wait for them, the order of concurrent notifications is not fixed, and the
            /// thread does not keep the process alive.
            /// </summary>
            private void RaiseApplicationRemoved(CachedResource resource)
            {
                Common.Core.Action<DeviceInfo, CachedResource> handler = applicationRemovedHandlers;
                if (handler != null)
                {
                    Thread worker = new Thread(delegate()
                    {
                        handler(this, resource);
                    });
                    worker.IsBackground = true;
                    worker.Start();
                }
            }

            /// <summary>
            /// Uses the same compare-exchange loop as SessionOpened, over applicationAddedHandlers.
            /// </summary>
            public event Common.Core.Action<DeviceInfo, CachedResource> ApplicationAdded
            {
                add
                {
                    Common.Core.Action<DeviceInfo, CachedResource> current = applicationAddedHandlers;
                    Common.Core.Action<DeviceInfo, CachedResource> previous;
                    do
                    {
                        previous = current;
                        Common.Core.Action<DeviceInfo, CachedResource> combined = (Common.Core.Action<DeviceInfo, CachedResource>)Delegate.Combine(previous, value);
                        current = Interlocked.CompareExchange(ref applicationAddedHandlers, combined, previous);
                    } while (current != previous);
                }
                remove
                {
                    Common.Core.Action<DeviceInfo, CachedResource> current = applicationAddedHandlers;
                    Common.Core.Action<DeviceInfo, CachedResource> previous;
                    do
                    {
                        previous = current;
                        Common.Core.Action<DeviceInfo, CachedResource> combined = (Common.Core.Action<DeviceInfo, CachedResource>)Delegate.Remove(previous, value);
                        current = Interlocked.CompareExchange(ref applicationAddedHandlers, combined, previous);
                    } while (current != previous);
                }
            }

            /// <summary>
            /// Dispatches the handlers on a new background thread, as RaiseApplicationRemoved does.
            /// </summary>
            private void RaiseApplicationAdded(CachedResource resource)
            {
                Common.Core.Action<DeviceInfo, CachedResource> handler = applicationAddedHandlers;
                if (handler != null)
                {
                    Thread worker = new Thread(delegate()
                    {
                        handler(this, resource);
                    });
                    worker.IsBackground = true;
                    worker.Start();
                }
            }

            internal DeviceApplication GetDevice()
            {
                return this.InvokeOnDispatcher<DeviceApplication>(this.CreateDevice);
            }

            /// <summary>
            /// An existing object in selfReference.Target is returned as is; otherwise creation is
            /// attempted, and a failure or exception stores null, so the next call tries again.
            /// RefreshCore2 runs after each creation attempt.
            /// </summary>
            private DeviceApplication CreateDevice()
            {
                DeviceApplication device = (DeviceApplication)selfReference.Target;
                if (device == null)
                {
                    try
                    {
                        if (CanRunLegacyCore())
                        {
                            device = DeviceApplication.Create(this);
                        }
                        else
                        {
                            device = null;
                        }
                    }
                    catch (Exception)
                    {
                        device = null;
                    }

                    RefreshCore2();
                    selfReference.Target = device;
                }

                return device;
            }

            internal HostConnection DeviceWatcherHandle
            {
                get
                {
                    return deviceWatcher;
                }
            }

            public Boolean IsReady()
            {
                return this.InvokeOnDispatcher<Boolean>(this.CheckReady);
            }

            /// <summary>
            /// IsVersionSupportedCore must return true, with null counting as false, before Connect
            /// is tried. For example, a null result returns false without any connection attempt,
            /// and a true result returns whatever deviceWatcher.Connect returns.
            /// </summary>
            private Boolean CheckReady()
            {
                Nullable<Boolean> supported = IsVersionSupportedCore();
                if (supported.GetValueOrDefault() && supported.HasValue)
                {
                    return deviceWatcher.Connect();
                }

                return false;
            }
        }
    }
