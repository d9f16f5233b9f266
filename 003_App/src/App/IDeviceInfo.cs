/*
 * Settable display data for one device: target name, icon image, type string and Udid.
 */
using System.Windows.Media.Imaging;

namespace App{
    public interface IDeviceInfo{
        string TargetName { get; set; }
        BitmapImage Icon { get; set; }
        string DeviceType { get; set; }
        string Udid { get; set; }
    }
}
