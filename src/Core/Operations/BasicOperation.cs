/*
 * Base for update operations: holds the UpdateInfo being worked on and exposes started, progress
 * and completed events that subclasses raise through OperationEvent. StartOperation is left to
 * each subclass.
 */
using System.AutoUpdate.Interfaces;
using System.AutoUpdate.Library;

namespace System.AutoUpdate.Core.Operations
{
    public abstract class BasicOperation : IUpdateOperation
    {
        /// <summary>
        /// Starts update operation
        /// Triggers OperationStarted
        /// Triggers OperationProcessChanged
        /// Triggers OperationEnded
        /// </summary>
        /// <param name="info">Update info</param>
        /// <returns>Returns false if some error occurs</returns>
        public abstract bool StartOperation(UpdateInfo info);

        /// <summary>
        /// Gets and sets update info
        /// </summary>
        protected UpdateInfo Info { get; set; }

        /// <summary>
        /// Maps the event kind to the matching event and raises it with the given sender; with no
        /// subscribers, or for any other enum value, nothing happens.
        /// </summary>
        protected void OperationEvent(OperationEvent eventType, object sender, OperationEventArgs eventArgs)
        {

            switch (eventType)
            {
                case Core.OperationEvent.Started:
                    if (OperationStarted != null)
                        OperationStarted(sender, eventArgs);
                    break;
                case Core.OperationEvent.Progress:
                    if (OperationProgressChanged != null)
                        OperationProgressChanged(sender, eventArgs);
                    break;
                case Core.OperationEvent.Completed:
                    if (OperationCompleted != null)
                        OperationCompleted(sender, eventArgs);
                    break;
            }
        }

        #region Events

        /// <summary>
        /// These events are raised only through OperationEvent, which checks each for null because
        /// they start with no handlers.
        /// </summary>
        public event OperationEventHandler OperationStarted;
        public event OperationEventHandler OperationProgressChanged;
        public event OperationEventHandler OperationCompleted;
        #endregion
    }
}
