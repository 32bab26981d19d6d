/*
 * Update source that reads a plain-text version list from a web folder and downloads the chosen
 * file from a subfolder. The constructor adds trailing slashes to both paths and loads the list at
 * once. Loading makes one request for the list and one size request per entry. Transfer maps a
 * known version to its stored file name. CheckSignature compares the local file's hash either with
 * the stored hash or with one from a freshly loaded entry.
 */
using System.AutoUpdate.Core.Sources;
using System.AutoUpdate.Library;
using System.AutoUpdate.Security;
using System.AutoUpdate.Tools;

namespace System.AutoUpdate.Sources
{
    public class TextWebSource : WebSource
    {
        private readonly string _uri;
        private readonly string _versionCommand;
        private readonly string _downloadFolder;

        public TextWebSource(string uri, string versionCommand, string downloadFolder)
        {
            _uri = uri;
            _versionCommand = versionCommand;
            _downloadFolder = downloadFolder;

            if (!_uri.EndsWith("/"))
            {
                _uri += "/";
            }

            if (!_downloadFolder.EndsWith("/"))
            {
                _downloadFolder += "/";
            }
            
            LoadVersions();
        }

        protected sealed override void LoadVersions()
        {
            AvailableVersions.Clear();
            if (VersionParser == null)
            {
                VersionParser = new UpdateVersionParser();
            }
            // Line breaks are stripped, so the list may span lines; a failed request yields an
            // empty string, which leaves the list empty.
            var result = DownloadString(_uri + _versionCommand).Replace("\n", "").Replace("\r", "").Trim();

            if (string.IsNullOrEmpty(result))
            {
                return;
            }

            // Entries are separated by semicolons and fields by pipes, in the order version, date,
            // file name, hash, hash type. An entry with any other field count, such as the empty
            // one after a trailing semicolon, is skipped.
            var versions = result.Split(';');
            foreach (var version in versions)
            {
                var data = version.Split('|');
                if (data.Length == 5)
                {
                    // A malformed date, version or hash type throws here, which stops loading with
                    // the entries read so far and, during construction, fails the constructor.
                    var date = DateTime.Parse(data[1]);
                    // The hash is uppercased to match the uppercase hex that HashAlgorithmProvider
                    // produces; the size is zero if the size request fails.
                    var info = new UpdateVersionInfo(VersionParser.Parse(data[0]), GetFileSize(_uri + _downloadFolder + data[2]), date)
                    {
                        File = { Hash = data[3].ToUpper(), HashType = (HashAlgorithmType)Enum.Parse(typeof(HashAlgorithmType), data[4]), RemotePath = _uri + _downloadFolder }
                    };

                    // The file name is stored against the version so Transfer can build the
                    // download URL.
                    AvailableVersions.Add(info, data[2]);
                }
            }
        }
        public override void Transfer(UpdateVersionInfo info)
        {
            if (!HasVersion(info))
            {
                return;
            }

            DownloadFile(info.File.RemotePath + AvailableVersions[info], info.File.AbsoluteLocalPath);
        }
        public override bool CheckSignature(UpdateVersionInfo info, bool online = false)
        {
            if (online)
            {
                // Reloading replaces the list, so the entry equal to info supplies the current
                // remote hash and type.
                LoadVersions();
                var fresh = GetVersions().Find(info.Equals);
                return fresh != null && HashAlgorithmProvider.HashFileMatch(info.File.AbsoluteLocalPath, fresh.File.Hash, fresh.File.HashType);
            }

            return HashAlgorithmProvider.HashFileMatch(info);
        }
    }
}
