/*
 * Bundles what one sync job needs: a data class name, a MediaItem2 with update info, an asset id
 * string, the list of sent files, a work delegate and a callback delegate. Every setter is
 * private, so the constructor is the only place values are set and a task does not change once
 * built. ThrottledSyncRunner reads these properties and passes the four data values plus
 * writeFilesCallback to someNewMethod on a worker thread.
 */
using System.Collections.Generic;
using Common.Core;

namespace App.Data
{
    public sealed class SyncTask
    {
        private string currDataClassName;
        private MediaItem2 trackUpdateInfo;
        private System.Collections.Generic.List<MediaItem2> sentFiles;
        private string assetIdStr;
        private Func<bool, string, string, string> filesCallback;
        private Func<bool, string, MediaItem2, string, System.Collections.Generic.List<MediaItem2>, Func<bool, string, string, string>> updateMethod;

        public SyncTask(string dataClassName,
            MediaItem2 updateInfo,
            string assetId,
            List<MediaItem2> files,
            Func<bool, string, MediaItem2, string, List<MediaItem2>, Func<bool, string, string, string>> method,
            Func<bool, string, string, string> callback)
        {
            // Values are stored as given with no null checks, and the files list is kept by
            // reference, so later changes the caller makes to it show through SentFiles.
            SentFiles = files;
            CurrDataClassName = dataClassName;
            TrackUpdateInfo = updateInfo;
            AssetIdStr = assetId;
            someNewMethod = method;
            writeFilesCallback = callback;
        }

        public string CurrDataClassName
        {
            get { return currDataClassName; }
            private set { currDataClassName = value; }
        }

        public MediaItem2 TrackUpdateInfo
        {
            get { return trackUpdateInfo; }
            private set { trackUpdateInfo = value; }
        }

        public System.Collections.Generic.List<MediaItem2> SentFiles
        {
            get { return sentFiles; }
            private set { sentFiles = value; }
        }

        public string AssetIdStr
        {
            get { return assetIdStr; }
            private set { assetIdStr = value; }
        }

        public Func<bool, string, string, string> writeFilesCallback
        {
            get { return filesCallback; }
            private set { filesCallback = value; }
        }

        public Func<bool, string, MediaItem2, string, List<MediaItem2>, Func<bool, string, string, string>> someNewMethod
        {
            get { return updateMethod; }
            private set { updateMethod = value; }
        }
    }
}
