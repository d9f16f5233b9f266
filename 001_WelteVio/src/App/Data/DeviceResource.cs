/*
 * A DirectoryNode that names a device by three parts, a name, a host and an index, and converts
 * between those parts and one combined name. The three-part constructor builds the combined name
 * with FormatDeviceName; the string constructor parses a name back into parts with a pattern from
 * the string table, or keeps the whole name as Name2 if it does not match. The pattern and the
 * separators all come from the string table.
 */
using System;
using System.Text.RegularExpressions;

namespace App.Data
{
    public sealed class DeviceResource : DirectoryNode
    {
        #region Fields

        private string name2;
        private string host;
        private uint index;

        #endregion

        #region Constructors

        public DeviceResource()
        {
        }

        /// <summary>
        /// The base receives the formatted name, which is null when both name2 and host are null.
        /// </summary>
        public DeviceResource(string name2, string host, uint index)
            : base(FormatDeviceName(name2, host, index))
        {
            this.name2 = name2;
            this.host = host;
            this.index = index;
        }

        public DeviceResource(string name)
            : base(name)
        {
            if (string.IsNullOrEmpty(name))
                return;

            // Group 1 fills Host, group 2 Name2 and group 3 Index; an unmatched group leaves its
            // field at null or 0.
            Regex regex = new Regex(StringTable.ReadString(25194));
            Match match = regex.Match(name);
            if (match.Success)
            {
                if (match.Groups[1].Success)
                    host = match.Groups[1].Value;
                if (match.Groups[2].Success)
                    name2 = match.Groups[2].Value;
                if (match.Groups[3].Success)
                    index = uint.Parse(match.Groups[3].Value);
            }
            else
            {
                // With no match the whole name becomes Name2, with Host null and Index 0.
                name2 = name;
            }
        }

        #endregion

        #region Properties

        public string Name2
        {
            get { return name2; }
        }

        public string Host
        {
            get { return host; }
        }

        public uint Index
        {
            get { return index; }
        }

        #endregion

        #region Methods

        protected override string GenerateDefaultName()
        {
            return StringTable.ReadString(25088);
        }

        /// <summary>
        /// Index 0 adds no suffix. Host "pc" with name2 "PC" gives "pc" plus suffix, since they
        /// match ignoring case. A null host gives name2 plus suffix; otherwise the result is host,
        /// a separator, name2 and the suffix.
        /// </summary>
        internal static string FormatDeviceName(string name2, string host, uint index)
        {
            if (name2 == null && host == null)
                return null;

            string suffix = index == 0
                ? ""
                : string.Concat(StringTable.ReadString(25179), index, StringTable.ReadString(25184));

            if (name2 == null || string.Equals(host, name2, StringComparison.OrdinalIgnoreCase))
                return host + suffix;

            if (host == null)
                return name2 + suffix;

            return host + StringTable.ReadString(25187) + name2 + suffix;
        }

        #endregion
    }
}
