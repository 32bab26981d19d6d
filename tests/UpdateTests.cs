/*
 * Drives UpdateManager's download, verify, prepare and apply chain against a Feed, and checks the
 * files the chain leaves. Each test has its own data folder and application root in the temp
 * directory. XDG_DATA_HOME sends packages, backups and the bootstrap into that data folder.
 * Versions builds the UpdateInfo directly, so Update runs without a check. Stages turns each stage
 * event into a task that the test waits on.
 */
using System.AutoUpdate.Core;
using System.AutoUpdate.Library;
using System.AutoUpdate.Managers;
using System.AutoUpdate.Security;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ionic.Zip;
using Xunit;

namespace System.AutoUpdate.Tests
{
    public class UpdateTests : IDisposable
    {
        private readonly string _data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        /// <summary>
        /// The trailing separator lets paths be formed by plain concatenation, e.g. _root +
        /// "a.txt".
        /// </summary>
        private readonly string _root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName + Path.DirectorySeparatorChar;

        public UpdateTests()
        {
            // LocalApplicationData, where the packages go, is $XDG_DATA_HOME under Mono.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _data);
        }

        public void Dispose()
        {
            // Recursive deletes remove the packages, backups and files the bootstrap left.
            Directory.Delete(_data, true);
            Directory.Delete(_root, true);
        }

        [Fact]
        public void DownloadAndVerifyKeepTheVersionsWhoseHashesMatch()
        {
            using (var feed = new Feed())
            using (var stages = new Stages())
            {
                // Each package holds one a.txt; 1.1 and 1.3 use MD5, 1.2 uses SHA-256.
                feed.Add("1.1.0.0", Feed.Zip("a.txt", "1.1"), HashAlgorithmType.Md5);
                feed.Add("1.2.0.0", Feed.Zip("a.txt", "1.2"), HashAlgorithmType.Sha256);
                // 1.3 is listed with a hash given explicitly instead of its own digest, so
                // verification must drop it.
                feed.Add("1.3.0.0", Feed.Zip("a.txt", "1.3"), HashAlgorithmType.Md5, "00112233445566778899AABBCCDDEEFF");
                // The chain stops before prepare when the application's folder is missing.
                var info = Versions(feed, _root + "missing");
                // The list is copied before Update, because verify reports fewer versions than
                // were downloaded.
                var versions = info.AvailableVersions.ToList();

                UpdateManager.Instance.Update(info);

                Assert.Null(Stages.Wait(stages.Download).Exception);
                var verify = Stages.Wait(stages.Verify);
                Assert.Null(verify.Exception);
                // Every version, 1.3 included, is downloaded into the data folder before
                // verification sorts them out.
                Assert.All(versions, v => Assert.True(v.File.IsTransfered && File.Exists(v.File.AbsoluteLocalPath) && Path.GetDirectoryName(v.File.AbsoluteLocalPath) == _data));
                // Verify keeps only the versions whose hashes match, newest first.
                Assert.Equal(new[] { new Version(1, 2, 0, 0), new Version(1, 1, 0, 0) }, verify.UpdateInfo.AvailableVersions.Select(v => v.UpdateVersion));
            }
        }

        [Fact]
        public void UpdateReplacesTheApplicationsFilesAndKeepsTheOldOnesInTheBackup()
        {
            // The application runs from its own folder, where the bootstrap is compiled and waits
            // for the application's file.
            File.WriteAllText(_root + Path.GetFileName(Assembly.GetEntryAssembly().Location), "");
            // The old content is checked later in the backup zip.
            File.WriteAllText(_root + "a.txt", "1.0");
            var directory = Environment.CurrentDirectory;
            // The bootstrap is built in the current directory, so it has to be the application
            // root; the original directory is restored in the finally because the setting is
            // process-wide.
            Environment.CurrentDirectory = _root;
            try
            {
                using (var feed = new Feed())
                using (var stages = new Stages())
                {
                    // 1.1 adds sub/b.txt and 1.2 changes only a.txt, so after both are applied
                    // a.txt reads 1.2 and sub/b.txt reads 1.1.
                    feed.Add("1.1.0.0", Feed.Zip("a.txt", "1.1", "sub/b.txt", "1.1"), HashAlgorithmType.Md5);
                    feed.Add("1.2.0.0", Feed.Zip("a.txt", "1.2"), HashAlgorithmType.Sha256);

                    UpdateManager.Instance.Update(Versions(feed, _root));

                    Assert.Null(Stages.Wait(stages.Apply).Exception);
                    // The files change only after ApplyCompleted, so the test polls for up to 30
                    // seconds.
                    Assert.True(SpinWait.SpinUntil(() => File.Exists(_root + "sub/b.txt") && File.ReadAllText(_root + "a.txt") == "1.2", TimeSpan.FromSeconds(30)));
                    Assert.Equal("1.1", File.ReadAllText(_root + "sub/b.txt"));
                    // Exactly one backup zip must exist, holding a.txt as it was before the
                    // update.
                    using (var backup = ZipFile.Read(Directory.GetFiles(_data, "backup_*.zip").Single()))
                    using (var reader = new StreamReader(backup["a.txt"].OpenReader()))
                        Assert.Equal("1.0", reader.ReadToEnd());

                    // Without an unpack folder, the bootstrap unpacks beside itself.
                    File.Delete(_root + "sub/b.txt");
                    // The arguments are the quoted data folder, which holds the packages, and the
                    // application's file name; waiting for exit lets the check below see the
                    // restored file.
                    using (var bootstrap = Process.Start(new ProcessStartInfo(_root + "UpdateBootstrap.exe", "\"" + _data + "\" " + Path.GetFileName(Assembly.GetEntryAssembly().Location)) { UseShellExecute = false }))
                        bootstrap.WaitForExit();
                    Assert.Equal("1.1", File.ReadAllText(_root + "sub/b.txt"));
                }
            }
            finally
            {
                Environment.CurrentDirectory = directory;
            }
        }

        [Fact]
        public void ATransferWithoutHandlersDownloadsTheFile()
        {
            using (var feed = new Feed())
            {
                feed.Add("1.1.0.0", Feed.Zip("a.txt", "1.1"), HashAlgorithmType.Md5);
                var source = feed.Register();
                // The feed lists one version, so Single gets it.
                var version = source.GetVersions().Single();
                // LocalPath needs the trailing separator, as it is a folder.
                version.File.LocalPath = _data + Path.DirectorySeparatorChar;
                var transfer = new UpdateTransfer(version);
                transfer.AvailableSources.Add(source);

                // TransferVersion returns before the file is in place, so completion is polled
                // for.
                transfer.TransferVersion();

                Assert.True(SpinWait.SpinUntil(() => version.File.IsTransfered, TimeSpan.FromSeconds(30)));
                // The downloaded file must match the hash that versions.txt gave.
                Assert.True(HashAlgorithmProvider.HashFileMatch(version));
            }
        }

        [Fact]
        public void CleanDeletesThePackagesAndTheBootstrap()
        {
            // One package, one bootstrap and one backup; Clean must remove the first two and leave
            // the backup zip.
            File.WriteAllText(Path.Combine(_data, "update_2026-12-13pkg_1.aup"), "");
            File.WriteAllText(Path.Combine(_data, "UpdateBootstrap.exe"), "");
            File.WriteAllText(Path.Combine(_data, "backup_2026-12-13pkg_1.zip"), "");

            UpdateManager.Instance.Clean();

            Assert.Equal(new[] { Path.Combine(_data, "backup_2026-12-13pkg_1.zip") }, Directory.GetFiles(_data));
        }

        [Fact]
        public void PrepareHandsOnAnExtractionErrorAndApplyDoesNotStart()
        {
            using (var feed = new Feed())
            using (var stages = new Stages())
            {
                // The three bytes are listed with their own hash, so verification passes and
                // extraction in prepare fails.
                feed.Add("1.1.0.0", new byte[] { 1, 2, 3 }, HashAlgorithmType.Md5);

                UpdateManager.Instance.Update(Versions(feed, _root));

                Assert.IsType<ZipException>(Stages.Wait(stages.Prepare).Exception);
                // ApplyStarted must not fire within a second, because prepare's error ends the
                // chain.
                Assert.False(stages.ApplyStarted.Task.Wait(TimeSpan.FromSeconds(1)));
            }
        }

        /// <summary>
        /// The feed's versions, as the check hands them to Update.
        /// </summary>
        private static UpdateInfo Versions(Feed feed, string applicationRoot)
        {
            // ApplicationRoot is the folder that apply updates; a folder that does not exist stops
            // the chain before prepare.
            var info = new UpdateInfo { ApplicationRoot = applicationRoot };
            // Register clears the sources first, so only this feed's versions are listed.
            foreach (var version in feed.Register().GetVersions())
                info.AvailableVersions.Add(version);
            return info;
        }

        /// <summary>
        /// Records what UpdateManager reports of each stage while it is in use.
        /// </summary>
        private sealed class Stages : IDisposable
        {
            /// <summary>
            /// One completion source per stage event; a test waits on the stages it needs.
            /// </summary>
            public readonly TaskCompletionSource<OperationEventArgs> Download = new TaskCompletionSource<OperationEventArgs>();
            public readonly TaskCompletionSource<OperationEventArgs> Verify = new TaskCompletionSource<OperationEventArgs>();
            public readonly TaskCompletionSource<OperationEventArgs> Prepare = new TaskCompletionSource<OperationEventArgs>();
            public readonly TaskCompletionSource<OperationEventArgs> ApplyStarted = new TaskCompletionSource<OperationEventArgs>();
            public readonly TaskCompletionSource<OperationEventArgs> Apply = new TaskCompletionSource<OperationEventArgs>();

            public Stages()
            {
                var manager = UpdateManager.Instance;
                manager.DownloadFinished += OnDownload;
                manager.VerifyCompleted += OnVerify;
                manager.PrepareCompleted += OnPrepare;
                manager.ApplyStarted += OnApplyStarted;
                manager.ApplyCompleted += OnApply;
            }

            /// <summary>
            /// Fails the test if the stage has not reported within 60 seconds, and otherwise
            /// returns its event arguments.
            /// </summary>
            public static OperationEventArgs Wait(TaskCompletionSource<OperationEventArgs> stage)
            {
                Assert.True(stage.Task.Wait(TimeSpan.FromSeconds(60)), "stage not completed");
                return stage.Task.Result;
            }

            /// <summary>
            /// TrySetResult keeps the first report and ignores later ones instead of throwing.
            /// </summary>
            private void OnDownload(object sender, OperationEventArgs args) { Download.TrySetResult(args); }
            private void OnVerify(object sender, OperationEventArgs args) { Verify.TrySetResult(args); }
            private void OnPrepare(object sender, OperationEventArgs args) { Prepare.TrySetResult(args); }
            private void OnApplyStarted(object sender, OperationEventArgs args) { ApplyStarted.TrySetResult(args); }
            private void OnApply(object sender, OperationEventArgs args) { Apply.TrySetResult(args); }

            /// <summary>
            /// Removing the handlers keeps them from receiving the manager's events after this
            /// test.
            /// </summary>
            public void Dispose()
            {
                var manager = UpdateManager.Instance;
                manager.DownloadFinished -= OnDownload;
                manager.VerifyCompleted -= OnVerify;
                manager.PrepareCompleted -= OnPrepare;
                manager.ApplyStarted -= OnApplyStarted;
                manager.ApplyCompleted -= OnApply;
            }
        }
    }
}
