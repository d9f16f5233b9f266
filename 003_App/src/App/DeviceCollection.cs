/*
 * Wraps the device list so XML serialization writes it as a Devices array; the list stays null
 * until set.
 */
namespace App
{
	using System.Xml.Serialization;

	[XmlRoot("DeviceCollectionData")]
	public class DeviceCollection
	{
        private DeviceInfoList _devices;

        public DeviceCollection() {

        }

			
        [XmlArray("Devices")]
        public DeviceInfoList Devices
        {
			get
			{
                return this._devices;
			}
            set { this._devices = value; }
        }
    }
}
