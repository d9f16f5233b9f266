/*
 * Operation records share two flags from SecureOperation: IsAccessDenied starts false and
 * IsEnabled starts true. Subclasses add boolean states for delete-on-close, file attributes, sync,
 * mute and pin, and every added flag starts false.
 */
namespace App
{
    public abstract class SecureOperation
    {
        /// <summary>
        /// The class is abstract, so this constructor runs only when a derived operation is
        /// created.
        /// </summary>
        protected SecureOperation()
        {
            IsAccessDenied = false;
        }

        public bool IsAccessDenied { get; set; }
        public bool IsEnabled { get; set; } = true;
    }

    public class DeleteOnCloseOperation : SecureOperation
    {
        public bool DeleteOnCloseFailed { get; set; } = false;
    }

    public class FlagSetOperation : SecureOperation
    {
        public bool IsHidden { get; set; } = false;
        public bool IsArchived { get; set; } = false;
        public bool IsLocked { get; set; } = false;
        public bool IsSystem { get; set; } = false;
        public bool IsCached { get; set; } = false;
    }


    public class SyncOperation : SecureOperation
    {
        public bool IsSynced { get; set; } = false;
    }

    /// <summary>
    /// MuteSyncOperation and PinSyncOperation each declare their own IsSynced rather than
    /// inheriting it from SyncOperation.
    /// </summary>
    public class MuteSyncOperation : SecureOperation
    {
        public bool IsMuted { get; set; } = false;
        public bool IsSynced { get; set; } = false;
    }

    public class PinSyncOperation : SecureOperation
    {
        public bool IsPinned { get; set; } = false;
        public bool IsSynced { get; set; } = false;
    }
}
