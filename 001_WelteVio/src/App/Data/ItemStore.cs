namespace App.Data
{
  using Common.Core;
  using System;
  using System.Collections.Generic;

/// <summary>
/// Represents a collection of <see cref="CacheItem"/> and its statistics.
/// </summary>
public sealed class ItemStore
  {
    private string name;
    private long totalSize;

    private object saveLock = new object();
    /// <inheritdoc cref="HashFunction"/>
    private Common.Core.Func<byte[], string, uint, uint> hashFunction;

    private CacheItemList entries = new CacheItemList();
    System.DateTime lastModified = new DateTime(1904, 01, 01);

    internal ItemStore(string name)
    {
      this.name = name;
    }

    /// <summary>
    /// Gets the name of this store.
    /// </summary>
    public string StoreName
    {
      get { return name; }
    }

    /// <summary>
    /// Gets the collection for this store.
    /// </summary>
    public CacheItemList Entries
    {
      get { return this.entries; }
    }

    /// <summary>
    /// The sum of the entry lengths.
    /// </summary>
    public long TotalSize
    {
      get { return totalSize; }
    }

    /// <summary>
    /// The latest modification time of the entries.
    /// </summary>
    public System.DateTime LastModified
    {
      get { return lastModified; }
    }

    /// <summary>
    /// Adds a <see cref="CacheItem"/>.
    /// </summary>
    public void AddEntry(CacheItem item)
    {
      lock (this.entries)
      {
        this.entries.Add(item);
        this.totalSize += item.Length;
        item.LengthChanged += OnLengthChanged;
        item.ReadCallback = ReadData;
        item.Saving += OnSaving;
        item.Saved += OnSaved;
        item.Validating += OnValidating;
        if (lastModified < item.Timestamp)
        {
            lastModified = item.Timestamp;
        }
      }
    }

    private bool RemoveEntry(CacheItem item)
    {
      lock (this.entries)
      {
        bool removed = this.entries.Remove(item);
        if (removed)
        {
          this.totalSize -= item.Length;
          item.LengthChanged -= OnLengthChanged;
          item.ReadCallback = null;
          item.Saving -= OnSaving;
          item.Saved -= OnSaved;
          item.Validating -= OnValidating;
          if (this.lastModified == item.Timestamp)
          { 
             {
                System.DateTime latest = new DateTime();
                for (int i = 0; i < this.entries.Count; i++)
                {
                    if (latest < this.entries[i].Timestamp)
                    {
                       latest = this.entries[i].Timestamp;                     
                    }
                 }
                lastModified = latest;            
              }
          }
        }
        return removed;
      }
    }

    private void OnLengthChanged(CacheItem item, long newLength, long oldLength)
    {
      this.totalSize += newLength - oldLength;
    }

    private byte[] ReadData(string path, uint offset, uint length)
    {
      if (this.hashFunction != null)
        return this.hashFunction(path, offset, length);
      return null;
    }

    /// <summary>
    /// Optional delegate. If present, it supplies the data read for the entries of this store.
    /// </summary>
    public Common.Core.Func<byte[], string, uint, uint> HashFunction
    {
      get { return this.hashFunction; }
      set { this.hashFunction = value; }
    }

    private bool OnValidating(CacheItem sender, AfcClient client)
    {
      List<object> purchases = new List<object>();

      lock (this.entries)
      {
        for (int i = 0; i < this.entries.Count; i++)
          if (!this.entries[i].IsReadOnly)
          {
            object metadata = this.entries[i].Metadata;
            if (metadata != null)
              purchases.Add(metadata);
          }
      }

      lock (this.saveLock)
          return BookSyncService.SavePurchases(purchases.ToArray(), client);
    }

    private void OnSaved(CacheItem item, bool success)
    {
      if (item != null)
        if (item.IsDeleted)
        { 
            this.RemoveEntry(item);          
        }
      this.RaiseEntryStateChanged(item, success);
    }

    private void OnSaving(CacheItem item)
    {
      this.RaiseEntryChanged(item);
    }

    /// <summary>
    /// Occurs when an entry of this store is about to be saved.
    /// </summary>
    public event Common.Core.Action<ItemStore, CacheItem> EntryChanged;
    private void RaiseEntryChanged(CacheItem item)
    {
      Common.Core.Action<ItemStore, CacheItem> handler = this.EntryChanged;
      if (handler != null)
        handler(this, item);
    }

    /// <summary>
    /// Occurs when an entry of this store has been saved.
    /// </summary>
    public event Common.Core.Action<ItemStore, CacheItem, bool> EntryStateChanged;
    private void RaiseEntryStateChanged(CacheItem item, bool success)
    {
      Common.Core.Action<ItemStore, CacheItem, bool> handler = this.EntryStateChanged;
      if (handler != null)
        handler(this, item, success);
    }

    /// <summary>
    /// Returns the first entry that matches the predicate, or null.
    /// </summary>
    public CacheItem FindEntry(Predicate<CacheItem> match) 
    {
        CacheItem result; 
        lock ( this.entries ) 
        result = this.entries.Find(match); 
        return result; 
    }

    /// <summary>
    /// Returns all entries that match the predicate.
    /// </summary>
    public List<CacheItem> FindEntries(Predicate<CacheItem> match) 
    { 
        List<CacheItem> results; 
        lock ( this.entries ) 
        results = this.entries.FindAll(match); 
        return results; 
    }
  }
}
