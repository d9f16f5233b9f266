using System;
using System.Collections.Generic;
using App.Data;
namespace App.Data {
    internal sealed class ArchiveRecord2 {
        private Int64 id;
        private string code;
        private string label;
        private byte[] header;
        private byte[] body;
        private Int64? startDate = null;
        private Int64? endDate = null;
        private Int64? expiryDate = null;
        public ArchiveRecord2() { }
        internal Int64 Id { get { return this.id; } }
        internal Int64? StartDate { get { return this.startDate; } }
        internal string Code { get { return this.code; } }
        internal Int64? EndDate { get { return this.endDate; } }
        internal Int64? ExpiryDate { get { return this.expiryDate; } }
        internal string Label { get { return this.label; } }
        internal byte[] Header { get { return this.header; } }
        internal byte[] Body { get { return this.body; } }
        internal static Dictionary<Int64, ArchiveRecord2> LoadArchives(DatabaseConnector connector, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            Dictionary<Int64, ArchiveRecord2> result = new Dictionary<Int64, ArchiveRecord2>();
            using (var command = connector.CreateCommand(StringTable.ReadString(10272), connection, transaction)) {
                using var reader = command.ExecuteReader();
                int idOrdinal = reader.GetOrdinal(StringTable.ReadString(10315)); int startDateOrdinal = reader.GetOrdinal(StringTable.ReadString(10328)); int codeOrdinal = reader.GetOrdinal(StringTable.ReadString(10371)); int endDateOrdinal = reader.GetOrdinal(StringTable.ReadString(10404)); int expiryDateOrdinal = reader.GetOrdinal(StringTable.ReadString(10433)); int labelOrdinal = reader.GetOrdinal(StringTable.ReadString(10468)); int headerOrdinal = reader.GetOrdinal(StringTable.ReadString(10491)); int bodyOrdinal = reader.GetOrdinal(StringTable.ReadString(10498));
                while (reader.Read()) {
                    var archive = new ArchiveRecord2();
                    if (idOrdinal >= 0) { archive.id = ((Int64)(reader.GetValue(idOrdinal))); }
                    if (startDateOrdinal >= 0) { archive.startDate = (reader.IsDBNull(startDateOrdinal) ? (Int64?)null : reader.GetValue(startDateOrdinal) as Int64?); }
                    if (codeOrdinal >= 0) { archive.code = (reader.IsDBNull(codeOrdinal) ? null : reader.GetValue(codeOrdinal) as string); }
                    if (endDateOrdinal >= 0) { archive.endDate = (reader.IsDBNull(endDateOrdinal) ? (Int64?)null : reader.GetValue(endDateOrdinal) as Int64?); }
                    if (expiryDateOrdinal >= 0) { archive.expiryDate = (reader.IsDBNull(expiryDateOrdinal) ? (Int64?)null : reader.GetValue(expiryDateOrdinal) as Int64?); }
                    if (labelOrdinal >= 0) { archive.label = (reader.IsDBNull(labelOrdinal) ? null : reader.GetValue(labelOrdinal) as string); }
                    if (headerOrdinal >= 0) { archive.header = (reader.IsDBNull(headerOrdinal) ? ((byte[])null) : reader.GetValue(headerOrdinal) as byte[]); }
                    if (bodyOrdinal >= 0) { archive.body = (reader.IsDBNull(bodyOrdinal) ? ((byte[])null) : reader.GetValue(bodyOrdinal) as byte[]); }
                    result[archive.id] = archive;
                }
            }
            return result;
        }
    }
}
