/*
 * Wraps a native mobile-device handle and runs every access to it on a dedicated background thread
 * that owns its own WPF Dispatcher. FromHandle rejects invalid or closed handles. The private
 * constructor then creates the HostConnection, passes the handle to BindPrimaryWriterCore, and
 * starts the worker thread, blocking until that thread's dispatcher exists. Public members such as
 * IsConnected, DisplayName and GetDeviceFolder go through InvokeOnDispatcher. It calls the
 * delegate directly when already on the worker thread and otherwise marshals it synchronously with
 * Dispatcher.Invoke. The DeviceHandle property returns the primary handle while it is open and the
 * fallback handle otherwise.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using System.IO;
using System.Windows;
using Common.Core;
using System.Security;
using Common.WinInterop;
using System.Security.Permissions;
using System.Runtime.ConstrainedExecution;
using Common.WinInterop.Helpers;
using Common.WinInterop.Core;
using Microsoft.Win32.SafeHandles;

namespace App.Data
{
    public sealed partial class DeviceInfo
    {
        /// <summary>
        /// Assigned on the worker thread inside StartWorkerThread and null until then;
        /// InvokeOnDispatcher throws while it is null or shutting down.
        /// </summary>
        Dispatcher dispatcher;
        int retryCount;
        bool isConnecting;
        /// <summary>
        /// Checked first by InvokeOnDispatcher, so once set every marshalled member throws
        /// ObjectDisposedException.
        /// </summary>
        bool isDisposed;
        NotificationProxy primaryCallback;
        NotificationProxy localMonitor;
        int sessionDepth;
        AfcFileStream hostCertFile;
        AfcFileStream pendingDisconnect;
        Common.Core.Action connectedCallback;
        Common.Core.Action disconnectedCallback;
        Common.Core.Action pairedCallback;
        Dictionary<string, CachedResource> applicationCache;
        Common.Core.Action<DeviceInfo, CachedResource> applicationRemovedHandlers;
        Common.Core.Action<DeviceInfo, CachedResource> applicationAddedHandlers;
        HostConnection deviceWatcher;
        bool? isPaired;
        System.Action<Exception> errorHandler;
        int lastErrorCode;
        string labelText;
        string captionText;
        string titleText;
        string messageText;
        string detailText;
        string hintText;
        string footerText;
        string headerText;
        string tooltipText;
        string nameText;
        string pathText;
        string urlText;
        string versionText;
        string vendorText;
        string modelText;
        string serialText;
        string buildText;
        string keyText;
        string valueText;
        string prefixText;
        string suffixText;
        string formatText;
        string localeText;
        string regionText;
        string categoryText;
        string groupText;
        string sectionText;
        string channelText;
        string endpointText;
        string protocolText;
        string schemeText;
        string hostText;
        string portText;
        string userText;
        string passwordText;
        ItemCategory traceSink;
        string rootText;
        string baseText;
        string suffixPath;
        string filterText;
        string sortText;
        string searchText;
        string queryText;
        string cookieText;
        string cachedDeviceClass;
        string nonceText;
        string productVersion;
        string digestText;
        string signatureText;
        string certificateText;
        string buildVersion;
        string bundleText;
        string hardwareModel;
        string chipSerial;
        string cacheKeyText;
        string bluetoothAddress;
        string logText;
        string regionInfo;

        #region iTunesMobileDevice.dll
        /// <summary>
        /// Native entry points, all declared Cdecl; every one except AMDeviceWakeupUsingToken takes
        /// the DeviceHandle wrapper rather than a raw pointer.
        /// </summary>
        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int AMDeviceConnect(DeviceHandle amdevice);
        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int AMDeviceDisconnect(DeviceHandle amdevice);
        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern bool AMDeviceIsPaired(DeviceHandle amdevice);
        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int AMDevicePair(DeviceHandle amdevice);
        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int AMDeviceValidatePairing(DeviceHandle amdevice);
        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int AMDeviceStartSession(DeviceHandle amdevice);
        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int AMDeviceStopSession(DeviceHandle amdevice);
        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern InterfaceType AMDeviceGetInterfaceType(DeviceHandle amdevice);
        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AMDeviceCopyValue(DeviceHandle amdevice, IntPtr unknown, IntPtr domain);
        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int AMDeviceSetValue(DeviceHandle amdevice, IntPtr unknown, IntPtr domain, IntPtr name);
        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int AMDeviceLookupApplications(DeviceHandle amdevice, IntPtr unknown, out IntPtr outDict);
        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int AMDeviceCreateWakeupToken(DeviceHandle amdevice, int unknown, out IntPtr outHandle);
        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int AMDeviceWakeupUsingToken(IntPtr handle, double unknown);
        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int AMSInitialize(DeviceHandle amdevice);
        #endregion //iTunesMobileDevice.dll
        #region properties

        DeviceHandle primaryHandle = new DeviceHandle();
        /// <summary>
        /// Falls back without checking whether fallbackHandle is open, so callers can receive a
        /// handle that is not open when neither one is.
        /// </summary>
        internal DeviceHandle DeviceHandle { get { if (primaryHandle.IsOpen) return primaryHandle; else return fallbackHandle; } }
        DeviceHandle fallbackHandle = new DeviceHandle();

        Dictionary<int, string> errorMessages = new Dictionary<int, string>();


        /// <summary>
        /// Read once when the instance is created; ResolveDeviceFolder builds the per-device folder
        /// beneath it.
        /// </summary>
        string tempDirectory = TempDirHelper.TempDirectoryPath;
        bool? connectedFlag = null;
        bool? pairingFlag = null;
        bool? sessionFlag = null;
        bool? serviceFlag = null;
        bool isEnabled = true;
        Dictionary<string, AfcClient> cachedItems = new Dictionary<string, AfcClient>();
        Dictionary<string, AfcClient> localEntries = new Dictionary<string, AfcClient>();
        WeakReference selfReference = new WeakReference(null);

        /// <summary>
        /// Reports only the primary handle, so it can be false while IsFallbackConnected is true.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // Marshalled to the worker thread like the other handle queries, so reading it
                // after disposal throws instead of returning false.
                return InvokeOnDispatcher<bool>(CheckPrimaryConnected);
            }
        }
        private bool CheckPrimaryConnected()
        {
            return primaryHandle.IsOpen;
        }
        public bool IsFallbackConnected
        {
            get
            {
                return InvokeOnDispatcher<bool>(CheckFallbackConnected);
            }
        }
        private bool CheckFallbackConnected()
        {
            return fallbackHandle.IsOpen;
        }

        public bool IsServiceAvailable
        {
            get
            {
                return InvokeOnDispatcher<bool>(CheckServiceAvailable);
            }
        }

        /// <summary>
        /// Reads the field directly without the dispatcher, so it stays queryable after disposal
        /// without throwing.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return isDisposed;
            }
        }

        public string DisplayName
        {
            get { return InvokeOnDispatcher<string>(GetDisplayNameCore); }
            // The single type argument selects the Action<string> overload, so SetDisplayNameCore
            // runs on the worker thread and no value comes back.
            set { InvokeOnDispatcher<string>(SetDisplayNameCore, value); }
        }

        /// <summary>
        /// Returns null, not an exception, when the folder cannot be found or created, so callers
        /// must check for null.
        /// </summary>
        public DirectoryInfo GetDeviceFolder() { return InvokeOnDispatcher<DirectoryInfo>(ResolveDeviceFolder); }
        private DirectoryInfo ResolveDeviceFolder()
        {
            // The folder is tempDirectory joined with BundleName; for a BundleName of "Foo" it is
            // the "Foo" subfolder of tempDirectory.
            string pathToDevice = Path.Combine(tempDirectory, BundleName);
            return EnsureDirectory(pathToDevice, true);
        }
        /// <summary>
        /// Returns the existing directory, creates it when createIfDoesNotExist is true, and
        /// returns null for an empty path, a missing folder with creation off, or any exception.
        /// </summary>
        private static DirectoryInfo EnsureDirectory(string path, bool createIfDoesNotExist)
        {
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    DirectoryInfo d = new DirectoryInfo(path);
                    if (d.Exists)
                        return d;
                    else if (createIfDoesNotExist)
                    {
                        d.Create();
                        return d;
                    }
                    else
                        return null;
                }
                else
                    return null;
            }
            catch
            {
                //opted not to throw exceptions here because im not sure what potential directories would not be accesible by this, but i dont care.  it isnt a big deal
                return null;
            }
        }
        #endregion
        #region constructors

        /// <summary>
        /// Creates the device for a native device handle.
        /// </summary>
        /// <param name="dev"></param>
        public static DeviceInfo FromHandle(DeviceHandle dev)
        {
            // Validates before construction so the worker thread is never started for an unusable
            // handle.
            if (dev.IsInvalid || dev.IsClosed)
                throw new ArgumentException(System.Windows.LocalizationHelper.GetLocalizedString("ExceptionNativeAMDeviceNullOrClosed"), "dev");
            return new DeviceInfo(dev);
        }

        /// <summary>
        /// Order matters: the dispatcher is still null during the first two steps, so anything they
        /// route through InvokeOnDispatcher would throw InvalidOperationException.
        /// </summary>
        DeviceInfo(DeviceHandle dev)
        {
            deviceWatcher = new HostConnection(this);
            BindPrimaryWriterCore(dev);
            StartWorkerThread();
        }
        private void StartWorkerThread()
        {
            // Used as a one-shot handshake: the worker thread signals it once the dispatcher field
            // holds that thread's dispatcher.
            AutoResetEvent are = new AutoResetEvent(false);

            Thread t = new Thread(() =>
            {
                // Dispatcher.CurrentDispatcher creates a dispatcher bound to this new thread,
                // which becomes the only thread the device members run on.
                dispatcher = Dispatcher.CurrentDispatcher;

                are.Set();

                // Blocks this thread processing queued work until the dispatcher is shut down.
                System.Windows.Threading.Dispatcher.Run();//spin up a dispatcher for this for marshalling

            });
            // A background thread does not keep the process alive after the foreground threads
            // end.
            t.IsBackground = true;
            t.Name = System.Windows.LocalizationHelper.GetLocalizedString("GDeviceMarshal");
            t.Start();
            // Blocks the constructor until the dispatcher is assigned, so calls made right after
            // construction find it non-null; the return value is unused.
            bool asd = are.WaitOne();//wait for the initial dispatcher to spin up.
            // Safe to release here because the worker thread has already called Set before WaitOne
            // returned.
            are.Dispose();

            //note that if the above throws at some point and is never set
            //our entire app will lock (since this is new threads basically)
            //the end result will just be a hung app, which ive seen during debugging
            //realistically this will never happen so we wont bother handling for it.
        }

        #endregion

        #region device specific stuff

        #region Private (helpers and such)

        /// <summary>
        /// Central marshalling routine: the disposed check and the dispatcher-state check both run
        /// before any work, so a disposed or shut-down instance fails fast.
        /// </summary>
        public object InvokeOnDispatcher(Delegate method, params object[] args)
        {
            if (isDisposed)
                throw new ObjectDisposedException("AMDevice #" + this.GetHashCode() + " is being disposed.  Cannot access or invoke any methods.");

            if (dispatcher == null || dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished)
                throw new InvalidOperationException(System.Windows.LocalizationHelper.GetLocalizedString("ExceptionDispatcherInvalidShutDown"));

            // On the worker thread the delegate is invoked directly rather than queued, and a null
            // delegate yields null.
            if (dispatcher.CheckAccess())
            {
                if (method != null)
                {
                    // Passes no arguments when args is empty, otherwise spreads the array as the
                    // delegate's parameters.
                    if (args == null || args.Length == 0)
                        return method.DynamicInvoke();
                    else
                        return method.DynamicInvoke(args);
                }
                else
                    return null;
            }
            else
            {
                // From any other thread the call is synchronous: Dispatcher.Invoke waits for the
                // worker thread to finish and returns its result.
                if (args == null || args.Length == 0)
                {
                    return dispatcher.Invoke(DispatcherPriority.Normal, method);
                }
                else
                {
                    // The Dispatcher.Invoke overloads take the first argument separately from the
                    // rest, so args {a, b, c} become arg a plus newArgs {b, c}, a copy of length
                    // two.
                    if (args.Length == 1)
                        return dispatcher.Invoke(DispatcherPriority.Normal, method, args[0]);
                    else
                    {
                        object[] newArgs = new object[args.Length - 1];
                        System.Array.Copy(args, 1, newArgs, 0, newArgs.Length);
                        return dispatcher.Invoke(DispatcherPriority.Normal, method, args[0], newArgs);
                    }
                }
            }
        }

        /// <summary>
        /// The returned object is discarded; any exception from the delegate still reaches the
        /// caller.
        /// </summary>
        public void InvokeOnDispatcher(Common.Core.Action method)
        {
            object o = InvokeOnDispatcher((Delegate)method);
        }
        public void InvokeOnDispatcher<T1>(System.Action<T1> method, T1 arg)
        {
            InvokeOnDispatcher((Delegate)method, arg);
        }
        /// <summary>
        /// The object result is cast back to TResult, so a value type such as bool is unboxed here.
        /// </summary>
        public TResult InvokeOnDispatcher<TResult>(Common.Core.Func<TResult> method)
        {
            return (TResult)InvokeOnDispatcher((Delegate)method);
        }
        /// <summary>
        /// This and the wider overloads below box their arguments into the params array and cast
        /// the object result back to TResult.
        /// </summary>
        public TResult InvokeOnDispatcher<TResult, T1>(Common.Core.Func<TResult, T1> method, T1 arg1)
        {
            return (TResult)InvokeOnDispatcher((Delegate)method, arg1);
        }
        public TResult InvokeOnDispatcher<TResult, T1, T2>(Common.Core.Func<TResult, T1, T2> method, T1 arg1, T2 arg2)
        {
            return (TResult)InvokeOnDispatcher((Delegate)method, arg1, arg2);
        }
        public TResult InvokeOnDispatcher<TResult, T1, T2, T3>(Common.Core.Func<TResult, T1, T2, T3> method, T1 arg1, T2 arg2, T3 arg3)
        {
            return (TResult)InvokeOnDispatcher((Delegate)method, arg1, arg2, arg3);
        }
        public TResult InvokeOnDispatcher<TResult, T1, T2, T3, T4>(Common.Core.Func<TResult, T1, T2, T3, T4> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            return (TResult)InvokeOnDispatcher((Delegate)method, arg1, arg2, arg3, arg4);
        }
        public TResult InvokeOnDispatcher<TResult, T1, T2, T3, T4, T5>(Common.Core.Func<TResult, T1, T2, T3, T4, T5> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5)
        {
            return (TResult)InvokeOnDispatcher((Delegate)method, arg1, arg2, arg3, arg4, arg5);
        }
        #endregion
        #endregion
    }
}
