/*
 * Contract for an update step that starts from UpdateInfo, returns a bool, and reports start,
 * progress and completion.
 */
using System.AutoUpdate.Core;
using System.AutoUpdate.Library;

namespace System.AutoUpdate.Interfaces
{
    public interface IUpdateOperation
    {
        bool StartOperation(UpdateInfo info);

        event OperationEventHandler OperationStarted;
        event OperationEventHandler OperationProgressChanged;
        event OperationEventHandler OperationCompleted;
    }
}
