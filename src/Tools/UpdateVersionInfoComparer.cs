using System.AutoUpdate.Library;
using System.Collections.Generic;

namespace System.AutoUpdate.Tools
{
    public class UpdateVersionInfoComparer : IComparer<UpdateVersionInfo>
    {
        public int Compare(UpdateVersionInfo x, UpdateVersionInfo y)
        {
            return x.UpdateVersion.CompareTo(y.UpdateVersion);
        }
    }
}
