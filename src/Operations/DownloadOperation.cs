/*
 * Downloads the file of every available version into the user's local application data folder. It
 * builds one transfer per version, each holding the sources that report having that version. The
 * transfers run strictly one after another: each completion callback starts the next. Progress is
 * the sum across all transfers, and the final completion carries an exception if any file was not
 * transferred.
 */
using System.AutoUpdate.Core;
using System.AutoUpdate.Core.Operations;
using System.AutoUpdate.Exceptions;
using System.AutoUpdate.Library;
using System.AutoUpdate.Managers;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.AutoUpdate.Operations
{
    public class DownloadOperation : BasicOperation
    {
        private List<UpdateTransfer> _downloadQueue;
        /// <summary>
        /// This is the index of the active transfer in _downloadQueue. It is -1 before the first
        /// transfer, and equal to the count once all are done.
        /// </summary>
        private int _current;

        public override bool StartOperation(UpdateInfo info)
        {
            if (info == null)
                return false;
            Info = info;
            // The trailing separator lets later code build file paths by concatenation.
            Info.TemporaryDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar;
            _downloadQueue = new List<UpdateTransfer>();
            foreach (var version in Info.AvailableVersions)
            {
                version.File.LocalPath = Info.TemporaryDirectory;
                var download = new UpdateTransfer(version);
                // A version that no source has gets an empty source list. TransferNext skips it,
                // and it then fails the operation as untransferred.
                foreach (var source in SourceManager.Instance.Sources.Where(source => source.HasVersion(version)))
                {
                    download.AvailableSources.Add(source);
                }

                download.TransferProgress += DownloadItemOnTransferProgress;
                download.TransferCompleted += DownloadItemOnTransferCompleted;
                _downloadQueue.Add(download);
            }
            OperationEvent(Core.OperationEvent.Started, this, new OperationEventArgs { UpdateInfo = Info });

            // Transfers run one after another, since a source downloads one file at a time: the
            // next starts when the one before has finished.
            _current = -1;
            TransferNext();

            return true;
        }

        /// <summary>
        /// Starts the next transfer that has a source. Completion is reported after the last one.
        /// It fails if any file was not transferred.
        /// </summary>
        private void TransferNext()
        {
            // Entries with no sources are skipped. For example, with a queue of A (one source), B
            // (none) and C (two), the index goes from -1 to 0 for A, then passes 1 and stops at 2
            // for C, then reaches 3 and ends.
            do
                _current++;
            while (_current < _downloadQueue.Count && _downloadQueue[_current].AvailableSources.Count == 0);
            if (_current < _downloadQueue.Count)
            {
                _downloadQueue[_current].TransferVersion();
                return;
            }

            // Every entry is checked, including the skipped ones, so a single missing file is
            // enough to fail the operation.
            var allTransferred = true;
            foreach (var download in _downloadQueue)
            {
                if (!download.Version.File.IsTransfered)
                    allTransferred = false;
            }
            Exception ex = null;
            if (!allTransferred)
                ex = new OperationException("Operation failed, couldn't download one of the updates.");
            OperationEvent(Core.OperationEvent.Completed, this, new OperationEventArgs { UpdateInfo = Info, Exception = ex });
        }

        private void DownloadItemOnTransferCompleted(object sender, TransferEventArgs args)
        {
            // A transfer that failed on a source and goes on to its next source hasn't finished.
            var download = _downloadQueue[_current];
            // The handler always looks at the entry at _current, because only one transfer is
            // active at a time.
            if (download.Version.File.IsTransfered || download.AvailableSources.Count == 0)
                TransferNext();
        }

        private void DownloadItemOnTransferProgress(object sender, TransferEventArgs args)
        {
            long transferredBytes = 0L;
            foreach (var download in _downloadQueue)
                transferredBytes += download.TransferredBytes;

            // The bytes of all transfers, finished ones included, are summed, so this is overall
            // progress. For example, 30 MB out of an UpdateSize of 120 MB gives 25.
            var progress = (int)((transferredBytes / (1.0 * Info.UpdateSize)) * 100.0);
            OperationEvent(Core.OperationEvent.Progress, this, new OperationEventArgs { Progress = progress });
        }
    }
}
