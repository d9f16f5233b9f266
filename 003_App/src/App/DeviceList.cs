/*
 * Gives the generic device list its own named type for XML serialization.
 */
namespace App
{
    using System.Collections.Generic;
	using System.Xml.Serialization;

	[XmlRoot("DeviceList")]
	public class DeviceInfoList : List<DeviceInfo>
	{

		public DeviceInfoList() {

		}


	}
}
