using System;
using System.Collections.Generic;
using App.Data;
namespace App.Data {
    internal sealed class CounterRecord {
        private Int64 id;
        private string label;
        private Int64? count = null;
        public CounterRecord() { }
        internal Int64 Id { get { return this.id; } }
        internal Int64? Count { get { return this.count; } }
        internal string Label { get { return this.label; } }
        internal static Dictionary<Int64, CounterRecord> LoadCounters(DatabaseConnector connector, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            Dictionary<Int64, CounterRecord> result = new Dictionary<Int64, CounterRecord>();
            using (var command = connector.CreateCommand(StringTable.ReadString(9973), connection, transaction)) {
                using var reader = command.ExecuteReader();
                int idOrdinal = reader.GetOrdinal(StringTable.ReadString(10014)); int countOrdinal = reader.GetOrdinal(StringTable.ReadString(10031)); int labelOrdinal = reader.GetOrdinal(StringTable.ReadString(10048));
                while (reader.Read()) {
                    var counter = new CounterRecord();
                    if (idOrdinal >= 0) { counter.id = ((Int64)(reader.GetValue(idOrdinal))); }
                    if (countOrdinal >= 0) { counter.count = (reader.IsDBNull(countOrdinal) ? (Int64?)null : reader.GetValue(countOrdinal) as Int64?); }
                    if (labelOrdinal >= 0) { counter.label = (reader.IsDBNull(labelOrdinal) ? null : reader.GetValue(labelOrdinal) as string); }
                    result[counter.id] = counter;
                }
            }
            return result;
        }
    }
}
