/*
 * Checks whether the current user may write to a directory, using the read-only attribute and, off
 * Unix, the directory's Windows access rules.
 */
using System.Linq;
using System.IO;
using System.Windows;
using System.Security.AccessControl;
using System.Security.Principal;

namespace System.AutoUpdate.Extensions
{
    /// <summary>
    /// Provides extensions for Directory class.
    /// </summary>
    public static class DirectoryExtensions
    {
        public static bool CanWrite(this string directoryPath)
        {
            var directoryInfo = new DirectoryInfo(directoryPath);
            // The read-only attribute alone decides a false result, before any access rules are
            // read.
            if ((directoryInfo.Attributes & FileAttributes.ReadOnly) != 0)
                return false;
            // Unix has no ACLs: a directory that the user can't write is reported as read-only.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                return true;
            var directorySecurity = Directory.GetAccessControl(directoryPath);
            var rules = directorySecurity.GetAccessRules(true, true, typeof(SecurityIdentifier));
            var identity = WindowsIdentity.GetCurrent();
            if (identity != null)
            {
                var groups = identity.Groups;
                if (identity.User != null)
                {
                    var sidCurrentUser = identity.User.Value;
                    // Grants write only when no Deny rule carrying WriteData applies to the user's
                    // SID or any of their groups and at least one such Allow rule does, inherited
                    // rules included; for example, a group Allow for Modify combined with a user
                    // Deny for WriteData yields false.
                    return
                        !rules.OfType<FileSystemAccessRule>().Any(
                            r =>
                            groups != null
                            && (groups.Contains(r.IdentityReference) || r.IdentityReference.Value == sidCurrentUser)
                            && r.AccessControlType == AccessControlType.Deny
                            && (r.FileSystemRights & FileSystemRights.WriteData) == FileSystemRights.WriteData)
                        && rules.OfType<FileSystemAccessRule>().Any(
                            r =>
                            groups != null
                            && (groups.Contains(r.IdentityReference) || r.IdentityReference.Value == sidCurrentUser)
                            && r.AccessControlType == AccessControlType.Allow
                            && (r.FileSystemRights & FileSystemRights.WriteData) == FileSystemRights.WriteData);
                }
            }
            // Reached when the current identity or its user SID is unavailable.
            return false;
        }
    }
}
