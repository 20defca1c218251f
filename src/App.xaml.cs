using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using Evvavan.Dependencies;
using Evvavan.Model;
using Evvavan.Model.Extensions;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using log4net;

namespace Evvavan
{
    /// <summary>
    /// Starts the program: logging from App.config, the saved interface language, the user id, and
    /// the exit message (ExitInitiated) that shuts the application down.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set when the exit message arrives; background work such as the update check stops on it.
        /// </summary>
        public static bool ShuttingDown { get; private set; }

        private ILog logger;

        protected override void OnStartup(StartupEventArgs e)
        {
            log4net.Config.XmlConfigurator.Configure();
            logger = LogManager.GetLogger("App");
            // Resources are made on first use; the locator registers the services.
            FindResource("Locator");
            var configurator = SimpleIoc.Default.GetInstance<IApplicationConfigurator>();

            // Must be set before the first window reads the lang strings.
            var language = configurator.Settings.ApplicationConfiguration?.LanguageKey;
            if (!string.IsNullOrEmpty(language))
            {
                try
                {
                    var culture = new CultureInfo(language);
                    Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = culture;
                    CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
                    Evvavan.Resources.lang.Culture = culture;
                }
                catch (CultureNotFoundException ex)
                {
                    logger.LogException(ex, "Saved language " + language);
                }
            }

            if (string.IsNullOrEmpty(configurator.Settings.UserId))
                configurator.Edit(settings => settings.UserId = Guid.NewGuid().ToString());

            Messenger.Default.Register<NotificationMessage>(this, MessageReceived);

            base.OnStartup(e);
        }

        private void MessageReceived(NotificationMessage message)
        {
            if (message.Notification != MessagingConstants.ExitInitiated || ShuttingDown)
                return;

            logger.Info("Shutting down...");
            ShuttingDown = true;
            // The message may come from a worker thread.
            Dispatcher.BeginInvoke(new Action(Shutdown));
        }
    }
}
