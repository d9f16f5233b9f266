/*
 * A cache item that always reports itself read-only, is never compressed, and keeps a MediaItem as
 * its metadata until a successful save replaces it with a dictionary.
 */
using System;
using Common.Core.Synchronization;

namespace App.Data
{
    public sealed class ReadOnlyCacheItem : CacheItem
    {

        internal ReadOnlyCacheItem(
            string name, string key, string sourcePath,
            long length, DateTime? timestamp, MediaItem mediaItem)
            : base(name, key, false, sourcePath,
            length, timestamp, (object)mediaItem)
        {
        }

        public override bool IsReadOnly
            {
                get { return true; }
            }
    }
}
