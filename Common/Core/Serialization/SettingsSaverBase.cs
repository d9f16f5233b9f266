using System;

namespace Common.Core.Serialization
{
    /// <summary>
    /// Stores settings objects
    /// </summary>
    public abstract class SettingsSaverBase
    {
        /// <summary>
        /// Loads the settings of the given type; null when nothing is saved yet
        /// </summary>
        public abstract object LoadSettings (Type settingsType);

        /// <summary>
        /// Saves the settings; false when they could not be saved
        /// </summary>
        public abstract bool SaveSettings (object settings);
    }
}
