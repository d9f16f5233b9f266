/*
 * Opens SQLite connections to a file path fixed at construction and creates SQLite commands bound
 * to such a connection.
 */
namespace App.Data
{
    using System.Data.Common;
    using System.Data.SQLite;

    internal sealed class Database2
    {
        private readonly string databasePath;

        internal Database2(string databasePath)
        {
            this.databasePath = databasePath;
        }

        internal DbConnection Connect()
        {
            SQLiteConnection connection;
            try
            {
                connection = new SQLiteConnection(StringTable.ReadString(9503) + this.databasePath);
                connection.Open();
            }
            catch
            {
                // Any failure while building or opening the connection is caught and reported as
                // null, so callers must check the result.
                connection = null;
            }

            return connection;
        }

        internal DbCommand CreateCommand(string sql, DbConnection conn, DbTransaction tran = null)
        {
            // A connection or transaction of another provider type throws InvalidCastException
            // here; a null transaction stays null.
            return new SQLiteCommand(sql, (SQLiteConnection)conn, (SQLiteTransaction)tran);
        }
    }
}
