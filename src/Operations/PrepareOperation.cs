/*
 * Checks that the application root and the temporary directory both exist and are writable. On a
 * background worker it then builds an UpdatePackage in the temporary directory from each version's
 * downloaded file. The result is stored in Info, which the manager passes on to the apply step.
 */
using System.AutoUpdate.Core;
using System.AutoUpdate.Core.Operations;
using System.AutoUpdate.Extensions;
using System.AutoUpdate.Library;
using System.ComponentModel;
using System.IO;

namespace System.AutoUpdate.Operations
{
    /// <summary>
    /// Extracts every package into the temporary directory, then prepares a rollback of the
    /// application root's files that it replaces, and the update package.
    /// </summary>
    public class PrepareOperation : BackgroundOperation
    {
        public override bool StartOperation(UpdateInfo info)
        {
            if (info == null)
                return false;
            Info = info;

            // A missing or unwritable application root ends the operation before Started is
            // raised, and false is returned.
            if (!Directory.Exists(Info.ApplicationRoot) || !info.ApplicationRoot.CanWrite())
                return false;

            if (Directory.Exists(Info.TemporaryDirectory) && info.TemporaryDirectory.CanWrite())
            {
                OperationEvent(Core.OperationEvent.Started, this, new OperationEventArgs());
                Run();
                return true;
            }

            return false;
        }

        protected override void WorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            // The package is rooted at the temporary directory, where each version's downloaded
            // file was placed.
            var package = new UpdatePackage(Info.TemporaryDirectory);
            foreach (var version in Info.AvailableVersions)
            {
                package.Extract(version.File.AbsoluteLocalPath, true);
            }
            package.PrepareRollback(Info.ApplicationRoot);
            package.Prepare();

            // The package is published to Info only after extraction and both prepare calls have
            // returned without throwing.
            Info.UpdatePackage = package;
        }
    }
}
