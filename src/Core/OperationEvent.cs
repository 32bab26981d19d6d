/*
 * Names the three phases an operation reports: start, progress and completion.
 */
namespace System.AutoUpdate.Core
{
    public enum OperationEvent { Started, Progress, Completed }
}
