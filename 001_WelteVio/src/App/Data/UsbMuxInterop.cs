/*
 * Wraps a file-transfer connection to a mobile device and exposes directory listing, file
 * metadata, create, rename, delete, timestamp and whole-file stream copies over it. The connection
 * is opened either as a secure service or as a per-app container. Each public member passes its
 * private Core counterpart to device.InvokeOnDispatcher, and Core methods call one another
 * directly, so compound work such as recursive deletion or open-copy-close runs inside one
 * dispatched call. Most requests are built as native operation objects and run by
 * IsOperationSuccessfulCore on the shared connection handle; their result objects are then
 * converted into string dictionaries or lists. Open streams are tracked per path in openFiles, so
 * CloseCore can close them all before it closes the connection.
 */
namespace App.Data {
    /// <summary>
    /// Instances come only from the private constructor, reached through Open and CreateConnection.
    /// connectionHandle is zero after Close, and the openFiles map is read and changed only by Core
    /// methods.
    /// </summary>
    public sealed class AfcClient : DeviceServiceBase {
        /// <summary>
        /// Native entry points from the device library, all using the cdecl convention.
        /// CreateConnection uses the create variant of the per-app container service below, which
        /// returns an AFC connection directly instead of a service connection.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceStartHouseArrestService", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int AMDeviceStartHouseArrestService(DeviceHandle device, nint bundleId, nint options, out nint serviceConnection, int flags);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceCreateHouseArrestService", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int AMDeviceCreateHouseArrestService(DeviceHandle device, nint bundleId, nint options, out nint afcConnection);
        /// <summary>
        /// Connection-level calls for validity, close and creation from a raw socket.
        /// IsConnectionValidCore reads a zero return from AFCConnectionIsValid as an invalid
        /// connection.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionOpen", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int AFCConnectionOpen(nint sessionHandle, uint ioTimeout, out nint connection);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionIsValid", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int AFCConnectionIsValid(nint connection);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionInvalidate", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int AFCConnectionInvalidate(nint connection);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionClose", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int AFCConnectionClose(nint connection);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionCreate", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern nint AFCConnectionCreate(nint allocator, int socket, bool closeOnInvalidate, nint callback, nint context);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionCopyLastErrorInfo", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern nint AFCConnectionCopyLastErrorInfo(nint connection);
        /// <summary>
        /// These three calls form the round trip behind IsOperationSuccessfulCore and the Core
        /// methods: run an operation on the connection, check its status, then take its result
        /// object.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionProcessOperation", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int AFCConnectionProcessOperation(nint connection, nint operation, double timeout);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationGetResultStatus", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int AFCOperationGetResultStatus(nint operation);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationGetResultObject", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern nint AFCOperationGetResultObject(nint operation);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDeviceInfoOpen", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int AFCDeviceInfoOpen(nint connection, out nint info);
        /// <summary>
        /// The AFCOperationCreate* constructors build request objects. Every call in this class
        /// passes zero for allocator and context, and path arguments are native strings made by
        /// NativeBridge.CreateStringRef.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateGetDeviceInfo", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern nint AFCOperationCreateGetDeviceInfo(nint allocator, nint context);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileInfoOpen", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int AFCFileInfoOpen(nint connection, byte[] path, out nint info);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateGetFileInfo", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern nint AFCOperationCreateGetFileInfo(nint allocator, nint pathRef, nint context);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateGetSizeOfPathContents", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern nint AFCOperationCreateGetSizeOfPathContents(nint allocator, nint pathRef, nint context);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDirectoryOpen", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int AFCDirectoryOpen(nint connection, byte[] path, out nint directory);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDirectoryRead", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int AFCDirectoryRead(nint connection, nint directory, out nint entry);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDirectoryClose", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int AFCDirectoryClose(nint connection, nint directory);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateReadDirectory", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern nint AFCOperationCreateReadDirectory(nint allocator, nint pathRef, nint context);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDirectoryCreate", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int AFCDirectoryCreate(nint connection, byte[] path);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateMakeDirectory", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern nint AFCOperationCreateMakeDirectory(nint allocator, nint pathRef, nint context);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCRenamePath", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int AFCRenamePath(nint connection, byte[] oldPath, byte[] newPath);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateRenamePath", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern nint AFCOperationCreateRenamePath(nint allocator, nint oldPathRef, nint newPathRef, nint context);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCRemovePath", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int AFCRemovePath(nint connection, byte[] path);
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateRemovePath", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern nint AFCOperationCreateRemovePath(nint allocator, nint pathRef, nint context);
        /// <summary>
        /// modTime is nanoseconds since 1970-01-01, as computed in SetModificationTimeCore.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateSetModTime", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern nint AFCOperationCreateSetModTime(nint allocator, nint pathRef, ulong modTime, nint context);
        /// <summary>
        /// Names offered to callers. CreateConnection itself compares path with string-table
        /// entries, not with these constants.
        /// </summary>
        public const string AfcServiceName = "com.apple.afc";
        public const string Afc2ServiceName = "com.apple.afc2";
        public const string AllAppsDomain = "AllApps";
        /// <summary>
        /// The service or app identifier given to Open, stored as given; it is the same value
        /// handed to the native layer when connecting.
        /// </summary>
        private string filePath;
        /// <summary>
        /// Native connection used by every operation. CloseCore closes it and resets it to zero, so
        /// a second Close does nothing.
        /// </summary>
        private nint connectionHandle = System.IntPtr.Zero;
        /// <summary>
        /// Streams opened through OpenFileCore, keyed by the path they were opened with. One path
        /// may hold several streams, and its entry is removed once its list becomes empty.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<AfcFileStream>> openFiles = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<AfcFileStream>>();
        /// <summary>
        /// sessionHandle is the secure service connection in the service branch and zero in the
        /// container branch.
        /// </summary>
        private AfcClient(DeviceInfo device, string filePath, nint sessionHandle, nint connectionHandle)
            : base(device, sessionHandle) {
            this.filePath = filePath;
            this.connectionHandle = connectionHandle;
        }
        public string FilePath {
            get {
                return filePath;
            }
            private set {
                filePath = value;
            }
        }
        internal nint ConnectionHandle {
            get {
                return connectionHandle;
            }
        }
        /// <summary>
        /// Validates arguments, then builds the connection through the dispatcher. A null device or
        /// an empty path throws ArgumentNullException, and a device whose IsServiceAvailable is
        /// false throws ArgumentException. A failed connection returns null instead of throwing.
        /// </summary>
        internal static AfcClient Open(DeviceInfo device, string path) {
            if (device == null) {
                throw new System.ArgumentNullException(StringTable.ReadString(21240));
            }
            if (!device.IsServiceAvailable) {
                throw new System.ArgumentException(StringTable.ReadString(21253), StringTable.ReadString(21240));
            }
            if (string.IsNullOrEmpty(path)) {
                throw new System.ArgumentNullException(StringTable.ReadString(21326));
            }
            // The Common.Core Func types list the result type first and the argument types after
            // it, as here for CreateConnection(DeviceInfo, string) returning AfcClient.
            return device.InvokeOnDispatcher(
                (Common.Core.Func<AfcClient, DeviceInfo, string>)CreateConnection, 
                device, 
                path
            );
        }
        /// <summary>
        /// Takes one of two routes. When path equals either of two string-table entries, it is
        /// started as a secure service: the service's socket is wrapped in an AFC connection, and
        /// that connection is given the service's secure I/O context. Any other path is opened
        /// through the per-app container service. A nonzero status, a zero socket or a zero
        /// connection at any step yields null.
        /// </summary>
        private static AfcClient CreateConnection(DeviceInfo device, string path) {
            AfcClient client;
            nint serviceConnection, connection;
            if (path == StringTable.ReadString(1040) || path == StringTable.ReadString(289)) {
                if (DeviceServiceBase.AMDeviceSecureStartService(device.DeviceHandle, NativeBridge.CreateStringRef(path), 0, out serviceConnection) == 0) {
                    int socket = DeviceServiceBase.AMDServiceConnectionGetSocket(serviceConnection);
                    if (socket != 0) {
                        // The socket is wrapped with no callback or context. serviceConnection is
                        // kept as the session handle next to the new connection.
                        connection = AFCConnectionCreate(System.IntPtr.Zero, socket, false, System.IntPtr.Zero, System.IntPtr.Zero);
                        if (connection != System.IntPtr.Zero) {
                            nint secureContext = DeviceServiceBase.AMDServiceConnectionGetSecureIOContext(serviceConnection);
                            // The secure context must be accepted with status zero before a client
                            // is built; otherwise the result is null.
                            if (DeviceServiceBase.AFCConnectionSetSecureContext(connection, secureContext) == 0) {
                                client = new AfcClient(device, path, serviceConnection, connection);
                            } else {
                                client = null;
                            }
                        } else {
                            client = null;
                        }
                    } else {
                        client = null;
                    }
                } else {
                    client = null;
                }
            } else if (AMDeviceCreateHouseArrestService(device.DeviceHandle, NativeBridge.CreateStringRef(path), System.IntPtr.Zero, out connection) == 0) {
                client = new AfcClient(device, path, System.IntPtr.Zero, connection);
            } else {
                client = null;
            }
            return client;
        }
        /// <summary>
        /// True when the native validity check returns nonzero for the current handle.
        /// </summary>
        internal bool IsConnectionValid() {
            return device.InvokeOnDispatcher(new Common.Core.Func<bool>(IsConnectionValidCore));
        }
        private bool IsConnectionValidCore() {
            return !(AFCConnectionIsValid(connectionHandle) == 0);
        }
        internal void Close() {
            device.InvokeOnDispatcher(new Common.Core.Action(CloseCore));
        }
        /// <summary>
        /// Closes every tracked stream first and the connection last. When the handle is already
        /// zero, nothing is done.
        /// </summary>
        private void CloseCore() {
            if (connectionHandle != System.IntPtr.Zero) {
                // The keys are copied first because CloseAllFilesCore removes entries from
                // openFiles, and removing from a Dictionary while enumerating its Keys throws
                // InvalidOperationException.
                System.Collections.Generic.List<string> paths = new System.Collections.Generic.List<string>((System.Collections.Generic.IEnumerable<string>)openFiles.Keys);
                int index = 0;
                while (index < paths.Count) {
                    CloseAllFilesCore(paths[index]);
                    index++;
                }
                AFCConnectionClose(connectionHandle);
                connectionHandle = System.IntPtr.Zero;
            }
        }
        /// <summary>
        /// Reads a numeric device-info value under a string-table key. If the info is null, the key
        /// is missing or the text does not parse as ulong, it returns 8589934592 (2^33). Each call
        /// sends a new device-info request.
        /// </summary>
        public ulong GetReadChunkLimit() {
            System.Collections.Generic.Dictionary<string, string> info = GetDeviceInfo();
            string text = null;
            ulong limit;
            if (info == null || (!info.TryGetValue(StringTable.ReadString(21343), out text) || !ulong.TryParse(text, out limit))) {
                limit = 8589934592L;
            }
            return limit;
        }
        /// <summary>
        /// Same lookup as GetReadChunkLimit under a different key, with a fallback of 4294967296
        /// (2^32).
        /// </summary>
        public ulong GetWriteChunkLimit() {
            System.Collections.Generic.Dictionary<string, string> info = GetDeviceInfo();
            string text = null;
            ulong limit;
            if (info == null || (!info.TryGetValue(StringTable.ReadString(21368), out text) || !ulong.TryParse(text, out limit))) {
                limit = 4294967296L;
            }
            return limit;
        }
        public System.Collections.Generic.Dictionary<string, string> GetDeviceInfo() {
            return device.InvokeOnDispatcher(new Common.Core.Func<System.Collections.Generic.Dictionary<string, string>>(GetDeviceInfoCore));
        }
        /// <summary>
        /// Returns null when the operation can't be created, fails, or its result can't be
        /// converted. Otherwise it copies only the entries whose key and value are both strings, so
        /// values of any other type are dropped.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> GetDeviceInfoCore() {
            System.Collections.Generic.Dictionary<string, string> result = null;
            nint operation = AFCOperationCreateGetDeviceInfo(System.IntPtr.Zero, System.IntPtr.Zero);
            if (operation != System.IntPtr.Zero) {
                if (IsOperationSuccessful(operation)) {
                    nint resultObject = AFCOperationGetResultObject(operation);
                    System.Collections.Generic.Dictionary<object, object> values = NativeBridge.ObjectDictionaryFromCF(resultObject, true);
                    if (values != null) {
                        result = new System.Collections.Generic.Dictionary<string, string>();
                        foreach (System.Collections.Generic.KeyValuePair<object, object> entry in values) {
                            string key = entry.Key as string;
                            string value = entry.Value as string;
                            if (key != null && value != null) {
                                result[key] = value;
                            }
                        }
                    }
                }
            }
            return result;
        }
        public System.Collections.Generic.List<string> ListDirectory(string path) {
            return device.InvokeOnDispatcher(new Common.Core.Func<System.Collections.Generic.List<string>, string>(ListDirectoryCore), path);
        }
        /// <summary>
        /// Returns the entry names of a directory, or null on any failure; an empty directory gives
        /// an empty list. Items that are not strings are skipped.
        /// </summary>
        private System.Collections.Generic.List<string> ListDirectoryCore(string path) {
            System.Collections.Generic.List<string> entries = null;
            nint pathRef = NativeBridge.CreateStringRef(path);
            nint operation = AFCOperationCreateReadDirectory(System.IntPtr.Zero, pathRef, System.IntPtr.Zero);
            if (operation != System.IntPtr.Zero) {
                if (IsOperationSuccessful(operation)) {
                    nint resultObject = AFCOperationGetResultObject(operation);
                    object[] items = NativeBridge.ArrayToObjects(resultObject, true);
                    if (items != null) {
                        entries = new System.Collections.Generic.List<string>();
                        for (int index = 0; index < items.Length; index++) {
                            string name = items[index] as string;
                            if (name != null) {
                                // Names equal to either of these two string-table entries never
                                // reach callers, including the recursion in
                                // DeleteDirectoryTreeCore.
                                if (name != StringTable.ReadString(21391)) {
                                    if (name != StringTable.ReadString(21394)) {
                                        entries.Add(name);
                                    }
                                }
                            }
                        }
                    }
                }
                NativeBridge.ReleaseCFObject(pathRef);
            }
            return entries;
        }
        /// <summary>
        /// Returns the entry's attributes as strings, with links followed; null if the path can't
        /// be queried.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> GetFileInfo(string path) {
            return device.InvokeOnDispatcher(new Common.Core.Func<System.Collections.Generic.Dictionary<string, string>, string>(GetFileInfoCore), path);
        }
        private System.Collections.Generic.Dictionary<string, string> GetFileInfoCore(string path) {
            return GetFileInfoCore(path, 0);
        }
        /// <summary>
        /// Builds the attribute dictionary the same way GetDeviceInfoCore does. If the type marks a
        /// link and a target attribute exists, the result is replaced by the target's info, and the
        /// target is recorded under a marker key unless that key is already present. Example: A
        /// links to B, B to C, and C is a file. The C call returns C's info, the B level adds
        /// marker=C, and the A level finds the marker and leaves it, so the caller gets C's
        /// attributes tagged with C.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> GetFileInfoCore(string path, int linkDepth) {
            System.Collections.Generic.Dictionary<string, string> result = null;
            nint pathRef = NativeBridge.CreateStringRef(path);
            nint operation = AFCOperationCreateGetFileInfo(System.IntPtr.Zero, pathRef, System.IntPtr.Zero);
            if (operation != System.IntPtr.Zero) {
                if (IsOperationSuccessful(operation)) {
                    nint resultObject = AFCOperationGetResultObject(operation);
                    System.Collections.Generic.Dictionary<object, object> values = NativeBridge.ObjectDictionaryFromCF(resultObject, true);
                    if (values != null) {
                        result = new System.Collections.Generic.Dictionary<string, string>();
                        string fileType, linkTarget;
                        foreach (System.Collections.Generic.KeyValuePair<object, object> entry in values) {
                            string key = entry.Key as string;
                            string value = entry.Value as string;
                            if (key != null && value != null) {
                                result[key] = value;
                            }
                        }
                        if (result.TryGetValue(StringTable.ReadString(21399), out fileType)) {
                            // a link is followed as deep as Linux follows links in one lookup, so that a cycle ends
                            if (fileType == StringTable.ReadString(21414) && linkDepth < 40) {
                                if (result.TryGetValue(StringTable.ReadString(21429), out linkTarget)) {
                                    // If the target can't be queried, result becomes null and the
                                    // link's own attributes are lost. At depth 40 this branch is
                                    // skipped and the link's own attributes are returned.
                                    result = GetFileInfoCore(linkTarget, linkDepth + 1);
                                    if (result != null) {
                                        // DeleteDirectoryTreeCore checks this marker to tell a
                                        // followed link from a real directory.
                                        if (!result.ContainsKey(StringTable.ReadString(21450))) {
                                            result.Add(StringTable.ReadString(21450), linkTarget);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                NativeBridge.ReleaseCFObject(pathRef);
            }
            return result;
        }
        /// <summary>
        /// False for null info or a missing type attribute. Because GetFileInfo follows links, a
        /// link to a directory also passes this test.
        /// </summary>
        public static bool IsDirectoryInfo(System.Collections.Generic.Dictionary<string, string> info) {
            string fileType;
            return info != null
                && info.TryGetValue(StringTable.ReadString(21399), out fileType)
                && fileType == StringTable.ReadString(21467);
        }
        /// <summary>
        /// Same test as IsDirectoryInfo against the regular-file type value, so a followed link to
        /// a file also passes.
        /// </summary>
        public static bool IsRegularFileInfo(System.Collections.Generic.Dictionary<string, string> info) {
            string fileType;
            return info != null
                && info.TryGetValue(StringTable.ReadString(21399), out fileType)
                && fileType == StringTable.ReadString(21482);
        }
        /// <summary>
        /// Returns 0 for null info, anything that is not a regular file, a missing size or text
        /// that doesn't parse. For example, a directory reports 0 even when it has a size
        /// attribute.
        /// </summary>
        public static ulong GetFileSize(System.Collections.Generic.Dictionary<string, string> info) {
            ulong size = 0UL;
            string sizeText;
            if (IsRegularFileInfo(info) && info.TryGetValue(StringTable.ReadString(6765), out sizeText)) {
                if (!ulong.TryParse(sizeText, out size)) {
                    size = 0UL;
                }
            }
            return size;
        }
        /// <summary>
        /// Tries one time attribute and then a second one. Each is read as nanoseconds since
        /// 1970-01-01 and divided by 1e9; for example, 1500000000000000000 becomes 1500000000
        /// seconds after the epoch. Returns null when neither one parses. The resulting DateTime
        /// has Kind Unspecified.
        /// </summary>
        public static System.Nullable<System.DateTime> GetModifiedTime(System.Collections.Generic.Dictionary<string, string> info) {
            System.DateTime epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
            string text;
            ulong nanoseconds;
            if (info.TryGetValue(StringTable.ReadString(21497), out text) && ulong.TryParse(text, out nanoseconds)) {
                return new System.Nullable<System.DateTime>(epoch.AddSeconds(nanoseconds / 1e+009));
            }
            if (info.TryGetValue(StringTable.ReadString(21514), out text) && ulong.TryParse(text, out nanoseconds)) {
                return new System.Nullable<System.DateTime>(epoch.AddSeconds(nanoseconds / 1e+009));
            }
            return default(System.Nullable<System.DateTime>);
        }
        public bool CreateDirectory(string path) {
            return device.InvokeOnDispatcher(new Common.Core.Func<bool, string>(CreateDirectoryCore), path);
        }
        /// <summary>
        /// True only when the make-directory operation is created and both the processing call and
        /// its result status return zero.
        /// </summary>
        private bool CreateDirectoryCore(string path) {
            bool success = false;
            nint pathRef = NativeBridge.CreateStringRef(path);
            nint operation = AFCOperationCreateMakeDirectory(System.IntPtr.Zero, pathRef, System.IntPtr.Zero);
            if (operation != System.IntPtr.Zero) {
                success = IsOperationSuccessful(operation);
                NativeBridge.ReleaseCFObject(operation);
                NativeBridge.ReleaseCFObject(pathRef);
            }
            return success;
        }
        public bool DeleteFile(string path) {
            return device.InvokeOnDispatcher(new Common.Core.Func<bool, string>(DeleteFileCore), path);
        }
        /// <summary>
        /// Removes a single path with one remove operation. DeleteDirectoryTreeCore uses it for
        /// files, links and each emptied directory.
        /// </summary>
        private bool DeleteFileCore(string path) {
            bool success = false;
            nint pathRef = NativeBridge.CreateStringRef(path);
            nint operation = AFCOperationCreateRemovePath(System.IntPtr.Zero, pathRef, System.IntPtr.Zero);
            if (operation != System.IntPtr.Zero) {
                success = IsOperationSuccessful(operation);
                NativeBridge.ReleaseCFObject(operation);
                NativeBridge.ReleaseCFObject(pathRef);
            }
            return success;
        }
        public bool DeleteDirectoryTree(string path) {
            return device.InvokeOnDispatcher(new Common.Core.Func<bool, string>(DeleteDirectoryTreeCore), path);
        }
        /// <summary>
        /// Removes depth first. It lists path, removes each child (recursing into real directories)
        /// and removes path last, only if every child succeeded; the loop stops at the first
        /// failure. Example: directory a holds file f and directory d with file g. a/f is removed,
        /// the recursion removes a/d/g and then a/d, and finally a is removed. A path that can't be
        /// listed returns false, and nothing is removed.
        /// </summary>
        private bool DeleteDirectoryTreeCore(string path) {
            bool success = true;
            System.Collections.Generic.List<string> entries = ListDirectoryCore(path);
            if (entries != null) {
                int index = 0;
                while (index < entries.Count && success != false) {
                    // entries holds bare names, so each child path is built by joining with a
                    // separator taken from the string table.
                    string entryPath = path + StringTable.ReadString(6438) + entries[index];
                    System.Collections.Generic.Dictionary<string, string> info = GetFileInfoCore(entryPath);
                    // a link to a directory is removed itself, not emptied
                    if (IsDirectoryInfo(info) && !info.ContainsKey(StringTable.ReadString(21450))) {
                        success &= DeleteDirectoryTreeCore(entryPath);
                    } else {
                        // Reached for files, followed links and entries of any other type. Entries
                        // whose info is null or of another type are left in place without changing
                        // success, and the final removal of path is still attempted.
                        if (IsRegularFileInfo(info) || IsDirectoryInfo(info)) {
                            success &= DeleteFileCore(entryPath);
                        }
                    }
                    index++;
                }
            } else {
                success = false;
            }
            if (success) {
                success &= DeleteFileCore(path);
            }
            return success;
        }
        public bool RenameFile(string oldPath, string newPath) {
            return device.InvokeOnDispatcher(new Common.Core.Func<bool, string, string>(RenameFileCore), oldPath, newPath);
        }
        /// <summary>
        /// Converts both paths to native strings and runs one rename operation. Returns true only
        /// when it processes with status zero.
        /// </summary>
        private bool RenameFileCore(string oldPath, string newPath) {
            bool success = false;
            nint oldPathRef = NativeBridge.CreateStringRef(oldPath);
            nint newPathRef = NativeBridge.CreateStringRef(newPath);
            nint operation = AFCOperationCreateRenamePath(System.IntPtr.Zero, oldPathRef, newPathRef, System.IntPtr.Zero);
            if (operation != System.IntPtr.Zero) {
                success = IsOperationSuccessful(operation);
                NativeBridge.ReleaseCFObject(operation);
                NativeBridge.ReleaseCFObject(oldPathRef);
                NativeBridge.ReleaseCFObject(newPathRef);
            }
            return success;
        }
        public bool SetModificationTime(string path, System.DateTime modificationTime) {
            return device.InvokeOnDispatcher(new Common.Core.Func<bool, string, System.DateTime>(SetModificationTimeCore), path, modificationTime);
        }
        /// <summary>
        /// Converts the time to nanoseconds since 1970-01-01 as TotalSeconds times 1e9, ignoring
        /// DateTime.Kind; for example, 2.5 seconds after the epoch gives 2500000000.
        /// </summary>
        private bool SetModificationTimeCore(string path, System.DateTime modificationTime) {
            bool success = false;
            nint pathRef = NativeBridge.CreateStringRef(path);
            ulong modTime = (ulong)((modificationTime - new System.DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds * 1e+009);
            nint operation = AFCOperationCreateSetModTime(System.IntPtr.Zero, pathRef, modTime, System.IntPtr.Zero);
            if (operation != System.IntPtr.Zero) {
                success = IsOperationSuccessful(operation);
                NativeBridge.ReleaseCFObject(operation);
                NativeBridge.ReleaseCFObject(pathRef);
            }
            return success;
        }
        public AfcFileStream OpenFile(string path, System.IO.FileAccess access, System.IO.FileShare share, System.IO.FileMode mode) {
            // The trailing null is the stream-factory argument that OpenFileCore passes to
            // AfcFileStream.Open.
            return device.InvokeOnDispatcher(new Common.Core.Func<AfcFileStream, string, System.IO.FileAccess, System.IO.FileShare, System.IO.FileMode, Common.Core.Func<AfcFileStream, AfcClient, string, nint, bool, bool, System.IO.FileShare>>(OpenFileCore), path, access, share, mode, null);
        }
        /// <summary>
        /// Puts the truncate flag in an OpenFileContext whose CreateFileStream becomes the factory,
        /// so the stream is built as a RangeCachingStream carrying that flag.
        /// </summary>
        public AfcFileStream OpenFileWithTruncate(string path, System.IO.FileAccess access, System.IO.FileShare share, System.IO.FileMode mode, bool truncate) {
            OpenFileContext context = new OpenFileContext();
            context.Truncate = truncate;
            return device.InvokeOnDispatcher(new Common.Core.Func<AfcFileStream, string, System.IO.FileAccess, System.IO.FileShare, System.IO.FileMode, Common.Core.Func<AfcFileStream, AfcClient, string, nint, bool, bool, System.IO.FileShare>>(OpenFileCore), path, access, share, mode, context.CreateFileStream);
        }
        /// <summary>
        /// Returns null when AfcFileStream.Open returns null or throws. Each opened stream is
        /// appended to its path's list in openFiles, so opening the same path twice tracks both
        /// streams.
        /// </summary>
        private AfcFileStream OpenFileCore(string path, System.IO.FileAccess access, System.IO.FileShare share, System.IO.FileMode mode, Common.Core.Func<AfcFileStream, AfcClient, string, nint, bool, bool, System.IO.FileShare> streamFactory) {
            AfcFileStream file;
            try {
                file = AfcFileStream.Open(this, path, access, share, mode, streamFactory);
                if (file != null) {
                    System.Collections.Generic.List<AfcFileStream> files;
                    if (openFiles.TryGetValue(path, out files)) {
                        files.Add(file);
                    } else {
                        files = new System.Collections.Generic.List<AfcFileStream>();
                        files.Add(file);
                        openFiles.Add(path, files);
                    }
                }
            } catch (System.Exception) {
                file = null;
            }
            return file;
        }
        /// <summary>
        /// Opens the file for reading, copies it into output and closes it, all within one
        /// dispatched call. Returns false when the open fails or anything throws.
        /// </summary>
        public bool ReadFileToStream(string path, System.IO.Stream output, int chunkSize = 4096, bool rewind = false, Common.Core.Synchronization.CancelationObject cancelation = null) {
            return device.InvokeOnDispatcher(new Common.Core.Func<bool, string, System.IO.Stream, int, bool, Common.Core.Synchronization.CancelationObject>(ReadFileToStreamCore), path, output, chunkSize, rewind, cancelation);
        }
        private bool ReadFileToStreamCore(string path, System.IO.Stream output, int chunkSize, bool rewind, Common.Core.Synchronization.CancelationObject cancelation = null) {
            bool success;
            try {
                // Core methods are called directly, so the open, the copy and the close all run
                // inside the single dispatched call.
                AfcFileStream file = OpenFileCore(path, System.IO.FileAccess.Read, System.IO.FileShare.None, System.IO.FileMode.Open, null);
                if (file != null) {
                    success = ReadStreamCore(file, output, chunkSize, rewind, cancelation);
                    CloseFileCore(file);
                } else {
                    success = false;
                }
            } catch {
                success = false;
            }
            return success;
        }
        public bool ReadFileToStream(AfcFileStream file, System.IO.Stream output, int chunkSize = 4096, bool rewind = false, Common.Core.Synchronization.CancelationObject cancelation = null) {
            return device.InvokeOnDispatcher(new Common.Core.Func<bool, AfcFileStream, System.IO.Stream, int, bool, Common.Core.Synchronization.CancelationObject>(ReadStreamCore), file, output, chunkSize, rewind, cancelation);
        }
        /// <summary>
        /// Copies the file in chunks of at most chunkSize bytes from offset 0, bounded by the
        /// file's reported size, and raises Progress after each chunk. Example: a size of 10000
        /// with chunkSize 4096 reads 4096, 4096 and then 1808; the count then becomes 0 and the
        /// loop ends with success. A failed read, an exception, or a cancellation seen before or
        /// after any chunk gives false. SetFinished runs in every case.
        /// </summary>
        private bool ReadStreamCore(AfcFileStream file, System.IO.Stream output, int chunkSize, bool rewind, Common.Core.Synchronization.CancelationObject cancelation) {
            // A fresh CancelationObject is made when none is passed, so the loop and SetFinished
            // need no null checks.
            if (cancelation == null) {
                cancelation = new Common.Core.Synchronization.CancelationObject();
            }
            bool success;
            try {
                if (file != null) {
                    long total = file.GetFileInfoSize();
                    // rewind resets output only when it can seek; output that can't seek is
                    // written from its current position.
                    if (rewind) {
                        if (output.CanSeek) {
                            output.Position = 0;
                        }
                    }
                    bool keepGoing = !cancelation.IsCancelationRequested;
                    long position = 0;
                    int count = total - position > chunkSize ? chunkSize : (int)(total - position);
                    while (count > 0 && keepGoing != false) {
                        byte[] buffer;
                        if (file.ReadBlock(position, (uint)count, out buffer)) {
                            // The position advances by buffer.Length, which is the amount
                            // ReadBlock actually returned, so a short block is followed by a read
                            // at the right offset.
                            output.Write(buffer, 0, buffer.Length);
                            position += buffer.Length;
                            count = total - position >= chunkSize ? chunkSize : (int)(total - position);
                            keepGoing = !cancelation.IsCancelationRequested;
                            OnProgress(file.FilePath, (uint)buffer.Length, position, total);
                        } else {
                            keepGoing = false;
                        }
                    }
                    success = keepGoing;
                } else {
                    success = false;
                }
            } catch {
                success = false;
            }
            cancelation.SetFinished();
            return success;
        }
        /// <summary>
        /// Unlike ReadFileToStream, only the open and close go through the dispatched wrappers. The
        /// copy runs through ReadStreamCore without InvokeOnDispatcher.
        /// </summary>
        public bool ReadFileToStreamDirect(string path, System.IO.Stream output, int chunkSize = 4096, bool rewind = false, Common.Core.Synchronization.CancelationObject cancelation = null) {
            bool success;
            try {
                AfcFileStream file = OpenFile(path, System.IO.FileAccess.Read, System.IO.FileShare.None, System.IO.FileMode.Open);
                if (file != null) {
                    success = ReadFileToStreamDirect(file, output, chunkSize, rewind, cancelation);
                    CloseFile(file);
                } else {
                    success = false;
                }
            } catch {
                success = false;
            }
            return success;
        }
        public bool ReadFileToStreamDirect(AfcFileStream file, System.IO.Stream output, int chunkSize = 4096, bool rewind = false, Common.Core.Synchronization.CancelationObject cancelation = null) {
            return ReadStreamCore(file, output, chunkSize, rewind, cancelation);
        }
        public bool WriteFileFromStream(string path, System.IO.Stream input, int chunkSize = 4096, bool rewind = true, Common.Core.Synchronization.CancelationObject cancelation = null) {
            return device.InvokeOnDispatcher(new Common.Core.Func<bool, string, System.IO.Stream, int, bool, Common.Core.Synchronization.CancelationObject>(WriteFileFromStreamCore), path, input, chunkSize, rewind, cancelation);
        }
        /// <summary>
        /// Opens path for writing with FileMode.Create, copies input into it and closes it, all
        /// within one dispatched call. Returns false when the open fails or anything throws.
        /// </summary>
        private bool WriteFileFromStreamCore(string path, System.IO.Stream input, int chunkSize, bool rewind, Common.Core.Synchronization.CancelationObject cancelation = null) {
            bool success;
            try {
                AfcFileStream file = OpenFileCore(path, System.IO.FileAccess.Write, System.IO.FileShare.None, System.IO.FileMode.Create, null);
                if (file != null) {
                    success = WriteStreamCore(file, input, chunkSize, rewind, cancelation);
                    CloseFileCore(file);
                } else {
                    success = false;
                }
            } catch {
                success = false;
            }
            return success;
        }
        public bool WriteFileFromStream(AfcFileStream file, System.IO.Stream input, int chunkSize = 4096, bool rewind = true, Common.Core.Synchronization.CancelationObject cancelation = null) {
            return device.InvokeOnDispatcher(new Common.Core.Func<bool, AfcFileStream, System.IO.Stream, int, bool, Common.Core.Synchronization.CancelationObject>(WriteStreamCore), file, input, chunkSize, rewind, cancelation);
        }
        /// <summary>
        /// Reads input in chunks of up to chunkSize and writes each one at the running offset,
        /// starting at 0. Example: 5000 bytes with chunkSize 4096 are written as 4096 bytes at 0
        /// and 904 at 4096. The loop stops at end of input, on a failed WriteBlock, or when
        /// cancellation is seen. Success means it stopped at end of input.
        /// </summary>
        private bool WriteStreamCore(AfcFileStream file, System.IO.Stream input, int chunkSize, bool rewind, Common.Core.Synchronization.CancelationObject cancelation) {
            if (cancelation == null) {
                cancelation = new Common.Core.Synchronization.CancelationObject();
            }
            bool success;
            try {
                if (file != null) {
                    // rewind defaults to true for writes, so a seekable input is copied from its
                    // start.
                    if (rewind) {
                        if (input.CanSeek) {
                            input.Position = 0;
                        }
                    }
                    bool keepGoing = !cancelation.IsCancelationRequested;
                    // A chunkSize of 0 makes the first Read return 0, so nothing is written and
                    // the result is true. A negative size throws here, and the catch turns that
                    // into false.
                    byte[] buffer = new byte[chunkSize];
                    long position = 0;
                    int count;
                    while (keepGoing && (count = input.Read(buffer, 0, buffer.Length)) > 0) {
                        if (file.WriteBlock(buffer, position, (uint)count)) {
                            position += count;
                            keepGoing = !cancelation.IsCancelationRequested;
                        } else {
                            keepGoing = false;
                        }
                    }
                    success = keepGoing;
                } else {
                    success = false;
                }
            } catch {
                success = false;
            }
            return success;
        }
        /// <summary>
        /// Only the open and close go through the dispatched wrappers; the copy runs through
        /// WriteStreamCore without InvokeOnDispatcher.
        /// </summary>
        public bool WriteFileFromStreamDirect(string path, System.IO.Stream input, int chunkSize = 4096, bool rewind = true, Common.Core.Synchronization.CancelationObject cancelation = null) {
            bool success;
            try {
                AfcFileStream file = OpenFile(path, System.IO.FileAccess.Write, System.IO.FileShare.None, System.IO.FileMode.Create);
                if (file != null) {
                    success = WriteFileFromStreamDirect(file, input, chunkSize, rewind, cancelation);
                    CloseFile(file);
                } else {
                    success = false;
                }
            } catch {
                success = false;
            }
            return success;
        }
        public bool WriteFileFromStreamDirect(AfcFileStream file, System.IO.Stream input, int chunkSize = 4096, bool rewind = true, Common.Core.Synchronization.CancelationObject cancelation = null) {
            return WriteStreamCore(file, input, chunkSize, rewind, cancelation);
        }
        public AfcFileStream[] GetOpenFiles(string path) {
            return device.InvokeOnDispatcher(new Common.Core.Func<AfcFileStream[], string>(GetOpenFilesCore), path);
        }
        /// <summary>
        /// Returns a copied array, so callers can close streams while iterating it. A path with no
        /// entry gives an empty array.
        /// </summary>
        private AfcFileStream[] GetOpenFilesCore(string path) {
            System.Collections.Generic.List<AfcFileStream> files;
            if (!openFiles.TryGetValue(path, out files) || files == null) {
                files = new System.Collections.Generic.List<AfcFileStream>();
            }
            return files.ToArray();
        }
        public void CloseFile(AfcFileStream file) {
            device.InvokeOnDispatcher(new System.Action<AfcFileStream>(CloseFileCore), file);
        }
        /// <summary>
        /// The stream's own FilePath is the key used to unregister it, so it is removed only when
        /// that matches the path it was opened under. The path's entry is dropped once its list is
        /// empty.
        /// </summary>
        private void CloseFileCore(AfcFileStream file) {
            string path = file.FilePath;
            file.Close();
            System.Collections.Generic.List<AfcFileStream> files;
            if (openFiles.TryGetValue(path, out files)) {
                if (files != null) {
                    files.Remove(file);
                    if (files.Count == 0) {
                        openFiles.Remove(path);
                    }
                }
            }
        }
        public void CloseAllFiles(string path) {
            device.InvokeOnDispatcher(new System.Action<string>(CloseAllFilesCore), path);
        }
        /// <summary>
        /// Iterates the copied array from GetOpenFilesCore and then removes the whole entry, so the
        /// list isn't changed while it is enumerated. Each stream's Close is called directly, not
        /// through CloseFileCore.
        /// </summary>
        private void CloseAllFilesCore(string path) {
            foreach (AfcFileStream file in GetOpenFilesCore(path)) {
                file.Close();
            }
            openFiles.Remove(path);
        }
        internal bool IsOperationSuccessful(nint operation) {
            return device.InvokeOnDispatcher(new Common.Core.Func<bool, nint>(IsOperationSuccessfulCore), operation);
        }
        /// <summary>
        /// Runs the operation on the shared connection with a timeout of 0. Succeeds only when both
        /// the processing call and the operation's result status return 0, and any exception gives
        /// false. The Core methods read the result object only after this returns true.
        /// </summary>
        private bool IsOperationSuccessfulCore(nint operation) {
            try {
                bool success;
                if (AFCConnectionProcessOperation(connectionHandle, operation, 0) == 0) {
                    success = AFCOperationGetResultStatus(operation) == 0;
                } else {
                    success = false;
                }
                return success;
            } catch {
                return false;
            }
        }
        /// <summary>
        /// Gives code in the same assembly the raw result pointer of an operation that has already
        /// been processed, through the dispatcher.
        /// </summary>
        internal nint GetOperationResultObject(nint operation) {
            return device.InvokeOnDispatcher(new Common.Core.Func<nint, nint>(GetOperationResultObjectCore), operation);
        }
        private nint GetOperationResultObjectCore(nint operation) {
            return AFCOperationGetResultObject(operation);
        }
        /// <summary>
        /// The arguments are the path, the bytes in the last chunk, the cumulative bytes and the
        /// total bytes, the last two as floats. Only ReadStreamCore raises it.
        /// </summary>
        public event Common.Core.Action<string, uint, float, float> Progress;
        private void OnProgress(string path, uint bytesTransferred, long position, long total) {
            // Copying the delegate to a local keeps a concurrent unsubscribe from making it null
            // between the check and the call.
            Common.Core.Action<string, uint, float, float> handler = Progress;
            if ((object)handler != null) {
                handler(path, bytesTransferred, (float)position, (float)total);
            }
        }
        /// <summary>
        /// Carries the truncate flag into the stream factory; each OpenFileWithTruncate call makes
        /// its own instance.
        /// </summary>
        private sealed class OpenFileContext {
            public bool Truncate;
            public AfcFileStream CreateFileStream(AfcClient client, string path, nint handle, bool canRead, bool canWrite, System.IO.FileShare share) {
                return new RangeCachingStream(client, path, handle, canRead, canWrite, share, Truncate);
            }
        }
    }
}
