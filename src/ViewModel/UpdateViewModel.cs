/*
 * Drives the application update dialog through the MVVM Light messenger. A
 * CheckForUpdatesInitiated notification runs CheckForUpdates, which downloads release information
 * and compares its version with the running assembly. It announces UpdateAvailable only for a
 * newer build on the branch named by the updateBranch app setting. An
 * UpdateDownloadAndUpdateInitiated notification, or the DownloadAndInstall command, sends the skip
 * notification and then starts DownloadAndInstallLogic, whose BackgroundWorker downloads the
 * installer while forwarding progress and, on success, launches it and sends ExitInitiated. The
 * worker is kept in a field so the progress handler can reach it.
 */
using Evvavan.Dependencies;
using Evvavan.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using Evvavan.Model.Configuration;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using Xceed.Wpf.Toolkit;
using System.Windows;
using Evvavan.Resources;
using log4net;
using System.Reflection;
using System.ComponentModel;
using Evvavan.Model.Extensions;
using System.Windows.Threading;
using System.Configuration;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Evvavan.ViewModel
{
    public class UpdateViewModel : ViewModelBase
    {
        public ApplicationInformation AppInformation { get; set; }

        public RelayCommand Cancel { get; set; }

        public RelayCommand DownloadAndInstall { get; set; }

         IApplicationUpdater appUpdater;
         ILog logger;
         BackgroundWorker bkWorker;

        public UpdateViewModel()
        {
            logger = LogManager.GetLogger("UpdateViewModel");
            appUpdater = SimpleIoc.Default.GetInstance<IApplicationUpdater>();
            // Sample data lets the view show a release in the designer; at run time the property
            // is filled by CheckForUpdates.
            if (IsInDesignMode)
            {
                AppInformation = new ApplicationInformation
                {
                    Branch = "Development",
                    DownloadUrl = "https://test.com",
                    FileName = $"EvvaVan_v1.2.msi",
                    UploadDate = DateTime.Now,
                    Version = $"1.2.1114",
                    Changelog = new System.Collections.Generic.List<string> { "Test", "Test2", "Test3" }
                };
            }

            RegisterCommands();
            RegisterMessenger();
        }

        /// <summary>
        /// userInitiated decides whether an up-to-date result is shown; an automatic check stays
        /// silent unless an update is found. When DownloadApplicationInformation returns false
        /// nothing is shown or sent, and any exception, such as a version string that Version.Parse
        /// rejects, is only logged.
        /// </summary>
        void CheckForUpdates(bool userInitiated = false)
        {
            var updateBranch = ConfigurationManager.AppSettings["updateBranch"];
            try
            {
                if (appUpdater.DownloadApplicationInformation())
                {
                    logger.Debug("Application information successfully downloaded");
                    AppInformation = appUpdater.ApplicationInformation;
                    RaisePropertyChanged(nameof(AppInformation));

                    // Missing information or a missing version is treated as up to date.
                    if (AppInformation == null || AppInformation.Version == null)
                    {
                        if (userInitiated)
                            this.Dispatch(()=> MessageBox.Show(lang.UpdateUptodatedesc, lang.UpdateCheckForUpdates));
                        return;
                    }

                    var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                    var updateVersion = Version.Parse(appUpdater.ApplicationInformation.Version);

                    // System.Version compares major, minor, build and revision in turn, and an
                    // absent part counts as lower than zero: an assembly at 1.2.1114.0 against
                    // "1.2.1115" is older, so the check goes on, while 1.2.1115.0 against
                    // "1.2.1115" counts as up to date.
                    if (currentVersion >= updateVersion)
                    {
                        if(userInitiated)
                            this.Dispatch(() => MessageBox.Show(lang.UpdateUptodatedesc, lang.UpdateCheckForUpdates));
                        return;
                    }

                    if (currentVersion < updateVersion)
                    {
                        logger.Debug($"Application Information version is higher than current version. {currentVersion} - {updateVersion}");
                        // A newer build is announced only when its branch equals the configured
                        // one; a missing setting matches only a null branch.
                        if (updateBranch == appUpdater.ApplicationInformation.Branch)
                        {
                            logger.Debug($"Application Information branch is the same as current branch: {updateBranch + "."}");
                            Messenger.Default.Send(new NotificationMessage(MessagingConstants.UpdateAvailable));
                        }
                        else
                        {
                            logger.Info($"Application Information branch is different as current brach: {updateBranch} - {AppInformation.Branch + ". Skipping update."}");
                        }
                    }
                    else
                    {
                        logger.Info($"Application Information version is the same or newer than the update. {currentVersion} - {updateVersion}. Skipping update.");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogException(ex, nameof(CheckForUpdates));
            }
        }
    
        private void RegisterMessenger()
        {
            Messenger.Default.Register<NotificationMessage>(this, MessageReceived);
        }

        private void MessageReceived(NotificationMessage message)
        {
            if (message.Notification == MessagingConstants.UpdateDownloadAndUpdateInitiated)
            {
                DownloadAndInstall.Execute(null);
                return;
            }

            if (message.Notification == MessagingConstants.CheckForUpdatesInitiated)
            {
                // Senders of this notification must put a bool in Target; it becomes the
                // userInitiated flag.
                var userInitiated = (bool)message.Target;
                CheckForUpdates(userInitiated);
            }
        }

        void RegisterCommands()
        {
            Cancel = new RelayCommand(() => 
            {
                Messenger.Default.Send(new NotificationMessage(MessagingConstants.UpdateSkipInitiated));
            });

            // Sends the same skip notification as Cancel first, then queues the download with
            // BeginInvoke so the command returns before the work starts; Send is the dispatcher's
            // highest priority, so the download runs ahead of other queued work.
            DownloadAndInstall = new RelayCommand(() =>
            {
                Cancel.Execute(null);
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(()=>
                {
                    DownloadAndInstallLogic();
                }));
            });
        }

        void DownloadAndInstallLogic()
        {
            bkWorker = new BackgroundWorker();
            // ReportProgress throws unless progress reporting is enabled, and OnDownloadProgress
            // calls it for every download progress event.
            bkWorker.WorkerReportsProgress = true;
            bkWorker.WorkerSupportsCancellation = false;
            bkWorker.DoWork += (s, workerArgs) =>
            {
                try
                {
                    // Starting from false means an exception, caught below, leaves the result
                    // false, so the completion handler skips the installer.
                    workerArgs.Result = false;
                    logger.Debug("Starting downloading application installer...");
                    // The handler is removed however the download ends, so a retry adds it once.
                    appUpdater.DownloadProgress += OnDownloadProgress;
                    if (!appUpdater.DownloadApplicationInstaller())
                    {
                        logger.Error("Application downloading returned faulty result.");
                        this.Dispatch(() => MessageBox.Show(lang.UpdateDownloadFailedDesc, lang.UpdateDownloadFailed)); 
                        workerArgs.Result = false;
                        return;
                    }
                    logger.Debug("Application installer downloaded");
                    this.Dispatch(() => MessageBox.Show(lang.UpdateDownloadSuccessfulDesc, lang.UpdateDownloadSuccessful));
                    workerArgs.Result = true;
                }
                catch (Exception ex)
                {
                    logger.LogException(ex, nameof(DownloadAndInstallLogic));
                    this.Dispatch(() => SendErrorReport(ex, lang.UpdateDownloadFailedDesc, lang.UpdateDownloadFailed, nameof(DownloadAndInstallLogic)));
                }
                finally
                {
                    appUpdater.DownloadProgress -= OnDownloadProgress;
                }
            };

            bkWorker.RunWorkerCompleted += (s, completedArgs) =>
            {
                // The installer starts only after a download that returned true; a failed start
                // shows a message and leaves the application running, while success sends
                // ExitInitiated.
                if ((bool)completedArgs.Result)
                {
                    logger.Debug("Starting application installer...");
                    if (!appUpdater.StartApplicationInstaller())
                    {
                        logger.Error("Could not start application installer.");
                        this.Dispatch(() => MessageBox.Show(lang.UpdateInstallStartFailedDesc, lang.UpdateInstallStartFailed));
                        return;
                    }
                    logger.Debug("Application installer has been successfully started.");
                    Messenger.Default.Send(new NotificationMessage(this, MessagingConstants.ExitInitiated));
                }
            };

            bkWorker.DoWorkWithModal(false, true);
        }

        /// <summary>
        /// Forwards the downloader's integer as the worker's percent value, with the downloading
        /// text as user state; the null check covers events raised before any worker was created.
        /// </summary>
        void OnDownloadProgress(object sender, int args)
        {
            if (bkWorker != null)
            {
                bkWorker.ReportProgress(args, lang.UpdateDownloading);
            }
        }

        /// <summary>
        /// Asks with Yes, No and Cancel whether to send a report; only Yes or OK passes the
        /// exception, with the caller name in additional, to the logger, and a second box says
        /// whether that call returned true.
        /// </summary>
        void SendErrorReport(Exception ex, string error, string errorTitle, string additional = "")
        {
            var result = MessageBox.Show(error + lang.GeneralErrorSend, errorTitle, MessageBoxButton.YesNoCancel, MessageBoxImage.Error);
            if (result == MessageBoxResult.Yes || result == MessageBoxResult.OK)
            {
                if (logger.LogExceptionSentry(ex, additional))
                {
                    MessageBox.Show(lang.GeneralErrorSent, lang.GeneralErrorTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show(lang.GeneralErrorSendError, lang.GeneralErrorTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }
    }
}
