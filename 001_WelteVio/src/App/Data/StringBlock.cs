/*
 * Reads and writes a string value stored as two 32-bit ints, a 64-bit int, and then the text as
 * UTF-16 little-endian bytes.
 */
using System.IO;
using System.Text;

namespace App.Data
{
    /// <summary>
    /// Data Child of a DataObject containing a string value
    /// </summary>
    internal sealed class StringBlock : DataItem
    {
        #region Fields

        private int _int0;
        private int _stringBytes;
        private long _int1;
        private string _strData;

        #endregion

        #region Properties

        public string Text
        {
            get { return _strData; }
            set { _strData = value; }
        }
        #endregion

        #region Overrides of DataItem

        protected override void ReadFrom(BinaryReader reader)
        {
            _int0 = reader.ReadInt32();
            _stringBytes = reader.ReadInt32();
            _int1 = reader.ReadInt64();

            // _stringBytes counts bytes, not characters: "ab" takes 4 bytes.
            _strData = Encoding.Unicode.GetString(reader.ReadBytes(_stringBytes));
        }

        protected override void WriteTo(BinaryWriter writer)
        {
            // A zero in either of the two unnamed numeric fields is written as 1.
            if (_int0 == 0)
                _int0 = 1;
            

            byte[] strData;
            if (_strData != null)
                strData = Encoding.Unicode.GetBytes(_strData);
            else
                strData = new byte[0];

            // The count is recomputed from the current text, so a null Text writes 0 and no string
            // bytes.
            _stringBytes = strData.Length;

            if (_int1 == 0)
                _int1 = 1;

            writer.Write(_int0);
            writer.Write(_stringBytes);
            writer.Write(_int1);

            writer.Write(strData);
        }

        #endregion
    }
}
