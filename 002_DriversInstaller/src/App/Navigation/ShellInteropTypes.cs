using System;
using System.Runtime.InteropServices;

namespace App.Navigation
{
    static class ShellNamespaces {
        /// <summary>SIGDN: form of a shell item's display name</summary>
        internal enum DisplayNameKind : uint {
            NormalDisplay = 0,
            ParentRelativeParsing = 0x80018001,
            DesktopAbsoluteParsing = 0x80028000,
            FileSystemPath = 0x80058000,
            Url = 0x80068000
        }

        /// <summary>LIBRARYMANAGEDIALOGOPTIONS</summary>
        internal enum LibraryManageDialogOptions {
            Default = 0,
            NonIndexableLocationWarning = 1
        }
    }

    /// <summary>PROPERTYKEY</summary>
    [StructLayout (LayoutKind.Sequential, Pack = 4)]
    struct PropertyKey {
        public Guid FormatId;
        public int PropertyId;
    }

    /// <summary>PROPVARIANT</summary>
    [StructLayout (LayoutKind.Sequential)]
    struct PropVariant {
        public ushort ValueType;
        public ushort Reserved1;
        public ushort Reserved2;
        public ushort Reserved3;
        public IntPtr Value;
        public IntPtr Extra;
    }

    [UnmanagedFunctionPointer (CallingConvention.StdCall)]
    delegate void ProgressCallback (IntPtr source, IntPtr target);

    /// <summary>THUMBBUTTON</summary>
    [StructLayout (LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct ThumbButton {
        public uint Mask;
        public uint Id;
        public uint Bitmap;
        public IntPtr Icon;
        [MarshalAs (UnmanagedType.ByValTStr, SizeConst = 260)]
        public string Tip;
        public uint Flags;
    }

    /// <summary>RECT</summary>
    [StructLayout (LayoutKind.Sequential)]
    struct NativeRect {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    [ComImport]
    [Guid ("92CA9DCD-5622-4BBA-A805-5E9F541BD8C9")]
    [InterfaceType (ComInterfaceType.InterfaceIsIUnknown)]
    interface IObjectArray {
        void GetCount (out uint count);
        void GetAt (uint index, ref Guid riid, [MarshalAs (UnmanagedType.Interface)] out object value);
    }
}
