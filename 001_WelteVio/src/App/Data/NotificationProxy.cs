using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using System.Security.Principal;

using Common.Core;
using Common.WinInterop;
using Common.WinInterop.CoreFoundation;

namespace App.Data
{
	public sealed class NotificationProxy : DeviceServiceBase
	{
		public static string ListenerName = StringTable.ReadString(21820); 
		public enum NotificationTopic
		{
			Topic1 = 1,
			Topic2 = 2,
			Topic3 = 3,
			Topic4 = 4,
		}
		private static readonly Dictionary<NotificationTopic, string> TopicNames = new Dictionary<NotificationTopic, string>
		{
			{ NotificationTopic.Topic1, StringTable.ReadString(21891) },
			{ NotificationTopic.Topic2, StringTable.ReadString(21966) },
			{ NotificationTopic.Topic3, StringTable.ReadString(22039) },
			{ NotificationTopic.Topic4, StringTable.ReadString(22114) },
		};

		public enum NotificationEvent
		{
			Event01 = 1,
			Event02 = 2,
			Event03 = 3,
			Event04 = 4,
			Event05 = 5,
			Event06 = 6,
			Event07 = 7,
			Event08 = 8,
			Event09 = 9,
			Event10 = 10,
			Event11 = 11,
			Event12 = 12,
			Event13 = 13,
			Event14 = 14,
			Event15 = 15,
			Event16 = 16,
			Event17 = 17,
			Event18 = 18,
			Event19 = 19,
			Event20 = 20,
			Event21 = 21,
			Event22 = 22,
			Event23 = 23,
			Event24 = 24,
			Event25 = 25,
		}
		private static readonly Dictionary<NotificationEvent, string> EventNames = new Dictionary<NotificationEvent, string>
		{
			{ NotificationEvent.Event01, StringTable.ReadString(22193) },
			{ NotificationEvent.Event02, StringTable.ReadString(22276) },
			{ NotificationEvent.Event03, StringTable.ReadString(22361) },
			{ NotificationEvent.Event04, StringTable.ReadString(22444) },
			{ NotificationEvent.Event05, StringTable.ReadString(22523) },
			{ NotificationEvent.Event06, StringTable.ReadString(22616) },
			{ NotificationEvent.Event07, StringTable.ReadString(22707) },
			{ NotificationEvent.Event08, StringTable.ReadString(22792) },
			{ NotificationEvent.Event09, StringTable.ReadString(22887) },
			{ NotificationEvent.Event10, StringTable.ReadString(22966) },
			{ NotificationEvent.Event11, StringTable.ReadString(23045) },
			{ NotificationEvent.Event12, StringTable.ReadString(23136) },
			{ NotificationEvent.Event13, StringTable.ReadString(23221) },
			{ NotificationEvent.Event14, StringTable.ReadString(23296) },
			{ NotificationEvent.Event15, StringTable.ReadString(23385) },
			{ NotificationEvent.Event16, StringTable.ReadString(23468) },
			{ NotificationEvent.Event17, StringTable.ReadString(23545) },
			{ NotificationEvent.Event18, StringTable.ReadString(23622) },
			{ NotificationEvent.Event19, StringTable.ReadString(23703) },
			{ NotificationEvent.Event20, StringTable.ReadString(23792) },
			{ NotificationEvent.Event21, StringTable.ReadString(23873) },
			{ NotificationEvent.Event22, StringTable.ReadString(23952) },
			{ NotificationEvent.Event23, StringTable.ReadString(24029) },
			{ NotificationEvent.Event24, StringTable.ReadString(24082) },
			{ NotificationEvent.Event25, StringTable.ReadString(24161) },
		};
		private static bool TryGetEvent(string name, out NotificationEvent notificationEvent)
		{
			foreach (var item in EventNames)
				if (item.Value == name)
				{
					notificationEvent = item.Key;
					return true;
				}

			notificationEvent = 0;
			return false;
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void NotificationCallback(IntPtr notificationCFStringPtr, IntPtr state);

		private readonly NotificationCallback callback;
		
		#region [.imports.]
		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDPostNotification", CallingConvention = CallingConvention.Cdecl)]
		private static extern int AMDPostNotification(IntPtr sessionHandle, IntPtr notificationPtr, IntPtr userInfo);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDSecurePostNotification", CallingConvention = CallingConvention.Cdecl)]
		private static extern int AMDSecurePostNotification(IntPtr sessionHandle, IntPtr notificationPtr, IntPtr userInfo);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDObserveNotification", CallingConvention = CallingConvention.Cdecl)]
		private static extern int AMDObserveNotification(IntPtr sessionHandle, IntPtr notificationPtr);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDSecureObserveNotification", CallingConvention = CallingConvention.Cdecl)]
		private static extern int AMDSecureObserveNotification(IntPtr sessionHandle, IntPtr notificationPtr);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDListenForNotifications", CallingConvention = CallingConvention.Cdecl)]
		private static extern int AMDListenForNotifications(IntPtr sessionHandle, NotificationCallback callback, IntPtr state);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDSecureListenForNotifications", CallingConvention = CallingConvention.Cdecl)]
		private static extern int AMDSecureListenForNotifications(IntPtr sessionHandle, NotificationCallback callback, IntPtr state);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDShutdownNotificationProxy", CallingConvention = CallingConvention.Cdecl)]
		private static extern int AMDShutdownNotificationProxy(IntPtr sessionHandle);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDSecureShutdownNotificationProxy", CallingConvention = CallingConvention.Cdecl)]
		private static extern int AMDSecureShutdownNotificationProxy(IntPtr sessionHandle);
		#endregion

		private NotificationProxy(DeviceInfo device, IntPtr sessionHandle) : base(device, sessionHandle)
		{
			callback = OnNotification;
		}
		internal static NotificationProxy Create(DeviceInfo device)
		{
			if (device == null)
				throw new ArgumentNullException(StringTable.ReadString(21240));

			if (!device.IsServiceAvailable)
				throw new ArgumentException(StringTable.ReadString(21253), StringTable.ReadString(21240));

			return device.InvokeOnDispatcher<NotificationProxy, DeviceInfo>(CreateOnDispatcher, device);
		}
		private static NotificationProxy CreateOnDispatcher(DeviceInfo device)
		{
			NotificationProxy result;
			IntPtr handle;
			if (AMDeviceSecureStartService(device.DeviceHandle, NativeBridge.CreateStringRef(ListenerName), 0, out handle) == 0)
			{
				result = new NotificationProxy(device, handle);
				if (AMDSecureListenForNotifications(handle, result.callback, IntPtr.Zero) != 0)
				{
					result.ShutdownCore();
					result = null;
				}
			}
			else
			{
				result = null;
			}
			return result;
		}
		internal void Shutdown()
		{
			device.InvokeOnDispatcher(ShutdownCore);
			return;
		}
		private void ShutdownCore()
		{
			if (sessionHandle != IntPtr.Zero)
			{
				int result = AMDSecureShutdownNotificationProxy(sessionHandle);
				sessionHandle = IntPtr.Zero;
			}
			return;
		}
		public bool PostTopic(NotificationTopic topic)
		{
			string name;
			if (TopicNames.TryGetValue(topic, out name))
				return device.InvokeOnDispatcher<bool, string>(PostTopicCore, name);
			return false;
		}
		private bool PostTopicCore(string name)
		{
			int result = AMDSecurePostNotification(sessionHandle, NativeBridge.CreateStringRef(name), IntPtr.Zero);
			return 0 == result;
		}
		public bool ObserveEvent(NotificationEvent notificationEvent)
		{
			string name = null;
			bool result = EventNames.TryGetValue(notificationEvent, out name) && device.InvokeOnDispatcher<bool, string>(ObserveEventCore, name);
			Common.Core.Logging.Logger.Log(StringTable.ReadString(21708) + notificationEvent + StringTable.ReadString(21801) + result);
			return result;
		}
		private bool ObserveEventCore(string name)
		{
			int result = AMDSecureObserveNotification(sessionHandle, NativeBridge.CreateStringRef(name));
			return 0 == result;
		}
		private void OnNotification(IntPtr notificationPtr, IntPtr state)
		{
			string name = NativeBridge.StringFromCFString(notificationPtr, false);
			if (name != null)
			{
				NotificationEvent notificationEvent;
				if (TryGetEvent(name, out notificationEvent))
					RaiseNotificationReceived(notificationEvent);
			}
			return;
		}
		private void RaiseNotificationReceived(NotificationEvent notificationEvent)
		{
			System.Action<NotificationEvent> handler = this.notificationReceived;
			if (handler != null)
			{
				handler(notificationEvent);
			}
			return;
		}

		private System.Action<NotificationEvent> notificationReceived;
		public event System.Action<NotificationProxy.NotificationEvent> NotificationReceived
		{
			add
			{
				System.Action<NotificationEvent> current = notificationReceived, original;
				do
				{
					original = current;
					System.Action<NotificationEvent> combined = (System.Action<NotificationEvent>)Delegate.Combine(original, value);
					current = Interlocked.CompareExchange<System.Action<NotificationEvent>>(ref notificationReceived, combined, original);
				}
				while (current != original);
			}
			remove
			{
				System.Action<NotificationEvent> current = notificationReceived, original;
				do
				{
					original = current;
					System.Action<NotificationEvent> reduced = (System.Action<NotificationEvent>)Delegate.Remove(original, value);
					current = Interlocked.CompareExchange<System.Action<NotificationEvent>>(ref notificationReceived, reduced, original);
				}
				while (current != original);
			}
		}
	}
}
