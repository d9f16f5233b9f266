/*
 * Loads device, value, card and link records from a database in one transaction and presents each
 * device record as a playlist view, except records whose Size is 257. Open returns the loader only
 * when LoadDatabase succeeds. The four dictionaries it fills are then read, and never changed, by
 * every RecordView. Each RecordView filters the shared values by Start and the links by OwnerId
 * when it is built. Later calls on the view read only those per-record dictionaries and derive
 * path, name, size, date and track titles when asked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;

namespace App.Data
{
    internal sealed class RecordLoader : IPlaylistProvider
    {
        private Database2 _db;
        /// <summary>
        /// Each dictionary is keyed by record id and is replaced as a whole by LoadDatabase.
        /// </summary>
        private Dictionary<long, DeviceRecord> _deviceRecords = new Dictionary<long, DeviceRecord>();
        private Dictionary<long, ValueRecord> _valueRecords = new Dictionary<long, ValueRecord>();
        private Dictionary<long, CardRecord> _cardRecords = new Dictionary<long, CardRecord>();
        private Dictionary<long, LinkRecord3> _linkRecords = new Dictionary<long, LinkRecord3>();
        private RecordLoader(Database2 db)
        {
            _db = db;
        }
        /// <summary>
        /// Returns null when path is null or when loading fails, so callers must check the result
        /// before use.
        /// </summary>
        internal static RecordLoader Open(string path)
        {
            RecordLoader db;
            if (null != path)
            {
                db = new RecordLoader(new Database2(path));
                if (!db.LoadDatabase())
                    db = null;
            }
            else
                db = null;
            return db;
        }

        #region Initializer
        /// <summary>
        /// All four reads share one connection and transaction. An exception from any read triggers
        /// a rollback and a false result, while dictionaries assigned before the failure keep their
        /// new contents. A null connection returns false without reading anything.
        /// </summary>
        private bool LoadDatabase()
        {
            bool ret = false;
            DbConnection conn = _db.Connect();
            if (null != conn)
            {
                using (DbTransaction tran = conn.BeginTransaction())
                {

                    try
                    {
                        _deviceRecords = DeviceRecord.LoadAll(this._db, conn, tran);
                        _valueRecords = ValueRecord.LoadAll(this._db, conn, tran);
                        _cardRecords = CardRecord.ReadCardsById(this._db, conn, tran);
                        _linkRecords = LinkRecord3.ReadLinksById(this._db, conn, tran);

                        tran.Commit();
                        ret = true;
                    }
                    catch
                    {
                        tran.Rollback();
                    }
                }
                // Runs after the transaction is disposed, on both the commit and the rollback
                // path.
                conn.Close();
            }
            return ret;
        }
        #endregion

        #region Interface IPlaylistProvider

        /// <summary>
        /// Builds a new dictionary on every call, keyed by device id. Each RecordView built here
        /// scans every value and link record, so the cost grows with the number of records times
        /// the number of devices.
        /// </summary>
        Dictionary<long, IPlaylist> IPlaylistProvider.GetPlaylists()
        {
            Dictionary<long, IPlaylist> playlists = new Dictionary<long, IPlaylist>();
            List<DeviceRecord> tempRecords = new List<DeviceRecord>(_deviceRecords.Values);
            for (int j = 0; j < tempRecords.Count; j++)
            {
                // Records whose Size is exactly 257 get no playlist.
                if (tempRecords[j].Size != 257L)
                {
                    playlists[tempRecords[j].Id] = (IPlaylist)new RecordView(this, tempRecords[j]);
                }
            }
            return playlists;
        }
        #endregion

        /// <summary>
        /// A playlist view over one device record. It keeps the loader so it can read the loader's
        /// shared dictionaries.
        /// </summary>
        private sealed class RecordView : IPlaylist
        {
            #region Private Variables
            private RecordLoader _loader;
            private DeviceRecord _record;
            private Dictionary<long, ValueRecord> _values;
            private Dictionary<long, CardRecord> _cards;
            #endregion

            #region Constructor
            public RecordView(RecordLoader loader, DeviceRecord record)
            {
                _loader = loader;
                _record = record;
                // Both loads must finish here, because GetSize and GetTrackTitles read _values and
                // _cards without null checks.
                LoadValues();
                LoadCards();
            }
            #endregion

            /// <summary>
            /// Card categories that are not listed as track titles
            /// </summary>
            private static List<long> _hiddenCategories = new List<long>() { 1501L, 1503L, 1552L, 1600L, 1601L, 1602L, 3571L, 3572L, 3573L };

            #region Private functions
            /// <summary>
            /// Keeps values whose Start equals this record's id and re-keys them by End. Values
            /// without an End are dropped. If two own values share End 3, the one enumerated later
            /// replaces the earlier one.
            /// </summary>
            private void LoadValues()
            {
                List<ValueRecord> values = new List<ValueRecord>(_loader._valueRecords.Values);
                List<ValueRecord> ownValues = values.FindAll(IsOwnValue);
                Dictionary<long, ValueRecord> valuesByEnd = new Dictionary<long, ValueRecord>();
                for (int j = 0; j < ownValues.Count; j++)
                {
                    ValueRecord value = ownValues[j];
                    if (value.End.HasValue)
                    {
                        valuesByEnd[value.End.Value] = value;
                    }
                }
                _values = valuesByEnd;
            }

            /// <summary>
            /// Follows links owned by this record to cards by CardId. Links without a CardId, or
            /// pointing to an unknown card, are skipped. Several links to the same card yield one
            /// entry.
            /// </summary>
            private void LoadCards()
            {
                List<LinkRecord3> links = new List<LinkRecord3>(_loader._linkRecords.Values);
                List<LinkRecord3> ownLinks = links.FindAll(IsOwnLink);
                Dictionary<long, CardRecord> cards = new Dictionary<long, CardRecord>();
                for (int j = 0; j < ownLinks.Count; j++)
                {
                    CardRecord card;
                    if (ownLinks[j].CardId.HasValue)
                    {
                        if (_loader._cardRecords.TryGetValue(ownLinks[j].CardId.Value, out card))
                        {
                            cards[card.Id] = card;
                        }
                    }
                }
                _cards = cards;
            }

            private bool IsOwnValue(ValueRecord value)
            {
                return value.Start == _record.Id;
            }

            private bool IsOwnLink(LinkRecord3 link)
            {
                return link.OwnerId == _record.Id;
            }
            #endregion

            #region Interface IPlaylist
            public long GetPlaylistId()
            {
                return _record.Id;
            }

            /// <summary>
            /// Returns null unless Kind is non-null and Comment is non-empty. Otherwise it joins
            /// Kind, a string-table separator and Comment.
            /// </summary>
            public string GetFilePath()
            {
                string path = null;
                if (null != _record.Kind && !string.IsNullOrEmpty(_record.Comment))
                {
                    path = _record.Kind + StringTable.ReadString(6438) + _record.Comment;
                }
                return path;
            }

            /// <summary>
            /// Appends a string-table text and the id to Name, so views with equal names still
            /// differ.
            /// </summary>
            public string GetName()
            {
                return string.Concat(_record.Name, StringTable.ReadString(17192), _record.Id);
            }

            /// <summary>
            /// Uses the own value whose End is 3 and returns its Payload only if that is a boxed
            /// long. A boxed int payload of 5 fails the as long? cast, so the result is 0.
            /// </summary>
            public long GetSize()
            {
                ValueRecord value;
                if (_values.TryGetValue(3L, out value) && null != value)
                {
                    long? size = value.Payload as long?;
                    if (size.HasValue)
                        return size.Value;
                }
                return 0L;
            }

            /// <summary>
            /// Adds a number of seconds to a fixed base date. Score takes precedence over Ratio,
            /// and with neither the base date itself is returned.
            /// </summary>
            public DateTime GetDateAdded()
            {
                DateTime datetime = new DateTime(2001, 1, 1);
                if (_record.Score.HasValue)
                    datetime = datetime.AddSeconds(_record.Score.Value);
                else if (_record.Ratio.HasValue)
                    datetime = datetime.AddSeconds(_record.Ratio.Value);
                return datetime;
            }

            /// <summary>
            /// Titles follow the enumeration order of _cards. Cards without a Category are always
            /// listed by Name. Hidden categories are skipped. Categories 1000 and 1500 get fixed
            /// string-table titles instead of Name.
            /// </summary>
            public List<string> GetTrackTitles()
            {
                List<string> titles = new List<string>();
                List<CardRecord> cards = new List<CardRecord>(_cards.Values);
                for (int j = 0; j < cards.Count; j++)
                {
                    CardRecord card = cards[j];
                    if (null != card)
                    {
                        if (!card.Category.HasValue || !_hiddenCategories.Contains(card.Category.Value))
                        {
                            string title = card.Name;
                            if (card.Category.HasValue)
                            {
                                if (card.Category.Value == 1000L)
                                    title = StringTable.ReadString(17195);
                                else if (card.Category.Value == 1500L)
                                    title = StringTable.ReadString(17218);
                            }
                            titles.Add(title);
                        }
                    }
                }
                return titles;
            }
            #endregion
        }
    }
}
