/*
 * Notice is an immutable wrapper around a NoticeKind that carries a display label and hint. The
 * label and hint are read from StringTable by fixed numeric keys when the object is built. The
 * static properties are the only way to create one, and each call builds a new instance. Equality,
 * hashing and the == operator depend only on the kind, so two separately created notices of the
 * same kind count as equal. The implicit string conversion yields the label.
 */
using System;
namespace App.Data
{
    public sealed class Notice
    {
        /// <summary>
        /// Cached once and mixed into every hash code.
        /// </summary>
        static Type noticeType = typeof(Notice);
        public Notice.NoticeKind Kind
        {
            get
            {
                return kind;
            }
        }
        public string Label
        {
            get
            {
                return label;
            }
        }
        public string Hint
        {
            get
            {
                return hint;
            }
        }
        /// <summary>
        /// Each read creates a new object and repeats the StringTable lookups, so compare notices
        /// with == or Equals rather than by reference.
        /// </summary>
        public static Notice Information
        {
            get
            {
                return new Notice(Notice.NoticeKind.Information);
            }
        }
        public static Notice Warning
        {
            get
            {
                return new Notice(Notice.NoticeKind.Warning);
            }
        }
        public static Notice Error
        {
            get
            {
                return new Notice(Notice.NoticeKind.Error);
            }
        }
        public static Notice Critical
        {
            get
            {
                return new Notice(Notice.NoticeKind.Critical);
            }
        }
        public static Notice Fatal
        {
            get
            {
                return new Notice(Notice.NoticeKind.Fatal);
            }
        }
        public static Notice Debug
        {
            get
            {
                return new Notice(Notice.NoticeKind.Debug);
            }
        }
        readonly Notice.NoticeKind kind;
        readonly string label;
        readonly string hint;
        /// <summary>
        /// Private, so only the six static properties call it, and none of them passes None.
        /// </summary>
        private Notice(Notice.NoticeKind kind)
        {
            this.kind = kind;
            Notice.NoticeKind current = kind;
            switch (current)
            {
                // A kind with no case, such as None, leaves both label and hint null.
                default:
                    {
                        return;
                    }
                case Notice.NoticeKind.Information:
                    {
                        label = StringTable.ReadString(6898);
                        hint = StringTable.ReadString(6909);
                        return;
                    }
                case Notice.NoticeKind.Warning:
                    {
                        label = StringTable.ReadString(6960);
                        hint = StringTable.ReadString(6977);
                        return;
                    }
                case Notice.NoticeKind.Error:
                    {
                        label = StringTable.ReadString(6219);
                        // Error, Critical, Fatal and Debug get an empty hint, not null as in the
                        // default case.
                        hint = "";
                        return;
                    }
                case Notice.NoticeKind.Critical:
                    {
                        label = StringTable.ReadString(7036);
                        hint = "";
                        return;
                    }
                case Notice.NoticeKind.Fatal:
                    {
                        label = StringTable.ReadString(6235);
                        hint = "";
                        return;
                    }
                case Notice.NoticeKind.Debug:
                    {
                        label = StringTable.ReadString(7045);
                        hint = "";
                        return;
                    }
            }
        }
        /// <summary>
        /// Can return null for a kind that has no case.
        /// </summary>
        public override string ToString()
        {
            return label;
        }
        public override bool Equals(object obj)
        {
            Notice other = obj as Notice;
            // Label and hint are ignored. A null argument or one that is not a Notice gives false.
            return !object.ReferenceEquals(other, null) && other.kind == kind;
        }
        public override int GetHashCode()
        {
            // Because only the kind is used, equal notices always hash alike. For example, Warning
            // (2) flips bit 1 of the type's hash.
            return noticeType.GetHashCode() ^ (int)kind;
        }
        public static bool operator ==(Notice left, Notice right)
        {
            // ReferenceEquals is used here because writing left == null would call this operator
            // again and recurse.
            bool leftIsNull = object.ReferenceEquals(left, null);
            bool rightIsNull = object.ReferenceEquals(right, null);
            // Both null gives true, left null with right set gives false, and otherwise Equals
            // decides, which also handles a null right.
            if (!leftIsNull || !rightIsNull)
            {
                if (!leftIsNull)
                {
                    return left.Equals(right);
                }
                return false;
            }
            return true;
        }
        public static bool operator !=(Notice left, Notice right)
        {
            return !(left == right);
        }
        public static implicit operator string(Notice notice)
        {
            // Uses the overloaded ==, so a null notice converts to a null string instead of
            // throwing.
            if (notice == null)
            {
                return null;
            }
            return notice.ToString();
        }
        /// <summary>
        /// The numeric values feed directly into GetHashCode.
        /// </summary>
        public enum NoticeKind
        {
            None = 0,
            Information = 1,
            Warning = 2,
            Error = 3,
            Critical = 4,
            Fatal = 5,
            Debug = 6
        }
    }
}
