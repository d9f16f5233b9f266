using System;
using System.Data.Common;

namespace App.Data
{
        internal sealed class ArchiveRecord
        {
            #region Variables 
            private Int64 recordId;
            private Byte[] firstBlob = default(Byte[]);
            private Byte[] secondBlob = default(Byte[]);
            private Nullable<Int64> firstMeasure = default(Nullable<Int64>);
            private Nullable<Int64> secondMeasure = default(Nullable<Int64>);
            private Nullable<Int64> thirdMeasure = default(Nullable<Int64>);
            private Nullable<Int64> fourthMeasure = default(Nullable<Int64>);
            private Nullable<Int64> fifthMeasure = default(Nullable<Int64>);

            #endregion

            #region Properties

            /// <summary>
            /// RecordId stores the value of the key database column.
            /// </summary>
            internal Int64 RecordId
            {
                    get
                    {
                            return recordId;
                    }
            }
            internal Nullable<Int64> FirstMeasure
            {
                    get
                    {
                            return firstMeasure;
                    }
            }
            internal Nullable<Int64> SecondMeasure
            {
                    get
                    {
                            return secondMeasure;
                    }
            }
            internal Nullable<Int64> ThirdMeasure
            {
                    get
                    {
                            return thirdMeasure;
                    }
            }
            internal Nullable<Int64> FourthMeasure
            {
                    get
                    {
                            return fourthMeasure;
                    }
            }
            internal Nullable<Int64> FifthMeasure
            {
                    get
                    {
                            return fifthMeasure;
                    }
            }
            internal Byte[] FirstBlob
            {
                    get
                    {
                            return firstBlob;
                    }
            }
            internal Byte[] SecondBlob
            {
                    get
                    {
                            return secondBlob;
                    }
            }

            #endregion

            #region Public static methods

            internal static System.Collections.Generic.Dictionary<Int64, ArchiveRecord> LoadAll(Database2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null)
            {
                    System.Collections.Generic.Dictionary<Int64, ArchiveRecord> result = new System.Collections.Generic.Dictionary<Int64, ArchiveRecord>();
                    using (DbCommand command  = database.CreateCommand(StringTable.ReadString(18427), connection, transaction))
                    {
                            using DbDataReader reader = command.ExecuteReader();
                            int recordIdOrdinal = reader.GetOrdinal(StringTable.ReadString(17568));
                            int firstOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
                            int secondOrdinal = reader.GetOrdinal(StringTable.ReadString(17588));
                            int thirdOrdinal = reader.GetOrdinal(StringTable.ReadString(18241));
                            int fourthOrdinal = reader.GetOrdinal(StringTable.ReadString(17972));
                            int fifthOrdinal = reader.GetOrdinal(StringTable.ReadString(17985));
                            int firstBlobOrdinal = reader.GetOrdinal(StringTable.ReadString(18466));
                            int secondBlobOrdinal = reader.GetOrdinal(StringTable.ReadString(18487));
                            while (reader.Read())
                            {
                                    ArchiveRecord record = new ArchiveRecord();
                                    if (recordIdOrdinal >= 0)
                                    {
                                            record.recordId = (Int64)reader.GetValue(recordIdOrdinal);
                                    }
                                    if (firstOrdinal >= 0)
                                    {
                                            record.firstMeasure = reader.IsDBNull(firstOrdinal) ? null : reader.GetValue(firstOrdinal) as Nullable<Int64>;
                                    }
                                    if (secondOrdinal >= 0)
                                    {
                                            record.secondMeasure = reader.IsDBNull(secondOrdinal) ? null : reader.GetValue(secondOrdinal) as Nullable<Int64>;
                                    }
                                    if (thirdOrdinal >= 0)
                                    {
                                            record.thirdMeasure = reader.IsDBNull(thirdOrdinal) ? null : reader.GetValue(thirdOrdinal) as Nullable<Int64>;
                                    }
                                    if (fourthOrdinal >= 0)
                                    {
                                            record.fourthMeasure = reader.IsDBNull(fourthOrdinal) ? null : reader.GetValue(fourthOrdinal) as Nullable<Int64>;
                                    }
                                    if (fifthOrdinal >= 0)
                                    {
                                            record.fifthMeasure = reader.IsDBNull(fifthOrdinal) ? null : reader.GetValue(fifthOrdinal) as Nullable<Int64>;
                                    }
                                    if (firstBlobOrdinal >= 0)
                                    {
                                            record.firstBlob = reader.IsDBNull(firstBlobOrdinal) ? null : reader.GetValue(firstBlobOrdinal) as Byte[];
                                    }
                                    if (secondBlobOrdinal >= 0)
                                    {
                                            record.secondBlob = reader.IsDBNull(secondBlobOrdinal) ? null : reader.GetValue(secondBlobOrdinal) as Byte[];
                                    }
                                    result[record.recordId] = record;
                            }
                    }
                    return result;
            }

            #endregion
        }
}
