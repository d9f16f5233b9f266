/*
 * Keeps the device records that are stored as XML, plus one shared copy in a static field. Load
 * reads through a settings saver only when a new saver arrives or nothing is cached yet. Save
 * caches the calling object and writes it out.
 */
namespace App
{
    using Common.Core.Serialization;
	using System.Xml.Serialization;

	[XmlRoot("PSData")]
	public class AppData
	{
		private DeviceCollection _DevicesData;
		private static AppData _Default;
		private static SettingsSaverBase _SettingsSaver=null;

		[XmlElement("DevicesData")]
		public DeviceCollection DevicesData
		{
			get
			{
				return _DevicesData;
			}
			set { this._DevicesData = value; }
		}

		public static AppData Load(SettingsSaverBase settingsSaver=null)
		{
			if (settingsSaver == null) settingsSaver = _SettingsSaver;
			if (settingsSaver != null)
			{
				if ((settingsSaver != _SettingsSaver) || (_Default == null))
				{
					_SettingsSaver = settingsSaver;
					_Default = settingsSaver.LoadSettings(typeof(AppData)) as AppData;
				}
			}
			return _Default;
		}

		public static SettingsSaverBase SettingsSaver
		{
			get { return _SettingsSaver; }
			set { _SettingsSaver = value; }
		}

		public bool Save(SettingsSaverBase settingsSaver = null)
		{
			if (settingsSaver == null) settingsSaver = _SettingsSaver;
			// The cache is replaced before the saver check, so with no saver Save returns false,
			// yet later Load calls return this object.
			_Default = this;
			if (settingsSaver != null)
			{
				_SettingsSaver = settingsSaver;
				return settingsSaver.SaveSettings(this);
			}
			return false;
		}
	}
}
