using System;
using System.Collections.Generic;
using System.Linq;
using Evvavan.Dependencies;
using Evvavan.Model;
using Evvavan.Model.Project;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace Evvavan.Tests
{
    /// <summary>
    /// The import and settings windows' view models, as the windows use them.
    /// </summary>
    public class DialogTests
    {
        /// <summary>
        /// Runs the action and returns the notifications sent meanwhile, in order.
        /// </summary>
        private static List<NotificationMessage> Sent(Action action)
        {
            var messages = new List<NotificationMessage>();
            var recipient = new object();
            Messenger.Default.Register<NotificationMessage>(recipient, messages.Add);
            try
            {
                action();
            }
            finally
            {
                Messenger.Default.Unregister(recipient);
            }
            return messages;
        }

        [Fact]
        public void Valid_import_is_cleaned_given_its_branch_and_sent()
        {
            var projects = TestEnvironment.Get<IProjectManager>();
            projects.SetProject(ProjectTests.ProjectWithFiles(1));
            var import = TestEnvironment.Locator.Import;
            // What the file dialog and the window's fields fill in.
            import.ProjectItem.Node.FilePath = TestEnvironment.DataFile("house-v2.ifc");
            import.ProjectItem.Node.Name = "house (v2)!";
            import.ProjectItem.Node.Version = "2/b";
            import.ProjectBranch = "Main #2";

            List<NotificationMessage> sent;
            try
            {
                sent = Sent(() => import.Ok.Execute(null));
            }
            finally
            {
                projects.SetProject(null);
            }

            var item = sent.Single(m => m.Notification == "d5b627ba-49d6-48d4-a5e2-2733a72e2e2f").Target as EvvavanProjectItem;
            Assert.Same(import.ProjectItem, item);
            Assert.Equal(("house v2", "2b", "Main 2"), (item.Node.Name, item.Node.Version, item.Metadata.Name));
            Assert.Contains(sent, m => m.Notification == "d5b627ba-49d6-48d4-a5e2-2733a72e2e2e");
        }

        [Fact]
        public void Settings_Ok_saves_name_and_language_and_renames_only_the_users_remarks()
        {
            var configurator = TestEnvironment.Get<IApplicationConfigurator>();
            var userId = configurator.Settings.UserId;
            var projects = TestEnvironment.Get<IProjectManager>();
            var project = ProjectTests.ProjectWithFiles(1);
            project.Comments.Add(ProjectTests.Comment(House.SouthWall, "South wall", userId, DateTime.Now));
            project.Comments.Add(ProjectTests.Comment(House.EastWall, "East wall", "someone else", DateTime.Now));
            projects.SetProject(project);
            var settings = TestEnvironment.Locator.Settings;
            settings.Username = "New name";
            settings.SelectedLanguage = Languages.LanguageDictionary.Single(l => l.Key == Languages.Dutch);

            List<NotificationMessage> sent;
            try
            {
                sent = Sent(() => settings.Ok.Execute(null));
            }
            finally
            {
                projects.SetProject(null);
            }

            // Reloaded from the saved user settings.
            configurator.Settings.Reload();
            Assert.Equal("New name", configurator.Settings.UserName);
            Assert.Equal((Languages.Dutch, "Nederlands"), (configurator.Settings.ApplicationConfiguration.LanguageKey, configurator.Settings.ApplicationConfiguration.LanguageValue));
            Assert.Equal(new[] { "New name", "Old name" }, project.Comments.Select(c => c.UserName));
            Assert.Contains(sent, m => m.Notification == "d5b627ba-49d6-48d4-a5e2-2733a72e1e1e");
        }

        [Fact]
        public void Settings_Ok_with_an_empty_name_keeps_the_stored_one()
        {
            var configurator = TestEnvironment.Get<IApplicationConfigurator>();
            configurator.Edit(s => s.UserName = "Stored name");
            var settings = TestEnvironment.Locator.Settings;
            settings.Username = "   ";

            settings.Ok.Execute(null);

            Assert.Equal("Stored name", configurator.Settings.UserName);
        }
    }
}
