using System;
using System.IO;
using System.Xml.Serialization;

namespace Common.Core.Serialization
{
    /// <summary>
    /// Saves settings to one XML file
    /// </summary>
    public class XmlFileSettingsSaver : SettingsSaverBase
    {
        private readonly string _filePath;

        public XmlFileSettingsSaver (string filePath)
        {
            _filePath = filePath;
        }

        public override object LoadSettings (Type settingsType)
        {
            if (!File.Exists (_filePath))
                return null;

            using (var stream = File.OpenRead (_filePath))
                return new XmlSerializer (settingsType).Deserialize (stream);
        }

        public override bool SaveSettings (object settings)
        {
            try
            {
                Directory.CreateDirectory (Path.GetDirectoryName (Path.GetFullPath (_filePath)));
                using (var stream = File.Create (_filePath))
                    new XmlSerializer (settings.GetType ()).Serialize (stream, settings);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
