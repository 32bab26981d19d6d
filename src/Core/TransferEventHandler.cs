/*
 * Delegate signature for the transfer events of IUpdateSource, carrying TransferEventArgs.
 */
namespace System.AutoUpdate.Core
{
    public delegate void TransferEventHandler(object sender, TransferEventArgs args);
}
