/*
 * Stands in for a real updater: it fills in fixed release information, simulates a download by
 * reporting progress for about ten seconds, then points the installer at a fixed local file and
 * can launch it with msiexec. DownloadApplicationInstaller has to run before
 * StartApplicationInstaller, because the latter refuses to launch while the installer property is
 * null or the file is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Evvavan.Model.Configuration;
using Evvavan.Model.Extensions;
using log4net;
using LogLevel = log4net.Core.Level;

namespace Evvavan.Dependencies.Mock
{
    public class MockApplicationUpdater : IApplicationUpdater
    {
        private ILog logger;
        public ApplicationInformation ApplicationInformation { get; private set; }
        public FileInfo ApplicationInstaller { get; private set; }
        public event EventHandler<int> DownloadProgress;

        public MockApplicationUpdater()
        {
            logger = LogManager.GetLogger("MockApplicationUpdater");
        }

        public bool DownloadApplicationInformation()
        {
            // Every value is a constant placeholder except UploadDate, which takes the current
            // local time on each call.
            ApplicationInformation = new ApplicationInformation()
            {
                Branch = "Development",
                DownloadUrl = "https://test.com",
                FileName = "Evvavan_v1.2.msi",
                UploadDate = DateTime.Now,
                Version = "1.2.1114",
                Changelog = new List<string>()
                {
                    "Test",
                    "Test2",
                    "Test3",
                    "asdasdashdiashdbasdnsjdbnasijdbiasdbisdbiabdiubdiusbdiauenrejbrjbsdsndjsbdjsbadjsbdj",
                    "Test5",
                    "Test6",
                    "Test7",
                    "Test8",
                    "Test9",
                }
            };
            return true;
        }

        public bool DownloadApplicationInstaller()
        {
            // Blocks the calling thread for roughly 100 × 100 ms = 10 s and raises progress values
            // 0 through 99 synchronously on that thread.
            for (int i = 0; i < 100; i++)
            {
                Thread.Sleep(100);
                OnDownloadProgress(i);
            }
            // The property is set without checking that the file exists; StartApplicationInstaller
            // does that check.
            ApplicationInstaller =
                new FileInfo("F:\\Coding\\Work\\EvvaVan\\client\\Evvavan\\EvvavanSetup\\Debug\\EvvavanSetup.msi");
            return true;
        }

        public bool StartApplicationInstaller()
        {
            try
            {
                if (ApplicationInstaller == null || !ApplicationInstaller.Exists)
                {
                    logger.Error("Application installer is not yet downloaded, or is not present at the hard drive.");
                    return false;
                }

                // Runs msiexec /i with the full path in quotes so that spaces survive, hides the
                // window and does not wait for it to finish, so true means only that the process
                // started.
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
                logger.LogException(ex, "StartApplicationInstaller");
            }
            return false;
        }

        /// <summary>
        /// The null-conditional invoke makes a call with no subscribers do nothing.
        /// </summary>
        private void OnDownloadProgress(int progress)
        {
            DownloadProgress?.Invoke(this, progress);
        }
    }
}
