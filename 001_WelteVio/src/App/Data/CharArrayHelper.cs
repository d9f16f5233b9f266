namespace App.Data
{
    /// <summary>
    /// Helpers for comparing character arrays
    /// </summary>
    internal sealed class CharArrayHelper
    {
        /// <summary>
        /// Compares a character array with a string; two nulls are equal.
        /// </summary>
        public static bool CharsEqual(char[] chars, string text)
        {
            if (chars == null && text == null)
                return true;

            if (chars != null && text != null)
                return new string(chars) == text;

            return false;
        }
    }
}
