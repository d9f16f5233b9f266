/*
 * Describes one device as plain fields with pass-through properties, each mapped to a named XML
 * element.
 */
namespace App
{
	using System.Xml.Serialization;

	[XmlRoot("DeviceData")]
	public class DeviceInfo
	{
		private string _UDID;
		private string _DeviceName;
		private string _Model;
		private string _ModelNumber;
		private string _Color;
		/// <summary>
		/// Written as an XML element; XmlSerializer stores a byte array as base64 text.
		/// </summary>
		private byte[] _WakeupToken;
		private bool _IsWiFiConnectionSupported;
		/// <summary>
		/// Starts true, so a record whose XML lacks this element still allows the connection after
		/// loading, while the supported flag defaults to false.
		/// </summary>
		private bool _IsWiFiConnectionAllowed = true;

		/// <summary>
		/// The property is named Udid but maps to the UDID element, so renaming the property does
		/// not change the stored XML.
		/// </summary>
		[XmlElement("UDID")]
		public string Udid
		{
			get
			{
				return _UDID;
			}
			set { this._UDID = value; }
		}

		[XmlElement("DeviceName")]
		public string DeviceName
		{
			get
			{
				return _DeviceName;
			}
			set { this._DeviceName = value; }
		}

		[XmlElement("Model")]
		public string Model
		{
			get
			{
				return _Model;
			}
			set { this._Model = value; }
		}

		[XmlElement("ModelNumber")]
		public string ModelNumber
		{
			get
			{
				return _ModelNumber;
			}
			set { this._ModelNumber = value; }
		}

		[XmlElement("Color")]
		public string Color
		{
			get
			{
				return _Color;
			}
			set { this._Color = value; }
		}

		[XmlElement("WakeupToken")]
		public byte[] WakeupToken
		{
			get
			{
				return _WakeupToken;
			}
			set { this._WakeupToken = value; }
		}

		[XmlElement("IsWiFiConnectionSupported")]
		public bool IsWiFiConnectionSupported
		{
			get
			{
				return _IsWiFiConnectionSupported;
			}
			set { this._IsWiFiConnectionSupported = value; }
		}

		[XmlElement("IsWiFiConnectionAllowed")]
		public bool IsWiFiConnectionAllowed
		{
			get
			{
				return _IsWiFiConnectionAllowed;
			}
			set { this._IsWiFiConnectionAllowed = value; }
		}
	}
}
