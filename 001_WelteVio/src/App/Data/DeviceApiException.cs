/*
 * A DirectoryNode subtype that passes an optional message to its base and, when a default name is
 * needed, returns entry 17165 of the string table.
 */
namespace App.Data
{
    public sealed class DeviceApiException : DirectoryNode
    {
        #region Constructors

        /// <summary>
        /// Constructs object
        /// </summary>
        public DeviceApiException()
            : base()
        {
        }

        /// <summary>
        /// Constructs object
        /// </summary>
        public DeviceApiException(string message)
            : base(message)
        {
        }

        #endregion

        protected override string GenerateDefaultName()
        {
            return StringTable.ReadString(17165);
        }
    }
}
