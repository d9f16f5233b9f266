using System;
using Common.Core.Collections;
using Common.Core.Comparison.EqualityComparers;

namespace App.Data {

    /// <summary>
    /// Stores <see cref="FileSystemNode"/>s, keyed by their name.
    /// </summary>
    /// <typeparam name="TItem">Type of the elements, must derive from <see cref="FileSystemNode"/>.</typeparam>
    public sealed class ItemCollection<TItem> : KeyedCollectionExtended<String, TItem> where TItem : FileSystemNode {

        /// <summary>
        /// Creates a new instance of <see cref="ItemCollection{TItem}"/>.
        /// </summary>
        public ItemCollection() : base(new CaseInsensitiveStringEqualityComparer(), 10) {}

        /// <summary>
        /// Returns the name of the item.
        /// </summary>
        protected override String GetKeyForItem(TItem item) {
            return item.Name;
        }

        /// <summary>
        /// Returns the first item whose name was generated, or null.
        /// </summary>
        public FileSystemNode FindFirstActive() {
            FileSystemNode result = null;
            for (int i = 0; i < Count; i++) {
                TItem item = this[i];
                if (item.IsNameGenerated) {
                    result = (FileSystemNode)this[i];
                    break;
                }
            }
            return result;
        }
    }
}
