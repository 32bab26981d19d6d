/*
 * Phases of a file transfer; WebSource raises each one during DownloadFile.
 */
namespace System.AutoUpdate.Core
{
    public enum TransferEvent { Started, Progress, Completed }
}
