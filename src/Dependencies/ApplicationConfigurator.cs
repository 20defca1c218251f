/*
 * Gives access to the app's persisted user settings, the generated
 * Evvavan.Properties.Settings.Default instance, and writes changes back to disk. Reading Settings
 * first migrates values from a previous install when UpgradeRequired is set. Edit and Save both
 * persist through Settings.Default.Save, then log and swallow any exception, so callers get no
 * failure signal.
 */
using System;
using System.Transactions;

using LiteDB;
using log4net;
using Evvavan.Model.Extensions;

using Evvavan.Model.Configuration;
using Evvavan.Properties;

using System.Security.Cryptography;
using System.Xml.Serialization;

namespace Evvavan.Dependencies
{
    public class ApplicationConfigurator : IApplicationConfigurator
    {
        private ILog logger;

        public ApplicationConfigurator()
        {
            logger = LogManager.GetLogger("ApplicationConfigurator");
        }

        public Settings Settings
        {
            get
            {
                if (Evvavan.Properties.Settings.Default.UpgradeRequired)    // First time running after up dating app
                {
                    // Upgrade copies values saved by the previous application version; clearing
                    // the flag in memory stops repeat upgrades, but the flag reaches disk only
                    // when Save is later called.
                    Evvavan.Properties.Settings.Default.Upgrade();
                    Evvavan.Properties.Settings.Default.UpgradeRequired = false;
                }

                return Evvavan.Properties.Settings.Default;
            }
        }

        /// <summary>
        /// Going through the Settings property runs the upgrade check before the delegate; if the
        /// delegate throws, nothing is saved.
        /// </summary>
        public void Edit(Action<Settings> edit)
        {
            try
            {
                logger.Debug($"Editing configuration...");

                // Edit settings
                edit(Settings);

                logger.Debug($"Saving configuration...");

                // Save settings to disk
                Evvavan.Properties.Settings.Default.Save();

                logger.Debug($"Configuration changed.");
            }
            catch(Exception ex)
            {
                logger.LogException(ex);
            }
        }

        public void Save()
        {
            try
            {
                logger.Debug($"Saving configuration...");

                // Save settings
                Evvavan.Properties.Settings.Default.Save();

                logger.Debug($"Configuration changed.");
            }
            catch(Exception ex)
            {
                logger.LogException(ex);
            }
        }
    }
}
