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
                    zip.ExtractAll(Location, ExtractExistingFileAction.DoNotOverwrite);
                }

                if (clean) File.Delete(file);
            }
        }

        /// <summary>
        /// Prepare update package.
        /// </summary>
        public void Prepare()
        { 
            ZipFile zipFile = new ZipFile();
            zipFile.AddDirectory(TemporaryDirectory + Location);
            zipFile.Save(TemporaryDirectory + Location + ".aup");
            Directory.Delete(TemporaryDirectory + Location, true);
        }

        /// <summary>
        /// Prepare rollback package for current update package
        /// </summary>
        /// <param name="originalDir">original update folder</param>
        public void PrepareRollback(string originalDir)
        {
            CopyRollbackFolder(originalDir, Location);
            ZipFile zipFile = new ZipFile();
            zipFile.AddDirectory(TemporaryDirectory + RollbackDirectory);
            zipFile.Save(TemporaryDirectory + RollbackDirectory + ".zip");
            Directory.Delete(TemporaryDirectory + RollbackDirectory, true);
        }

        private void CopyRollbackFolder(string originalDir, string packageDir)
        {
            string[] tmp = Directory.GetDirectories(packageDir);
           
            foreach (string dir in tmp)
            {
                if (Directory.Exists(originalDir + dir))
                {
                    if(!Directory.Exists(RollbackDirectory + dir))
                    Directory.CreateDirectory(RollbackDirectory + dir);

                    CopyRollbackFolder(originalDir + dir, packageDir + dir);
                }

            }

            tmp = Directory.GetFiles(packageDir);

            foreach (string file in tmp.Where(file => File.Exists(originalDir + file)))
                File.Copy(originalDir + file, RollbackDirectory + file);
           
        }
      
    }
}
