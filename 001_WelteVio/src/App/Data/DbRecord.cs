/*
 * Loads the rows returned by one command into DbRecord objects keyed by their id. LoadAllById
 * builds the command through Database2.CreateCommand with the given connection and optional
 * transaction. It resolves each column's ordinal once, then reads row by row, copying each column
 * into a private field of a new DbRecord. The properties only return those fields, and only
 * LoadAllById writes them, so a record does not change after it is loaded.
 */
namespace App.Data
{
    sealed class DbRecord
    {
        internal long Id
        {
            get
            {
                return this.id;
            }
        }

        /// <summary>
        /// Each nullable amount is null in three cases: the column was NULL, its ordinal was
        /// negative, or the stored value was not boxed as a long.
        /// </summary>
        internal long? Price
        {
            get
            {
                return this.price;
            }
        }

        internal long? Discount
        {
            get
            {
                return this.discount;
            }
        }

        internal long? Cost
        {
            get
            {
                return this.cost;
            }
        }

        internal long? Tax
        {
            get
            {
                return this.tax;
            }
        }

        internal long? Fee
        {
            get
            {
                return this.fee;
            }
        }

        internal long? Surcharge
        {
            get
            {
                return this.surcharge;
            }
        }

        internal long? Balance
        {
            get
            {
                return this.balance;
            }
        }

        internal long? Credit
        {
            get
            {
                return this.credit;
            }
        }

        internal long? Debit
        {
            get
            {
                return this.debit;
            }
        }

        internal long? Reserve
        {
            get
            {
                return this.reserve;
            }
        }

        internal long? Deposit
        {
            get
            {
                return this.deposit;
            }
        }

        internal long? Bonus
        {
            get
            {
                return this.bonus;
            }
        }

        internal string Title
        {
            get
            {
                return this.title;
            }
        }

        /// <summary>
        /// Returns the stored array itself rather than a copy, so a caller that changes its bytes
        /// changes them for every holder of this record.
        /// </summary>
        internal byte[] Content
        {
            get
            {
                return this.content;
            }
        }

        internal byte[] Attachment
        {
            get
            {
                return this.attachment;
            }
        }

        /// <summary>
        /// Only LoadAllById sets these private fields, one row per instance; there is no other
        /// setter.
        /// </summary>
        long id;
        string title;
        byte[] content;
        byte[] attachment;
        /// <summary>
        /// default(long?) is null, so an amount keeps null when its column is skipped.
        /// </summary>
        long? price = default(long?);
        long? discount = default(long?);
        long? cost = default(long?);
        long? tax = default(long?);
        long? fee = default(long?);
        long? surcharge = default(long?);
        long? balance = default(long?);
        long? credit = default(long?);
        long? debit = default(long?);
        long? reserve = default(long?);
        long? deposit = default(long?);
        long? bonus = default(long?);

        /// <summary>
        /// Returns one entry per distinct id read; a query with no rows gives an empty dictionary,
        /// not null.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, DbRecord> LoadAllById(Database2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null)
        {
            System.Collections.Generic.Dictionary<long, DbRecord> ret = new System.Collections.Generic.Dictionary<long, DbRecord>();
            // The reader below is a using declaration inside this block, so it is disposed at the
            // end of the block, before the command is disposed.
            using (System.Data.Common.DbCommand cmd = database.CreateCommand(StringTable.ReadString(18524), connection, transaction))
            {
                using System.Data.Common.DbDataReader reader = cmd.ExecuteReader();
                // Ordinals are looked up once, before the loop, so each row reads by index instead
                // of by column name.
                int idOrdinal = reader.GetOrdinal(StringTable.ReadString(17568));
                int priceOrdinal = reader.GetOrdinal(StringTable.ReadString(17577));
                int discountOrdinal = reader.GetOrdinal(StringTable.ReadString(17588));
                int costOrdinal = reader.GetOrdinal(StringTable.ReadString(18579));
                int taxOrdinal = reader.GetOrdinal(StringTable.ReadString(18604));
                int feeOrdinal = reader.GetOrdinal(StringTable.ReadString(18641));
                int surchargeOrdinal = reader.GetOrdinal(StringTable.ReadString(18678));
                int balanceOrdinal = reader.GetOrdinal(StringTable.ReadString(18390));
                int creditOrdinal = reader.GetOrdinal(StringTable.ReadString(18689));
                int debitOrdinal = reader.GetOrdinal(StringTable.ReadString(18724));
                int reserveOrdinal = reader.GetOrdinal(StringTable.ReadString(18743));
                int depositOrdinal = reader.GetOrdinal(StringTable.ReadString(18768));
                int bonusOrdinal = reader.GetOrdinal(StringTable.ReadString(18815));
                int titleOrdinal = reader.GetOrdinal(StringTable.ReadString(18870));
                int contentOrdinal = reader.GetOrdinal(StringTable.ReadString(18118));
                int attachmentOrdinal = reader.GetOrdinal(StringTable.ReadString(18883));
                // Read returns false once the rows run out, which ends the loop; there is no other
                // exit apart from an exception.
                while (reader.Read())
                {
                    DbRecord csTemp = new DbRecord();
                    // Every field assignment is guarded by a non-negative ordinal; a field whose
                    // guard fails keeps its default (0 for id, null for the rest).
                    if (idOrdinal >= 0)
                    {
                        // Unlike the other columns, id has no DBNull check and uses an unboxing
                        // cast, so a NULL id, or a value boxed as another type such as int, throws
                        // InvalidCastException instead of yielding a default.
                        csTemp.id = (long)reader.GetValue(idOrdinal);
                    }

                    if (priceOrdinal >= 0)
                    {
                        // The as long? conversion does not throw: a value boxed as a long becomes
                        // that number, while any other boxed type, for example an int 5, becomes
                        // null just as DBNull does.
                        csTemp.price = reader.IsDBNull(priceOrdinal) ? (long?)null : reader.GetValue(priceOrdinal) as long?;
                    }

                    if (discountOrdinal >= 0)
                    {
                        csTemp.discount = reader.IsDBNull(discountOrdinal) ? (long?)null : reader.GetValue(discountOrdinal) as long?;
                    }

                    if (costOrdinal >= 0)
                    {
                        csTemp.cost = reader.IsDBNull(costOrdinal) ? (long?)null : reader.GetValue(costOrdinal) as long?;
                    }

                    if (taxOrdinal >= 0)
                    {
                        csTemp.tax = reader.IsDBNull(taxOrdinal) ? (long?)null : reader.GetValue(taxOrdinal) as long?;
                    }

                    if (feeOrdinal >= 0)
                    {
                        csTemp.fee = reader.IsDBNull(feeOrdinal) ? (long?)null : reader.GetValue(feeOrdinal) as long?;
                    }

                    if (surchargeOrdinal >= 0)
                    {
                        csTemp.surcharge = reader.IsDBNull(surchargeOrdinal) ? (long?)null : reader.GetValue(surchargeOrdinal) as long?;
                    }

                    if (balanceOrdinal >= 0)
                    {
                        csTemp.balance = reader.IsDBNull(balanceOrdinal) ? (long?)null : reader.GetValue(balanceOrdinal) as long?;
                    }

                    if (creditOrdinal >= 0)
                    {
                        csTemp.credit = reader.IsDBNull(creditOrdinal) ? (long?)null : reader.GetValue(creditOrdinal) as long?;
                    }

                    if (debitOrdinal >= 0)
                    {
                        csTemp.debit = reader.IsDBNull(debitOrdinal) ? (long?)null : reader.GetValue(debitOrdinal) as long?;
                    }

                    if (reserveOrdinal >= 0)
                    {
                        csTemp.reserve = reader.IsDBNull(reserveOrdinal) ? (long?)null : reader.GetValue(reserveOrdinal) as long?;
                    }

                    if (depositOrdinal >= 0)
                    {
                        csTemp.deposit = reader.IsDBNull(depositOrdinal) ? (long?)null : reader.GetValue(depositOrdinal) as long?;
                    }

                    if (bonusOrdinal >= 0)
                    {
                        csTemp.bonus = reader.IsDBNull(bonusOrdinal) ? (long?)null : reader.GetValue(bonusOrdinal) as long?;
                    }

                    if (titleOrdinal >= 0)
                    {
                        // The same pattern applies to reference types: a NULL column or a value
                        // that is not a string leaves title null.
                        csTemp.title = reader.IsDBNull(titleOrdinal) ? (string)null : reader.GetValue(titleOrdinal) as string;
                    }

                    if (contentOrdinal >= 0)
                    {
                        // For binary columns the array the reader returns is stored directly and
                        // later exposed unchanged through Content.
                        csTemp.content = reader.IsDBNull(contentOrdinal) ? (byte[])null : reader.GetValue(contentOrdinal) as byte[];
                    }

                    if (attachmentOrdinal >= 0)
                    {
                        csTemp.attachment = reader.IsDBNull(attachmentOrdinal) ? (byte[])null : reader.GetValue(attachmentOrdinal) as byte[];
                    }

                    // The indexer assignment replaces any earlier entry with the same id, so with
                    // duplicate ids the last row read wins; Add would throw instead. A row whose
                    // id was skipped lands under key 0.
                    ret[csTemp.id] = csTemp;
                }
            }

            // The reader and command are already disposed here, but the dictionary and its records
            // hold no reference to either, so they stay usable.
            return ret;
        }
    }
}
