/*
 * Reads four record sets from one database file and exposes the qualifying FullRecord rows as
 * IPlaylist views. Open creates the cache and calls Load, which fills the three dictionaries and
 * the PairRecord list in one transaction; any failure makes Open return null. GetPlaylists wraps
 * each eligible FullRecord in a GroupRecordView. At construction, each view resolves its
 * ItemRecord by NumberEleven and its RecordDetail2 entries through the pairs whose TargetKey
 * matches its RecordId. All views share the parent's collections, which are only filled during
 * Open.
 */
namespace App.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;

    /// <summary>
    /// データベースから読み込んだ情報のコレクションデータを格納するクラスです。
    /// </summary>
    internal sealed class GroupCache : IPlaylistProvider
    {
        /// <summary>
        /// Database handle kept only so that Load can connect and give it to each record loader.
        /// </summary>
        Database2 mDb;
        /// <summary>
        /// idとレコード情報の関係を保持するディクショナリです。
        /// </summary>
        Dictionary<long, FullRecord> mDbThumbnails = new Dictionary<long, FullRecord>();
        /// <summary>
        /// idと付随情報の関係を保持するディクショナリです。
        /// </summary>
        Dictionary<long, ItemRecord> mDbProperties = new Dictionary<long, ItemRecord>();
        /// <summary>
        /// idと詳細情報の関係を保持するディクショナリです。
        /// </summary>
        Dictionary<long, RecordDetail2> mDbLocations = new Dictionary<long, RecordDetail2>();
        /// <summary>
        /// 対応関係の情報を保持するリストです。
        /// </summary>
        List<PairRecord> mDbTags = new List<PairRecord>();

        /// <summary>
        /// Private; Open is the only way to get an instance, and it returns null unless loading
        /// succeeded.
        /// </summary>
        private GroupCache(Database2 db)
        {
            mDb = db;
        }

        /// <summary>
        /// インスタンスの生成を行います。
        /// </summary>
        /// <param name="dbPath">データベースファイルへのパスです。</param>
        /// <returns>インスタンスです。</returns>
        internal static GroupCache Open(string dbPath)
        {
            // A null path yields null without creating a database object's connection.
            if(dbPath == null)
            {
                return null;
            }
            GroupCache retval = new GroupCache(new Database2(dbPath));
            // If loading fails, the instance is replaced by null, so partly filled collections
            // never reach a caller.
            if(!retval.Load())
            {
                retval = null;
            }
            return retval;
        }

        /// <summary>
        /// 情報を読み込みます。
        /// </summary>
        /// <returns>成功時はtrue、失敗時はfalseです。</returns>
        private bool Load()
        {
            bool retval = false;
            // A null connection skips all reads, and Load returns false.
            DbConnection connection = this.mDb.Connect();
            if(connection != null)
            {
                // The four loads run inside one transaction and are committed only once all have
                // returned. Any exception triggers a rollback, and Load returns false.
                using(DbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        mDbThumbnails = FullRecord.LoadAll(this.mDb, connection, transaction);
                        mDbProperties = ItemRecord.LoadAll(this.mDb, connection, transaction);
                        mDbLocations = RecordDetail2.LoadDetails(this.mDb, connection, transaction);
                        mDbTags = PairRecord.LoadList(this.mDb, connection, transaction);
                        transaction.Commit();
                        retval = true;
                    }
                    catch
                    {
                        transaction.Rollback();
                    }
                }
                // Closed after the transaction's using block ends, whether the reads succeeded or
                // not.
                connection.Close();
            }
            return retval;
        }

        /// <summary>
        /// IPlaylistオブジェクトのディクショナリを取得します。
        /// </summary>
        /// <returns>IPlaylistオブジェクトのディクショナリ</returns>
        Dictionary<long, IPlaylist> IPlaylistProvider.GetPlaylists()
        {
            // A fresh dictionary is built per call, so changes made by a caller never reach the
            // cache.
            Dictionary<long, IPlaylist> retVal = new Dictionary<long, IPlaylist>();

            // The values are copied into an indexable list for the loop below.
            List<FullRecord> tmpThumbnails = new List<FullRecord>(this.mDbThumbnails.Values);

            int i = 0;
            while (i < tmpThumbnails.Count)
            {
                // A NumberEight of 257 excludes the record; all others become views keyed by
                // RecordId.
                if (tmpThumbnails[i].NumberEight != 257)
                {
                    // Indexer assignment means a repeated RecordId overwrites the earlier view
                    // rather than throwing.
                    retVal[tmpThumbnails[i].RecordId] = new GroupRecordView(this, tmpThumbnails[i]);
                }
                i++;
            }
            return retVal;
        }

        /// <summary>
        /// レコードの情報を扱うクラスです。
        /// </summary>
        private sealed class GroupRecordView : IPlaylist
        {
            /// <summary>
            /// 親のコレクションオブジェクトです。
            /// </summary>
            GroupCache mCollection;

            /// <summary>
            /// レコード情報を格納します。
            /// </summary>
            private FullRecord mThumbnail;

            /// <summary>
            /// 付随情報を格納します。
            /// </summary>
            private ItemRecord mProperty;

            /// <summary>
            /// 関連する詳細情報を格納します。
            /// </summary>
            private Dictionary<long, RecordDetail2> mLocations;

            /// <summary>
            /// The property and detail lookups happen here, once. The parent's collections must
            /// already be loaded, and the getters afterwards touch only this view's fields.
            /// </summary>
            public GroupRecordView(GroupCache collection, FullRecord thumbnail)
            {
                this.mCollection = collection;
                this.mThumbnail = thumbnail;
                this.SetProperty();
                this.SetLocation();
            }

            /// <summary>
            /// 名称の一覧から除外する種別です。
            /// </summary>
            private static List<long> LocTest = new List<long>() { 1501, 1503, 1552, 1600, 1601, 1602, 3571, 3572, 3573 };

            /// <summary>
            /// 付随情報を設定します。
            /// </summary>
            private void SetProperty()
            {
                // A null NumberEleven or an id missing from mDbProperties both leave mProperty
                // null, so GetSize later returns 0.
                if (this.mThumbnail.NumberEleven == null ||
                    !this.mCollection.mDbProperties.TryGetValue((long)this.mThumbnail.NumberEleven, out this.mProperty))
                {
                    this.mProperty = null;
                }
            }

            /// <summary>
            /// 詳細情報を設定します。
            /// </summary>
            private void SetLocation()
            {
                // Each view scans every pair, so the total work is records times pairs. A pair's
                // SourceKey with no RecordDetail2 is skipped.
                List<PairRecord> tags = this.mCollection.mDbTags.FindAll(this.IsOwnTag);
                Dictionary<long, RecordDetail2> locations = new Dictionary<long, RecordDetail2>();
                int i = 0;
                while (i < tags.Count)
                {
                    RecordDetail2 location;
                    if (this.mCollection.mDbLocations.TryGetValue(tags[i].SourceKey, out location))
                    {
                        // Keyed by the detail's RecordId, so duplicate pairs collapse. For
                        // example, two pairs (SourceKey 7, TargetKey 3) give record 3 one entry
                        // for detail 7.
                        locations[location.RecordId] = location;
                    }
                    i++;
                }
                this.mLocations = locations;
            }

            /// <summary>
            /// This id is also the key GetPlaylists uses for the view.
            /// </summary>
            public long GetPlaylistId() { return this.mThumbnail.RecordId; }

            public string GetFilePath()
            {
                // Needs a non-null Title and a non-empty Subtitle; an empty Title yields the
                // separator text plus Subtitle. Otherwise the result is null.
                if (this.mThumbnail.Title != null && !string.IsNullOrEmpty(this.mThumbnail.Subtitle))
                {
                    return this.mThumbnail.Title + StringTable.ReadString(6438) + this.mThumbnail.Subtitle;
                }
                return null;
            }

            public string GetName()
            {
                // A null Author becomes empty in string.Concat. With Author null and RecordId 8,
                // the result is the separator text then "8".
                return string.Concat(this.mThumbnail.Author, StringTable.ReadString(17192), this.mThumbnail.RecordId);
            }

            public long GetSize()
            {
                // The size comes from the property's Rank, and is 0 if either the property or Rank
                // is null.
                if (this.mProperty != null && this.mProperty.Rank != null)
                {
                    return (long)this.mProperty.Rank;
                }
                return 0;
            }

            #region DateTime

            /// <summary>
            /// 日時を取得します。
            /// 値が無い場合は基準日時を返します。
            /// </summary>
            public DateTime GetDateAdded()
            {
                // Seconds are counted from a fixed base date, trying Weight first and Ratio only
                // when Weight is null. A Weight of 60 gives one minute past the base date, and
                // with neither value the base date is returned. AddSeconds throws if the sum
                // leaves DateTime's range.
                DateTime retval = new DateTime(2001, 1, 1);
                if(this.mThumbnail.Weight != null)
                {
                    retval = retval.AddSeconds((double)this.mThumbnail.Weight);
                }
                else if(this.mThumbnail.Ratio != null)
                {
                    retval = retval.AddSeconds((double)this.mThumbnail.Ratio);
                }
                return retval;
            }

            #endregion

            #region Place

            /// <summary>
            /// 詳細情報から名称のリストを取得します。
            /// </summary>
            public List<string> GetTrackTitles()
            {
                List<string> retval = new List<string>();
                // The output order follows the enumeration order of mLocations.
                List<RecordDetail2> tmpLocs = new List<RecordDetail2>(this.mLocations.Values);
                for (int i = 0; i < tmpLocs.Count; i++)
                {
                    RecordDetail2 location = tmpLocs[i];
                    if (location != null)
                    {
                        // A null SixthRef passes, and a value in LocTest removes the entry. For
                        // example, 3572 is removed, while 10 keeps Label.
                        if (location.SixthRef == null ||
                            !LocTest.Contains((long)location.SixthRef))
                        {
                            string add = location.Label;

                            // SixthRef 1000 or 1500 replaces Label with a StringTable string;
                            // other values keep Label.
                            switch (location.SixthRef)
                            {
                                case 1000:
                                    add = StringTable.ReadString(17195);
                                    break;
                                case 1500:
                                    add = StringTable.ReadString(17218);
                                    break;
                            }

                            retval.Add(add);
                        }
                    }
                }
                return retval;
            }

            #endregion

            /// <summary>
            /// FindAll in SetLocation keeps the pairs whose TargetKey equals this record's id.
            /// </summary>
            private bool IsOwnTag(PairRecord tag)
            {
                return tag.TargetKey == this.mThumbnail.RecordId;
            }
        }
    }
}
