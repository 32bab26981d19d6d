/*
 * Drives the update workflow from one shared instance, which is created on first access.
 * CheckForUpdates runs a check and reports only versions newer than the running assembly. Update
 * runs the stages in a fixed chain of download, verify, prepare and apply, and each next stage is
 * started from the previous stage's completion handler only when that stage reported no exception.
 * Each stage sets Status on the way in and sets it back to Idle when it completes, and
 * StatusChanged is raised after every change. Clean runs synchronously and is not part of the
 * chain.
 */
using System.AutoUpdate.Core;
using System.AutoUpdate.Library;
using System.AutoUpdate.Operations;
using System.AutoUpdate.Tools;
using System.Collections.Generic;
using System.Reflection;

namespace System.AutoUpdate.Managers
{
    public class UpdateManager
    {
        private static UpdateManager _instance;
        public static UpdateManager Instance
        {
            // The instance is created on the first read of this property, and that same object is
            // returned afterwards.
            get { return _instance ?? (_instance = new UpdateManager()); }
        }

        public UpdateStatus Status { get; private set; }

        private UpdateManager()
        {
            Status = UpdateStatus.Idle;
        }

        public void CheckForUpdates()
        {
            Status = UpdateStatus.Checking;
            // When an event has no subscribers it is null, so every raise in this class is guarded
            // the same way.
            if (StatusChanged != null)
                StatusChanged(this, new StatusEventArgs());

            CheckOperation checkOperation = new CheckOperation();
            checkOperation.OperationCompleted += (sender, args) =>
                {
                    Status = UpdateStatus.Idle;
                    if (StatusChanged != null)
                        StatusChanged(this, new StatusEventArgs { Exception = args.Exception });

                    // On success a new args object is built that carries only the filtered
                    // UpdateInfo. On failure the operation's own args are forwarded, so
                    // subscribers still see the exception.
                    if (args.Exception == null)
                    {
                        if (UpdateCheckFinished != null)
                            UpdateCheckFinished(this, new OperationEventArgs { UpdateInfo = FilterOnlyNewerVersions(args.UpdateInfo) });
                    }
                    else
                    {
                        if (UpdateCheckFinished != null)
                            UpdateCheckFinished(this, args);
                    }
                };

            // Passing null makes CheckOperation build its own empty UpdateInfo. If no sources are
            // registered it starts nothing and returns false, and no completion event follows.
            checkOperation.StartOperation(null);
        }

        public event OperationEventHandler UpdateCheckFinished;

        public void Update(UpdateInfo updateInfo)
        {
            Status = UpdateStatus.Downloading;
            if (StatusChanged != null)
                StatusChanged(this, new StatusEventArgs());

            var downloadOperation = new DownloadOperation();
            downloadOperation.OperationStarted += (sender, args) =>
                {
                    if (DownloadStarted != null)
                        DownloadStarted(this, args);
                };
            downloadOperation.OperationProgressChanged += (sender, args) =>
                {
                    if (DownloadProgress != null)
                        DownloadProgress(this, args);
                };
            downloadOperation.OperationCompleted += (sender, args) =>
                {
                    Status = UpdateStatus.Idle;
                    if (StatusChanged != null)
                        StatusChanged(this, new StatusEventArgs { Exception = args.Exception });

                    if (DownloadFinished != null)
                        DownloadFinished(this, args);

                    // This is the chain link: verification starts only after a download with no
                    // exception. Status passes through Idle for a moment between the two stages.
                    if (args.Exception == null)
                        Verify(args.UpdateInfo);
                };

            downloadOperation.StartOperation(updateInfo);
        }

        public event OperationEventHandler DownloadStarted;
        public event OperationEventHandler DownloadProgress;
        public event OperationEventHandler DownloadFinished;

        /// <summary>
        /// Reached only from Update's download completion. It starts preparation in turn when
        /// verification reports no exception.
        /// </summary>
        private void Verify(UpdateInfo updateInfo)
        {
            Status = UpdateStatus.Verifying;
            if (StatusChanged != null)
                StatusChanged(this, new StatusEventArgs());

            var verifyOperation = new VerifyOperation();
            verifyOperation.OperationCompleted += (sender, args) =>
                {
                    Status = UpdateStatus.Idle;
                    if (StatusChanged != null)
                        StatusChanged(this, new StatusEventArgs { Exception = args.Exception });

                    if (VerifyCompleted != null)
                        VerifyCompleted(this, args);

                    // Preparation receives the UpdateInfo carried by the verify completion args,
                    // not the one that was passed in here.
                    if (args.Exception == null)
                        Prepare(args.UpdateInfo);
                };

            verifyOperation.StartOperation(updateInfo);
        }

        public event OperationEventHandler VerifyCompleted;

        private void Prepare(UpdateInfo updateInfo)
        {
            Status = UpdateStatus.Preparing;
            if (StatusChanged != null)
                StatusChanged(this, new StatusEventArgs());
            var prepareOperation = new PrepareOperation();
            prepareOperation.OperationCompleted += (sender, args) =>
            {
                Status = UpdateStatus.Idle;
                if (StatusChanged != null)
                    StatusChanged(this, new StatusEventArgs { Exception = args.Exception });

                if (PrepareCompleted != null)
                    PrepareCompleted(this, args);
                if (args.Exception == null)
                    Apply(args.UpdateInfo);
            };
            prepareOperation.StartOperation(updateInfo);
        }

        public event OperationEventHandler PrepareCompleted;
        
        /// <summary>
        /// Status is not changed before start. It becomes Applying only when the operation raises
        /// Started, so if the apply step never raises Started, Status stays Idle from the prepare
        /// stage.
        /// </summary>
        private void Apply(UpdateInfo updateInfo)
        {
            var applyOperation = new ApplyOperation();
            applyOperation.OperationStarted += (sender, args) =>
            {
                Status = UpdateStatus.Applying;
                if (StatusChanged != null)
                    StatusChanged(this, new StatusEventArgs { Exception = args.Exception });
                if (ApplyStarted != null)
                    ApplyStarted(this, args);
            };
            applyOperation.OperationCompleted += (sender, args) =>
            {
                Status = UpdateStatus.Idle;
                if (StatusChanged != null)
                    StatusChanged(this, new StatusEventArgs { Exception = args.Exception });
                if (ApplyCompleted != null)
                    ApplyCompleted(this, args);
            };
            applyOperation.StartOperation(updateInfo);
        }

        public event OperationEventHandler ApplyStarted;

        public event OperationEventHandler ApplyCompleted;

        /// <summary>
        /// This runs with a fresh UpdateInfo, so the directories it cleans come from that type's
        /// construction and not from an earlier Update call.
        /// </summary>
        public void Clean()
        {
            Status = UpdateStatus.Cleaning;
            if (StatusChanged != null)
                StatusChanged(this, new StatusEventArgs());

            var info = new UpdateInfo();
            var cleanOperation = new CleanOperation();
            cleanOperation.StartOperation(info);

            // Status can go back to Idle right away because the clean operation does all its work
            // inside StartOperation.
            Status = UpdateStatus.Idle;
            if (StatusChanged != null)
                StatusChanged(this, new StatusEventArgs());
        }

        public event StatusEventHandler StatusChanged;



        /// <summary>
        /// With no argument this reads the version of the entry assembly, which is the running
        /// application rather than this library.
        /// </summary>
        public static Version GetCurrentVersion(Assembly assembly = null)
        {
            if (assembly == null)
                assembly = Assembly.GetEntryAssembly();
            return assembly.GetName().Version;
        }

        /// <summary>
        /// Keeps only versions strictly greater than the running one, so an equal version is
        /// dropped. The same UpdateInfo is modified and returned, and the survivors come back newest
        /// first (UpdateVersionInfoComparer order) with duplicates that compare equal collapsed.
        /// </summary>
        public static UpdateInfo FilterOnlyNewerVersions(UpdateInfo info)
        {
            var curVersion = GetCurrentVersion();
            var list = new SortedSet<UpdateVersionInfo>(new UpdateVersionInfoComparer());
            foreach (var versionInfo in info.AvailableVersions)
            {
                if (versionInfo.UpdateVersion > curVersion)
                    list.Add(versionInfo);
            }
            // Clearing happens only after the loop above has finished, so the collection is never
            // changed while it is being enumerated.
            info.AvailableVersions.Clear();
            foreach (var versionInfo in list)
            {
                info.AvailableVersions.Add(versionInfo);
            }
            return info;
        }

        /// <summary>
        /// Returns the first entry in collection order, or null when the list is empty. UpdateInfo
        /// orders its versions newest first, so the first is the latest.
        /// </summary>
        public static UpdateVersionInfo GetLatestVersion(UpdateInfo info)
        {
            UpdateVersionInfo latest = null;

            foreach (var versionInfo in info.AvailableVersions)
            {
                // The loop stops at its first item, so only the head of the collection is read.
                latest = versionInfo;
                break;
            }
            return latest;
        }
    }
}
