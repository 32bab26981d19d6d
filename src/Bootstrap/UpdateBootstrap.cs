/*
 * Applies downloaded update packages to an application directory from the command line. Main
 * checks its two or three arguments, waits for the running process whose executable has the given
 * file name to exit, then unpacks every .aup package in the package directory into the target
 * directory. GetProcessByFilename finds that process, and UnzipFilesFromStream opens each package
 * as an OPC package and writes each part to the file named by its part URI.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Reflection;

namespace System.AutoUpdate.Bootstrap
{
    public class UpdateBootstrap
    {
        /// <summary>
        /// Accepts params package-dir file-to-unpack-name unpack-dir
        /// If unpack-dir is not specified the bootstrapper assemlby directory is used
        /// Unpacking process waits until the process of the file to unpack exits before unpack.
        /// </summary>
        /// <param name="args">package-dir file-to-unpack-name unpack-dir</param>
        [STAThread]
        public static void Main(string[] args)
        {
            // Wrong argument counts end the program silently, with no message.
            if (args.Length < 2 || args.Length > 3)
                return;

            string packageDir = args[0];
            string targetFile = args[1];
            string targetDir = args.Length == 3 ? args[2] : Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // The target file must already exist inside the target directory; otherwise nothing is
            // unpacked.
            if (!Directory.Exists(packageDir) || !Directory.Exists(targetDir) || !File.Exists(Path.Combine(targetDir, targetFile)))
                return;

            // Only the first process whose main module file name matches is waited for; if none is
            // running, unpacking starts at once.
            Process process = GetProcessByFilename(targetFile);
            if (process != null)
                process.WaitForExit();

            string[] files = Directory.GetFiles(packageDir);
            foreach (string file in files)
            {
                // The extension test is case-sensitive, so a file ending in .AUP is skipped.
                // Packages are applied one after another, and a later package overwrites files
                // written by an earlier one.
                if (Path.GetExtension(file) == ".aup")
                {
                    using (FileStream stream = new FileStream(file, FileMode.Open))
                    {
                        UnzipFilesFromStream(stream, targetDir);
                    }
                }
            }
        }

        private static Process GetProcessByFilename(string filename)
        {
            Process[] processes = Process.GetProcesses();
            foreach (Process process in processes)
            {
                try
                {
                    // Matches on file name only, so a process of the same name started from
                    // another folder also matches.
                    if (Path.GetFileName(process.MainModule.FileName) == filename)
                        return process;
                }
                catch (Win32Exception)
                {
                    // modules of this process are not accessible
                }
                catch (InvalidOperationException)
                {
                    // the process has exited meanwhile
                }
            }
            return null;
        }

        private static void UnzipFilesFromStream(Stream source, string baseFolder)
        {
            string basePath = Path.GetFullPath(baseFolder);
            // The trailing separator keeps the prefix test below from accepting a sibling folder:
            // with base C:\app, a part resolving to C:\app2\x.dll would otherwise pass.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;

            using (Package package = Package.Open(source, FileMode.Open))
            {
                foreach (PackagePart part in package.GetParts())
                {
                    // Part URIs start with '/', which is stripped so Path.Combine treats the rest
                    // as relative to the base folder; GetFullPath then resolves any '..' segments.
                    string destinationFile = Path.GetFullPath(Path.Combine(baseFolder, part.Uri.ToString().Substring(1)));
                    // Parts whose resolved path falls outside the base folder are skipped rather
                    // than written.
                    if (!destinationFile.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                        continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(destinationFile));
                    using (Stream partStream = part.GetStream())
                    {
                        // FileMode.Create replaces an existing file of the same name.
                        using (FileStream destStream = new FileStream(destinationFile, FileMode.Create))
                        {
                            partStream.CopyTo(destStream);
                        }
                    }
                }
            }
        }
    }
}
