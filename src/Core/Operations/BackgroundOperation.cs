/*
 * Runs an update operation's work on a BackgroundWorker and turns the worker's progress and
 * completion into the operation events of BasicOperation. Subclasses supply the work in
 * WorkerOnDoWork and start it through Run; Cancel only requests cancellation, which the work has
 * to check for itself.
 */
using System.ComponentModel;
using System.Windows.Threading;

namespace System.AutoUpdate.Core.Operations
{
    public abstract class BackgroundOperation : BasicOperation
    {
        protected BackgroundOperation()
        {
            Worker = new BackgroundWorker { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
            Worker.DoWork += WorkerOnDoWork;
            Worker.ProgressChanged += WorkerOnProgressChanged;
            Worker.RunWorkerCompleted += WorkerOnRunWorkerCompleted;
        }

        protected abstract void WorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs);

        public void Cancel()
        {
            Worker.CancelAsync();
        }
        protected BackgroundWorker Worker { get; private set; }

        protected void Run()
        {
            Worker.RunWorkerAsync();
        }

        protected virtual void WorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            // Completion always reports 100 percent, even when the work failed or was cancelled; a
            // failure shows up only in Exception, taken from the worker's Error.
            OperationEvent(Core.OperationEvent.Completed, this, new OperationEventArgs
            {
                UpdateInfo = Info,
                Exception = runWorkerCompletedEventArgs.Error,
                Progress = 100
            });
        }

        protected virtual void WorkerOnProgressChanged(object sender, ProgressChangedEventArgs progressChangedEventArgs)
        {
            OperationEvent(Core.OperationEvent.Progress, this, new OperationEventArgs
            {
                UpdateInfo = Info,
                Progress = progressChangedEventArgs.ProgressPercentage
            });
        }
        
    }
}
