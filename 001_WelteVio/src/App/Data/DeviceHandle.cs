using System;
using System.Runtime.InteropServices;

using Microsoft.Win32.SafeHandles;

namespace App.Data
{
	public sealed class DeviceHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		#region [.import.]
		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceRelease", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AMDeviceRelease(IntPtr device);
		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceRetain", CallingConvention = CallingConvention.Cdecl)]
		// 'AMDeviceRetain' returns nothing too
		private static extern void AMDeviceRetain(IntPtr device);
		#endregion

		public DeviceHandle() : base(true){}
		public DeviceHandle(IntPtr existingHandle) : base(true) { handle = existingHandle; }

		protected override bool ReleaseHandle()
		{
			if (!IsInvalid)
			{
				try
				{
					AMDeviceRelease(handle);
				}
				catch { } // anyway we're already closing
				handle = IntPtr.Zero;
			}
			return true;
		}
		public bool IsOpen { get { return !IsInvalid && !IsClosed; } }
	}
}
