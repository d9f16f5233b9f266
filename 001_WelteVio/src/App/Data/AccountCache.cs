/*
 * Loads four record sets from one database file into memory and turns them into IPlaylist views.
 * Open builds the cache and runs Load, which fills the three dictionaries and the pair list inside
 * a single transaction. If any read fails, Open returns null, so a returned instance has all four
 * collections loaded. GetPlaylists then wraps each qualifying DetailedRecord in a RecordView. Each
 * view reads the parent's shared collections once, when it is built, to attach its ItemRecord3 and
 * its DetailRecord entries. Load is called only from Open, so the views show the database as it
 * was when Open ran.
 */
namespace App.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;

    /// <summary>
    /// データベースから読み込んだ情報のコレクションデータを格納するクラスです。
    /// </summary>
    internal sealed class AccountCache : IPlaylistProvider
    {
        /// <summary>
        /// Database handle that Load uses to open a connection and pass to each record loader.
        /// </summary>
        Database2 mDb;
        /// <summary>
        /// idとレコード情報の関係を保持するディクショナリです。
        /// </summary>
        Dictionary<long, DetailedRecord> mDbThumbnails = new Dictionary<long, DetailedRecord>();
        /// <summary>
        /// idと付随情報の関係を保持するディクショナリです。
        /// </summary>
        Dictionary<long, ItemRecord3> mDbProperties = new Dictionary<long, ItemRecord3>();
        /// <summary>
        /// idと詳細情報の関係を保持するディクショナリです。
        /// </summary>
        Dictionary<long, DetailRecord> mDbLocations = new Dictionary<long, DetailRecord>();
        /// <summary>
        /// 対応関係の情報を保持するリストです。
        /// </summary>
        List<ValuePair> mDbTags = new List<ValuePair>();

        /// <summary>
        /// Private so that instances come only from Open, which hands out either a loaded cache or
        /// null.
        /// </summary>
        private AccountCache(Database2 db)
        {
            mDb = db;
        }

        /// <summary>
        /// インスタンスの生成を行います。
        /// </summary>
        /// <param name="dbPath">データベースファイルへのパスです。</param>
        /// <returns>インスタンスです。</returns>
        internal static AccountCache Open(string dbPath)
        {
            // A null path gives null at once, without touching the database.
            if(dbPath == null)
            {
                return null;
            }
            AccountCache retval = new AccountCache(new Database2(dbPath));
            // A failed Load drops the instance, so callers never get one whose collections are
            // half-filled.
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
            // Connect may return null, in which case Load reports false and the collections stay
            // empty.
            DbConnection connection = this.mDb.Connect();
            if(connection != null)
            {
                // All four reads share one transaction and are committed only after every one
                // returns. Any exception rolls back and leaves retval false. Fields assigned
                // before the failing read keep their new values, but Open discards the instance
                // anyway.
                using(DbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        mDbThumbnails = DetailedRecord.LoadAllById(this.mDb, connection, transaction);
                        mDbProperties = ItemRecord3.LoadItems(this.mDb, connection, transaction);
                        mDbLocations = DetailRecord.LoadById(this.mDb, connection, transaction);
                        mDbTags = ValuePair.Load(this.mDb, connection, transaction);
                        transaction.Commit();
                        retval = true;
                    }
                    catch
                    {
                        transaction.Rollback();
                    }
                }
                // The connection is closed after the transaction is disposed, on both the success
                // and the failure path.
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
            // A new dictionary is built on every call, so a caller changing it does not alter the
            // cache.
            Dictionary<long, IPlaylist> retVal = new Dictionary<long, IPlaylist>();

            // The values are copied into a list so that the loop can index them.
            List<DetailedRecord> tmpThumbnails = new List<DetailedRecord>(this.mDbThumbnails.Values);

            int i = 0;
            while (i < tmpThumbnails.Count)
            {
                // Records whose EighthCount is 257 get no view; every other record is keyed by its
                // RecordId.
                if (tmpThumbnails[i].EighthCount != 257)
                {
                    // The indexer is used rather than Add, so a repeated RecordId replaces the
                    // earlier view instead of throwing.
                    retVal[tmpThumbnails[i].RecordId] = new RecordView(this, tmpThumbnails[i]);
                }
                i++;
            }
            return retVal;
        }

        /// <summary>
        /// レコードの情報を扱うクラスです。
        /// </summary>
        private sealed class RecordView : IPlaylist
        {
            /// <summary>
            /// 親のコレクションオブジェクトです。
            /// </summary>
            AccountCache mCollection;

            /// <summary>
            /// レコード情報を格納します。
            /// </summary>
            private DetailedRecord mThumbnail;

            /// <summary>
            /// 付随情報を格納します。
            /// </summary>
            private ItemRecord3 mProperty;

            /// <summary>
            /// 関連する詳細情報を格納します。
            /// </summary>
            private Dictionary<long, DetailRecord> mLocations;

            /// <summary>
            /// Both lookups run here, once. This relies on the parent's collections already being
            /// filled by Load, and later getters read only this view's fields.
            /// </summary>
            public RecordView(AccountCache collection, DetailedRecord thumbnail)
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
                // A null EleventhCount and an id with no ItemRecord3 both end with mProperty set
                // to null, which GetSize treats as size 0.
                if (this.mThumbnail.EleventhCount == null ||
                    !this.mCollection.mDbProperties.TryGetValue((long)this.mThumbnail.EleventhCount, out this.mProperty))
                {
                    this.mProperty = null;
                }
            }

            /// <summary>
            /// 詳細情報を設定します。
            /// </summary>
            private void SetLocation()
            {
                // FindAll scans the whole pair list for each view, so building all views costs
                // records times pairs. Each matching pair's LeftId is looked up in mDbLocations,
                // and ids with no DetailRecord are skipped.
                List<ValuePair> tags = this.mCollection.mDbTags.FindAll(this.IsOwnTag);
                Dictionary<long, DetailRecord> locations = new Dictionary<long, DetailRecord>();
                int i = 0;
                while (i < tags.Count)
                {
                    DetailRecord location;
                    if (this.mCollection.mDbLocations.TryGetValue(tags[i].LeftId, out location))
                    {
                        // Keying by location.Id collapses repeated pairs. For example, two pairs
                        // (LeftId 5, RightId 9) give record 9 a single entry for location 5.
                        locations[location.Id] = location;
                    }
                    i++;
                }
                this.mLocations = locations;
            }

            /// <summary>
            /// The record id also keys this view in the dictionary that GetPlaylists returns.
            /// </summary>
            public long GetPlaylistId() { return this.mThumbnail.RecordId; }

            public string GetFilePath()
            {
                // A path needs a non-null Title and a non-empty Summary. An empty Title still
                // passes, giving the separator text followed by Summary; otherwise the result is
                // null.
                if (this.mThumbnail.Title != null && !string.IsNullOrEmpty(this.mThumbnail.Summary))
                {
                    return this.mThumbnail.Title + StringTable.ReadString(6438) + this.mThumbnail.Summary;
                }
                return null;
            }

            public string GetName()
            {
                // string.Concat treats a null Notes as empty. With Notes null and RecordId 42, the
                // result is the separator text followed by "42".
                return string.Concat(this.mThumbnail.Notes, StringTable.ReadString(17192), this.mThumbnail.RecordId);
            }

            public long GetSize()
            {
                // The size is the property's ArchivedById. It is 0 when there is no property or
                // that value is null.
                if (this.mProperty != null && this.mProperty.ArchivedById != null)
                {
                    return (long)this.mProperty.ArchivedById;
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
                // Seconds are counted from a fixed base date. Weight wins, and Rating is used only
                // when Weight is null. A Weight of 3600 gives one hour after the base date, and
                // when both are null the base date itself is returned. A sum outside DateTime's
                // range makes AddSeconds throw.
                DateTime retval = new DateTime(2001, 1, 1);
                if(this.mThumbnail.Weight != null)
                {
                    retval = retval.AddSeconds((double)this.mThumbnail.Weight);
                }
                else if(this.mThumbnail.Rating != null)
                {
                    retval = retval.AddSeconds((double)this.mThumbnail.Rating);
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
                // The names come out in the dictionary's enumeration order.
                List<DetailRecord> tmpLocs = new List<DetailRecord>(this.mLocations.Values);
                for (int i = 0; i < tmpLocs.Count; i++)
                {
                    DetailRecord location = tmpLocs[i];
                    if (location != null)
                    {
                        // A null Limit is kept, and a Limit found in LocTest drops the entry. For
                        // example, 1501 is dropped, while 42 keeps Label.
                        if (location.Limit == null ||
                            !LocTest.Contains((long)location.Limit))
                        {
                            string add = location.Label;

                            // Only Limit 1000 and 1500 swap Label for a StringTable string; any
                            // other value, including null, keeps Label.
                            switch (location.Limit)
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
            /// A pair belongs to this view when its RightId equals the record's id; SetLocation
            /// passes this method to FindAll.
            /// </summary>
            private bool IsOwnTag(ValuePair tag)
            {
                return tag.RightId == this.mThumbnail.RecordId;
            }
        }
    }
}
