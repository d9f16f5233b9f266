/*
 * Event data holding a byte-count portion and the processed file's name.
 */
using System;

namespace App
{
	internal class FileProgressEventArgs : EventArgs
	{
        internal ulong WritedBytesPortion {set;get;}
        internal string ProcessedFileName { set; get;}
    }
}
