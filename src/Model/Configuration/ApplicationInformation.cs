/*
 * Release description deserialized by ApplicationUpdater from the update service's JSON; the
 * updater reads DownloadUrl and FileName to fetch the installer.
 */
using System;
using System.Collections.Generic;

namespace Evvavan.Model.Configuration
{
    public class ApplicationInformation
    {
        public string Version { get; set; }
        public DateTime UploadDate { get; set; }
        public string FileName { get; set; }
        public string DownloadUrl { get; set; }
        public List<string> Changelog { get; set; }
        public string Branch { get; set; }
    }
}
