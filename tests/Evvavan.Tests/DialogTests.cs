/*
 * Drives the window view models as the windows do: properties are set as a dialog would fill them,
 * commands are executed, and the notifications sent through MVVM Light's default Messenger are
 * captured and checked. Project-dependent tests set a project on the project manager and clear it
 * in finally, so no project is left behind for the next test. Assertions look at the notification
 * names and at the objects carried as their targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evvavan.Dependencies;
using Evvavan.Model;
using Evvavan.Model.Project;
using Evvavan.Resources;
using GalaSoft.MvvmLight.Messaging;
using Xbim.Ifc4.Interfaces;
using Xunit;

namespace Evvavan.Tests
{
    /// <summary>
    /// The windows' view models, as the windows use them.
    /// </summary>
    public class DialogTests
    {
        /// <summary>
        /// Runs the action and returns the notifications sent meanwhile, in order.
        /// </summary>
        private static List<NotificationMessage> Sent(Action action)
        {
            // Messages are added in the order the Messenger delivers them while the action runs.
            var messages = new List<NotificationMessage>();
            // A fresh recipient object lets Unregister remove only this registration and leave
            // other registrations of the test run in place.
            var recipient = new object();
            Messenger.Default.Register<NotificationMessage>(recipient, messages.Add);
            try
            {
                action();
            }
            finally
            {
                // Runs in finally, so a failing action still unregisters before its exception
                // propagates, and the list stops growing afterwards.
                Messenger.Default.Unregister(recipient);
            }
            return messages;
        }

        [Fact]
        public void Valid_import_is_cleaned_given_its_branch_and_sent()
        {
            var projects = TestEnvironment.Get<IProjectManager>();
            // The project is set only for the call to Ok and cleared in finally.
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

            // The sent target is the view model's own ProjectItem, so the cleaning is applied to
            // that object in place.
            var item = sent.Single(m => m.Notification == MessagingConstants.ImportIfcInitated).Target as EvvavanProjectItem;
            Assert.Same(import.ProjectItem, item);
            // Punctuation is removed and spaces are kept: "house (v2)!" becomes "house v2", "2/b"
            // becomes "2b", and "Main #2" becomes "Main 2", the last stored as the metadata name.
            Assert.Equal(("house v2", "2b", "Main 2"), (item.Node.Name, item.Node.Version, item.Metadata.Name));
            Assert.Contains(sent, m => m.Notification == MessagingConstants.CloseImportInitiated);
        }

        [Fact]
        public void Settings_Ok_saves_name_and_language_and_renames_only_the_users_remarks()
        {
            var configurator = TestEnvironment.Get<IApplicationConfigurator>();
            // Comments are matched to the current user by this id; the second comment is given
            // another user id.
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
            // Both the language key and its display name are expected to be stored.
            Assert.Equal((Languages.Dutch, "Nederlands"), (configurator.Settings.ApplicationConfiguration.LanguageKey, configurator.Settings.ApplicationConfiguration.LanguageValue));
            // Only the comment whose user id matches is renamed; the other comment keeps "Old
            // name".
            Assert.Equal(new[] { "New name", "Old name" }, project.Comments.Select(c => c.UserName));
            Assert.Contains(sent, m => m.Notification == MessagingConstants.CloseSettingsInitiated);
        }

        [Fact]
        public void Settings_Ok_with_an_empty_name_keeps_the_stored_one()
        {
            var configurator = TestEnvironment.Get<IApplicationConfigurator>();
            // A stored name is saved first, so the test can tell whether Ok overwrites it.
            configurator.Edit(s => s.UserName = "Stored name");
            var settings = TestEnvironment.Locator.Settings;
            // A whitespace-only name counts as empty.
            settings.Username = "   ";

            settings.Ok.Execute(null);

            Assert.Equal("Stored name", configurator.Settings.UserName);
        }

        [Fact]
        public void Side_by_side_window_shows_the_base_as_original_and_titles_both_with_their_versions()
        {
            var projects = TestEnvironment.Get<IProjectManager>();
            var project = ProjectTests.ProjectWithFiles(0);
            var v1 = ProjectTests.Import(project, "Main", "1");
            var v2 = ProjectTests.Import(project, "Main", "2");
            // Models are attached directly, so the view model can read them without loading any
            // file.
            v1.Node.ComparisonModel = TestEnvironment.OpenData("house-v1.ifc");
            v2.Node.ComparisonModel = TestEnvironment.OpenData("house-v2.ifc");
            // What MainViewModel.OpenSideBySideLogic stores with v2 as base (its continuation uses WPF and cannot run here).
            project.OriginalComparisonElement = v2.Node.FileRef;
            project.DestinationComparisonElement = v1.Node.FileRef;
            projects.SetProject(project);
            var compare = TestEnvironment.Locator.IfcCompare3d;

            List<NotificationMessage> sent;
            try
            {
                // What IfcCompare3dWindow sends once rendered.
                sent = Sent(() => Messenger.Default.Send(new NotificationMessage(this, MessagingConstants.InitializeCompare3dViewModel)));
            }
            finally
            {
                projects.SetProject(null);
            }

            // The element stored as original, v2, becomes the original model, whatever the import
            // order.
            Assert.Same(v2.Node.ComparisonModel, compare.OriginalModel);
            Assert.Same(v1.Node.ComparisonModel, compare.DestinationModel);
            // The title appends the node's name and version in the form " (house  v: 2)",
            // including the double space.
            Assert.Equal(lang.IfcCompare3dOriginalModel + " (house  v: 2)", sent.Single(m => m.Notification == MessagingConstants.TitleOriginal3dViewerChanged).Target);
            Assert.Equal(lang.IfcCompare3dDestinationModel + " (house  v: 1)", sent.Single(m => m.Notification == MessagingConstants.TitleDestination3dViewerChanged).Target);
        }

        [Fact]
        public void Hide_selected_element_sends_its_label_and_clears_the_selection()
        {
            var main = TestEnvironment.Locator.Main;
            main.CurrentItem = TestEnvironment.OpenData("house-v1.ifc").Product<IIfcProduct>(House.SouthWall);
            // The label is read before the command runs, because the command clears CurrentItem.
            var label = main.CurrentItem.EntityLabel;

            var sent = Sent(() => main.HideSelectedElement.Execute(null));

            // The notification carries a list holding just the hidden element's entity label.
            Assert.Equal(new[] { label }, sent.Single(m => m.Notification == MessagingConstants.HideElementsInitiated).Target as List<int>);
            Assert.Null(main.CurrentItem);
        }
    }
}
