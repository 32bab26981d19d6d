/*
 * Base for update sources that fetch version data and files over HTTP through one shared web
 * client with a timeout. The constructor wires the client's completion and progress events to
 * TransferEvent. As a result, DownloadFile reports Started itself, then Progress with the received
 * byte count, then Completed with any error from the asynchronous download. DownloadString and
 * GetFileSize are synchronous and wait one second before each request. They turn any failure into
 * an empty string or zero.
 */
using System;
using System.AutoUpdate.Tools;
using System.ComponentModel;
using System.Net;
using System.Threading;

namespace System.AutoUpdate.Core.Sources
{
    public abstract class WebSource : SimpleSource
    {
        private readonly CustomWebClient _client;

        protected WebSource()
        {
            // The timeout is in milliseconds, so each request gives up after three minutes.
            _client = new CustomWebClient(180000);
            _client.DownloadFileCompleted += ClientOnDownloadFileCompleted;
            _client.DownloadProgressChanged += ClientOnDownloadProgressChanged;
        }

        private void ClientOnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs downloadProgressChangedEventArgs)
        {
            TransferEvent(Core.TransferEvent.Progress, this, new TransferEventArgs { TransferredBytes = downloadProgressChangedEventArgs.BytesReceived });
        }

        private void ClientOnDownloadFileCompleted(object sender, AsyncCompletedEventArgs asyncCompletedEventArgs)
        {
            TransferEvent(Core.TransferEvent.Completed, this, new TransferEventArgs { Exception = asyncCompletedEventArgs.Error });
        }

        protected string DownloadString(string uri)
        {
            try
            {
                Thread.Sleep(1000);
                return _client.DownloadString(uri);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        protected long GetFileSize(string uri)
        {
            try
            {
                Thread.Sleep(1000);
                // The stream is opened only to read the response headers, and disposing it leaves
                // the body unread; a missing Content-Length header converts to zero.
                using (_client.OpenRead(uri))
                {
                    return Convert.ToInt64(_client.ResponseHeaders["Content-Length"]);
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }
        protected void DownloadFile(string fileUri, string localFolder)
        {
            TransferEvent(Core.TransferEvent.Started, this, new TransferEventArgs());
            // Returns at once, and the second argument is the destination file path; TextWebSource
            // passes the version's absolute local path.
            _client.DownloadFileAsync(new Uri(fileUri), localFolder);
        }
    }
}
