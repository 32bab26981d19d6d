/*
 * Updates the running program from a text feed whose base URL is the only argument, or with the
 * argument clean calls UpdateManager.Clean and exits. Handlers are attached to UpdateManager's
 * events before CheckForUpdates runs. The check's handler passes its result to Update, and the
 * download, verify, prepare and apply events follow from that. The main thread blocks on Done
 * until one of three things sets it: a check with no newer version, an error reported at any
 * stage, or apply completing.
 */
using System.AutoUpdate.Core;
using System.AutoUpdate.Managers;
using System.AutoUpdate.Sources;
using System.Threading;

namespace System.AutoUpdate.Example
{
    /// <summary>
    /// Updates itself from a TextWebSource: example URL checks, downloads and applies what is newer;
    /// example clean removes the packages and the bootstrap afterwards.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Set by whichever handler ends the run; Main waits on it and then returns 0.
        /// </summary>
        private static readonly ManualResetEvent Done = new ManualResetEvent(false);

        public static int Main(string[] args)
        {
            var manager = UpdateManager.Instance;
            // Clean is tested before the argument count, so "clean" is the only single argument
            // not treated as a feed URL.
            if (args.Length == 1 && args[0] == "clean")
            {
                manager.Clean();
                Console.WriteLine("Cleaned");
                return 0;
            }
            // No argument or more than one prints the usage and exits with code 2.
            if (args.Length != 1)
            {
                Console.WriteLine("usage: Example.exe http://127.0.0.1:8000/ | clean");
                return 2;
            }

            Console.WriteLine("Running version " + UpdateManager.GetCurrentVersion());
            // The feed lists versions in versions.txt under the URL and serves the packages from
            // its files folder.
            SourceManager.Instance.Sources.Add(new TextWebSource(args[0], "versions.txt", "files"));

            manager.StatusChanged += (sender, e) => Console.WriteLine("Status: " + manager.Status + Error(e.Exception));
            manager.UpdateCheckFinished += (sender, e) =>
            {
                Report("Check", e);
                if (e.Exception != null)
                    return;
                foreach (var version in e.UpdateInfo.AvailableVersions)
                    Console.WriteLine("Newer version: " + version.UpdateVersion + " of " + version.UpdateReleaseDate.ToShortDateString());
                // Null when the check found no version newer than the running one.
                var latest = UpdateManager.GetLatestVersion(e.UpdateInfo);
                if (latest == null)
                {
                    Console.WriteLine("No newer version");
                    Done.Set();
                    return;
                }
                Console.WriteLine("Latest version: " + latest.UpdateVersion);
                // The whole UpdateInfo is handed over, not just the latest entry, so every listed
                // version goes on to download.
                manager.Update(e.UpdateInfo);
            };
            manager.DownloadProgress += (sender, e) => Console.WriteLine("Downloaded " + e.Progress + "%");
            manager.DownloadFinished += (sender, e) => Report("Download", e);
            manager.VerifyCompleted += (sender, e) => Report("Verify", e);
            manager.PrepareCompleted += (sender, e) => Report("Prepare", e);
            manager.ApplyCompleted += (sender, e) =>
            {
                Report("Apply", e);
                Done.Set();
            };

            manager.CheckForUpdates();
            Done.WaitOne();
            return 0;
        }

        /// <summary>
        /// A failed stage raises no later stage event, so setting Done here keeps Main from waiting
        /// forever.
        /// </summary>
        private static void Report(string stage, OperationEventArgs e)
        {
            Console.WriteLine(stage + " completed" + Error(e.Exception));
            if (e.Exception != null)
                Done.Set();
        }

        /// <summary>
        /// Gives an empty suffix for null, so a success line ends right after its stage or status.
        /// </summary>
        private static string Error(Exception exception)
        {
            return exception == null ? "" : " with error: " + exception.Message;
        }
    }
}
