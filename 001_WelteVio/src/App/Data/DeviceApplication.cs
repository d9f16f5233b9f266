/*
 * Wraps a device service session used to uninstall applications by bundle id. Create checks the
 * device, then runs StartSession on the device's dispatcher to start the service named by
 * ApplicationName, and yields null if the start call fails. TryAttach and Release also go through
 * the dispatcher, and Reattach drops the current handle and keeps the handle of a freshly started
 * session.
 */
using System;
using System.Runtime.InteropServices;
using Common.Core;
using Common.WinInterop;

namespace App.Data {
    public sealed class DeviceApplication : DeviceServiceBase {
        /// <summary>
        /// Service name given to AMDeviceStartService; as a mutable static field it affects every
        /// later session start.
        /// </summary>
        public static string ApplicationName = StringTable.ReadString(21637);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceUninstallApplication", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceUninstallApplication(IntPtr sessionHandle, IntPtr bundleId, IntPtr options, StatusCallback callback, IntPtr context);

        private DeviceApplication(DeviceInfo device, IntPtr sessionHandle)
            : base(device, sessionHandle) {
        }

        /// <summary>
        /// Throws for a null device or one whose IsServiceAvailable is false; otherwise it can
        /// still return null when StartSession fails.
        /// </summary>
        internal static DeviceApplication Create(DeviceInfo device) {
            if (device == null) {
                throw new ArgumentNullException(StringTable.ReadString(21240));
            }

            if (!device.IsServiceAvailable) {
                throw new ArgumentException(StringTable.ReadString(21253), StringTable.ReadString(21240));
            }

            return device.InvokeOnDispatcher(new Common.Core.Func<DeviceApplication, DeviceInfo>(StartSession), device);
        }

        private static DeviceApplication StartSession(DeviceInfo device) {
            IntPtr handle;

            if (DeviceServiceBase.AMDeviceStartService(device.DeviceHandle, NativeBridge.CreateStringRef(ApplicationName), out handle) == 0) {
                return new DeviceApplication(device, handle);
            }

            return null;
        }

        internal bool TryAttach() {
            return device.InvokeOnDispatcher(new Common.Core.Func<bool>(Reattach));
        }

        /// <summary>
        /// The old handle is cleared first, so a failed restart leaves IntPtr.Zero; on success only
        /// the new session's handle is kept and the temporary wrapper is dropped.
        /// </summary>
        private bool Reattach() {
            ReleaseHandle();

            var application = StartSession(device);
            if (application != null) {
                sessionHandle = application.sessionHandle;
                return true;
            }
            return false;
        }

        internal void Release() {
            device.InvokeOnDispatcher(new Common.Core.Action(ReleaseHandle));
        }

        private void ReleaseHandle() {
            if (sessionHandle != IntPtr.Zero) {
                sessionHandle = IntPtr.Zero;
            }
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void StatusCallback([In] IntPtr statusCFDictPtr, [In] IntPtr state);

        /// <summary>
        /// True only when the native call returns 0; options and context are passed as IntPtr.Zero,
        /// and the bundle id goes through NativeBridge.CreateStringRef.
        /// </summary>
        internal bool Uninstall(string bundleId, StatusCallback callback) {
            return AMDeviceUninstallApplication(sessionHandle, NativeBridge.CreateStringRef(bundleId), IntPtr.Zero, callback, IntPtr.Zero) == 0;
        }
    }
}
