/*
 * Downloads one update version by trying its transfer sources in list order until one succeeds.
 * TransferVersion picks a free local file name, subscribes to the first source and starts it; the
 * source's ended event either marks the file as transferred or deletes the partial file and
 * retries with the next source. Each attempt removes its source from AvailableSources, so each
 * source is tried at most once, and TransferCompleted fires once per attempt, with Exception set
 * on failures.
 */
using System.Collections.Generic;
using System.IO;
using System.AutoUpdate.Exceptions;
using System.AutoUpdate.Interfaces;
using System.AutoUpdate.Core;

namespace System.AutoUpdate.Library
{
    /// <summary>
    /// Represents update transfer context
    /// </summary>
    public class UpdateTransfer
    {
        /// <summary>
        /// Gets update version info for transfer
        /// </summary>
        public UpdateVersionInfo Version { get; private set; }

        /// <summary>
        /// Gets transfered data volume (in bytes), the total received so far
        /// </summary>
        public Int64 TransferredBytes { get; private set; }
        
        /// <summary>
        /// Gets available transfer sources
        /// </summary>
        public List<IUpdateSource> AvailableSources { get; private set; }

        /// <summary>
        /// Gets flag that determinates if transfer running
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Set to the source of the running attempt and cleared after the completion event for that
        /// attempt has been raised.
        /// </summary>
        private IUpdateSource _currentSource;

        /// <summary>
        /// Starts the transfer TransferCompleted
        /// or TransferFailed is invoked
        /// </summary>
        public void TransferVersion()
        {
            // With no sources left nothing starts and no event is raised.
            if (AvailableSources.Count > 0)
            {
                TransferredBytes = 0;
                
                int copy = 0;
                // Picks the first copy number whose file does not exist yet: if the name ending in
                // -0 exists but the one ending in -1 does not, LocalFilename ends in -1.
                do
                {
                    Version.File.LocalFilename = UpdateVersionInfo.FilenameBuilder.Build(Version, copy);
                    copy++;
                }
                while (File.Exists(Version.File.AbsoluteLocalPath));

                _currentSource = AvailableSources[0];
                _currentSource.TransferProgressChanged += CurrentSourceOnTransferProgressChanged;
                _currentSource.TransferEnded += CurrentSourceOnTransferEnded;
                TransferStarted(this, new TransferEventArgs
                {
                    Version = Version,
                    Source = _currentSource
                });
                IsRunning = true;
                _currentSource.Transfer(Version);
            }


        }
        private void CurrentSourceOnTransferEnded(object sender, TransferEventArgs eventArgs)
        {
            IsRunning = false;
            _currentSource.TransferProgressChanged -= CurrentSourceOnTransferProgressChanged;
            _currentSource.TransferEnded -= CurrentSourceOnTransferEnded;
            AvailableSources.Remove(_currentSource);

            // Success needs both no error from the source and the file present on disk; a source
            // that ends without error but leaves no file counts as failed.
            if (eventArgs.Exception == null && File.Exists(Version.File.AbsoluteLocalPath))
            {
                Version.File.IsTransfered = true;
                TransferredBytes = Version.File.FileSize;
                this.TransferCompleted(this, new TransferEventArgs
                {
                    Version = Version,
                    Source = _currentSource,
                    TransferredBytes = eventArgs.TransferredBytes
                });
                _currentSource = null;
            }
            else
            {
                if (File.Exists(Version.File.AbsoluteLocalPath))
                    File.Delete(Version.File.AbsoluteLocalPath);

                if (AvailableSources.Count > 0)
                {
                    // Intermediate failures are still reported through TransferCompleted with an
                    // exception before the next source is started, so listeners must check
                    // Exception and cannot treat this event as final.
                    this.TransferCompleted(this, new TransferEventArgs
                    {
                        Version = Version,
                        Exception = new TransferException("File transfer error.", eventArgs.Exception),
                        Source = _currentSource
                    });
                    _currentSource = null;
                    // Recursion retries with the next source; the file name is chosen again, and
                    // the deleted file's name is free for reuse.
                    TransferVersion();
                }
                else
                {
                    this.TransferCompleted(this, new TransferEventArgs
                    {
                        Version = Version,
                        Exception = new TransferException("No source left to download.", eventArgs.Exception),
                        Source = _currentSource
                    });
                    _currentSource = null;
                }
            }
        }

        private void CurrentSourceOnTransferProgressChanged(object sender, TransferEventArgs eventArgs)
        {
            TransferredBytes = eventArgs.TransferredBytes;
            // The stored total is capped at the expected file size, while the event below forwards
            // the source's own byte count.
            if (TransferredBytes > Version.File.FileSize)
                TransferredBytes = Version.File.FileSize;

            TransferProgress(this, new TransferEventArgs()
            {
                Source = _currentSource,
                TransferredBytes = eventArgs.TransferredBytes,
                Version = Version
            });
        }

        /// <summary>
        /// Creates new update transfer context
        /// </summary>
        /// <param name="version">version info</param>
        public UpdateTransfer(UpdateVersionInfo version)
        {
            Version = version;
            AvailableSources = new List<IUpdateSource>();
        }

        #region Events

        /// <summary>
        /// The empty default handlers let these events be raised without null checks.
        /// </summary>
        public event TransferEventHandler TransferStarted = delegate { };
        public event TransferEventHandler TransferCompleted = delegate { };
        public event TransferEventHandler TransferProgress = delegate { };

        #endregion
    }
}
