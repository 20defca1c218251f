/*
 * Backs the settings dialog: the constructor loads the stored user name and language into bindable
 * properties, and Ok writes them back through IApplicationConfigurator.Edit. When the name
 * changed, Ok also renames the current user's comments in the open project. Both commands end by
 * sending CloseSettingsInitiated over the MVVM Light messenger.
 */
using System.Collections.Generic;
using Evvavan.Dependencies;
using Evvavan.Model;
using Evvavan.Model.Project;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;

namespace Evvavan.ViewModel
{
  public class SettingsViewModel : ViewModelBase
    {
        public Dictionary<string, string> LanguageDictionary => Languages.LanguageDictionary;

        /// <summary>
        /// Built in the constructor from the stored language key and value; Ok copies its Key and
        /// Value back into the configuration unchanged.
        /// </summary>
        public KeyValuePair<string, string> SelectedLanguage { get; set; }

        public string Username { get; set; }

        public RelayCommand Ok { get; set; }

        public RelayCommand Cancel { get; set; }

        IApplicationConfigurator appConfiguration;
        IProjectManager projectManager;

        public SettingsViewModel()
        {
            appConfiguration = SimpleIoc.Default.GetInstance<IApplicationConfigurator>();
            projectManager = SimpleIoc.Default.GetInstance<IProjectManager>();

            SelectedLanguage = new KeyValuePair<string, string>(appConfiguration.Settings.ApplicationConfiguration.LanguageKey, appConfiguration.Settings.ApplicationConfiguration.LanguageValue);
            RegisterCommands();

            Username = appConfiguration.Settings.UserName;
        }

        void RegisterCommands()
        {
            Ok = new RelayCommand(() =>
            {
                // Set inside the Edit lambda so the project pass below runs only when a new name
                // was actually stored.
                var usernameChanged = false;
                appConfiguration.Edit(settings =>
                {
                    // Only a non-blank name that differs from the stored one is written, so an
                    // entry such as "  " keeps the old name; the language is written on every Ok.
                    if (!string.IsNullOrEmpty(Username)
                        && !string.IsNullOrWhiteSpace(Username)
                        && Username != settings.UserName)
                    {
                        settings.UserName = Username;
                        usernameChanged = true;
                    }

                    settings.ApplicationConfiguration.LanguageKey = SelectedLanguage.Key;
                    settings.ApplicationConfiguration.LanguageValue = SelectedLanguage.Value;
                });

                if (usernameChanged)
                {
                    // Comments are matched by the stored UserId, not by name, and the new name is
                    // read back from Settings after Edit; a null project is skipped.
                    projectManager.EditProject(project =>
                    {
                        if (project != null)
                        {
                            foreach(var c in project.Comments)
                            {
                                if (c.UserId == appConfiguration.Settings.UserId)
                                {
                                    c.UserName = appConfiguration.Settings.UserName;
                                }
                            }
                        }
                    });
                }

                // Ok reuses Cancel to close the dialog; Cancel is assigned below, which works
                // because the lambda reads the property only when Ok runs.
                Cancel.Execute(null);
            });

            Cancel = new RelayCommand(() =>
            {
                Messenger.Default.Send(new NotificationMessage(this, MessagingConstants.CloseSettingsInitiated));
            });
        }
  }
}
