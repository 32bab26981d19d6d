using System.Security.Cryptography;
using System.AutoUpdate.Security;

namespace System.AutoUpdate.Library
{
    /// <summary>
    /// Represents version update file
    /// </summary>
    public class UpdateFile
    {
        /// <summary>
        /// Gets and sets hash value for file
        /// </summary>
        public string Hash { get; set; }

        /// <summary>
        /// Gets and sets method to computing hash value
        /// </summary>
        public HashAlgorithmType HashType { get; set; }

        /// <summary>
        /// Gets and sets remote resource location
        /// </summary>
        public string RemotePath { get; set; }

        /// <summary>
        /// Gets and sets local location to transfer file to  
        /// </summary>
        public string LocalPath { get; set; }

        /// <summary>
        /// Gets and sets local file walename in location LocalPath
        /// </summary>
        public string LocalFilename { get; set; }

        /// <summary>
        /// Gets full local path of transfered file.
        /// </summary>
        public string AbsoluteLocalPath
        {
            // Plain concatenation, so LocalPath must end with a separator. "C:\tmp\" plus "pkg"
            // gives "C:\tmp\pkg".
            get { return LocalPath + LocalFilename; }
        }

        /// <summary>
        /// Gets and sets file size
        /// It should be cummulative size of all files in package (if package of version has many files)
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// Gets or sets if file is transfered
        /// </summary>
        public bool IsTransfered { get; set; }

    }
}
