using System;
using System.Collections.Generic;
using App.Data;
namespace App.Data {
    internal sealed class NameRecord2 {
        private Int64 id;
        private string name;
        public NameRecord2() { }
        internal Int64 Id { get { return this.id; } }
        internal string Name { get { return this.name; } }
        internal static Dictionary<Int64, NameRecord2> LoadNames(DatabaseConnector connector, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            Dictionary<Int64, NameRecord2> result = new Dictionary<Int64, NameRecord2>();
            using (var command = connector.CreateCommand(StringTable.ReadString(10061), connection, transaction)) {
                using var reader = command.ExecuteReader();
                int idOrdinal = reader.GetOrdinal(StringTable.ReadString(10116)); int nameOrdinal = reader.GetOrdinal(StringTable.ReadString(10149));
                while (reader.Read()) {
                    var record = new NameRecord2();
                    if (idOrdinal >= 0) { record.id = ((Int64)(reader.GetValue(idOrdinal))); }
                    if (nameOrdinal >= 0) { record.name = (reader.IsDBNull(nameOrdinal) ? null : reader.GetValue(nameOrdinal) as string); }
                    result[record.id] = record;
                }
            }
            return result;
        }
    }
}
