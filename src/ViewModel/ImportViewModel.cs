/*
 * Backs an IFC import dialog. SelectIfc fills a new project item's node with the chosen file's
 * path and name, and with a date taken from the file's FILE_NAME header, or else from its last
 * write time. Ok checks that the fields are filled, strips special characters and rejects a name
 * and version pair already in the project. It then sends a close message followed by an import
 * message carrying the item. The project and the current branch are read and written through the
 * project manager resolved from SimpleIoc.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using Evvavan.Dependencies;
using Evvavan.Model;
using Evvavan.Model.Extensions;
using Evvavan.Model.Project;
using log4net;
using Microsoft.Win32;

namespace Evvavan.ViewModel
{
    public class ImportViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// Group 0 is the whole matched text, starting at FILE_NAME, and GetDateFromIfc splits it
        /// on commas.
        /// </summary>
        private const string ifcDateRegex = "FILE_NAME\\s?\\((.*?)\\).*;";
        private readonly ILog logger;
        private readonly IProjectManager projectManager;
        private string fileName;

        public GalaSoft.MvvmLight.Command.RelayCommand Ok { get; set; }
        public GalaSoft.MvvmLight.Command.RelayCommand Cancel { get; set; }
        public GalaSoft.MvvmLight.Command.RelayCommand SelectIfc { get; set; }

        public string FileName
        {
            get => fileName;
            set
            {
                fileName = value;
                RaisePropertyChanged("FileName");
            }
        }

        /// <summary>
        /// Stays false until SelectIfc stores a path, and SelectIfc raises the change notification
        /// for it.
        /// </summary>
        public bool ControlsEnabled => ProjectItem.Node.FilePath != null;

        public EvvavanProject Project
        {
            get => projectManager.GetProject();
            set => projectManager.SetProject(value);
        }

        public string ProjectBranch
        {
            // Null is turned into an empty string, so Ok's IsNullOrEmpty check and any bindings
            // get a string.
            get => projectManager.GetCurrentProjectItemBranch() ?? string.Empty;
            // The branch name is sanitized before it reaches the project manager.
            set => projectManager.SetCurrentProjectItemBranch(value.RemoveSpecialCharacters());
        }

        /// <summary>
        /// Builds a new list on every get, with one metadata name per project item in project
        /// order; duplicates are kept.
        /// </summary>
        public List<string> Branches
        {
            get
            {
                var result = new List<string>();
                foreach (var item in Project.ProjectItems)
                {
                    result.Add(item.Metadata.Name);
                }
                return result;
            }
        }

        public EvvavanProjectItem ProjectItem { get; set; }

        /// <summary>
        /// The node's date starts at the current time, so Ok's MinValue check passes even when no
        /// file sets a date.
        /// </summary>
        public ImportViewModel()
        {
            logger = LogManager.GetLogger("ImportViewModel");
            projectManager = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<IProjectManager>();
            ProjectItem = new EvvavanProjectItem();
            ProjectItem.Metadata = new EvvavanProjectItemMetadata();
            ProjectItem.Node = new EvvavanProjectFile();
            ProjectItem.Node.Date = DateTime.Now;
            RegisterCommands();
            RegisterMessenger();
        }

        private void RegisterCommands()
        {
            Ok = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                // Name, version, branch and date must all be set before the duplicate check runs.
                if (string.IsNullOrEmpty(ProjectBranch) || string.IsNullOrEmpty(ProjectItem.Node.Name) || string.IsNullOrEmpty(ProjectItem.Node.Version) || ProjectItem.Node.Date == DateTime.MinValue)
                {
                    this.Dispatch(() => Xceed.Wpf.Toolkit.MessageBox.Show(Resources.lang.ImportValidationErrorEmptyFields, Resources.lang.ImportValidationError, MessageBoxButton.OK, MessageBoxImage.Exclamation));
                    return;
                }

                bool unique = true;
                EvvavanProject project = projectManager.GetProject();
                // Sanitizing first means the duplicate check compares the same form that will be
                // stored.
                ProjectItem.Node.Name = ProjectItem.Node.Name.RemoveSpecialCharacters();
                ProjectItem.Node.Version = ProjectItem.Node.Version.RemoveSpecialCharacters();
                // A clash needs both name and version to match exactly (case-sensitive), so the
                // same name with a new version is accepted.
                project.ProjectItems.ForEach(p => p.Iterate(c =>
                {
                    if (c.Name == ProjectItem.Node.Name && c.Version == ProjectItem.Node.Version)
                    {
                        unique = false;
                    }
                }));

                if (!unique)
                {
                    this.Dispatch(() => Xceed.Wpf.Toolkit.MessageBox.Show(Resources.lang.ImportValidationErrorDuplicate, Resources.lang.ImportValidationError, MessageBoxButton.OK, MessageBoxImage.Exclamation));
                    return;
                }

                // The branch is written into the metadata only once validation has passed.
                ProjectItem.Metadata.Name = ProjectBranch;

                // The close message goes out before the import message, so the dialog is closed
                // when the import starts.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(
                new GalaSoft.MvvmLight.Messaging.NotificationMessage(this,
                MessagingConstants.CloseImportInitiated));

                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(
                new GalaSoft.MvvmLight.Messaging.NotificationMessage(
                    this, ProjectItem, MessagingConstants.ImportIfcInitated));
            });

            Cancel = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(
                new GalaSoft.MvvmLight.Messaging.NotificationMessage(this,
                MessagingConstants.CloseImportInitiated));
            });

            SelectIfc = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var openFileDialog = new OpenFileDialog
                {
                    Filter = Evvavan.Resources.lang.FileDialogIfc + "|*.ifc;*.ifcxml;*.ifczip",
                    Title = Evvavan.Resources.lang.FileDialogImportIfc,
                };
                // All updates happen in FileOk, so the ShowDialog result is not needed; a file
                // that does not exist leaves the item unchanged.
                openFileDialog.FileOk += delegate (object sender, System.ComponentModel.CancelEventArgs e)
                {
                    var file = new FileInfo((sender as OpenFileDialog).FileName);
                    if (file.Exists)
                    {
                        try
                        {
                            ProjectItem.Node.FilePath = file.FullName;
                            // Replace removes every copy of the extension text; for example,
                            // "a.ifc.ifc" with extension ".ifc" gives "a".
                            ProjectItem.Node.Name = file.Name.Replace(file.Extension, "");
                            // Last write time is the fallback, which a parsed header date then
                            // overrides.
                            ProjectItem.Node.Date = file.LastWriteTime;
                            var date = GetDateFromIfc(file);
                            if (date.HasValue)
                                ProjectItem.Node.Date = date.Value;
                            this.FileName = file.FullName;
                            // These notifications refresh bindings that depend on nested node
                            // values, which do not notify on their own.
                            RaisePropertyChanged("ControlsEnabled");
                            RaisePropertyChanged("ProjectItem");
                            RaisePropertyChanged("Node");
                            RaisePropertyChanged("Name");
                            RaisePropertyChanged("Date");
                        }
                        catch (Exception ex)
                        {
                            logger.LogException(ex, "SelectIfc");
                        }
                    }
                };

                openFileDialog.ShowDialog();
            });
        }

        /// <summary>
        /// Only names ending in "ifc" are read, so .ifcxml and .ifczip keep their last write time.
        /// At most the first 100 lines are checked, and the first matching line decides the result,
        /// even if its date fails to parse. Any exception is logged and gives null.
        /// </summary>
        private DateTime? GetDateFromIfc(FileInfo fileInfo)
        {
            if (!fileInfo.FullName.EndsWith("ifc"))
                return null;
            try
            {
                using (FileStream fileReader = fileInfo.OpenRead())
                using (StreamReader strReader = new StreamReader(fileReader))
                {
                    string line = null;
                    int linenumber = 0;
                    while ((line = strReader.ReadLine()) != null && linenumber++ < 100)
                    {
                        var match = Regex.Match(line, ifcDateRegex);
                        if (match.Success)
                        {
                            DateTime time;
                            // Takes the second comma-separated field, drops quotes and replaces
                            // every "T" with a space. The result must fit yyyy-MM-dd HH:mm:ss
                            // exactly, so fractional seconds or a zone suffix return null. A match
                            // with no comma throws, which is caught below.
                            if (DateTime.TryParseExact(match.Groups[0].ToString().Split(',')[1].Replace("'", "").Replace("T", " ").Trim(), "yyyy-MM-dd HH:mm:ss", null,
                                System.Globalization.DateTimeStyles.None, out time))
                                return time;
                            else
                                return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "GetDateFromIfc");
            }
            return null;
        }
        /// <summary>
        /// Subscribes this instance to every NotificationMessage on the default messenger;
        /// MessageReceived has an empty body, so these messages change nothing.
        /// </summary>
        private void RegisterMessenger()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage>(
                this, MessageReceived);
        }

        private void MessageReceived(GalaSoft.MvvmLight.Messaging.NotificationMessage message)
        {
        }
    }
}
