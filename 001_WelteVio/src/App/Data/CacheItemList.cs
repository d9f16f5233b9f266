/*
 * Gives a list of CacheItem objects its own sealed type, adding no members.
 */
using System.Collections.Generic;

namespace App.Data
{
    public sealed class CacheItemList : List<CacheItem>
    {
    }
}
