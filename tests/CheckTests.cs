/*
 * Serves a feed that mixes older, equal, newer and malformed entries, and runs a real update check
 * against it. The test listens for UpdateCheckFinished and checks that only the strictly newer
 * versions come back, sorted newest first.
 */
using System.AutoUpdate.Core;
using System.AutoUpdate.Managers;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace System.AutoUpdate.Tests
{
    public class CheckTests
    {
        [Fact]
        public void CheckForUpdatesGivesOnlyNewerVersionsNewestFirst()
        {
            var current = UpdateManager.GetCurrentVersion();
            // Building from the current major version keeps both versions newer, whatever the
            // running version is.
            var newer = new Version(current.Major + 1, 0, 0, 0);
            var newest = new Version(current.Major + 2, 0, 0, 0);
            using (var feed = new Feed())
            {
                // Entries are separated by ';', with fields version|date|file|hash|hash type; they
                // are listed out of order, and the hashes are not checked by a check.
                feed.Files["versions.txt"] = Encoding.ASCII.GetBytes(string.Join(";",
                    "0.1.0.0|2026-01-01|old.zip|00|Md5",
                    current + "|2026-02-01|same.zip|00|Md5",
                    newest + "|2026-04-01|newest.zip|00|Sha256",
                    "malformed|entry",
                    newer + "|2026-03-01|newer.zip|00|Md5"));
                feed.Register();

                OperationEventArgs result = null;
                var finished = new ManualResetEvent(false);
                // The handler is removed in the finally so it stops receiving the manager's events
                // once this test ends.
                OperationEventHandler handler = (sender, args) => { result = args; finished.Set(); };
                UpdateManager.Instance.UpdateCheckFinished += handler;
                try
                {
                    UpdateManager.Instance.CheckForUpdates();
                    Assert.True(finished.WaitOne(TimeSpan.FromSeconds(60)));
                }
                finally
                {
                    UpdateManager.Instance.UpdateCheckFinished -= handler;
                }

                Assert.Null(result.Exception);
                // The older, equal and malformed entries must be dropped, leaving newest before
                // newer.
                Assert.Equal(new[] { newest, newer }, result.UpdateInfo.AvailableVersions.Select(v => v.UpdateVersion));
                Assert.Equal(newest, UpdateManager.GetLatestVersion(result.UpdateInfo).UpdateVersion);
            }
        }
    }
}
