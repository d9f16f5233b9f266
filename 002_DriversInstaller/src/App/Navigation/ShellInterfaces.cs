/*
 * Declares the managed side of the shell COM interop used by the navigation code. It covers
 * library item contracts, an observer for execution results, ComImport interfaces for shell items,
 * shell links, property stores, the taskbar, object collections and jump-list destinations, and
 * one Shell32 P/Invoke. The ComImport interfaces hold no code. The runtime maps each method onto a
 * native vtable slot by its position, so declaration order decides which native function a call
 * reaches. The enums carry native integer values straight through marshaling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

using PR = System.IO.Path;

namespace App.Navigation
{
    #region Object Types
    /// <summary>
    /// Represents an item with a title, a path and a context object
    /// </summary>
    public interface ILibraryItem {


        /// <summary>Title of the item</summary>
        string Title { get; }

        /// <summary>Path of the item</summary>
        string Path { get; }

        /// <summary>
        /// Gets the context object of the item
        /// </summary>
        object GetContext();
    }

    /// <summary>
    /// Represents an item that is launched with arguments
    /// </summary>
    public interface ILibraryLaunchItem: ILibraryItem
    {
        /// <summary>
        /// The arguments to be forwarded to the underlying process
        /// </summary>
        string Arguments { get; }
    }

    /// <summary>
    /// Numbering starts at 1, so default(LaunchMode), which is 0, matches neither member, and an
    /// unassigned value can be told apart from a chosen mode.
    /// </summary>
    enum LaunchMode {
        Primary = 1,
        Secondary = 2
    }
    #endregion
    public interface IExecutionObserver
    {
        /// <summary>
        /// Subscribers receive a list of installation issues, an exception and two flags, whose
        /// meanings are set by the code that raises the event.
        /// </summary>
        event Action<List<InstallationIssue>, Exception, bool, bool> Completed;
    }

    #region Shell Items (Shell32 Things)
    /// <summary>
    /// Fields are marshaled in declaration order with 4-byte packing: first the link's COM
    /// interface pointer, then a pointer to a UTF-16 copy of Text.
    /// </summary>
    [StructLayout (LayoutKind.Sequential, Pack = 4)]
    struct ShellLinkHolder {
        public IShellLinkW Link;

        [MarshalAs (UnmanagedType.LPWStr)]
        public string Text;
    }

    [ComImport]
    [Guid ("43826D1E-E718-42EE-BC55-A1E261C37BFE")]
    [InterfaceType (ComInterfaceType.InterfaceIsIUnknown)]
    interface IShellItem {
        /// <summary>
        /// ppv receives a raw pointer to the interface named by riid. Under COM rules it carries a
        /// reference that the caller has to release, because the runtime does not track it.
        /// </summary>
        [MethodImpl (MethodImplOptions.InternalCall)]
        
        void BindToHandler (
            [In][MarshalAs (UnmanagedType.Interface)] IntPtr pbc,
            [In] ref Guid bhid,
            [In] ref Guid riid,
            out IntPtr ppv);

        [MethodImpl (MethodImplOptions.InternalCall)]
        void GetParent ([Out][MarshalAs (UnmanagedType.Interface)] out IShellItem ppsi);

        /// <summary>
        /// sigdnName selects which form of the name comes back, as a UTF-16 string converted to a
        /// managed string.
        /// </summary>
        [MethodImpl (MethodImplOptions.InternalCall)]
        void GetDisplayName (
            [In] ShellNamespaces.DisplayNameKind sigdnName,
            [MarshalAs (UnmanagedType.LPWStr)] out string ppszName);

        [MethodImpl (MethodImplOptions.InternalCall)]
        void GetAttributes (
            [In] uint sfgaoMask,
            out uint psfgaoAttribs);

        /// <summary>
        /// piOrder receives the ordering of the two items, zero when they are judged the same under
        /// the given hint.
        /// </summary>
        [MethodImpl (MethodImplOptions.InternalCall)]
        void Compare (
            [In][MarshalAs (UnmanagedType.Interface)] IShellItem psi,
            [In] uint hint,
            out int piOrder);

    }

    /// <summary>
    /// COM interface of a shell link
    /// </summary>
    [ComImport]
    [Guid ("000214F9-0000-0000-C000-000000000046")]
    [InterfaceType (ComInterfaceType.InterfaceIsIUnknown)]
    interface IShellLinkW {
        // *** IShellLinkW methods ***
        void GetPath ([Out][MarshalAs (UnmanagedType.LPWStr)] StringBuilder file
            , int cbMaxPath, IntPtr wfd, uint fFlags);
        /// <summary>
        /// The ID list is allocated by the shell, and under COM rules the caller owns it and frees
        /// it with the task allocator.
        /// </summary>
        void GetIdList (out IntPtr idList);
        void SetIdList (IntPtr idList);
        /// <summary>
        /// For this and the other StringBuilder getters, the builder's capacity must be at least
        /// the count passed after it, because the native side writes up to that many characters
        /// into the buffer.
        /// </summary>
        void GetDescription ([Out][MarshalAs (UnmanagedType.LPWStr)] StringBuilder name
            , int cch);
        void SetDescription ([MarshalAs (UnmanagedType.LPWStr)] string name);
        void GetWorkingDirectory ([Out][MarshalAs (UnmanagedType.LPWStr)] StringBuilder directory
            , int cch);
        void SetWorkingDirectory ([MarshalAs (UnmanagedType.LPWStr)] string directory);
        void GetArguments ([Out][MarshalAs (UnmanagedType.LPWStr)] StringBuilder arguments
            , int cch);
        void SetArguments ([MarshalAs (UnmanagedType.LPWStr)] string arguments);
        void GetHotkey (out short hotkey);
        void SetHotkey (short hotkey);
        void GetShowCommand (out uint showCommand);
        void SetShowCommand (uint showCommand);
        /// <summary>
        /// piIcon receives the index of the icon inside the file named by the returned path.
        /// </summary>
        void GetIconLocation (
            [Out][MarshalAs (UnmanagedType.LPWStr)] StringBuilder ppszIconPath,
            int cchIconPath,
            out int piIcon);
        void SetIconLocation (
            [MarshalAs (UnmanagedType.LPWStr)] string pszIconPath,
            int iIcon);
        void SetRelativePath (
            [MarshalAs (UnmanagedType.LPWStr)] string pszPathRel,
            uint dwReserved);
        void Resolve (
            IntPtr hwnd,
            uint fFlags);
        void SetPath (
            [MarshalAs (UnmanagedType.LPWStr)] string pszFile);
    }
    #endregion

    #region property store
    /// <summary>
    /// Interface for the shell Property System, a system that supports setting and querying Properties
    /// on Shell items.
    /// </summary>
    [Guid ("886d8eeb-8cf2-4446-8d02-cdba1dbdcf99")]
    [InterfaceType (ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    interface IPropertyStore {
        /// <summary>
        /// GetCount and GetAt together enumerate the stored keys, with indexes from 0 to count
        /// minus 1.
        /// </summary>
        void GetCount ([Out] out uint count);
        void GetAt (uint index, [Out][MarshalAs (UnmanagedType.Struct)] out PropertyKey key);
        void GetValue ([In][MarshalAs (UnmanagedType.Struct)] ref PropertyKey key, [Out][MarshalAs (UnmanagedType.Struct)] out PropVariant record);
        /// <summary>
        /// Values written through SetValue are persisted only once Commit is called.
        /// </summary>
        void SetValue ([In][MarshalAs (UnmanagedType.Struct)] ref PropertyKey key, [In][MarshalAs (UnmanagedType.Struct)] ref PropVariant record);
        void Commit ();
    }
    #endregion

    #region property description
    /// <summary>
    /// The members inherited from the older taskbar interfaces, HrInit through
    /// MarkFullscreenWindow, come first to match the native vtable. By the COM contract, HrInit has
    /// to be called on a new instance before any other member.
    /// </summary>
    [Guid ("ea1afb91-9e28-4b86-90e9-9e9f8a5eefaf")]
    [InterfaceType (ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    interface ITaskbarList3 {
        [MethodImpl (MethodImplOptions.PreserveSig)] void HrInit ();
        [MethodImpl (MethodImplOptions.PreserveSig)] void AddTab (IntPtr handle);
        [MethodImpl (MethodImplOptions.PreserveSig)] void DeleteTab (IntPtr handle);
        [MethodImpl (MethodImplOptions.PreserveSig)] void ActivateTab (IntPtr handle);
        [MethodImpl (MethodImplOptions.PreserveSig)] void SetActiveAlt (IntPtr handle);
        [MethodImpl (MethodImplOptions.PreserveSig)] void MarkFullscreenWindow (IntPtr handle, [MarshalAs (UnmanagedType.Bool)] bool flag);
        /// <summary>
        /// completed and total form a ratio: 30 of 120 shows the bar a quarter full.
        /// </summary>
        void SetProgressValue (IntPtr handle, ulong completed, ulong total);
        void SetProgressState (IntPtr handle, TaskbarProgressBarStatus state);
        void RegisterTab (IntPtr source, IntPtr target);
        void UnregisterTab (IntPtr source);
        void SetTabOrder (IntPtr source, IntPtr target);
        void SetTabActive (IntPtr source, IntPtr target, ProgressCallback callback);
        void ThumbBarAddButtons (IntPtr handle, uint count, [MarshalAs (UnmanagedType.LPArray, SizeParamIndex = 0)] ThumbButton[] values);
        void ThumbBarUpdateButtons (IntPtr handle, uint count, [MarshalAs (UnmanagedType.LPArray, SizeParamIndex = 0)] ThumbButton[] values);
        void ThumbBarSetImageList (IntPtr handle, IntPtr other);
        void SetOverlayIcon (IntPtr handle, IntPtr item, [MarshalAs (UnmanagedType.LPWStr)] string label);
        void SetThumbnailTooltip (IntPtr handle, [MarshalAs (UnmanagedType.LPWStr)] string title);
        void SetThumbnailClip (IntPtr handle, ref NativeRect descriptor);
    }
    #endregion

    #region object collection
    /// <summary>
    /// Collection of COM objects that can be read, appended, removed and cleared.
    /// </summary>
    [Guid ("5632B1A4-E38A-400A-928A-D4CD63230295")]
    [InterfaceType (ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    interface IObjectCollection {
        /// <summary>
        /// GetCount and GetAt belong to the inherited object-array interface and fill its first
        /// slots, so they come before the collection members. GetAt returns the object at index as
        /// the interface named by riid.
        /// </summary>
        [MethodImpl (MethodImplOptions.PreserveSig)] void GetCount (out uint count);
        [MethodImpl (MethodImplOptions.PreserveSig)] void GetAt (uint index, ref Guid riid, [MarshalAs (UnmanagedType.Interface)] out object value);
        void AddObject ([MarshalAs (UnmanagedType.Interface)] object item);
        void AddFromArray ([MarshalAs (UnmanagedType.Interface)] IObjectArray source);
        void RemoveObjectAt (uint index);
        void Clear ();
    }

    /// <summary>
    /// The values match the native progress states, and NoProgress (0) removes the bar.
    /// </summary>
    enum TaskbarProgressBarStatus {
        NoProgress = 0,
        Indeterminate = 1,
        Normal = 2,
        Error = 4,
        Paused = 8
    }
    #endregion

    #region context menu item
    /// <summary>
    /// Removes entries from the application's jump-list destinations, and SetAppID ties the calls
    /// to an explicit application id.
    /// </summary>
    [ComImport]
    [Guid ("12337D35-94C6-48A0-BCE7-6A9C69D4D600")]
    [InterfaceType (ComInterfaceType.InterfaceIsIUnknown)]
    interface IApplicationDestinations {
        void SetAppID ([MarshalAs (UnmanagedType.LPWStr)] string text);
        void RemoveDestination ([MarshalAs (UnmanagedType.Interface)] object item);
        void RemoveAllDestinations ();
    }

    enum ApplicationDocumentListType {
        Recent = 0,
        Frequent = 1
    }

    [ComImport]
    [Guid ("3c594f9f-9f30-47a1-979a-c9e83d3d0a06")]
    [InterfaceType (ComInterfaceType.InterfaceIsIUnknown)]
    interface IApplicationDocumentLists {
        void SetAppID ([MarshalAs (UnmanagedType.LPWStr)] string text);
        /// <summary>
        /// kind is passed as a 4-byte integer, itemsDesired caps how many items come back, and
        /// value receives the list as the interface named by riid.
        /// </summary>
        void GetList ([MarshalAs (UnmanagedType.I4)] ApplicationDocumentListType kind, uint itemsDesired, ref Guid riid, [MarshalAs (UnmanagedType.Interface)] out object value);
    }
    #endregion
    /// <summary>
    /// Each member is a separate bit, so values can be combined: Created | Deleted is 9, and each
    /// flag is tested with a bitwise and.
    /// </summary>
    enum ChangeFlags {
        Created = 1,
        Modified = 2,
        Renamed = 4,
        Deleted = 8
    }

    enum IconSize {
        Hidden = 0,
        Small = 1,
        Medium = 2,
        Large = 3
    }
    /// <summary>
    /// The sign gives the direction of a change: negative for removal, zero for none, positive for
    /// addition.
    /// </summary>
    public enum ChangeKind {
        Removed = -1,
        Unchanged = 0,
        Added = 1
    }
    /// <summary>
    /// Contains some Pinvokes for Shell32
    /// </summary>
    static class ShellLibraryInterop {
        /// <summary>
        /// The call returns its HRESULT as a plain int instead of throwing, so callers must check
        /// it, and a negative value means failure. SetLastError keeps the Win32 error code for
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport ("Shell32", CharSet = CharSet.Unicode, EntryPoint = "SHShowManageLibraryUI",
            SetLastError = true)]
        internal static extern int ShowManageLibraryUI (
            [In][MarshalAs (UnmanagedType.Interface)] IShellItem psiLibrary,
            [In] IntPtr hwndOwner,
            [In][MarshalAs (UnmanagedType.LPWStr)] string pszTitle,
            [In][MarshalAs (UnmanagedType.LPWStr)] string pszInstruction,
            [In] ShellNamespaces.LibraryManageDialogOptions lmdOptions);
    }
}
