/*
 * Checks an update service for the newest build and installs it, in three steps that must run in
 * order on the same instance. DownloadApplicationInformation fetches JSON describing the latest
 * release for the configured branch and architecture into ApplicationInformation.
 * DownloadApplicationInstaller reads its DownloadUrl and FileName, saves the file to the temp
 * folder and sets ApplicationInstaller. StartApplicationInstaller then hands that file to msiexec.
 * Each step logs and returns false instead of throwing on failure.
 */
using System;
using System.IO;
using System.Net;

using log4net;

using Evvavan.Model.Extensions;
using Evvavan.Model.Configuration;
using System.Configuration;

using Newtonsoft.Json;

namespace Evvavan.Dependencies
{
    public class ApplicationUpdater : IApplicationUpdater
    {
        const string apiLatest = "https://updates.example/api/update/latest";
        const string apiInstaller = "https://updates.example/api/update/installer";

        private ILog logger;

        public FileInfo ApplicationInstaller { get; private set; }

        public ApplicationInformation ApplicationInformation { get; private set; }

        /// <summary>
        /// Raised with WebClient's progress percentage, from 0 to 100, while
        /// DownloadApplicationInstaller is fetching the file.
        /// </summary>
        public event EventHandler<int> DownloadProgress;

        public ApplicationUpdater()
        {
            logger = LogManager.GetLogger("ApplicationUpdater");
        }

        public bool DownloadApplicationInformation()
        {
            try
            {
                // Returns false at once while the app is shutting down, leaving
                // ApplicationInformation unchanged.
                if (App.ShuttingDown) // Do not run when shutting down
                    return false;

                // updateBranch comes from the app config's appSettings; if the key is absent the
                // value is null and the query sends an empty branch.
                string branch = ConfigurationManager.AppSettings["updateBranch"];
                string arch = ProcessExtensions.Is64Bit() ? "x64" : "x86";
                string url = $"{apiLatest}?branch={branch}&architecture={arch}";

                using (WebClient client = new WebClient())
                {
                    logger.Debug($"Downloading application information from {url}..");

                    // Add headers
                    client.Headers.Add("User-Agent", "EVVAVAN YOUR-CLIENT-ID");

                    // Download JSON and parse it
                    var json = client.DownloadString(url);
                    // An empty response returns false and keeps any earlier
                    // ApplicationInformation.
                    if (!string.IsNullOrEmpty(json))
                    {
                        this.ApplicationInformation = JsonConvert.DeserializeObject<ApplicationInformation>(json);
                        logger.Debug("Application information has been successfully parsed.");
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogException(ex, nameof(DownloadApplicationInformation));
            }

            return false;
        }

        public bool DownloadApplicationInstaller()
        {
            // Requires a prior successful DownloadApplicationInformation; these checks return
            // false before any network access.
            if (ApplicationInformation == null)
            {
                logger.Error("Could not download application installer because information about the application is not present.");
                return false;
            }

            if (string.IsNullOrEmpty(ApplicationInformation.DownloadUrl))
            {
                logger.Error("Could not download application installer because the download URL is missing.");
                return false;
            }

            try
            {
                logger.Debug($"Downloading installer from {ApplicationInformation.DownloadUrl}...");
                // Path.GetFileName keeps only the part after the last directory separator of the
                // server-supplied name, e.g. "builds/setup.msi" becomes "setup.msi".
                string fileName = Path.GetFileName(ApplicationInformation.FileName);
                if (string.IsNullOrEmpty(fileName))
                {
                    logger.Error("Could not download application installer because the file name is missing.");
                    return false;
                }

                using (WebClient client = new WebClient())
                {
                    string path = Path.Combine(Path.GetTempPath(), fileName);
                    FileInfo installer = new FileInfo(path);

                    if (installer.Exists)
                        installer.Delete();

                    // Progress is relayed through OnDownloadProgress to DownloadProgress
                    // subscribers while the blocking wait below runs.
                    client.DownloadProgressChanged += (object s, DownloadProgressChangedEventArgs args) => this.OnDownloadProgress(args.ProgressPercentage);

                    // WebClient reports progress only for its asynchronous downloads.
                    byte[] data = client.DownloadDataTaskAsync(ApplicationInformation.DownloadUrl).GetAwaiter().GetResult();
                    if (data != null)
                        File.WriteAllBytes(installer.FullName, data);

                    logger.Debug("Installer has been successfully downloaded.");
                    // ApplicationInstaller is set only after the bytes are written, and it is what
                    // StartApplicationInstaller checks.
                    this.ApplicationInstaller = installer;

                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.LogException(ex, nameof(DownloadApplicationInstaller));
            }

            return false;
        }

        public bool StartApplicationInstaller()
        {
            try
            {
                // The file must still exist on disk, since the temp folder can be cleaned between
                // download and launch.
                if (ApplicationInstaller == null || !File.Exists(ApplicationInstaller.FullName))
                {
                    logger.Error("Application installer is not yet downloaded, or is not present at the hard drive.");
                    return false;
                }

                // msiexec /i installs the package; the path is quoted so spaces in the temp path
                // survive, and Process.Start returns without waiting, so true means only that the
                // installer was launched.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                    FileName = "msiexec",
                    Arguments = $"/i \"{ApplicationInstaller.FullName}\""
                });

                return true;
            }
            catch (Exception ex)
            {
                logger.LogException(ex, nameof(StartApplicationInstaller));
            }

            return false;
        }

        private void OnDownloadProgress(int progress)
        {
            DownloadProgress?.Invoke(this, progress);
        }
    }
}
