using System;
using System.Threading;
using System.Windows.Threading;

namespace App.Data
{
    public sealed partial class DeviceInfo
    {
        public bool SendFileProgress(double progress, string sourcePath, string targetPath)
        {
            return this.InvokeOnDispatcher<bool, double, string, string>(SendFileProgressCore, progress, sourcePath, targetPath);
        }

        private bool SendFileProgressCore(double progress, string sourcePath, string targetPath)
        {
            return DeviceWatcherHandle != null && DeviceWatcherHandle.IsConnected && DeviceWatcherHandle.SendFileProgress(progress, sourcePath, targetPath);
        }

        public bool HasPermission()
        {
            return this.InvokeOnDispatcher<bool>(HasPermissionCore);
        }

        private bool HasPermissionCore()
        {
            var versionSupported = this.IsVersionSupported;
            if ((versionSupported == null || versionSupported.Value == false) &&
                this.IsConnected) return true;

            return CheckReady() && this.deviceWatcher.Start();
        }

        public void StopWatcher()
        {
            this.InvokeOnDispatcher(StopWatcherCore);
        }

        private void StopWatcherCore()
        {
            this.deviceWatcher.Stop();
        }

        public bool IsEnabled
        {
            get
            {
                return this.InvokeOnDispatcher<bool>(IsEnabledCore);
            }
        }

        private bool IsEnabledCore()
        {
            return this.isPaired.HasValue ? this.isPaired.Value :
                (this.deviceWatcher.IsConnected || this.IsVersionSupportedCore() == true) && HostConnection.IsSupported;
        }

        void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            this.RaiseFailed(e.Exception);
        }

        public event System.Action<Exception> Failed
        {
            add
            {
                System.Action<Exception> current, previous, combined;

                current = errorHandler;
                do
                {
                    previous = current;
                    combined = (System.Action<Exception>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref errorHandler, combined, previous);
                } while (current != previous);
            }
            remove
            {
                System.Action<Exception> current, previous, combined;

                current = errorHandler;
                do
                {
                    previous = current;
                    combined = (System.Action<Exception>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref errorHandler, combined, previous);
                } while (current != previous);
            }
        }

        private void RaiseFailed(Exception exception)
        {
            System.Action<Exception> handler = this.errorHandler;
            if (handler != null) handler(exception);
        }

        public override bool Equals(object obj)
        {
            DeviceInfo other = obj as DeviceInfo;
            return !object.ReferenceEquals(other, null) && other.primaryHandle.DangerousGetHandle() == this.primaryHandle.DangerousGetHandle() &&
                other.fallbackHandle.DangerousGetHandle() == this.fallbackHandle.DangerousGetHandle();
        }

        private void ComputeHashCode()
        {
            int hash = 0;
            var primary = this.primaryHandle;
            var fallback = this.fallbackHandle;

            if (!primary.IsInvalid)
                hash ^= primary.DangerousGetHandle().ToInt64().GetHashCode();
            if (!fallback.IsInvalid)
                hash ^= fallback.DangerousGetHandle().ToInt64().GetHashCode();

            this.lastErrorCode = hash;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode()
        {
            return this.lastErrorCode;
        }

        public static bool operator ==(DeviceInfo left, DeviceInfo right)
        {
            bool flag = object.ReferenceEquals(left, null);
            bool flag2 = object.ReferenceEquals(right, null);

            return flag && flag2 ? true : (!flag ? left.Equals(right) : false);
        }

        public static bool operator !=(DeviceInfo left, DeviceInfo right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            return string.Format(StringTable.ReadString(0x928),
                base.ToString(), this.primaryHandle.DangerousGetHandle(), this.fallbackHandle.DangerousGetHandle());
        }

        public bool HasHandle(DeviceHandle handle)
        {
            return this.InvokeOnDispatcher<bool, DeviceHandle>(MatchesHandle, handle);
        }

        public bool MatchesHandle(DeviceHandle handle)
        {
            IntPtr d = handle.DangerousGetHandle();
            return this.primaryHandle.DangerousGetHandle() == d || this.fallbackHandle.DangerousGetHandle() == d;
        }

        public string NativeProcedure01
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ResolveNativeProcedure01);
            }
        }

        private string ResolveNativeProcedure01()
        {
            if (this.labelText == null)
            {
                string result = null;
                try { result = NativeBridge.StringFromCFString(AMDeviceCopyValue(this.DeviceHandle, IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(0x973))), true); }
                catch (Exception) { }
                if (!string.IsNullOrEmpty(result)) this.labelText = result;
            }
            return this.labelText;
        }

        public string NativeProcedure02
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ResolveNativeProcedure02);
            }
        }

        private string ResolveNativeProcedure02()
        {
            if (this.captionText == null)
            {
                string result = null;
                try { result = NativeBridge.StringFromCFString(AMDeviceCopyValue(this.DeviceHandle, IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(0x99A))), true); }
                catch (Exception) { }
                if (!string.IsNullOrEmpty(result)) this.captionText = result;
            }
            return this.captionText;
        }

        public string NativeProcedure03
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ResolveNativeProcedure03);
            }
        }

        private string ResolveNativeProcedure03()
        {
            if (this.titleText == null)
            {
                string result = null;
                try { result = NativeBridge.StringFromCFString(AMDeviceCopyValue(this.DeviceHandle, IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(0x9D1))), true); }
                catch (Exception) { }
                if (!string.IsNullOrEmpty(result)) this.titleText = result;
            }
            return this.titleText;
        }

        public string NativeProcedure04
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ResolveNativeProcedure04);
            }
        }

        private string ResolveNativeProcedure04()
        {
            if (this.messageText == null)
            {
                string result = null;
                try { result = NativeBridge.StringFromCFString(AMDeviceCopyValue(this.DeviceHandle, IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(0x9FA))), true); }
                catch (Exception) { }
                if (!string.IsNullOrEmpty(result)) this.messageText = result;
            }
            return this.messageText;
        }

        public string NativeProcedure05
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ResolveNativeProcedure05);
            }
        }

        private string ResolveNativeProcedure05()
        {
            if (this.detailText == null)
            {
                string result = null;
                try { result = NativeBridge.StringFromCFString(AMDeviceCopyValue(this.DeviceHandle, IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(0xA1D))), true); }
                catch (Exception) { }
                if (!string.IsNullOrEmpty(result)) this.detailText = result;
            }
            return this.detailText;
        }

        public string NativeProcedure06
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ResolveNativeProcedure06);
            }
        }

        private string ResolveNativeProcedure06()
        {
            if (this.hintText == null)
            {
                string result = null;
                try { result = NativeBridge.StringFromCFString(AMDeviceCopyValue(this.DeviceHandle, IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(0xA3C))), true); }
                catch (Exception) { }
                if (!string.IsNullOrEmpty(result)) this.hintText = result;
            }
            return this.hintText;
        }

        public string NativeProcedure07
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ResolveNativeProcedure07);
            }
        }

        private string ResolveNativeProcedure07()
        {
            if (this.footerText == null)
            {
                string result = null;
                try { result = NativeBridge.StringFromCFString(AMDeviceCopyValue(this.DeviceHandle, IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(0xA47))), true); }
                catch (Exception) { }
                if (!string.IsNullOrEmpty(result)) this.footerText = result;
            }
            return this.footerText;
        }

        public string NativeProcedure08
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ResolveNativeProcedure08);
            }
        }

        private string ResolveNativeProcedure08()
        {
            if (this.headerText == null)
            {
                string result = null;
                try { result = NativeBridge.StringFromCFString(AMDeviceCopyValue(this.DeviceHandle, IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(0xA60))), true); }
                catch (Exception) { }
                if (!string.IsNullOrEmpty(result)) this.headerText = result;
            }
            return this.headerText;
        }

        public string NativeProcedure09
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ResolveNativeProcedure09);
            }
        }

        private string ResolveNativeProcedure09()
        {
            if (this.tooltipText == null)
            {
                string result = null;
                try { result = NativeBridge.StringFromCFString(AMDeviceCopyValue(this.DeviceHandle, IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(0xA97))), true); }
                catch (Exception) { }
                if (!string.IsNullOrEmpty(result)) this.tooltipText = result;
            }
            return this.tooltipText;
        }

        public string NativeProcedure10
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ResolveNativeProcedure10);
            }
        }

        private string ResolveNativeProcedure10()
        {
            if (this.nameText == null)
            {
                string result = null;
                try { result = NativeBridge.StringFromCFString(AMDeviceCopyValue(this.DeviceHandle, IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(0xABC))), true); }
                catch (Exception) { }
                if (!string.IsNullOrEmpty(result)) this.nameText = result;
            }
            return this.nameText;
        }

        public string NativeProcedure11
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ResolveNativeProcedure11);
            }
        }

        private string ResolveNativeProcedure11()
        {
            if (this.pathText == null)
            {
                string result = null;
                try { result = NativeBridge.StringFromCFString(AMDeviceCopyValue(this.DeviceHandle, IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(0xADF))), true); }
                catch (Exception) { }
                if (!string.IsNullOrEmpty(result)) this.pathText = result;
            }
            return this.pathText;
        }

        public string NativeProcedure12
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ResolveNativeProcedure12);
            }
        }

        private string ResolveNativeProcedure12()
        {
            if (this.urlText == null)
            {
                string result = null;
                try { result = NativeBridge.StringFromCFString(AMDeviceCopyValue(this.DeviceHandle, IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(0xAFA))), true); }
                catch (Exception) { }
                if (!string.IsNullOrEmpty(result)) this.urlText = result;
            }
            return this.urlText;
        }

        public string NativeProcedure13
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ResolveNativeProcedure13);
            }
        }

        private string ResolveNativeProcedure13()
        {
            if (this.versionText == null)
            {
                string result = null;
                try { result = NativeBridge.StringFromCFString(AMDeviceCopyValue(this.DeviceHandle, IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(0xB19))), true); }
                catch (Exception) { }
                if (!string.IsNullOrEmpty(result)) this.versionText = result;
            }
            return this.versionText;
        }

        public string NativeProcedure14
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ResolveNativeProcedure14);
            }
        }

        private string ResolveNativeProcedure14()
        {
            if (this.vendorText == null)
            {
                string result = null;
                try { result = NativeBridge.StringFromCFString(AMDeviceCopyValue(this.DeviceHandle, IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(0xB4E))), true); }
                catch (Exception) { }
                if (!string.IsNullOrEmpty(result)) this.vendorText = result;
            }
            return this.vendorText;
        }

        public string NativeProcedure15
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ResolveNativeProcedure15);
            }
        }

        private string ResolveNativeProcedure15()
        {
            if (this.modelText == null)
            {
                string result = null;
                try { result = NativeBridge.StringFromCFString(AMDeviceCopyValue(this.DeviceHandle, IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(0xB85))), true); }
                catch (Exception) { }
                if (!string.IsNullOrEmpty(result)) this.modelText = result;
            }
            return this.modelText;
        }

        public string NativeProcedure16
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ResolveNativeProcedure16);
            }
        }

        private string ResolveNativeProcedure16()
        {
            if (this.serialText == null)
            {
                string result = null;
                try { result = NativeBridge.StringFromCFString(AMDeviceCopyValue(this.DeviceHandle, IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(0xBA6))), true); }
                catch (Exception) { }
                if (!string.IsNullOrEmpty(result)) this.serialText = result;
            }
            return this.serialText;
        }

        public string NativeProcedure17
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ResolveNativeProcedure17);
            }
        }

        private string ResolveNativeProcedure17()
        {
            if (this.buildText == null)
            {
                string result = null;
                try { result = NativeBridge.StringFromCFString(AMDeviceCopyValue(this.DeviceHandle, IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(0xBD5))), true); }
                catch (Exception) { }
                if (!string.IsNullOrEmpty(result)) this.buildText = result;
            }
            return this.buildText;
        }

        public string NativeProcedure18
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ResolveNativeProcedure18);
            }
        }

        private string ResolveNativeProcedure18()
        {
            if (this.keyText == null)
            {
                string result = null;
                try { result = NativeBridge.StringFromCFString(AMDeviceCopyValue(this.DeviceHandle, IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(0xBFC))), true); }
                catch (Exception) { }
                if (!string.IsNullOrEmpty(result)) this.keyText = result;
            }
            return this.keyText;
        }

        public string NativeProcedure19
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ResolveNativeProcedure19);
            }
        }

        private string ResolveNativeProcedure19()
        {
            if (this.valueText == null)
            {
                string result = null;
                try { result = NativeBridge.StringFromCFString(AMDeviceCopyValue(this.DeviceHandle, IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(0xC27))), true); }
                catch (Exception) { }
                if (!string.IsNullOrEmpty(result)) this.valueText = result;
            }
            return this.valueText;
        }

        public string ManifestName
        {
            get
            {
                return this.InvokeOnDispatcher<string>(LoadResourceText00);
            }
        }
    }
}
