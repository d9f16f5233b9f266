/*
 * Holds program options, run tracking, update-check data and device records, and persists them as
 * XML through a settings saver. It uses the same caching Load and Save pattern as the device data.
 * Dates and versions live in typed properties marked XmlIgnore. Paired text properties convert
 * these to and from strings for the serializer, and blank or unparseable text becomes null.
 */
namespace App
{
    using Common.Core.Serialization;
    using System;
	using System.Collections.Generic;
	using System.Xml.Serialization;

	[XmlRoot("Settings")]
	public class ProgramSettings
	{
		private static ProgramSettings _Default;
		private static SettingsSaverBase _SettingsSaver=null;
		private DeviceCollection _DevicesData;
		private int _ProgramRunNumber;
        private DateTime ? _LastLaunchTime;
		/// <summary>
		/// These flags start true, so a settings file that lacks their elements loads with them
		/// enabled.
		/// </summary>
		private bool _AutoUpdate = true;
		private bool _AllowCopiedNotification = true;
		private bool _AllowDownloadedNotification = true;
		private bool _Prefer60fps = true;
		private bool _PreferMp3;
		private string _DirectoryToSave;
        private DateTime ? _LastUpdateCheckTime;
        private Version _SignatureFunctionNamePatternsVersion;
		private List<string> _SignatureFunctionNamePatterns;
        private Version _ProgramVersion;

		public ProgramSettings()
		{
            // This runs before the serializer fills in the elements, so a stored DirectoryToSave
            // overrides this path and a missing one keeps it.
            _DirectoryToSave= FolderHelper.GetFolderPath(KnownFolder.MyVideos);
        }

		[XmlElement("DevicesData")]
		public DeviceCollection DevicesData
		{
			get
			{
				return _DevicesData;
			}
			set { this._DevicesData = value; }
		}

		[XmlElement]
		public int ProgramRunNumber
		{
			get
			{
				return _ProgramRunNumber;
			}
			set { this._ProgramRunNumber = value; }
		}

		/// <summary>
		/// Excluded from XML; LastLaunchTimeText carries this value to and from the file instead.
		/// </summary>
		[XmlIgnore]
		public DateTime ? LastLaunchTimeValue
		{
			get
			{
				return _LastLaunchTime;
			}
			set { this._LastLaunchTime = value; }
		}

		[XmlElement("LastLaunchTime")]
		public string LastLaunchTimeText
		{
			get
			{
				// Formats with the current culture; the setter's TryParse also reads with the
				// current culture.
				return (LastLaunchTimeValue == null ? String.Empty : LastLaunchTimeValue.ToString());
			}
			set
			{
				// Empty or whitespace text, which the getter writes for a null value, reads back
				// as null; text that does not parse also becomes null instead of throwing.
				if (String.IsNullOrWhiteSpace(value)) LastLaunchTimeValue = null;
				else
				{
				  DateTime _dt;
				  if (DateTime.TryParse(value, out _dt))
					LastLaunchTimeValue = _dt;
				  else
					LastLaunchTimeValue = null;
				}
			}
		}

		[XmlElement("AutoUpdate")]
		public bool AutoUpdate
		{
			get
			{
				return _AutoUpdate;
			}
			set { this._AutoUpdate = value; }
		}

		[XmlElement("AllowCopiedNotification")]
		public bool AllowCopiedNotification
		{
			get
			{
				return _AllowCopiedNotification;
			}
			set { this._AllowCopiedNotification = value; }
		}

		[XmlElement("AllowDownloadedNotification")]
		public bool AllowDownloadedNotification
		{
			get
			{
				return _AllowDownloadedNotification;
			}
			set { this._AllowDownloadedNotification = value; }
		}

		[XmlElement("Prefer60fps")]
		public bool Prefer60fps
		{
			get
			{
				return _Prefer60fps;
			}
			set { this._Prefer60fps = value; }
		}

		[XmlElement("PreferMp3")]
		public bool PreferMp3
		{
			get
			{
				return _PreferMp3;
			}
			set { this._PreferMp3 = value; }
		}

		[XmlElement("DirectoryToSave")]
		public string DirectoryToSave
		{
			get
			{
				return _DirectoryToSave;
			}
			set { this._DirectoryToSave = value; }
		}

		[XmlIgnore]
		public DateTime ? LastUpdateCheckTimeValue
		{
			get
			{
				return _LastUpdateCheckTime;
			}
			set { this._LastUpdateCheckTime = value; }
		}

		[XmlElement("LastUpdateCheckTime")]
		public string LastUpdateCheckTimeText
		{
			get
			{
				return (LastUpdateCheckTimeValue == null ? String.Empty : LastUpdateCheckTimeValue.ToString());
			}
			set
			{
				if (String.IsNullOrWhiteSpace(value)) LastUpdateCheckTimeValue = null;
				else
				{
				  DateTime _dt;
				  if (DateTime.TryParse(value, out _dt))
					LastUpdateCheckTimeValue = _dt;
				  else
					LastUpdateCheckTimeValue = null;
				}
			}
		}

		[XmlIgnore]
		public Version SignatureFunctionNamePatternsVersion
		{
			get
			{
				return _SignatureFunctionNamePatternsVersion;
			}
			set { this._SignatureFunctionNamePatternsVersion = value; }
		}

		[XmlElement("SignatureFunctionNamePatternsVersion")]
		public string SignatureFunctionNamePatternsVersionText
		{
			get
			{
				return (SignatureFunctionNamePatternsVersion==null?String.Empty:SignatureFunctionNamePatternsVersion.ToString());
			}
			set
			{
				// Only null is checked here. An empty string, which the getter writes for a
				// missing version, makes the Version constructor throw, and the catch sets null.
				// For example, "1.2" gives version 1.2 and "abc" gives null.
				if (value == null) SignatureFunctionNamePatternsVersion = null;
			    else
				try
				{
					SignatureFunctionNamePatternsVersion = new Version(value);
				}
				catch
				{
					SignatureFunctionNamePatternsVersion = null;
				}
			}
		}

		/// <summary>
		/// Stays null unless set or filled by the serializer, which writes each string as an item
		/// inside this array.
		/// </summary>
		[XmlArray("SignatureFunctionNamePatterns")]
		public List<string> SignatureFunctionNamePatterns
		{
			get
			{
				return _SignatureFunctionNamePatterns;
			}
			set { this._SignatureFunctionNamePatterns = value; }
		}

		[XmlIgnore]
		public Version ProgramVersionValue
		{
			get
			{
				return _ProgramVersion;
			}
			set { this._ProgramVersion = value; }
		}

		[XmlElement("ProgramVersion")]
		public string ProgramVersionText
		{
			get {
				return (ProgramVersionValue == null ? String.Empty : ProgramVersionValue.ToString());
			}
			set
			{
				if (value == null) ProgramVersionValue = null;
				else
				try
				{
					ProgramVersionValue = new Version(value);
				}
				catch
				{
					ProgramVersionValue = null;
				}
			}
		}

		public static ProgramSettings Load(SettingsSaverBase settingsSaver=null)
		{
			// With no argument, the remembered saver is used; if none was ever set, the cached
			// instance is returned unchanged, possibly null.
			if (settingsSaver == null) settingsSaver = _SettingsSaver;
			if (settingsSaver != null)
			{
				// A different saver forces a reload even when an instance is cached; the same
				// saver reuses the cache, so the stored data is not read again.
				if ((settingsSaver != _SettingsSaver) || (_Default == null))
				{
					_SettingsSaver = settingsSaver;
					// The cast yields null when the saver returns another type or nothing, and
					// because null is cached, the next call reloads.
					_Default = settingsSaver.LoadSettings(typeof(ProgramSettings)) as ProgramSettings;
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
