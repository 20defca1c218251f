using System;
using System.IO;
using Evvavan.Model.Configuration;

namespace Evvavan.Dependencies
{
    public interface IApplicationUpdater
    {
        ApplicationInformation ApplicationInformation { get; }
        FileInfo ApplicationInstaller { get; }
        
        /// <summary>
        /// Returns false when the information could not be obtained.
        /// </summary>
        bool DownloadApplicationInformation();
        /// <summary>
        /// Download an application installer from the web and put it in temp directory.
        /// </summary>
        bool DownloadApplicationInstaller();
        
        /// <summary>
        /// Raised with a percentage during DownloadApplicationInstaller.
        /// </summary>
        event EventHandler<int> DownloadProgress;
 
        /// <summary>
        /// Starts an new Application installer process.
        /// </summary>
        bool StartApplicationInstaller();
    }
}
