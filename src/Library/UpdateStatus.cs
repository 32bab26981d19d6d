/*
 * Stages of an update, from Idle through download and apply to Cleaning.
 */
namespace System.AutoUpdate.Library
{
    public enum UpdateStatus
    {
        Idle, Checking, Downloading, Verifying, Preparing, Applying, Cleaning
    }
}
