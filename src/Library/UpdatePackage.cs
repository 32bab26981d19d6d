/*
 * Manages the working folders of one update under a temporary directory: an update folder that
 * collects extracted files and a backup folder for rollback. Extract unzips downloaded archives
 * into the update folder, PrepareRollback copies the application files the update will replace
 * into the backup folder and zips them, and Prepare packs the update folder into an .aup package
 * beside it and deletes the folder. Because Prepare deletes the folder PrepareRollback reads,
 * PrepareRollback has to run first. Location and RollbackDirectory hold folder names, appended to
 * TemporaryDirectory without a separator, so that directory must end in one.
 */
using System.IO;
using System.IO.Packaging;
using Ionic.Zip;
using System.Linq;

namespace System.AutoUpdate.Library
{
    /// <summary>
    /// Represents update package
    /// </summary>
    public class UpdatePackage
    {
        /// <summary>
        /// Gets directory name of the update package 
        /// </summary>
        public string Location { get; private set; }
        
        /// <summary>
        /// Gets path to temporary directory for creating update package
        /// </summary>
        public string TemporaryDirectory { get; private set; }

        /// <summary>
        /// Gets firectory name of the rollback package
        /// </summary>
        public string RollbackDirectory { get; private set; }

        public UpdatePackage(string tempDirectory)
        {
            TemporaryDirectory = tempDirectory;
            Location = CreatePackageDirectory("update");
            RollbackDirectory = CreatePackageDirectory("backup");
        }

        private string CreatePackageDirectory(string id)
        {
            // Names follow id_year-month-daypkg_n without zero padding; the first free n starting
            // at 1 is taken, so a second update folder on the same day gets pkg_2.
            string testLocation = id + "_" + DateTime.Now.Year + "-" + DateTime.Now.Month + "-" +
                   DateTime.Now.Day + "pkg_1";
            int i = 2;

            while (Directory.Exists(TemporaryDirectory + testLocation))
            {
                testLocation = id + "_" + DateTime.Now.Year + "-" + DateTime.Now.Month + "-" +
                   DateTime.Now.Day + "pkg_" + i;
                i++;
            }

            Directory.CreateDirectory(TemporaryDirectory + testLocation);

            return testLocation;
        }

        public void Extract(string file, bool clean = true)
        {
            if (File.Exists(file))
            {
                using (ZipFile zip = ZipFile.Read(file))
                {
                    // DoNotOverwrite keeps a file already in the update folder, so when several
                    // archives contain the same path the first one extracted wins.
                    zip.ExtractAll(TemporaryDirectory + Location, ExtractExistingFileAction.DoNotOverwrite);
                }

                if (clean) File.Delete(file);
            }
        }

        /// <summary>
        /// Prepare update package: one part per file, named by its path inside the package.
        /// </summary>
        public void Prepare()
        { 
            string root = TemporaryDirectory + Location + Path.DirectorySeparatorChar;
            using (Package package = Package.Open(TemporaryDirectory + Location + ".aup", FileMode.Create))
            {
                foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                {
                    // The part name is the file's path relative to the update folder with '/'
                    // separators, e.g. bin\a.dll becomes /bin/a.dll, which the bootstrapper maps
                    // back to a file under its target directory.
                    Uri partUri = PackUriHelper.CreatePartUri(new Uri(file.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/'), UriKind.Relative));
                    using (Stream partStream = package.CreatePart(partUri, "application/octet-stream").GetStream())
                    using (FileStream fileStream = File.OpenRead(file))
                    {
                        fileStream.CopyTo(partStream);
                    }
                }
            }
            Directory.Delete(TemporaryDirectory + Location, true);
        }

        /// <summary>
        /// Prepare rollback package for current update package
        /// </summary>
        /// <param name="originalDir">original update folder</param>
        public void PrepareRollback(string originalDir)
        {
            CopyRollbackFolder(originalDir, TemporaryDirectory + Location, TemporaryDirectory + RollbackDirectory);
            ZipFile zipFile = new ZipFile();
            zipFile.AddDirectory(TemporaryDirectory + RollbackDirectory);
            zipFile.Save(TemporaryDirectory + RollbackDirectory + ".zip");
            Directory.Delete(TemporaryDirectory + RollbackDirectory, true);
        }

        private void CopyRollbackFolder(string originalDir, string packageDir, string rollbackDir)
        {
            // Only subfolders that also exist in the original folder are walked; files in new
            // subfolders have nothing to back up.
            foreach (string dir in Directory.GetDirectories(packageDir).Select(Path.GetFileName))
            {
                if (Directory.Exists(Path.Combine(originalDir, dir)))
                {
                    if(!Directory.Exists(Path.Combine(rollbackDir, dir)))
                    Directory.CreateDirectory(Path.Combine(rollbackDir, dir));

                    CopyRollbackFolder(Path.Combine(originalDir, dir), Path.Combine(packageDir, dir), Path.Combine(rollbackDir, dir));
                }

            }

            // Copies from the original folder each file the package will overwrite, keeping the
            // same relative layout in the rollback folder.
            foreach (string file in Directory.GetFiles(packageDir).Select(Path.GetFileName).Where(file => File.Exists(Path.Combine(originalDir, file))))
                File.Copy(Path.Combine(originalDir, file), Path.Combine(rollbackDir, file));
           
        }
      
    }
}
