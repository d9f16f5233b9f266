/*
 * Subscribes to device attach and detach notifications from the native iTunesMobileDevice library
 * and raises them as the static Connected and Disconnected events. StartMonitoring registers one
 * static callback delegate and stores the returned handle in a shared SubscriptionState;
 * StopMonitoring unregisters it using that handle. The native library calls OnNotification, which
 * switches on the event type and wraps the raw device pointer in a DeviceHandle before raising an
 * event. All three paths lock the same state object, so subscription changes and event delivery
 * never overlap. The static constructor runs before the first native call.
 */
using System;
using System.Runtime.InteropServices;
using Common.Core.Logging;

namespace App.Data
{
    /// <summary>
    /// Encapsulates AMDeviceNotification Mobile Device functions
    /// </summary>
    public sealed class DeviceNotifier
    {
        #region Structures

        /// <summary>
        /// Lays out Handle and Event in declared order with no padding between them, since the
        /// struct is passed by reference from native code.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct NotificationInfo
        {
            internal IntPtr Handle;
            internal NotificationType Event;
        }

        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct DeviceNotificationRecord
        {
            internal uint Reserved1;
            internal uint Reserved2;
            internal uint Reserved3;
            internal NotificationCallback Callback;
            internal uint Cookie;
        }

        /// <summary>
        /// Cdecl agrees with the calling convention declared on the imported functions that receive
        /// this delegate.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void NotificationCallback(ref NotificationInfo callbackInfo, uint cookie);

        /// <summary>
        /// Each property locks the instance itself; the public methods also lock this same instance
        /// around whole sequences, and because Monitor locks are reentrant, the nested property
        /// locks on the same thread do not block.
        /// </summary>
        private sealed class SubscriptionState
        {
            private bool isRunning;
            private IntPtr notificationHandle = IntPtr.Zero;

            public IntPtr NotificationHandle
            {
                get { lock (this) { return notificationHandle; } }
                set { lock (this) { notificationHandle = value; } }
            }

            public bool IsRunning
            {
                get { lock (this) { return isRunning; } }
                set { lock (this) { isRunning = value; } }
            }
        }

        #endregion

        #region Enumerations

        private enum NotificationType : uint
        {
            Attached = 1,
            Detached = 2,
            Ignored = 3
        }

        #endregion

        #region Fields

        /// <summary>
        /// Serves both as the subscription data and as the lock object for StartMonitoring,
        /// StopMonitoring and OnNotification.
        /// </summary>
        private static SubscriptionState state = new SubscriptionState();

        /// <summary>
        /// Kept in a static readonly field so the delegate handed to native code stays reachable
        /// and is not collected while the library may still call it.
        /// </summary>
        private static readonly NotificationCallback callback = new NotificationCallback(OnNotification);

        #endregion

        #region Events

        /// <summary>
        /// Raised when device connects
        /// </summary>
        public static event Action<DeviceNotification> Connected;

        /// <summary>
        /// Raised when device disconnects
        /// </summary>
        public static event Action<DeviceNotification> Disconnected;

        #endregion

        #region Constructors

        /// <summary>
        /// Runs before any static member is used, including the native imports, so
        /// PrependDriverPaths has run before iTunesMobileDevice.dll is first called.
        /// </summary>
        static DeviceNotifier()
        {
            MobileDeviceEnvironment.PrependDriverPaths();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Set the AMD logging level
        /// </summary>
        [DllImport("iTunesMobileDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDSetLogLevel(int level);
        /// <summary>
        /// Overload passing the level as a 64-bit value.
        /// </summary>
        [DllImport("iTunesMobileDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDSetLogLevel(long level);

        /// <summary>
        /// Call to subscribe to device notifications
        /// </summary>
        [DllImport("iTunesMobileDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceNotificationSubscribe(NotificationCallback callback, uint unknown1, uint unknown2, uint cookie, out IntPtr pNotification);

        /// <summary>
        /// Call to unsubscribe from device notifications
        /// </summary>
        [DllImport("iTunesMobileDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceNotificationUnsubscribe(IntPtr pNotification);

        /// <summary>
        /// Subscribe to notications of Device connections/disconnections
        /// </summary>
        public static void StartMonitoring()
        {
            lock (state)
            {
                // A second call while subscribed returns without subscribing again.
                if (state.IsRunning)
                    return;

                IntPtr pNotification;
                // The value 3145 is passed as the cookie; it comes back as the second argument to
                // OnNotification and is stored in each DeviceNotification.
                int ret = AMDeviceNotificationSubscribe(callback, 0, 0, 3145, out pNotification);

                // On failure the state is left unchanged, so a later call can try again.
                if (ret != 0)
                    throw new ApplicationException("Could not subscribe to iPhone notifications.");

                state.IsRunning = true;
                state.NotificationHandle = pNotification;
                // The result is discarded; only the call's side effects matter here.
                HostConnection.IsAvailable();
            }
        }

        /// <summary>
        /// Unsubscribe from device notifications
        /// </summary>
        public static void StopMonitoring()
        {
            lock (state)
            {
                if (!state.IsRunning)
                    return;

                int ret = AMDeviceNotificationUnsubscribe(state.NotificationHandle);
                // If unsubscribing fails, the state stays running with its handle, so a later
                // StopMonitoring retries and StartMonitoring still returns early.
                if (ret == 0)
                {
                    state.IsRunning = false;
                    state.NotificationHandle = IntPtr.Zero;
                }
            }
        }

        private static void OnNotification(ref NotificationInfo callbackInfo, uint cookie)
        {
            // Event handlers run inside this lock, so StartMonitoring and StopMonitoring on other
            // threads wait until the handlers return.
            lock (state)
            {
                Logger.DebugLog(string.Format("AMDeviceNotification.NotificationCallback: [status:{0} pAMDevice:{1}]",
                                              callbackInfo.Event, callbackInfo.Handle));
                // Exceptions from handlers are logged and not rethrown, so they do not propagate
                // into the native caller.
                try
                {
                    // Event values other than the three listed match no case and are only logged
                    // above.
                    switch (callbackInfo.Event)
                    {
                        case NotificationType.Attached:
                            // Each notification wraps the raw pointer in a new DeviceHandle.
                            OnDeviceConnected(new DeviceHandle(callbackInfo.Handle), cookie);
                            break;
                        case NotificationType.Detached:
                            OnDeviceDisconnected(new DeviceHandle(callbackInfo.Handle), cookie);
                            break;
                        case NotificationType.Ignored:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.DebugLog(string.Format("AMDeviceNotification.NotificationCallback: [status:{0} pAMDevice:{1} exception:{2}]",
                                                  callbackInfo.Event, callbackInfo.Handle, ex));
                }
            }
        }

        private static void OnDeviceConnected(DeviceHandle device, uint cookie)
        {
            // Copying the delegate to a local before the null check avoids a race where the last
            // handler is removed between the check and the call.
            Action<DeviceNotification> handler = Connected;
            if (handler != null)
                handler(new DeviceNotification(device, cookie));
        }

        private static void OnDeviceDisconnected(DeviceHandle device, uint cookie)
        {
            Action<DeviceNotification> handler = Disconnected;
            if (handler != null)
                handler(new DeviceNotification(device, cookie));
        }

        #endregion
    }
}
