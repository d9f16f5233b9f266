/*
 * Pairs a device handle with a numeric state, both set once in the constructor; the private
 * setters keep them fixed afterward.
 */
namespace App.Data {
    public sealed class DeviceNotification {
        public DeviceNotification(DeviceHandle handle, uint state) {
            AMDeviceHandle = handle;
            State = state;
        }

        private DeviceHandle deviceHandle;
        public DeviceHandle AMDeviceHandle {
            get {
                return this.deviceHandle;
            }
            private set {
                this.deviceHandle = value;
            }
        }

        /// <summary>
        /// Raw state code as given; no meaning is assigned to it here.
        /// </summary>
        private uint state;
        public uint State {
            get {
                return this.state;
            }
            private set {
                this.state = value;
            }
        }
    }
}
