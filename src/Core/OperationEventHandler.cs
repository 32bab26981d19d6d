/*
 * Delegate signature for the operation events of IUpdateOperation, carrying OperationEventArgs.
 */
namespace System.AutoUpdate.Core
{
    public delegate void OperationEventHandler(object sender, OperationEventArgs args);
}
