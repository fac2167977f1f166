/*
 * Event data raised as an update download begins, giving the temporary .tmp path the file is
 * written to.
 */
using System;

namespace Client.Windows.Common.Services
{
    public class DownloadVersionStartedEventArgs : EventArgs
    {
        private readonly string _filePath;

        public DownloadVersionStartedEventArgs(string filePath)
        {
            _filePath = filePath;
        }

        public string FilePath
        {
            get { return _filePath; }
        }
    }
}
