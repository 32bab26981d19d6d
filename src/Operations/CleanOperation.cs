/*
 * Deletes leftover update artifacts: every .aup file in the temporary directory and the bootstrap
 * executable in both the application root and the temporary directory. It works synchronously and
 * raises no events.
 */
using System.AutoUpdate.Core;
using System.AutoUpdate.Core.Operations;
using System.AutoUpdate.Exceptions;
using System.AutoUpdate.Library;
using System.AutoUpdate.Managers;
using System.IO;

namespace System.AutoUpdate.Operations
{
    public class CleanOperation : BasicOperation
    {
        public override bool StartOperation(UpdateInfo info)
        {
            if (info == null)
                return false;
            Info = info;

            // Directory.GetFiles throws if the temporary directory does not exist.
            var files = Directory.GetFiles(info.TemporaryDirectory);
            foreach (var file in files)
            {
                // The comparison is an exact, case-sensitive match on ".aup".
                if (Path.GetExtension(file) == ".aup")
                    File.Delete(file);
            }
            // The paths are joined by plain concatenation, so both directories must end with a
            // separator.
            if (File.Exists(Info.ApplicationRoot + "UpdateBootstrap.exe"))
                File.Delete(Info.ApplicationRoot + "UpdateBootstrap.exe");

            if (File.Exists(Info.TemporaryDirectory + "UpdateBootstrap.exe"))
                File.Delete(Info.TemporaryDirectory + "UpdateBootstrap.exe");

            return true;
        }
    }
}
