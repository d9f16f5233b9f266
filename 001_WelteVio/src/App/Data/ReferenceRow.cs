/*
 * Holds the three keys of one reference row, and ReadAll builds these rows from a single query.
 * ReadAll reads every row into a list and accepts an optional transaction, so it can run inside a
 * caller's transaction.
 */
namespace App.Data
{
    using System.Collections.Generic;
    using System.Data.Common;

    /// <summary>
    /// 参照関係の行データを格納するクラスです。
    /// </summary>
    internal sealed class ReferenceRow
    {
        private long mPrimaryKey;
        private long mForeignKey;
        /// <summary>
        /// Stays null when the column holds a database null.
        /// </summary>
        private long? mOptionalKey = null;

        public ReferenceRow()
        {
        }

        internal long PrimaryKey { get { return this.mPrimaryKey; } }

        internal long ForeignKey { get { return this.mForeignKey; } }

        internal long? OptionalKey { get { return this.mOptionalKey; } }

        /// <summary>
        /// 行データをすべて読み込みます。
        /// </summary>
        /// <param name="db">データベースです。</param>
        /// <param name="connection">接続です。</param>
        /// <param name="transaction">トランザクションです。</param>
        /// <returns>行データのリストです。</returns>
        internal static List<ReferenceRow> ReadAll(Database2 db, DbConnection connection, DbTransaction transaction = null)
        {
            List<ReferenceRow> retval = new List<ReferenceRow>();
            // The command and reader are disposed at the end of this block, once all rows are
            // read.
            using (DbCommand command = db.CreateCommand(StringTable.ReadString(17243), connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                // Column positions are looked up once, before the loop, and reused for every row.
                int primaryIndex = reader.GetOrdinal(StringTable.ReadString(17298));
                int foreignIndex = reader.GetOrdinal(StringTable.ReadString(17317));
                int optionalIndex = reader.GetOrdinal(StringTable.ReadString(17344));
                while (reader.Read())
                {
                    ReferenceRow row = new ReferenceRow();
                    if (primaryIndex >= 0)
                    {
                        // Unboxing to long succeeds only when the stored value is a boxed 64-bit
                        // integer; other types throw InvalidCastException.
                        row.mPrimaryKey = (long)reader.GetValue(primaryIndex);
                    }
                    if (foreignIndex >= 0)
                    {
                        row.mForeignKey = (long)reader.GetValue(foreignIndex);
                    }
                    if (optionalIndex >= 0)
                    {
                        // A database null gives null, and any value that is not a boxed long also
                        // gives null through the as cast.
                        row.mOptionalKey = reader.IsDBNull(optionalIndex) ? null : reader.GetValue(optionalIndex) as long?;
                    }
                    retval.Add(row);
                }
            }
            return retval;
        }
    }
}
