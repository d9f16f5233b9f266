/*
 * Base class for device services, holding the DeviceInfo that created the service and a native
 * session handle. Derived classes call its protected native functions, all using the Cdecl
 * convention. One call starts a service and returns a connection handle; the other calls take that
 * handle to get its socket or secure context, or to attach a secure context to another connection.
 */
using App.Data;
using System;
using System.Runtime.InteropServices;

namespace App.Data
{
  public class DeviceServiceBase
  {
    /// <summary>
    /// The service name is passed as a raw pointer, so the caller must supply an already-marshalled
    /// native value, not a managed string. The Int32 result is a status code.
    /// </summary>
    [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceStartService", CallingConvention = CallingConvention.Cdecl)]
    protected static extern Int32 AMDeviceStartService(DeviceHandle deviceHandle, IntPtr serviceName, out IntPtr connection);

    [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceSecureStartService", CallingConvention = CallingConvention.Cdecl)]
    protected static extern Int32 AMDeviceSecureStartService(DeviceHandle deviceHandle, IntPtr serviceName, Int32 flags, out IntPtr connection);

    [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDServiceConnectionGetSocket", CallingConvention = CallingConvention.Cdecl)]
    protected static extern Int32 AMDServiceConnectionGetSocket(IntPtr connection);

    [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDServiceConnectionGetSecureIOContext", CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr AMDServiceConnectionGetSecureIOContext(IntPtr connection);

    [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionSetSecureContext", CallingConvention = CallingConvention.Cdecl)]
    protected static extern Int32 AFCConnectionSetSecureContext(IntPtr afcConnection, IntPtr secureContext);

    /// <summary>
    /// The constructor always overwrites this, so Zero only shows up before construction finishes.
    /// </summary>
    protected IntPtr sessionHandle = IntPtr.Zero;

    protected DeviceServiceBase(DeviceInfo device, IntPtr sessionHandle)
    {
      this.device = device;
      this.sessionHandle = sessionHandle;
    }

    /// <summary>
    /// Reference of the DeviceInfo instance that created this object.
    /// </summary>
    public DeviceInfo Device
    {
       get { return device; }
      private set { device = value; }
    }

    /// <summary>
    /// The field is protected, so derived classes can read it or replace it, even though the
    /// property setter is private.
    /// </summary>
    protected DeviceInfo device;
  }
}
