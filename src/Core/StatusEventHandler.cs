/*
 * Delegate signature for handlers that receive StatusEventArgs along with the sender.
 */
namespace System.AutoUpdate.Core
{
    public delegate void StatusEventHandler(object sender, StatusEventArgs args);
}
