/*
 * Reads every row returned by a query into a list of read-only records holding two integer keys
 * and one optional key. LoadAll runs the command on the caller's connection and optional
 * transaction, looks up column positions once, then copies each row's values into a new record.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace App.Data
{
    internal sealed class DataRecord2
    {
        #region Private Variables
        private long _pidHigh;
        private long _pidLow;
        /// <summary>
        /// Stays null when the column's value is a database null.
        /// </summary>
        private long? _storeIndex = null;
        #endregion

        #region Public Properties
        internal long Key { get { return _pidHigh; } }
        internal long ParentKey { get { return _pidLow; } }
        internal long? OptionalKey { get { return _storeIndex; } }
        #endregion

        #region Public functions
        internal static List<DataRecord2> LoadAll(Database2 db, DbConnection conn,
            DbTransaction tran = null)
        {
            List<DataRecord2> list = new List<DataRecord2>();

            using (DbCommand cmd = db.CreateCommand(StringTable.ReadString(17371), conn, tran))
            {
                using DbDataReader reader = cmd.ExecuteReader();
                // Column positions are resolved once, before the loop, so each row is read by
                // position.
                int indexPidHigh = reader.GetOrdinal(StringTable.ReadString(17418));
                int indexPidLow = reader.GetOrdinal(StringTable.ReadString(17437));
                int indexStoreIndex = reader.GetOrdinal(StringTable.ReadString(17458));

                while (reader.Read())
                {
                    DataRecord2 row = new DataRecord2();
                    // A negative ordinal skips the column, leaving the field at its default of 0
                    // or null.
                    if (0 <= indexPidHigh)
                    {
                        // The direct cast requires a boxed long; any other type throws
                        // InvalidCastException.
                        row._pidHigh = (long)reader.GetValue(indexPidHigh);
                    }
                    if (0 <= indexPidLow)
                    {
                        row._pidLow = (long)reader.GetValue(indexPidLow);
                    }
                    if (0 <= indexStoreIndex)
                    {
                        // The `as` cast yields null for a non-long value instead of throwing.
                        row._storeIndex = reader.IsDBNull(indexStoreIndex) ? null : reader.GetValue(indexStoreIndex) as long?;
                    }
                    list.Add(row);
                }
            }

            return list;
        }
        #endregion
    }
}
