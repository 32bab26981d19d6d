/*
 * On a background worker, keeps only the versions whose file was transferred and that at least one
 * registered source both has and accepts through CheckSignature. Info.AvailableVersions is then
 * rewritten with the survivors. It returns false without events when no sources exist.
 */
using System.AutoUpdate.Core.Operations;
using System.AutoUpdate.Exceptions;
using System.AutoUpdate.Library;
using System.AutoUpdate.Managers;
using System.ComponentModel;

namespace System.AutoUpdate.Operations
{
    public class VerifyOperation : BackgroundOperation
    {
        public override bool StartOperation(UpdateInfo info)
        {
            if (info == null)
                return false;
            Info = info;

            if (SourceManager.Instance.Sources.Count > 0)
            {
                OperationEvent(Core.OperationEvent.Started, this, new Core.OperationEventArgs());
                Run();
                return true;
            }

            return false;
        }

        protected override void WorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {

            // A version accepted by several sources is stored once. The rewritten list follows the
            // set's enumeration order, which HashSet does not tie to insertion order.
            var availableVersions = new Collections.Generic.HashSet<UpdateVersionInfo>();
            var i = 0;
            foreach (var version in Info.AvailableVersions)
            {
                // Progress is reported before each version is handled. For three versions it
                // reports 0, 33 and 66.
                Worker.ReportProgress((int)((i / (1.0 * Info.AvailableVersions.Count)) * 100.0));
                i++;
                // A version whose file was not transferred is dropped without being checked.
                if (!version.File.IsTransfered)
                    continue;
                foreach (var source in SourceManager.Instance.Sources)
                {
                    if (source.HasVersion(version) && source.CheckSignature(version, false))
                    {
                        availableVersions.Add(version);
                    }
                }
            }

            // The collection is cleared only after the loop over it has finished.
            Info.AvailableVersions.Clear();
            foreach (var version in availableVersions)
            {
                Info.AvailableVersions.Add(version);
            }
        }
    }
}
