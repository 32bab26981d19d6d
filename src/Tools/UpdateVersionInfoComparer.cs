/*
 * Comparer that orders UpdateVersionInfo by UpdateVersion alone, ignoring size and date.
 */
using System.AutoUpdate.Library;
using System.Collections.Generic;

namespace System.AutoUpdate.Tools
{
    /// <summary>
    /// Orders versions newest first.
    /// </summary>
    public class UpdateVersionInfoComparer : IComparer<UpdateVersionInfo>
    {
        public int Compare(UpdateVersionInfo x, UpdateVersionInfo y)
        {
            // Swapping y and x reverses Version order, so 2.0 sorts before 1.5.
            return y.UpdateVersion.CompareTo(x.UpdateVersion);
        }
    }
}
