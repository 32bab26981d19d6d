/*
 * Collects the available versions from every registered source on a background worker, adding them
 * to Info.AvailableVersions. When no sources exist it raises no events and returns false.
 */
using System.AutoUpdate.Core;
using System.AutoUpdate.Core.Operations;
using System.AutoUpdate.Library;
using System.AutoUpdate.Managers;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;


namespace System.AutoUpdate.Operations
{
    public class CheckOperation : BackgroundOperation
    {
        public override bool StartOperation(UpdateInfo info)
        {
            Info = info ?? new UpdateInfo();

            if (SourceManager.Instance.Sources.Count > 0)
            {
                OperationEvent(Core.OperationEvent.Started, this, new OperationEventArgs());
                Run();
                return true;
            }

            return false;
        }

        protected override void WorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            // The worker waits two seconds before querying any source.
            Thread.Sleep(2000);
            Parallel.ForEach(SourceManager.Instance.Sources,
               source =>
               {
                   var versions = source.GetVersions();
                   // Sources are queried in parallel and all of them add to the same collection.
                   // The lock serialises those additions, while GetVersions itself runs outside
                   // the lock. Duplicates are not removed here.
                   lock (Info)
                   {
                       foreach (var version in versions)
                       {
                           Info.AvailableVersions.Add(version);
                       }
                   }
               });
        }
    }
}
