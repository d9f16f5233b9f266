/*
 * Exposes string properties of a connected device, each read lazily through the native
 * AMDeviceCopyValue call and kept in its own field of the DeviceInfo instance. Each public getter
 * here hands its private reader to InvokeOnDispatcher and returns that call's result. Every reader
 * follows one pattern. If its field is still null and CanRunLegacyCore returns true, it requests
 * one value for DeviceHandle with a zero domain argument and a key taken from StringTable. It
 * converts the returned CFString, stores the text only when it is non-empty, and then calls
 * RefreshCore2. A failed or empty read leaves the field null, so the next access queries the
 * device again.
 */
namespace App.Data
{
    public sealed partial class DeviceInfo
    {
        /// <summary>
        /// Lazily fills cachedDeviceClass from the device value keyed by string table entry 3980,
        /// then returns that field, which stays null until a non-empty value has been read.
        /// </summary>
        private string ReadDeviceClass()
        {
            // Once the field holds a value, this whole branch is skipped, so later calls run
            // neither the native query nor RefreshCore2.
            if (cachedDeviceClass == null)
            {
                // When CanRunLegacyCore returns false, nothing is queried and the method returns
                // the current field, which is null at this point.
                if (CanRunLegacyCore())
                {
                    // Starts as null so that an exception inside the try block leaves it null and
                    // falls through to the empty check below.
                    string value = null;

                    try
                    {
                        // Passes IntPtr.Zero as the second argument, builds the key as a CFString
                        // from the table entry, and converts the returned CFString to a managed
                        // string. Any exception thrown in this chain is caught and ignored,
                        // leaving value null.
                        value = NativeBridge.StringFromCFString(AMDeviceCopyValue(DeviceHandle, System.IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(3980))), true);
                    } catch
                    {
                    }
                    // Rejects both null and empty results. For example, a query that returns ""
                    // leaves cachedDeviceClass null, so the next call tries again.
                    if (!string.IsNullOrEmpty(value))
                    {
                        cachedDeviceClass = value;
                    }

                    // Runs after every attempt made while CanRunLegacyCore is true, whether the
                    // read succeeded, came back empty or threw.
                    RefreshCore2();
                }
            }

            return cachedDeviceClass;
        }

        /// <summary>
        /// The getter does no work itself; it passes ReadProductType to InvokeOnDispatcher and
        /// returns that call's string result.
        /// </summary>
        public string ProductType
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ReadProductType);
            }
        }

        /// <summary>
        /// Follows the same lazy pattern, keyed by string table entry 4035 and cached in nonceText,
        /// so ProductType returns whatever nonceText holds after this runs.
        /// </summary>
        private string ReadProductType()
        {
            if (nonceText == null)
            {
                if (CanRunLegacyCore())
                {
                    string value = null;

                    try
                    {
                        value = NativeBridge.StringFromCFString(AMDeviceCopyValue(DeviceHandle, System.IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(4035))), true);
                    } catch
                    {
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Stores only a non-empty string, so ProductType keeps returning null and
                        // re-querying until the device supplies a value.
                        nonceText = value;
                    }

                    RefreshCore2();
                }
            }

            return nonceText;
        }

        public string ProductVersion
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ReadProductVersion);
            }
        }

        /// <summary>
        /// Follows the same pattern for string table entry 4090, cached in productVersion.
        /// </summary>
        private string ReadProductVersion()
        {
            if (productVersion == null)
            {
                if (CanRunLegacyCore())
                {
                    string value = null;

                    try
                    {
                        value = NativeBridge.StringFromCFString(AMDeviceCopyValue(DeviceHandle, System.IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(4090))), true);
                    } catch
                    {
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        productVersion = value;
                    }

                    // Called even when productVersion was just set, but only on the call that
                    // performs the query; calls that find a cached value return at once.
                    RefreshCore2();
                }
            }

            return productVersion;
        }

        public string SerialNumber
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ReadSerialNumber);
            }
        }

        /// <summary>
        /// Follows the same pattern for string table entry 4113, cached in digestText and returned
        /// by SerialNumber.
        /// </summary>
        private string ReadSerialNumber()
        {
            if (digestText == null)
            {
                if (CanRunLegacyCore())
                {
                    string value = null;

                    try
                    {
                        // Worked trace: on a first call with digestText null and CanRunLegacyCore
                        // true, if this line throws, value stays null and digestText is not set.
                        // RefreshCore2 still runs, null is returned, and a second call repeats the
                        // whole query.
                        value = NativeBridge.StringFromCFString(AMDeviceCopyValue(DeviceHandle, System.IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(4113))), true);
                    } catch
                    {
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        digestText = value;
                    }

                    RefreshCore2();
                }
            }

            return digestText;
        }

        public string UniqueDeviceId
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ReadUniqueDeviceId);
            }
        }

        /// <summary>
        /// Follows the same pattern for string table entry 4140, cached in signatureText and
        /// returned by UniqueDeviceId.
        /// </summary>
        private string ReadUniqueDeviceId()
        {
            if (signatureText == null)
            {
                if (CanRunLegacyCore())
                {
                    string value = null;

                    try
                    {
                        value = NativeBridge.StringFromCFString(AMDeviceCopyValue(DeviceHandle, System.IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(4140))), true);
                    } catch
                    {
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        signatureText = value;
                    }

                    RefreshCore2();
                }
            }

            return signatureText;
        }

        /// <summary>
        /// The (device) Name of this device.
        /// </summary>
        public string DeviceName
        {
            // Routes through InvokeOnDispatcher with ReadDeviceName, like the other getters.
            get
            {
                return this.InvokeOnDispatcher<string>(ReadDeviceName);
            }
        }

        /// <summary>
        /// Follows the same pattern for string table entry 4163, cached in certificateText.
        /// </summary>
        private string ReadDeviceName()
        {
            if (certificateText == null)
            {
                if (CanRunLegacyCore())
                {
                    string value = null;

                    try
                    {
                        value = NativeBridge.StringFromCFString(AMDeviceCopyValue(DeviceHandle, System.IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(4163))), true);
                    } catch
                    {
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        certificateText = value;
                    }

                    RefreshCore2();
                }
            }

            return certificateText;
        }

        public string BuildVersion
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ReadBuildVersion);
            }
        }

        /// <summary>
        /// Follows the same pattern for string table entry 4186, cached in buildVersion.
        /// </summary>
        private string ReadBuildVersion()
        {
            if (buildVersion == null)
            {
                if (CanRunLegacyCore())
                {
                    string value = null;

                    try
                    {
                        value = NativeBridge.StringFromCFString(AMDeviceCopyValue(DeviceHandle, System.IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(4186))), true);
                    } catch
                    {
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        buildVersion = value;
                    }

                    RefreshCore2();
                }
            }

            return buildVersion;
        }

        public string FirmwareVersion
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ReadFirmwareVersion);
            }
        }

        /// <summary>
        /// Follows the same pattern for string table entry 4215, cached in bundleText and returned
        /// by FirmwareVersion.
        /// </summary>
        private string ReadFirmwareVersion()
        {
            if (bundleText == null)
            {
                if (CanRunLegacyCore())
                {
                    string value = null;

                    try
                    {
                        value = NativeBridge.StringFromCFString(AMDeviceCopyValue(DeviceHandle, System.IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(4215))), true);
                    } catch
                    {
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        bundleText = value;
                    }

                    RefreshCore2();
                }
            }

            return bundleText;
        }

        public string HardwareModel
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ReadHardwareModel);
            }
        }

        /// <summary>
        /// Follows the same pattern for string table entry 4236, cached in hardwareModel.
        /// </summary>
        private string ReadHardwareModel()
        {
            if (hardwareModel == null)
            {
                if (CanRunLegacyCore())
                {
                    string value = null;

                    try
                    {
                        value = NativeBridge.StringFromCFString(AMDeviceCopyValue(DeviceHandle, System.IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(4236))), true);
                    } catch
                    {
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        hardwareModel = value;
                    }

                    RefreshCore2();
                }
            }

            return hardwareModel;
        }

        public string ChipSerial
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ReadChipSerial);
            }
        }

        /// <summary>
        /// Follows the same pattern for string table entry 4261, cached in chipSerial.
        /// </summary>
        private string ReadChipSerial()
        {
            if (chipSerial == null)
            {
                if (CanRunLegacyCore())
                {
                    string value = null;

                    try
                    {
                        value = NativeBridge.StringFromCFString(AMDeviceCopyValue(DeviceHandle, System.IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(4261))), true);
                    } catch
                    {
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        chipSerial = value;
                    }

                    RefreshCore2();
                }
            }

            return chipSerial;
        }

        public string WifiAddress
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ReadWifiAddress);
            }
        }

        /// <summary>
        /// Follows the same pattern for string table entry 4280, cached in cacheKeyText and
        /// returned by WifiAddress.
        /// </summary>
        private string ReadWifiAddress()
        {
            if (cacheKeyText == null)
            {
                if (CanRunLegacyCore())
                {
                    string value = null;

                    try
                    {
                        value = NativeBridge.StringFromCFString(AMDeviceCopyValue(DeviceHandle, System.IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(4280))), true);
                    } catch
                    {
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        cacheKeyText = value;
                    }

                    RefreshCore2();
                }
            }

            return cacheKeyText;
        }

        public string BluetoothAddress
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ReadBluetoothAddress);
            }
        }

        /// <summary>
        /// Follows the same pattern for string table entry 4323, cached in bluetoothAddress.
        /// </summary>
        private string ReadBluetoothAddress()
        {
            if (bluetoothAddress == null)
            {
                if (CanRunLegacyCore())
                {
                    string value = null;

                    try
                    {
                        value = NativeBridge.StringFromCFString(AMDeviceCopyValue(DeviceHandle, System.IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(4323))), true);
                    } catch
                    {
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        bluetoothAddress = value;
                    }

                    RefreshCore2();
                }
            }

            return bluetoothAddress;
        }

        /// <summary>
        /// This getter reads through ReadModelNumber, so its value is the one cached in logText.
        /// </summary>
        public string BundleName
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ReadModelNumber);
            }
        }

        /// <summary>
        /// Follows the same pattern for string table entry 4340, storing a non-empty result in
        /// logText for BundleName.
        /// </summary>
        private string ReadModelNumber()
        {
            if (logText == null)
            {
                if (CanRunLegacyCore())
                {
                    string value = null;

                    try
                    {
                        value = NativeBridge.StringFromCFString(AMDeviceCopyValue(DeviceHandle, System.IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(4340))), true);
                    } catch
                    {
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        logText = value;
                    }

                    RefreshCore2();
                }
            }

            return logText;
        }

        public string RegionInfo
        {
            get
            {
                return this.InvokeOnDispatcher<string>(ReadRegionInfo);
            }
        }

        /// <summary>
        /// Follows the same pattern for string table entry 4369, cached in regionInfo: only a
        /// non-empty result is stored, and RefreshCore2 runs after each attempt that
        /// CanRunLegacyCore allows.
        /// </summary>
        private string ReadRegionInfo()
        {
            if (regionInfo == null)
            {
                if (CanRunLegacyCore())
                {
                    string value = null;

                    try
                    {
                        value = NativeBridge.StringFromCFString(AMDeviceCopyValue(DeviceHandle, System.IntPtr.Zero, NativeBridge.CreateStringRef(StringTable.ReadString(4369))), true);
                    } catch
                    {
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        regionInfo = value;
                    }

                    RefreshCore2();
                }
            }

            // Returns null when CanRunLegacyCore refused the read, or when the query threw or came
            // back empty.
            return regionInfo;
        }
    }
}
