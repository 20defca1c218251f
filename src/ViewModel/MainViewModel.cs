/*
 * Runs the main window of a WPF app that stores IFC building models inside LiteDB project files.
 * It creates, opens, saves and closes projects, imports IFC files into named branches, shows one
 * stored model at a time, and compares two stored files either as a list of differences or side by
 * side in a 3D window. Long work runs on the shared bkWorker through DoWorkWithModal, and each
 * step hands its result to a callback, so most operations are chains of continuations rather than
 * straight-line code. The project itself lives in the project manager; this class holds the
 * display state (CurrentModel, CurrentProjectItem, CurrentComparison, CurrentItem) that these
 * chains read and reset. Other views reach it through MVVM Light NotificationMessages, which
 * MessageReceived routes to the same logic methods the relay commands call.
 */
using Evvavan.Dependencies;
using Evvavan.Model;
using Evvavan.Model.Configuration;
using Evvavan.Model.Extensions;
using Evvavan.Model.Ling;
using Evvavan.Model.Project;
using Evvavan.Properties;
using Evvavan.Resources;
using Evvavan.View;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using LiteDB;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Xbim.Common;
using Xbim.Common.Federation;
using Xbim.Ifc;
using Xbim.IO;
using Xbim.ModelGeometry.Scene;
using Xbim.Presentation;
using Xceed.Wpf.Toolkit;
using File = System.IO.File;

namespace Evvavan.ViewModel
{
    /// <summary>
    /// Main vielwmodel
    /// </summary>
    [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
    public class MainViewModel : ViewModelBase
    {
        #region Var

        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILog mvLogger;
        /// <summary>
        /// Application configurator dependency
        /// </summary>
        private readonly IApplicationConfigurator appConfigurator;
        /// <summary>
        /// Project Manager dependency
        /// </summary>
        private readonly IProjectManager projectManager;
        /// <summary>
        /// DB manager dependency
        /// </summary>
        private readonly IDbManager dbManager;
        /// <summary>
        /// Activation and eligibility dependency
        /// </summary>
        private readonly ILingManager lingManager;
        /// <summary>
        /// Background worker shown with a modal window
        /// </summary>
        private BackgroundWorker bkWorker;
        /// <summary>
        /// Currently inspected IFC3D item
        /// </summary>
        private IPersistEntity currentItem;
        /// <summary>
        /// Has the 32bit warning been shown
        /// </summary>
        private bool Warning32bitShown = false;
        /// <summary>
        /// Ribbon tooltip message
        /// </summary>
        private string ribbonTooltip;
        /// <summary>
        /// Is Ribbon visible
        /// </summary>
        private bool ribbonVisible;
        /// <summary>
        /// Ribbon action
        /// </summary>
        private Action ribbonAction;
        /// <summary>
        /// First ifc import
        /// </summary>
        public bool FirstImport { get; set; } = false;

        /// <summary>
        /// Ribbon tooltip message
        /// </summary>
        public string RibbonTooltip
        {
            get => ribbonTooltip;
            set
            {
                ribbonTooltip = value;
                // The property name is passed as a string, so it must match the property exactly
                // or bindings on RibbonTooltip will not refresh. InitRibbonTooltip and
                // CloseRibbonTooltip set it through this setter so the change is announced.
                RaisePropertyChanged("RibbonTooltip");
            }
        }

        /// <summary>
        /// Is Ribbon visible
        /// </summary>
        public bool RibbonVisible
        {
            get => ribbonVisible;
            set
            {
                ribbonVisible = value;
                // The notification goes out on every assignment, even when the value does not
                // change. InitRibbonTooltip sets it to true and CloseRibbonTooltip sets it to
                // false through this setter.
                RaisePropertyChanged("RibbonVisible");
            }
        }

        #endregion


        #region Data

        /// <summary>
        /// Current project
        /// </summary>
        public EvvavanProject Project
        {
            // The project is not kept in this class. Every read and write goes to the project
            // manager, so a project swapped there is seen here at once, and ProjectOpened,
            // OpenCompareEnabled and Title are all derived from this getter. Setting null through
            // here is how CloseProjectLogic closes a project.
            get => projectManager.GetProject();
            set => projectManager.SetProject(value);
        }

        /// <summary>
        /// Current comparison
        /// </summary>
        public EvvavanProjectItemComparison CurrentComparison { get; set; }

        /// <summary>
        /// The detected model
        /// </summary>
        public IfcStore CurrentModel { get; set; }

        /// <summary>
        /// Currently inspected IFC3D item
        /// </summary>
        public IPersistEntity CurrentItem
        {
            get => currentItem;
            set
            {
                // Cleared when the displayed model changes, when a project closes and when the
                // element is hidden. Anything bound to the inspected entity therefore sees null
                // after those actions, not an entity of a model that is no longer shown.
                currentItem = value;
                RaisePropertyChanged("CurrentItem");
            }
        }

        /// <summary>
        /// Currently displayed project item
        /// </summary>
        public EvvavanProjectItem CurrentProjectItem { get; set; }

        /// <summary>
        /// Configuration of the app
        /// </summary>
        public ApplicationConfiguration Configuration
        {
            get
            {
                // Configuration is created lazily on first read. If the settings hold none, a
                // default is built and stored through the configurator's Edit, and it is then read
                // back, so later reads return the stored object.
                var config = appConfigurator.Settings.ApplicationConfiguration;
                if (config == null)
                {
                    mvLogger.Info("No configuration was present. Creating default confiugration...");
                    appConfigurator.Edit(settings =>
                    {
                        settings.ApplicationConfiguration = new ApplicationConfiguration();
                        // The language key is the current thread's culture name, for example
                        // "en-US".
                        settings.ApplicationConfiguration.LanguageKey = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                        // The shown language value is looked up in LanguageDictionary by that
                        // culture name. If the name is not in the dictionary, the culture's
                        // DisplayName is used instead, so the value is never left empty for a
                        // valid culture.
                        settings.ApplicationConfiguration.LanguageValue = Model.Languages.LanguageDictionary.ContainsKey(System.Threading.Thread.CurrentThread.CurrentCulture.Name) ?
                            Model.Languages.LanguageDictionary[System.Threading.Thread.CurrentThread.CurrentCulture.Name] : System.Threading.Thread.CurrentThread.CurrentCulture.DisplayName;
                    });
                    mvLogger.Info("Default configuration created.");
                    // Read again after Edit so that the returned object is the one held in the
                    // settings, not a local copy.
                    config = appConfigurator.Settings.ApplicationConfiguration;
                }

                return config;
            }
        }
        
        /// <summary>
        /// Ifc menu clickable
        /// </summary>
        public bool IfcMenuClickable => ProjectOpened;

        /// <summary>
        /// Ifc menu visible
        /// </summary>
        public bool IfcMenuVisible { get; set; }

        /// <summary>
        /// Is a project opened
        /// </summary>
        public bool ProjectOpened => Project != null;

        /// <summary>
        /// Is a comparison enabled
        /// </summary>
        public bool OpenCompareEnabled => ProjectOpened && Project.ProjectItems.Any();

        /// <summary>
        /// Comparison base project item
        /// </summary>
        public KeyValuePair<string, string> CompareBaseItem
        {
            get
            {
                // Key is the file reference of the displayed item. When nothing is displayed, it
                // falls back to the project's LastOpenedFile. Value is the displayed node's name
                // and stays null in that fallback.
                var fileRef = CurrentProjectItem?.Node?.FileRef;
                if (fileRef == null)
                {
                    // With no project open as well, the Key stays null. CompareLogic and
                    // OpenSideBySideLogic answer a null Key with the no-display-model error
                    // message.
                    fileRef = Project?.LastOpenedFile;
                }
                // A new pair is built on every read, so it always reflects the current display.
                // Callers that raise "CompareBaseItem" are not needed for it to be up to date when
                // read.
                return new KeyValuePair<string, string>(fileRef, CurrentProjectItem?.Node?.Name);
            }
        }

        /// <summary>
        /// Comparison compare with project item
        /// </summary>
        public KeyValuePair<string, string> CompareWithItem { get; set; }

        /// <summary>
        /// Resolve title
        /// </summary>
        public string Title
        {
            get
            {
                var title = new StringBuilder();
                // The brand text depends on activation. After it come " - " and the project path,
                // "*" when there are unsaved changes, then the displayed node's name and version.
                // Because " " and " v: " are both appended, name "Wall" and version 3 produce "
                // (Wall  v: 3)" with two spaces.
                title.Append(lingManager.IsActivated ? lang.Brand : lang.BrandTrial);

                if (ProjectOpened)
                {
                    title.Append(" - ").Append(Project.FilePath);
                    // HasChanges is set by imports, deletions, comparisons and new projects, and
                    // cleared only by a successful save. So the "*" marks work that
                    // SaveProjectLogic has not yet written.
                    if (Project.HasChanges)
                    {
                        title.Append("*");
                    }

                    if (CurrentProjectItem != null)
                    {
                        // Node is read without a null check, so a CurrentProjectItem is expected
                        // to always carry a Node.
                        title.Append(" (").Append(CurrentProjectItem.Node.Name).Append(" ").Append(" v: ").Append(CurrentProjectItem.Node.Version).Append(")");
                    }
                }
                return title.ToString();
            }
        }

        /// <summary>
        /// Resolve 3d viewer title
        /// </summary>
        public string Title3dViewer
        {
            get
            {
                var title = new StringBuilder();
                // Same suffix as Title, minus brand and path. It is not announced by
                // RaisePropertyChanged; Raise3dTitleChanged sends the text in a
                // Title3dViewerChanged message wherever the displayed item changes.
                title.Append(lang.View3dView);

                if (CurrentProjectItem != null)
                {
                    title.Append(" (").Append(CurrentProjectItem.Node.Name).Append(" ").Append(" v: ").Append(CurrentProjectItem.Node.Version).Append(")");
                }

                return title.ToString();
            }
        }

        /// <summary>
        /// List of created temporary files
        /// </summary>
        private readonly List<string> createdTemporaryFiles = new List<string>();

        #endregion


        #region C'tor and D'tor 

        /// <summary>
        /// Main vm C'tor
        /// </summary>
        public MainViewModel()
        {
            // The logger name groups all entries from this view model under "MainViewModel",
            // including the LogException calls in every error path.
            mvLogger = LogManager.GetLogger("MainViewModel");

            // Dependencies come from the SimpleIoc default container, so they must be registered
            // before this view model is constructed.
            appConfigurator = SimpleIoc.Default.GetInstance<IApplicationConfigurator>();
            dbManager = SimpleIoc.Default.GetInstance<IDbManager>();
            projectManager = SimpleIoc.Default.GetInstance<IProjectManager>();
            lingManager = SimpleIoc.Default.GetInstance<ILingManager>();

            // Starts with an empty IFC2x3 store backed by Esent, so CurrentModel holds a store
            // before the first project is opened. SwitchDisplayModel later replaces it, possibly
            // with null.
            CurrentModel = IfcStore.Create(null, Xbim.Common.Step21.IfcSchemaVersion.Ifc2X3, XbimStoreType.EsentDatabase);

            // The project manager raises ProjectChanged for project edits; the handler re-raises
            // Title and Project so the window title and tree follow those changes.
            projectManager.ProjectChanged += ProjectmanagerProjectChanged;

            // Commands are built before the messenger is registered. MessageReceived calls
            // OpenFile, OpenProjectItem, DeleteProjectItem and Exit, which would still be null if
            // a message were handled before RegisterCommands ran.
            RegisterCommands();
            RegisterMessenger();
        }

        /// <summary>
        /// OPening logic for an Ifc from DB
        /// </summary>
        /// <param name="db">Database connection</param>
        /// <param name="projectItem">Project item</param>
        /// <param name="createGeometry">Create geometry</param>
        /// <param name="modelCreated">Model created callback</param>
        private void OpenIfcFromDbLogic(LiteDatabase db, EvvavanProjectItem projectItem, bool createGeometry, Action<IfcStore, string> modelCreated)
        {
            try
            {
                // Copies the stored binary whose id is the node's FileRef out of LiteDB into a
                // temp file, then opens that file through OpenIfcLogic. modelCreated receives the
                // model and the temp path, the in-memory model and the import path, or null and
                // null.
                mvLogger.Debug("Opening IFC binary from Db...");
                var file = db.FileStorage.OpenRead(projectItem.Node.FileRef);
                // The temp name gets the node's extension so the store can open the file by its
                // type. If no extension is recorded, ".ifczip" is assumed. For example
                // "tmp1A2B.tmp" becomes "tmp1A2B.xbim", and the empty "tmp1A2B.tmp" is deleted.
                var createdFile = Path.GetTempFileName();
                var tempFile = createdFile.Replace(".tmp", projectItem.Node.Extension ?? ".ifczip");
                File.Delete(createdFile);
                // The streams must be closed before the file is opened again by the IFC store.
                using (file)
                using (var fs = File.OpenWrite(tempFile))
                {
                    // The stream is copied in full before either stream is closed by the using
                    // blocks. The store then opens the completed file, not a partly written one.
                    file.CopyTo(fs);
                }

                // The geometry flag passes straight through. Callers pass true when the model will
                // be displayed and false for the list comparison.
                OpenIfcLogic(tempFile, createGeometry, (model) =>
                {
                    try
                    {
                        // A .xbim copy is opened in place by the store, so it is only recorded and
                        // removed later by DeleteTemporaryFiles. Other extensions, such as
                        // .ifczip, are loaded and their temp copy is deleted right after opening.
                        if (tempFile.ToLower().EndsWith("xbim"))
                        {
                            createdTemporaryFiles.Add(tempFile);
                        }
                        else
                        {
                            File.Delete(tempFile);
                        }
                    }
                    catch (Exception e)
                    {
                        mvLogger.LogException(e, "OpenIfcFromDbLogic.DeleteTempFile");
                    }

                    // Runs even when model is null (the open was cancelled or failed), so every
                    // caller must check for null before using it. The temp path is still passed in
                    // that case.
                    modelCreated(model, tempFile);
                });
            }
            catch (Exception e)
            {
                // If we have a LiteDB Exception, the file no longer exists
                if (e is LiteDB.LiteException && projectItem.Node.IfcModel != null)
                {
                    // Falls back to the model already in memory. It is paired with the node's
                    // original import path rather than a temp copy, so callers that use the path
                    // get the import source.
                    modelCreated(projectItem.Node.IfcModel, projectItem.Node.FilePath);
                }
                else
                {
                    // Else, report it
                    mvLogger.LogException(e, "OpenIfcFromDbLogic");
                    // A null model and a null path are the common failure signal. Callers show
                    // their own error messages on it.
                    modelCreated(null, null);
                }
            }
        }

        /// <summary>
        /// Opening logic -> open the selected file from local disk
        /// </summary>
        /// <param name="filePath">Selected file</param>
        private void OpenIfcLogic(string filePath, bool createGeometry, Action<IfcStore> modelCreated)
        {
            // The exception and the flag are captured locals because DoWork catches everything
            // itself, which leaves completedArgs.Error null. The completion handler reads these
            // locals to decide whether to send an error report.
            Exception exception = null;
            var hasError = false;
            // bkWorker is shared by every long operation and replaced each time. The field only
            // references the most recently started worker.
            bkWorker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            bkWorker.DoWork += (s, workerArgs) =>
            {
                IfcStore model = null;
                try
                {
                    mvLogger.Debug("Starting IFC opening from " + filePath + "...");
                    var worker = s as BackgroundWorker;

                    // Opened read-write, with progress sent to worker.ReportProgress so the modal
                    // window can show it. Xbim's Open takes the other two arguments as null here.
                    model = IfcStore.Open(filePath, null, null, worker.ReportProgress, Xbim.IO.Esent.XbimDBAccess.ReadWrite);
                    mvLogger.Debug("IFC model created.");

                    if (createGeometry)
                    {
                        mvLogger.Debug("IFC model created, building geometry...");
                        // Geometry is created only when the store has none. An .xbim file that
                        // already carries geometry therefore opens without a rebuild, and an IFC
                        // or ifczip file always gets one.
                        if (model.GeometryStore.IsEmpty)
                        {
                            // just create geometry of the main model, if the federation models contain geometry, it already exists
                            var context = new Xbim3DModelContext(model);
                            context.CreateContext(worker.ReportProgress);
                        }

                        // Build the geometry of the referenced models as well, if present.
                        foreach (var referencedModel in model.ReferencedModels)
                        {
                            // Each referenced model gets its own context. Entries whose Model is
                            // null, or that already have geometry, are skipped.
                            if (referencedModel.Model != null && referencedModel.Model.GeometryStore.IsEmpty)
                            {
                                var context = new Xbim3DModelContext(referencedModel.Model);
                                context.CreateContext(worker.ReportProgress);
                            }
                        }
                        mvLogger.Debug("IFC geometry created.");
                    }
                    else
                    {
                        mvLogger.Debug("IFC geometry creation not requested.");
                    }

                    // Cancellation is checked only after opening and geometry are finished. A
                    // cancel request therefore waits for that work, and then the model is closed
                    // and thrown away.
                    if (worker.CancellationPending)
                    {
                        mvLogger.Warn("IFC opening cancelled, the result of the opening will be dismissed.");
                        try
                        {
                            model.Close();
                        }
                        catch (Exception e)
                        {
                            mvLogger.LogException(e, "OpenIfc.Internal");
                        }
                        // Returning without setting Result makes the completion handler pass null
                        // to modelCreated. Callers read that as a cancelled or failed open.
                        return;
                    }
                    else
                    {
                        mvLogger.Info("IFC successfully opened, passing created model for further processing.");
                        // The open store is handed to the completion handler. From here on the
                        // receiver of modelCreated owns it and must close it.
                        workerArgs.Result = model;
                    }
                }
                catch (Exception e)
                {
                    mvLogger.LogException(e, "OpenIfc.External");
                    try
                    {
                        // A store opened before the failure is closed too, because nothing else
                        // receives it.
                        model?.Close();
                    }
                    catch (Exception closeException)
                    {
                        mvLogger.LogException(closeException, "OpenIfc.Internal");
                    }
                    exception = e;
                    hasError = true;
                }
            };
            bkWorker.RunWorkerCompleted += (s, completedArgs) =>
            {
                // An error report is sent only for a recorded exception. A cancelled open gives a
                // null model with no report.
                if (hasError && exception != null)
                {
                    Messenger.Default.Send(new NotificationMessage(this, exception, MessagingConstants.SendErrorReportInitiated));
                }
                // Called on every completion, so modelCreated must handle null. The "as" cast also
                // turns a missing result into null.
                modelCreated((completedArgs.Result as IfcStore));
            };

            // Progress and completion go through the modal wrapper. Anything that needs the opened
            // model belongs in modelCreated, not after this call.
            bkWorker.DoWorkWithModal(true, false);
        }
        #endregion
        #region Project operations

        /// <summary>
        /// Project closing logic
        /// </summary>
        /// <param name="closeCompleted">Boolean flag indicating whether the closing was sucessful</param>
        private void CloseProjectLogic(Action<bool> closeCompleted)
        {
            // The teardown is wrapped in a local action so that the three routes to closing share
            // it: no unsaved changes, saved first, and changes discarded. Each route ends in
            // closeCompleted(true).
            Action closeProject = () =>
            {
                mvLogger.Debug("Closing project " + Project.Name + " at " + Project.FilePath + ".");
                // Goes through the project manager. After this, ProjectOpened, IfcMenuClickable
                // and OpenCompareEnabled all evaluate to false.
                Project = null;
                // Displays no model. On its worker this also clears CurrentItem,
                // CurrentProjectItem and CurrentComparison and sets CurrentModel to null.
                SwitchDisplayModel(null, () => { return; });
                CurrentItem = null;
                CurrentProjectItem = null;
                // Resets the project manager's current branch to an empty name, so the next
                // project does not start on a branch of this one.
                projectManager.SetCurrentProjectItemBranch(string.Empty);
                if (IfcMenuVisible) { IfcMenuVisible = false; }

                RaisePropertyChanged("Project");
                RaisePropertyChanged("CurrentModel");
                RaisePropertyChanged("CurrentItem");

                RaisePropertyChanged("ProjectOpened");
                RaisePropertyChanged("IfcMenuClickable");
                RaisePropertyChanged("IfcMenuVisible");
                RaisePropertyChanged("OpenCompareEnabled");
                RaisePropertyChanged("Title");
                Raise3dTitleChanged();
                // Hidden-element state refers to the model just dropped, so listeners are told to
                // clear it.
                Messenger.Default.Send(new NotificationMessage(MessagingConstants.ClearHiddenElementsInitiated));

                // Forces a collection so the closed project's large IFC stores can be reclaimed
                // before another project loads.
                InitGarbageCollection();

                closeCompleted(true);
            };

            // With nothing open, nothing needs to be saved or cleared, and the close counts as
            // successful.
            if (ProjectOpened)
            {
                // The unsaved-changes prompt is shown only when activated. Without activation the
                // project closes straight away and its changes are dropped; SaveProjectLogic would
                // skip the save in that state anyway.
                if (Project.HasChanges && lingManager.IsActivated)
                {
                    // Three outcomes: Yes saves and then closes, No closes without saving, and
                    // Cancel keeps the project open. Cancel is also the default result.
                    var result = Xceed.Wpf.Toolkit.MessageBox.Show(lang.ProjectUnsavedChangesConfirm,
                        lang.ProjectUnsavedChanges, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
                    switch (result)
                    {
                        case MessageBoxResult.Cancel:
                            mvLogger.Debug("Project closing cancelled because of unsaved changes.");
                            closeCompleted(false);
                            break;
                        case MessageBoxResult.Yes:
                            mvLogger.Debug("Saving project before closing...");
                            // Closing waits for the save. If the save reports failure, the project
                            // stays open and callers get false, so opening another project or
                            // exiting does not go ahead.
                            SaveProjectLogic((completed) =>
                            {
                                if (completed)
                                {
                                    mvLogger.Info("Project has been successfully saved, closing project...");
                                    closeProject();
                                }
                                else
                                {
                                    mvLogger.Warn("Saving was unsuccessful, abandoning project closing.");
                                    closeCompleted(false);
                                }
                            });
                            break;
                        case MessageBoxResult.No:
                            mvLogger.Warn("Project changes will not be saved because of user decision, closing project...");
                            closeProject();
                            break;
                    }
                }
                else
                {
                    closeProject();
                }
            }
            else
            {
                // Callers such as NewProjectLogic, OpenProjectLogic and Exit continue only on
                // true, so having nothing open lets them proceed.
                closeCompleted(true);
            }
        }

        /// <summary>
        /// Create project logic
        /// </summary>
        private void NewProjectLogic()
        {
            // Only .bmc project files are offered in the dialog.
            var dialog = new SaveFileDialog
            {
                Filter = lang.FileDialogEvvavan + "|*.bmc",
                Title = lang.ProjectNewProjectTitle
            };
            // All the work happens in FileOk, so cancelling the dialog changes nothing. The
            // current project is closed first, and the new one is created only if that close
            // succeeds.
            dialog.FileOk += (sender, e) =>
            {
                Action<bool> closeCompleted = (result) =>
                {
                    if (!result) { return; }
                    var fileInfo = new FileInfo((sender as SaveFileDialog).FileName);

                    mvLogger.Debug("Creating new project file which will be targeted at " + fileInfo.FullName + "...");
                                        
                    // An existing file at the chosen path is deleted so that LiteDB starts a fresh
                    // database there. If the delete fails, the user is told and no project is
                    // created.
                    if (fileInfo.Exists)
                    {
                        try
                        {
                            mvLogger.Warn("File " + fileInfo.FullName + " already exists, deleting...");
                            fileInfo.Delete();
                        }
                        catch (Exception ex)
                        {
                            mvLogger.LogException(ex, "");
                            this.Dispatch(() =>
                            {
                                Xceed.Wpf.Toolkit.MessageBox.Show(lang.OpenProjectErrorCantDelete, lang.NewProjectError);
                            });
                            return;
                        }
                    }

                    mvLogger.Debug("Creating new project file in memory...");

                    // Name is the file name with its extension removed, for example "site.bmc"
                    // gives "site". HasChanges starts true, so the title shows "*" until the first
                    // save writes the database.
                    Project = new EvvavanProject
                    {
                        FilePath = fileInfo.FullName,
                        Name = fileInfo.Name.Replace(fileInfo.Extension ?? "", ""),
                        Created = DateTime.Now,
                        ProjectItems = new List<EvvavanProjectItem>(),
                        HasChanges = true,
                        Comments = new List<EvvavanProjectComment>()
                    };

                    // The IFC menu is opened for the new project so the import entry is visible.
                    if (!IfcMenuVisible)
                    {
                        IfcMenuVisible = true;
                    }
                    
                    RaisePropertyChanged("Project");
                    RaisePropertyChanged("ProjectOpened");
                    RaisePropertyChanged("IfcMenuClickable");
                    RaisePropertyChanged("IfcMenuVisible");
                    RaisePropertyChanged("Title");
                    Raise3dTitleChanged();
                    
                    mvLogger.Info("New project targeted at " + fileInfo.FullName + " successfully created.");

                    // The import starts at once through the command, which checks eligibility,
                    // saves the new project and then asks the view to open its import dialog.
                    this.Dispatch(() =>
                    {
                        ImportIfc.Execute(null);
                    });
                };
                
                // The close runs first, with the unsaved-changes prompt if needed. The creation
                // above happens only in its callback.
                CloseProjectLogic(closeCompleted);
            };
            dialog.ShowDialog();
        }

        /// <summary>
        /// Open saved comparison logic
        /// </summary>
        /// <param name="comparisonId">Comparison ID</param>
        private void OpenSavedComparisonLogic(string comparisonId)
        {
            // The project is saved first. The stored comparison is shown only when the save
            // reports success and the project holds comparisons.
            SaveProjectLogic((completed) =>
            {
                if (completed && Project.ProjectComparisons != null && Project.ProjectComparisons.Any())
                {
                    foreach (var comparison in Project.ProjectComparisons)
                    {
                        if (comparison.Id == comparisonId)
                        {
                            // A saved comparison belongs to its origin file, so that file is
                            // displayed first when another file or none is showing.
                            if (CurrentProjectItem?.Node.FileRef != comparison.OriginFileRef)
                            {
                                // The comparison's origin file is displayed before the comparison
                                // is shown.
                                OpenProjectItemLogic(comparison.OriginFileRef);
                            }

                            // Set before the emptiness check so that CurrentComparison reflects
                            // the chosen saved comparison in both branches.
                            CurrentComparison = comparison;

                            // An empty comparison means the two files matched, so a message is
                            // shown instead of a result view.
                            if (CurrentComparison.ComparisonItems.Any())
                            {
                                RaisePropertyChanged("CurrentComparison");
                                RaisePropertyChanged("CurrentComparison");
                                // ComparisonCreated carries the comparison object as its target to
                                // the listeners that display it.
                                Messenger.Default.Send(new NotificationMessage(this, CurrentComparison, MessagingConstants.ComparisonCreated));
                            }
                            else
                            {
                                this.Dispatch(() =>
                                {
                                    Xceed.Wpf.Toolkit.MessageBox.Show(lang.CompareComparisonEqual, lang.CompareCompareFinished);
                                });
                            }

                            // Ids are matched to the first comparison found; any later duplicates
                            // are not looked at.
                            break;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Compare logic
        /// </summary> 
        [Eligibility(EligibilityAction.ModalFail, Criteria = EligibilityCriteria.Activated, ResourceKey = "ComparisonEligibilityError")]
        private void CompareLogic(bool compare3d = false)
        {
            // The check is made by type and method-name string, to match the Eligibility attribute
            // on this method, so the string must follow any rename. A non-eligible call just
            // returns here.
            if (!lingManager.CheckEligible(GetType(), "CompareLogic"))
            {
                return;
            }
            // Comparison runs only after a save. A failed save ends here without a message,
            // because everything below is inside the completed branch.
            SaveProjectLogic((completed) =>
            {
                if (completed)
                {
                    // Base is the displayed file or the last opened file; CompareWithItem is set
                    // by the projects-tree messages. If either key is null, control falls through
                    // to the no-display-model message at the end.
                    if (CompareBaseItem.Key != null)
                    {
                        if (CompareWithItem.Key != null)
                        {
                            // Comparing a file with itself is answered as equal, with no work
                            // done.
                            if (CompareBaseItem.Key == CompareWithItem.Key)
                            {
                                this.Dispatch(() =>
                                {
                                    Xceed.Wpf.Toolkit.MessageBox.Show(lang.CompareComparisonEqual, lang.CompareCompareFinished);
                                });
                                return;
                            }

                            EvvavanProjectItem originProjectItem = null;
                            EvvavanProjectItem destinationProjectItem = null;

                            // Local copies of the keys are taken so they can be swapped by date
                            // without touching CompareWithItem or CompareBaseItem.
                            var compareWith = CompareWithItem.Key;
                            var compareBase = CompareBaseItem.Key;

                            // Every branch is searched, and the loop does not stop early. If the
                            // same FileRef occurs in several branches, the last match wins.
                            Project.ProjectItems.ForEach(p =>
                            {
                                var child = p.Find(c => c.FileRef == compareBase);
                                if (child != null)
                                {
                                    originProjectItem = child as EvvavanProjectItem;
                                }
                            });

                            Project.ProjectItems.ForEach(p =>
                            {
                                var child = p.Find(c => c.FileRef == compareWith);
                                if (child != null)
                                {
                                    destinationProjectItem = child as EvvavanProjectItem;
                                }
                            });

                            // We always really compare the newer to the older. A key with no file in
                            // the tree is reported by the lookup further down.
                            if (originProjectItem?.Node.Date < destinationProjectItem?.Node.Date)
                            {
                                // Only the keys are swapped here. For example, if base is older
                                // than with, compareBase becomes the newer file, and the items are
                                // looked up again below from the swapped keys.
                                var tempVar = compareWith;
                                compareWith = compareBase;
                                compareBase = tempVar;
                            }


                            // We might need to switch projects, also when no file is displayed
                            if (CurrentProjectItem?.Node.FileRef != compareBase)
                            {
                                // The newer file is put on display, so CurrentModel is its store
                                // when a 3D comparison adds the destination as a model reference.
                                OpenProjectItemLogic(compareBase);
                            }

                            try
                            {

                                // A saved comparison is reused only when both its origin and its
                                // destination match the date-ordered keys. The ordering above
                                // makes a reversed request find the same saved entry.
                                if (Project.ProjectComparisons != null && Project.ProjectComparisons.Any())
                                {
                                    foreach (var comparison in Project.ProjectComparisons)
                                    {
                                        if (comparison.OriginFileRef == compareBase && comparison.DestinationFileRef == compareWith)
                                        {
                                            CurrentComparison = comparison;
                                            // Is3d on the stored comparison is overwritten to
                                            // follow the current request.
                                            CurrentComparison.Is3d = compare3d;
                                            if (CurrentComparison.ComparisonItems.Any())
                                            {
                                                // For a 3D request with Missing items, the
                                                // destination is loaded with geometry and added to
                                                // CurrentModel as a federated reference named
                                                // "Comparison", so its elements become part of the
                                                // displayed store.
                                                if (compare3d && CurrentComparison.ComparisonItems.Any(c => c.ComparisonResult == ComparisonResult.Missing))
                                                {
                                                    EvvavanProjectItem destProjectItem = null;
                                                    Project.ProjectItems.ForEach(p =>
                                                    {
                                                        var child = p.Find(c => c.FileRef == CurrentComparison.DestinationFileRef);
                                                        if (child != null)
                                                        {
                                                            destProjectItem = child as EvvavanProjectItem;
                                                        }
                                                    });
                                                    
                                                    // If the destination file is no longer in the tree,
                                                    // nothing is sent and no message appears.
                                                    if (destProjectItem != null)
                                                    {
                                                        using (var db = dbManager.CreateInstance(Project.FilePath))
                                                        {
                                                            OpenIfcFromDbLogic(db, destProjectItem, true, (destModel, filePath) =>
                                                            {
                                                                if (destModel == null)
                                                                {
                                                                    mvLogger.Error("IFC Model for Destination not received during comparison.");
                                                                    this.Dispatch(() =>
                                                                    {
                                                                        Xceed.Wpf.Toolkit.MessageBox.Show(lang.ComparisonErrorDesc, lang.ComparisonError);
                                                                    });
                                                                    return;
                                                                }

                                                                // The reference is added by the path returned with
                                                                // the model: a temp copy, or the node's import path
                                                                // in the fallback case.
                                                                CurrentModel.AddModelReference(filePath, "Comparison", destModel.FileName);

                                                                RaisePropertyChanged("CurrentComparison");
                                                                RaisePropertyChanged("CurrentComparison");
                                                                Messenger.Default.Send(new NotificationMessage(this, CurrentComparison, MessagingConstants.ComparisonCreated));
                                                            });
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    RaisePropertyChanged("CurrentComparison");
                                                    RaisePropertyChanged("CurrentComparison");
                                                    Messenger.Default.Send(new NotificationMessage(this, CurrentComparison, MessagingConstants.ComparisonCreated));
                                                }
                                            }
                                            else
                                            {
                                                this.Dispatch(() =>
                                                {
                                                    Xceed.Wpf.Toolkit.MessageBox.Show(lang.CompareComparisonEqual, lang.CompareCompareFinished);
                                                });
                                            }

                                            // Returns after the first saved match, so nothing new
                                            // is computed and nothing is added to
                                            // ProjectComparisons.
                                            return;
                                        }
                                    }
                                }

                                // No saved comparison exists. The previous result is cleared and
                                // memory collected before two full models may be loaded.
                                CurrentComparison = null;
                                RaisePropertyChanged("CurrentComparison");

                                InitGarbageCollection();

                                // The lookup runs again with the possibly swapped keys, so
                                // originProjectItem ends up as the newer file's item.
                                Project.ProjectItems.ForEach(p =>
                                {
                                    var child = p.Find(c => c.FileRef == compareBase);
                                    if (child != null)
                                    {
                                        originProjectItem = child as EvvavanProjectItem;
                                    }
                                });

                                Project.ProjectItems.ForEach(p =>
                                {
                                    var child = p.Find(c => c.FileRef == compareWith);
                                    if (child != null)
                                    {
                                        destinationProjectItem = child as EvvavanProjectItem;
                                    }
                                });

                                // A key with no item in the tree ends the comparison with only a
                                // log entry. The user sees no message.
                                if (originProjectItem == null || destinationProjectItem == null)
                                {
                                    mvLogger.Error(string.Format("Could not find one of the project items. Origin: {0}, Destination: {1}", CompareBaseItem, CompareWithItem));
                                    return;
                                }
                                else
                                {
                                    // Always compare the newer to the older
                                    if (originProjectItem.Node.Date < destinationProjectItem.Node.Date)
                                    {
                                        var tempVar = destinationProjectItem;
                                        destinationProjectItem = originProjectItem;
                                        originProjectItem = tempVar;
                                    }

                                    using (var db = dbManager.CreateInstance(Project.FilePath))
                                    {
                                        // Defined before loading so that each of the four load
                                        // paths below can run it once both ComparisonModel fields
                                        // are set. It moves onto the UI thread to create and start
                                        // the worker.
                                        Action startComparison = () =>
                                        {
                                            this.Dispatch(() =>
                                            {
                                                bkWorker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
                                                bkWorker.DoWork += (s, workerArgs) =>
                                                {
                                                    var worker = s as BackgroundWorker;
                                                    // Progress brackets the comparison at 0 and 100. The
                                                    // worker is also passed to Create for its own
                                                    // progress reports.
                                                    worker.ReportProgress(0, lang.CompareComparing);
                                                    // Create the comparison item
                                                    CurrentComparison = EvvavanProjectItemComparison.Create(originProjectItem.Node.ComparisonModel, destinationProjectItem.Node.ComparisonModel, originProjectItem, destinationProjectItem, worker);

                                                    worker.ReportProgress(100, lang.CompareComparing);

                                                    // Is3d and the ComparisonCreated notice are applied
                                                    // only to a non-empty result. An empty one is
                                                    // handled in the completion handler.
                                                    if (CurrentComparison.ComparisonItems.Any())
                                                    {
                                                        CurrentComparison.Is3d = compare3d;
                                                        if (compare3d && CurrentComparison.ComparisonItems.Any(c => c.ComparisonResult == ComparisonResult.Missing))
                                                        {
                                                            var destModel = destinationProjectItem.Node.ComparisonModel;
                                                            // Here the reference is added by the destination
                                                            // store's FileName. The saved-comparison path above
                                                            // uses the temp path instead.
                                                            CurrentModel.AddModelReference(destModel.FileName, "Comparison", destModel.FileName);
                                                        }

                                                        RaisePropertyChanged("CurrentComparison");
                                                        Messenger.Default.Send(new NotificationMessage(this, CurrentComparison, MessagingConstants.ComparisonCreated));
                                                    }
                                                };
                                                bkWorker.RunWorkerCompleted += (s, completedArgs) =>
                                                {
                                                    // A comparison that failed is reported, and no
                                                    // comparison is stored for it.
                                                    if (completedArgs.Error != null)
                                                    {
                                                        mvLogger.LogException(completedArgs.Error, "CompareLogic");
                                                        Messenger.Default.Send(new NotificationMessage(this, completedArgs.Error, MessagingConstants.SendErrorReportInitiated));
                                                    }
                                                    else if (!CurrentComparison.ComparisonItems.Any())
                                                    {
                                                        // An empty comparison is still stored in the project
                                                        // below; the user only sees the files-equal message.
                                                        this.Dispatch(() =>
                                                        {
                                                            Xceed.Wpf.Toolkit.MessageBox.Show(lang.CompareComparisonEqual, lang.CompareCompareFinished);
                                                        });
                                                    }

                                                    // Clean up
                                                    Project.ProjectItems.ForEach(p =>
                                                    {
                                                        // ComparisonModel is cleared on every node of every
                                                        // branch, so the two loaded stores can be collected
                                                        // by the collection at the end.
                                                        p.Iterate(c =>
                                                        {
                                                            c.ComparisonModel = null;
                                                        });
                                                    });

                                                    // Only a comparison that finished without error is
                                                    // stored. Later requests for the same ordered pair
                                                    // then reuse it from ProjectComparisons.
                                                    if (completedArgs.Error == null)
                                                    {
                                                        // Stored through EditProject, the way other project
                                                        // edits are made. The list is created on the first
                                                        // comparison, and HasChanges marks the project as
                                                        // needing a save.
                                                        projectManager.EditProject((project) =>
                                                        {
                                                            if (project.ProjectComparisons == null)
                                                            {
                                                                project.ProjectComparisons = new List<EvvavanProjectItemComparison>();
                                                            }

                                                            project.ProjectComparisons.Add(CurrentComparison);
                                                            project.HasChanges = true;
                                                        });
                                                    }

                                                    // Title gains its "*" after HasChanges was set, and
                                                    // the project tree is refreshed so the new
                                                    // comparison appears.
                                                    RaisePropertyChanged("Title");
                                                    RaisePropertyChanged("Project");
                                                    InitGarbageCollection();
                                                };

                                                bkWorker.DoWorkWithModal(false, true);
                                            });
                                        };

                                        // Loads whichever of origin and destination has no
                                        // ComparisonModel yet, origin first, then starts the
                                        // comparison. A null model at any step shows the
                                        // comparison error and stops. Geometry is not requested
                                        // here.
                                        if (originProjectItem.Node.ComparisonModel == null)
                                        {
                                            // This callback holds the destination load, so the two
                                            // models load one after the other, never in parallel.
                                            OpenIfcFromDbLogic(db, originProjectItem, false, (originModel, filePath) =>
                                            {
                                                if (originModel == null)
                                                {
                                                    mvLogger.Error("IFC Model for Origin not received during comparison.");
                                                    this.Dispatch(() =>
                                                    {
                                                        Xceed.Wpf.Toolkit.MessageBox.Show(lang.ComparisonErrorDesc, lang.ComparisonError);
                                                    });
                                                    return;
                                                }

                                                // The loaded store is kept on the node until the
                                                // clean-up in the comparison's completion handler
                                                // clears it.
                                                originProjectItem.Node.ComparisonModel = originModel;

                                                if (destinationProjectItem.Node.ComparisonModel == null)
                                                {
                                                    OpenIfcFromDbLogic(db, destinationProjectItem, false, (destModel, filePathStr) =>
                                                    {
                                                        if (destModel == null)
                                                        {
                                                            mvLogger.Error("IFC Model for Destination not received during comparison.");
                                                            this.Dispatch(() =>
                                                            {
                                                                Xceed.Wpf.Toolkit.MessageBox.Show(lang.ComparisonErrorDesc, lang.ComparisonError);
                                                            });
                                                            return;
                                                        }

                                                        destinationProjectItem.Node.ComparisonModel = destModel;
                                                        startComparison();
                                                    });
                                                }
                                                else
                                                {
                                                    startComparison();
                                                }
                                            });
                                        }
                                        else
                                        {
                                            // Origin is already loaded, so only the destination
                                            // may still need opening before the comparison starts.
                                            if (destinationProjectItem.Node.ComparisonModel == null)
                                            {
                                                OpenIfcFromDbLogic(db, destinationProjectItem, false, (destModel, filePath) =>
                                                {
                                                    if (destModel == null)
                                                    {
                                                        mvLogger.Error("IFC Model for Destination not received during comparison.");
                                                        this.Dispatch(() =>
                                                        {
                                                            Xceed.Wpf.Toolkit.MessageBox.Show(lang.ComparisonErrorDesc, lang.ComparisonError);
                                                        });
                                                        return;
                                                    }

                                                    destinationProjectItem.Node.ComparisonModel = destModel;
                                                    startComparison();
                                                });
                                            }
                                            else
                                            {
                                                startComparison();
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                // Catches what is thrown on this path before the worker starts.
                                // Failures inside the comparison worker come back through
                                // completedArgs.Error instead.
                                mvLogger.LogException(exception, "CompareLogic");
                                Messenger.Default.Send(new NotificationMessage(this, exception, MessagingConstants.SendErrorReportInitiated));
                            }

                            return;
                        }
                    }

                    // Reached when either compare key is null, meaning no base model or no
                    // comparison partner is available.
                    this.Dispatch(() =>
                    {
                        Xceed.Wpf.Toolkit.MessageBox.Show(lang.ComparisonErrorDisplayModel, lang.ComparisonError);
                    });
                }
            });
        }

        /// <summary>
        /// Open side by side compare logic
        /// </summary> 
        private void OpenSideBySideLogic()
        {
            SaveProjectLogic((completed) =>
            {
                if (completed)
                {
                    if (CompareBaseItem.Key != null)
                    {
                        if (CompareWithItem.Key != null)
                        {
                            // The 32-bit warning is shown once per view model. Yes continues and
                            // later calls skip the prompt; No or Cancel stop this call only.
                            if (!Model.Extensions.ProcessExtensions.Is64Bit() && !Warning32bitShown)
                            {
                                Warning32bitShown = true;
                                var result = Xceed.Wpf.Toolkit.MessageBox.Show(lang.IfcCompare3d32bitWarningDesc, lang.IfcCompare3d32bitWarning,
                                    MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel);

                                if (result == MessageBoxResult.Cancel || result == MessageBoxResult.No)
                                {
                                    return;
                                }
                            }

                            // Available memory is checked on every call, in megabytes.
                            var availableMemory = Model.Extensions.ProcessExtensions.GetAvailableMemoryMb();
                            // Below 2048 MB the user must confirm. For example, 1500 MB shows the
                            // warning with 1500 filled into its text, while 2048 or more goes
                            // straight on.
                            if (availableMemory < 2048)
                            {
                                var result = Xceed.Wpf.Toolkit.MessageBox.Show(string.Format(lang.IfcCompare3dInsufficientResourcesWarningDesc, availableMemory), lang.IfcCompare3dInsufficientResourcesWarning,
                                     MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel);

                                if (result == MessageBoxResult.Cancel || result == MessageBoxResult.No)
                                {
                                    return;
                                }
                            }
                            try
                            {
                                EvvavanProjectItem originProjectItem = null;
                                EvvavanProjectItem destinationProjectItem = null;

                                // Collected before two models with geometry are loaded, which is
                                // the most memory this class asks for at once.
                                InitGarbageCollection();

                                // Unlike CompareLogic, the keys are not ordered by date: origin is
                                // the base item and destination is the chosen partner, exactly as
                                // given.
                                Project.ProjectItems.ForEach(p =>
                                {
                                    var child = p.Find(c => c.FileRef == CompareBaseItem.Key);
                                    if (child != null)
                                    {
                                        originProjectItem = child as EvvavanProjectItem;
                                    }
                                });

                                Project.ProjectItems.ForEach(p =>
                                {
                                    var child = p.Find(c => c.FileRef == CompareWithItem.Key);
                                    if (child != null)
                                    {
                                        destinationProjectItem = child as EvvavanProjectItem;
                                    }
                                });

                                // A file missing from the tree ends here with only a log entry and
                                // no message.
                                if (originProjectItem == null || destinationProjectItem == null)
                                {
                                    mvLogger.Error(string.Format("Could not find one of the project items. Origin: {0}, Destination: {1}", CompareBaseItem, CompareWithItem));
                                    return;
                                }
                                else
                                {
                                    // Both loads below read their binaries from this database
                                    // instance.
                                    using (var db = dbManager.CreateInstance(Project.FilePath))
                                    {
                                        // Nothing is computed here. The chosen pair of file refs
                                        // is written into the project, and then the 3D comparison
                                        // window opens modally on the UI thread, owned by the main
                                        // window.
                                        Action startComparison = () =>
                                        {
                                            projectManager.EditProject((project) =>
                                            {
                                                project.OriginalComparisonElement = originProjectItem.Node.FileRef;
                                                project.DestinationComparisonElement = destinationProjectItem.Node.FileRef;
                                            });

                                            // Show the 3d comparison window
                                            this.Dispatch(() =>
                                            {
                                                // Owned by the main window, so it stays in front of
                                                // it.
                                                var compareWindow = new IfcCompare3dWindow()
                                                {
                                                    Owner = Application.Current.MainWindow
                                                };
                                                // When the window closes, every ComparisonModel in
                                                // the tree is cleared and memory collected,
                                                // releasing both loaded stores.
                                                compareWindow.Closed += (sender, args) =>
                                                {
                                                    Project.ProjectItems.ForEach(p =>
                                                    {
                                                        p.Iterate(c =>
                                                        {
                                                            c.ComparisonModel = null;
                                                        });
                                                    });
                                                    InitGarbageCollection();
                                                };
                                                compareWindow.ShowDialog();
                                            });
                                        };

                                        // Same load order as CompareLogic, but createGeometry is
                                        // true because the window shows the models in 3D.
                                        if (originProjectItem.Node.ComparisonModel == null)
                                        {
                                            // The destination load happens inside this callback,
                                            // so origin is always ready before the destination
                                            // starts.
                                            OpenIfcFromDbLogic(db, originProjectItem, true, (originModel, filePath) =>
                                            {
                                                if (originModel == null)
                                                {
                                                    mvLogger.Error("IFC Model for Origin not received during comparison.");
                                                    this.Dispatch(() =>
                                                    {
                                                        Xceed.Wpf.Toolkit.MessageBox.Show(lang.ComparisonErrorDesc, lang.ComparisonError);
                                                    });
                                                    return;
                                                }

                                                originProjectItem.Node.ComparisonModel = originModel;

                                                if (destinationProjectItem.Node.ComparisonModel == null)
                                                {
                                                    OpenIfcFromDbLogic(db, destinationProjectItem, true, (destModel, filePathStr) =>
                                                    {
                                                        if (destModel == null)
                                                        {
                                                            mvLogger.Error("IFC Model for Destination not received during comparison.");
                                                            this.Dispatch(() =>
                                                            {
                                                                Xceed.Wpf.Toolkit.MessageBox.Show(lang.ComparisonErrorDesc, lang.ComparisonError);
                                                            });
                                                            return;
                                                        }

                                                        destinationProjectItem.Node.ComparisonModel = destModel;
                                                        startComparison();
                                                    });
                                                }
                                                else
                                                {
                                                    startComparison();
                                                }
                                            });
                                        }
                                        else
                                        {
                                            // Origin is already loaded; only the destination may
                                            // still need opening.
                                            if (destinationProjectItem.Node.ComparisonModel == null)
                                            {
                                                OpenIfcFromDbLogic(db, destinationProjectItem, true, (destModel, filePath) =>
                                                {
                                                    if (destModel == null)
                                                    {
                                                        mvLogger.Error("IFC Model for Destination not received during comparison.");
                                                        this.Dispatch(() =>
                                                        {
                                                            Xceed.Wpf.Toolkit.MessageBox.Show(lang.ComparisonErrorDesc, lang.ComparisonError);
                                                        });
                                                        return;
                                                    }

                                                    destinationProjectItem.Node.ComparisonModel = destModel;
                                                    startComparison();
                                                });
                                            }
                                            else
                                            {
                                                startComparison();
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                // Errors are logged under the "CompareLogic" tag, shared with the
                                // list comparison.
                                mvLogger.LogException(exception, "CompareLogic");
                                Messenger.Default.Send(new NotificationMessage(this, exception, MessagingConstants.SendErrorReportInitiated));
                            }

                            return;
                        }
                    }

                    // Reached when either compare key is null.
                    this.Dispatch(() =>
                    {
                        Xceed.Wpf.Toolkit.MessageBox.Show(lang.ComparisonErrorDisplayModel, lang.ComparisonError);
                    });
                }
            });
        }

        /// <summary>
        /// Import IFC file logic
        /// </summary>
        [Eligibility(EligibilityAction.ModalFail, Criteria = EligibilityCriteria.ProjectItemCount, CriteriaParameter = "2", ResourceKey = "EligibleProjectItemCountError")]
        private void ImportIfcLogic(EvvavanProjectItem projectItem)
        {
            // The item arrives through the ImportIfcInitated message. Node.FilePath points at the
            // file on disk, and Metadata.Name names the target branch.
            var fileInfo = new FileInfo(projectItem.Node.FilePath);

            // Queued on the UI dispatcher at Send priority, so the open and the modal window start
            // from the UI thread.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
            {
                // Broken into multiple steps - 1) open ifc from disk (incl. geometry)
                this.OpenIfcLogic(fileInfo.FullName, true, (model) =>
                {
                    // A cancelled or failed open adds nothing to the project.
                    if (model == null)
                    {
                        mvLogger.Warn("IFC model not received from " + fileInfo.FullName + ", either because of cancellation or an error.");
                        return;
                    }

                    mvLogger.Debug("IFC model received for " + fileInfo.FullName + ", adding item to project.");
                    // 2) Import Ifc into the current project, add to tree and persist it
                    var fileRef = Guid.NewGuid().ToString("N");

                    // A fresh id in Guid format "N" (32 hex digits) becomes the file's key in
                    // LiteDB file storage when the project is next saved.
                    projectItem.Node.FileRef = fileRef;
                    // The extension fixes the stored format. SaveProjectLogic writes IfcZip for
                    // ".ifczip" and Xbim otherwise, and OpenIfcFromDbLogic names its temp copy
                    // with it.
                    projectItem.Node.Extension = appConfigurator.Settings.CompressIfcs ? ".ifczip" : ".xbim";
                    // The model stays in memory because no binary is stored yet. The next save
                    // writes it from this IfcModel.
                    projectItem.Node.IfcModel = model;
                    // Branches are top-level items grouped by Metadata.Name. The imported item is
                    // added under the branch with that name.
                    var branch = projectItem.Metadata.Name;
                    var parent = Project.ProjectItems.FirstOrDefault(p => p.Metadata.Name == branch);
                    // An existing branch receives the item as a child. An unknown name creates a
                    // new branch holding only this item.
                    if (parent != null)
                    {
                        parent.AddChild(projectItem);
                    }
                    else
                    {
                        var newProjectItem = new EvvavanProjectItem();
                        newProjectItem.Metadata = new EvvavanProjectItemMetadata()
                        {
                            Name = branch
                        };
                        newProjectItem.Children.Add(projectItem);
                        Project.ProjectItems.Add(newProjectItem);
                    }

                    // LastOpenedFile points at the import, so reopening the project shows it
                    // first.
                    projectManager.EditProject((project) =>
                    {
                        project.LastOpenedFile = fileRef;
                        project.HasChanges = true;
                    });
                    // 3) Display the model
                    SwitchDisplayModel(model, () =>
                    {
                        Messenger.Default.Send(new NotificationMessage(this, MessagingConstants.ProjectItemAdded));
                        this.RaisePropertyChanged("Title");
                        RaisePropertyChanged("CurrentItem");

                        RaisePropertyChanged("OpenCompareEnabled");

                        RaisePropertyChanged("ProjectItems");
                        RaisePropertyChanged("Project");
                        // With autosave on, the import is written at once, which also uploads the
                        // new binary.
                        CheckAutosave();

                        // Set after the switch, because SwitchDisplayModel clears
                        // CurrentProjectItem on its worker.
                        CurrentProjectItem = projectItem;
                        Raise3dTitleChanged();

                        // FirstImport is set when the project has exactly one file after this
                        // import.
                        if (Project.ProjectFiles.Count == 1)
                        {
                            FirstImport = true;
                        }
                    });
                });
            }));
        }

        /// <summary>
        /// Switch display model
        /// </summary>
        /// <param name="model">Model to display</param>
        private void SwitchDisplayModel(IfcStore model, Action loadCompleted)
        {
            // Hidden elements belong to the outgoing model, so they are cleared before the switch.
            Messenger.Default.Send(new NotificationMessage(MessagingConstants.ClearHiddenElementsInitiated));
            // Runs on a worker so the modal progress window shows during the switch. The
            // assignments and notifications below are raised from the worker thread.
            bkWorker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            bkWorker.DoWork += (s, workerArgs) =>
            {
                var worker = s as BackgroundWorker;

                worker.ReportProgress(0, lang.XbimIfcBuilding);

                // Selection, displayed item and comparison are cleared on every switch. Callers
                // that want a current item must set it in loadCompleted.
                CurrentItem = null;
                CurrentProjectItem = null;
                CurrentComparison = null;
                RaisePropertyChanged("CurrentItem");
                RaisePropertyChanged("CurrentProjectItem");
                RaisePropertyChanged("CurrentComparison");

                // A null model empties the viewer. Closing, deleting the displayed item and
                // reloading from the database use it that way.
                CurrentModel = model;
                RaisePropertyChanged("CurrentModel");

                // Tells listeners the display has changed, after CurrentModel already holds the
                // new store.
                Messenger.Default.Send(new NotificationMessage(MessagingConstants.NewElementDisplayed));
            };
            bkWorker.RunWorkerCompleted += (s, completedArgs) =>
            {
                // Collection runs after the previous store has been released by the switch, and
                // before the caller's continuation.
                InitGarbageCollection();
                loadCompleted();
            };
            bkWorker.DoWorkWithModal(false, true);
        }

        /// <summary>
        /// Save project logic
        /// </summary>
        [Eligibility(EligibilityAction.SilentFail, Criteria = EligibilityCriteria.Activated)]
        private void SaveProjectLogic(Action<bool> saveCompleted)
        {
            // When not eligible, the save is skipped but reported as success. Callers chained on
            // it, such as compare, import and open saved comparison, then carry on.
            if (!lingManager.CheckEligible(GetType(), "SaveProjectLogic"))
            {
                saveCompleted(true);
                return;
            }
            // The exception is captured as a local because DoWork catches it itself. The
            // completion handler reads it to send the error report.
            Exception exception = null;
            var hasError = false;
            bkWorker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            bkWorker.DoWork += (s, workerArgs) =>
            {
                var worker = s as BackgroundWorker;

                // Result starts false, so an exception caught below reports failure to
                // saveCompleted.
                workerArgs.Result = false;

                worker.ReportProgress(0, lang.SaveProjectWpPreparingProject);
                // Project.FilePath is the target database. Save As changes it before calling this
                // method.
                var projFile = new FileInfo(Project.FilePath);

                try
                {
                    mvLogger.Debug("Initiating project saving of project " + Project.Name + " targeted at " + Project.FilePath + "...");

                    // The database instance is created at Project.FilePath and disposed when the
                    // reconciliation and uploads below are done.
                    using (var db = dbManager.CreateInstance(Project.FilePath))
                    {
                        worker.ReportProgress(0, lang.SaveProjectWpPreparingProject);

                        mvLogger.Debug("Inserting project object into DB...");
                        // The project document is written first, so it is stored even before the
                        // files are reconciled.
                        db.GetCollection<EvvavanProject>().Upsert(Project);

                        // Stored binaries nobody references are deleted. A file survives if any
                        // node in any branch has its id as FileRef, or any comment has it as
                        // PictureRef.
                        var storedFiles = db.FileStorage.FindAll().ToList();

                        for (int i = 0; i < storedFiles.Count; i++)
                        {
                            var dbFile = storedFiles[i];
                            // Progress is the loop fraction as a truncated percent. With 8 stored
                            // files, i = 3 reports (3/8)*100 = 37.5, truncated to 37; i = 0 gives
                            // 0 directly.
                            worker.ReportProgress(i == 0 ? 0 : (int)((i / (double)storedFiles.Count) * 100), lang.SaveProjectWpPreparingProject);

                            bool exists = false;
                            Project.ProjectItems.ForEach(p =>
                            {
                                p.Iterate(c =>
                                {
                                    if (c.FileRef == dbFile.Id)
                                    {
                                        exists = true;
                                    }
                                });
                            });

                            // Comment pictures share the same file storage, so they are checked
                            // before a file is deleted.
                            if (!exists)
                            {
                                Project.Comments.ForEach(c =>
                                {
                                    if (c.PictureRef == dbFile.Id)
                                    {
                                        exists = true;
                                    }
                                });
                            }

                            if (!exists)
                            {
                                // Deleted by id. This is how removed items and branches lose their
                                // binaries on the next save.
                                db.FileStorage.Delete(dbFile.Id);
                            }
                        }
                        worker.ReportProgress(100, lang.SaveProjectWpPreparingProject);

                        worker.ReportProgress(0, lang.SaveProjectWpPreparingIfcs);
                        // Second pass: a binary is uploaded for each node whose FileRef has no
                        // stored file yet. A file that is already stored is left as it is.
                        for (int i = 0; i < Project.ProjectItems.Count; i++)
                        {
                            var branch = Project.ProjectItems[i];
                            // Progress is by branch: with 4 branches, i = 1 reports 25.
                            worker.ReportProgress(i == 0 ? 0 : (int)((i / (double)Project.ProjectItems.Count) * 100), lang.SaveProjectWpPreparingIfcs);

                            // Iterate visits every node of the branch, so files at any depth under
                            // it are saved.
                            branch.Iterate((projectFile) =>
                            {
                                mvLogger.Debug("Inserting project file item " + projectFile.Name + " with ID " + projectFile.FileRef + " into DB...");
                                // Only save when changed.
                                if (!db.FileStorage.Exists(projectFile.FileRef))
                                {
                                    // A node with no FileRef gets a new id before it is uploaded.
                                    if (projectFile.FileRef == null)
                                    {
                                        projectFile.FileRef = Guid.NewGuid().ToString("N");
                                    }

                                    // A node without a model cannot be written. The user is warned
                                    // and this node is skipped without marking the save as failed.
                                    if (projectFile.IfcModel == null)
                                    {
                                        mvLogger.Error("Project file " + projectFile.Name + " has no Ifc Store present. Blocking project saving");
                                        this.Dispatch(() =>
                                        {
                                            Xceed.Wpf.Toolkit.MessageBox.Show(lang.SaveProjectWpBlockerError, lang.SaveProjectError);
                                        });
                                        return;
                                    }

                                    try
                                    {
                                        mvLogger.Debug("Creating temp file and inserting IFCZIP content into it...");
                                        // GetTempFileName creates an empty .tmp file. SaveAs
                                        // writes the model beside it under the node's extension,
                                        // and both files are removed after the upload.
                                        var tempFile = Path.GetTempFileName();
                                        // The format follows the node's extension, given at import
                                        // from the compression setting, since opening reads the
                                        // stored file by that extension.
                                        projectFile.IfcModel.SaveAs(tempFile, projectFile.Extension == ".ifczip" ? IfcStorageType.IfcZip : IfcStorageType.Xbim);

                                        // The upload reads the path with the node's extension in
                                        // place of ".tmp", where SaveAs has written the file.
                                        var savedPath = tempFile.Replace(".tmp", projectFile.Extension);
                                        // The saved file is read back and streamed into file
                                        // storage.
                                        using (var savedFile = File.OpenRead(savedPath))
                                        {
                                            db.FileStorage.Upload(projectFile.FileRef, projectFile.Name, savedFile);
                                        }

                                        // Both the empty .tmp file and the written file are
                                        // removed.
                                        File.Delete(tempFile);
                                        File.Delete(savedPath);

                                        mvLogger.Debug("Project file " + projectFile.Name + " has been inserted into DB.");
                                    }
                                    catch (Exception e)
                                    {
                                        mvLogger.LogException(e, "Could not save project file " + projectFile.Name);
                                        // The failure is recorded and the loop goes on with the
                                        // next node, so one bad file does not stop the others.
                                        exception = e;
                                        hasError = true;
                                    }
                                }
                            });
                        }
                        worker.ReportProgress(100, lang.SaveProjectWpPreparingIfcs);
                    }

                    // Reached when the loop finishes. A per-file failure recorded above makes
                    // the save fail, so callers do not go on as if every file were stored.
                    workerArgs.Result = !hasError;
                }
                catch (Exception e)
                {
                    mvLogger.LogException(e, "SaveProjectLogic");
                    exception = e;
                    hasError = true;
                }
            };
            bkWorker.RunWorkerCompleted += (s, completedArgs) =>
            {
                // An error report goes out only for a recorded exception.
                if (hasError && exception != null)
                {
                    Messenger.Default.Send(new NotificationMessage(this, exception, MessagingConstants.SendErrorReportInitiated));
                }

                // On success, HasChanges is cleared, the path is added to recent files and the
                // title loses its "*".
                if ((bool)completedArgs.Result)
                {
                    Project.HasChanges = false;

                    // The project's name and path go into recent files, so a project saved under a
                    // new path is listed there too.
                    RefreshRecentFiles(Project.Name, Project.FilePath);
                    RaisePropertyChanged("Project");
                    RaisePropertyChanged("ProjectOpened");
                    RaisePropertyChanged("Title");
                    Raise3dTitleChanged();
                }

                // saveCompleted runs on every completion, with the same flag that decided the
                // refresh above.
                saveCompleted((bool)completedArgs.Result);
            };

            // Shows the modal progress window while the save runs.
            bkWorker.DoWorkWithModal(false, true);
        }

        /// <summary>
        /// Save as project logic
        /// </summary>
        [Eligibility(EligibilityAction.ModalFail, Criteria = EligibilityCriteria.Activated, ResourceKey = "EligibleSaveProjectError")]
        private void SaveProjectAsLogic()
        {
            // A non-eligible call ends here, before any dialog is shown.
            if (!lingManager.CheckEligible(GetType(), "SaveProjectAsLogic"))
            {
                return;
            }
            var saveDialog = new SaveFileDialog
            {
                Filter = lang.FileDialogEvvavan + "|*.bmc",
                Title = lang.FileDialogSaveProjectAs
            };
            // Everything runs after the file is chosen, so cancelling the dialog changes nothing.
            saveDialog.FileOk += (sender, e) =>
            {
                var fileInfo = new FileInfo((sender as SaveFileDialog).FileName);

                mvLogger.Debug("Saving Project " + Project.Name + " targeted at " + Project.FilePath + " as new project file targeted at " + fileInfo.FullName + "...");
                // Queued on the UI dispatcher at Send priority, so the dialog finishes before the
                // copy starts.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
                {
                    try
                    {
                        // An existing target is deleted so that a fresh database is created there.
                        if (fileInfo.Exists)
                        {
                            mvLogger.Warn("Specified target " + fileInfo.FullName + " already exists, deleting...");
                            fileInfo.Delete();
                        }

                        mvLogger.Debug("Transferring already serialized IFC binaries from the old DB into the new...");
                        // Every stored binary is copied into the new database under its old id and
                        // file name, so FileRef links keep working. The project document itself is
                        // written by the normal save afterwards.
                        using (var oldDb = dbManager.CreateInstance(Project.FilePath))
                        {
                            using (var newDb = dbManager.CreateInstance(fileInfo.FullName))
                            {
                                // Copy all the files.
                                foreach (var fileInfoItem in oldDb.FileStorage.FindAll())
                                {
                                    using (var fileStream = oldDb.FileStorage.OpenRead(fileInfoItem.Id))
                                    {
                                        newDb.FileStorage.Upload(fileInfoItem.Id, fileInfoItem.Filename, fileStream);
                                    }
                                }
                            }
                        }

                        mvLogger.Debug("Changing project path...");
                        // FilePath is switched before saving, so SaveProjectLogic writes into the
                        // new database and prunes stale binaries there.
                        Project.FilePath = fileInfo.FullName;

                        mvLogger.Debug("Continuing with normal save procedure...");
                        // The save result is not awaited. Title and recent files are refreshed by
                        // the save itself on success.
                        SaveProjectLogic(completed => { return; });
                    }
                    catch (Exception ex)
                    {
                        // Copy failures are logged and reported, and the save is skipped, so the
                        // project keeps its old path.
                        mvLogger.LogException(ex, "SaveProjectAsLogic");
                        Messenger.Default.Send(new NotificationMessage(this, ex, MessagingConstants.SendErrorReportInitiated));
                    }
                }));
            };
            saveDialog.ShowDialog();
        }

        /// <summary>
        /// Open project logic
        /// </summary>
        /// <param name="filePath"></param>
        private void OpenProjectLogic(string filePath = null)
        {
            // Runs only after the current project has closed successfully, and loads the project
            // document from the chosen database.
            Action<string, string> openProject = (name, path) =>
            {
                mvLogger.Debug("Opening project from " + filePath + "...");
                try
                {
                    using (var db = dbManager.CreateInstance(path))
                    {

                        // The first project document in the database is taken. An empty collection
                        // makes First throw, which the catch below reports.
                        var loadedProject = db.GetCollection<EvvavanProject>().FindAll().First();
                        // Without activation, a project with more than two files is refused. For
                        // example, three files show the trial error; nothing opens and the file is
                        // not added to recent files.
                        if (!lingManager.IsActivated && loadedProject.ProjectFiles.Count > 2)
                        {
                            this.Dispatch(() =>
                            {
                                Xceed.Wpf.Toolkit.MessageBox.Show(lang.OpenProjectErrorTrialFileCount, lang.OpenProjectError);
                            });
                            return;
                        }
                        Project = loadedProject;
                        // FilePath is reset to where the file was actually found, so saves go to
                        // this database rather than to the path stored in the document.
                        Project.FilePath = path;
                        var ifcFiles = db.FileStorage.FindAll();
                        // The project shows a file at once when it has a last opened file or any
                        // stored binary.
                        if (!string.IsNullOrEmpty(Project.LastOpenedFile) || ifcFiles.Any())
                        {
                            // The last opened file is preferred; otherwise the first stored file's
                            // id is used.
                            var fileRef = Project.LastOpenedFile ?? ifcFiles.First().Id;

                            mvLogger.Debug("Opening project item " + fileRef + " after opening the project...");

                            // Loads the file with geometry and displays it; an id that matches no
                            // node does nothing.
                            OpenProjectItemLogic(fileRef);
                        }

                        // The IFC menu is opened once a project is loaded.
                        if (!IfcMenuVisible)
                        {
                            IfcMenuVisible = true;
                        }

                        if (Project.Comments != null)
                        {
                            // Comments by this user, matched by UserId, take the user's current
                            // UserName. The rename goes through EditProject, the way other project
                            // edits are made.
                            bool usernameChanged = false;
                            Project.Comments.ForEach((c) =>
                            {
                                if (c.UserId == appConfigurator.Settings.UserId && c.UserName != appConfigurator.Settings.UserName)
                                {
                                    usernameChanged = true;
                                }
                            });

                            if (usernameChanged)
                            {
                                // Edited only when at least one name differs, so a project whose
                                // names already match is not touched.
                                projectManager.EditProject((project) =>
                                {
                                    foreach (var comment in project.Comments)
                                    {
                                        if (comment.UserId == appConfigurator.Settings.UserId)
                                        {
                                            comment.UserName = appConfigurator.Settings.UserName;
                                        }
                                    }
                                });
                            }
                        }
                        else
                        {
                            // A project without a comment list gets an empty one, since
                            // SaveProjectLogic runs ForEach over Comments.
                            Project.Comments = new List<EvvavanProjectComment>();
                        }

                        RaisePropertyChanged("Project");
                        RaisePropertyChanged("ProjectOpened");
                        RaisePropertyChanged("Title");
                        Raise3dTitleChanged();

                        RaisePropertyChanged("OpenCompareEnabled");

                        RaisePropertyChanged("ProjectItems");

                        RaisePropertyChanged("IfcMenuClickable");
                        RaisePropertyChanged("IfcMenuVisible");
                    }
                    mvLogger.Info("Project has been opened from " + filePath + ".");
                }
                catch (Exception exception)
                {
                    mvLogger.LogException(exception, "OpenProjectLogic");
                    Messenger.Default.Send(new NotificationMessage(this, exception, MessagingConstants.SendErrorReportInitiated));
                    return;
                }

                // Reached only on success. Failures and the trial refusal return earlier.
                RefreshRecentFiles(name, path);
            };
            // Without a path the user picks one in a dialog; with a path, as from the recent-file
            // message, the file is opened directly. Both routes queue the close-and-open on the
            // dispatcher.
            if (string.IsNullOrEmpty(filePath))
            {
                var dialog = new OpenFileDialog
                {
                    Filter = lang.FileDialogEvvavan + "|*.bmc",
                    Title = lang.FileDialogOpenProject
                };
                // The path is checked in FileOk, and the close-and-open runs only for an existing
                // file.
                dialog.FileOk += (sender, e) =>
                {
                    var fileInfo = new FileInfo((sender as OpenFileDialog).FileName);
                    // A file missing at the chosen path is reported and its entry is dropped from
                    // recent files, matched by full path.
                    if (fileInfo.Exists)
                    {
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
                        {
                            CloseProjectLogic((result) =>
                            {
                                if (!result) { return; }
                                openProject(fileInfo.Name, fileInfo.FullName);
                            });
                        }));
                    }
                    else
                    {
                        this.Dispatch(() =>
                        {
                            Xceed.Wpf.Toolkit.MessageBox.Show(lang.OpenProjectFileNoLongerExists, lang.OpenProjectError);
                        });
                        // Only the first recent entry with this exact full path is removed.
                        appConfigurator.Edit((settings) =>
                        {
                            var recentFile = settings.ApplicationConfiguration.RecentFiles.FirstOrDefault(r => r.FilePath == fileInfo.FullName);
                            if (recentFile != null)
                            {
                                settings.ApplicationConfiguration.RecentFiles.Remove(recentFile);
                            }
                        });
                    }
                };
                dialog.ShowDialog();
            }
            else
            {
                // Same check as the dialog route, for a path handed in directly.
                var fileInfo = new FileInfo(filePath);
                if (fileInfo.Exists)
                {
                    // Queued so that the close prompt and the open run on the UI thread after the
                    // current message has been handled.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
                    {
                        CloseProjectLogic(result =>
                        {
                            if (!result) { return; }
                            openProject(fileInfo.Name, fileInfo.FullName);
                        });
                    }));

                }
                else
                {
                    this.Dispatch(() =>
                    {
                        Xceed.Wpf.Toolkit.MessageBox.Show(lang.OpenProjectFileNoLongerExists, lang.OpenProjectError);
                    });
                    appConfigurator.Edit((settings) =>
                    {
                        var recentFile = settings.ApplicationConfiguration.RecentFiles.FirstOrDefault(r => r.FilePath == fileInfo.FullName);
                        if (recentFile != null)
                        {
                            settings.ApplicationConfiguration.RecentFiles.Remove(recentFile);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Open project item
        /// </summary>
        /// <param name="id">Project ID</param>
        private void OpenProjectItemLogic(string id)
        {
            // Project must be open: its Name, FilePath and ProjectItems are read without null
            // checks.
            mvLogger.Info("Opening project item " + id + " from project " + Project.Name + " at " + Project.FilePath);

            using (var db = dbManager.CreateInstance(Project.FilePath))
            {
                EvvavanProjectItem projectItem = null;
                // Every branch is searched; if several branches hold the id, the last match wins.
                Project.ProjectItems.ForEach((p) => {
                    var child = p.Find((c) => c.FileRef == id);
                    if (child != null)
                    {
                        projectItem = child as EvvavanProjectItem;
                    }
                });

                // An id that matches no node does nothing.
                if (projectItem != null)
                {
                    // A model already in memory with geometry is shown directly. Otherwise every
                    // stored model is closed and the item is reloaded from the database with
                    // geometry.
                    if (projectItem.Node.IfcModel != null && !projectItem.Node.IfcModel.GeometryStore.IsEmpty)
                    {
                        SwitchDisplayModel(projectItem.Node.IfcModel, () =>
                        {
                            CurrentProjectItem = projectItem;
                            // LastOpenedFile is set directly on the project, so opening the
                            // project next time shows this file first.
                            Project.LastOpenedFile = id;
                            RaisePropertyChanged("Title");
                            Raise3dTitleChanged();
                        });

                        // After the switch starts, all other stored models are released so only
                        // the displayed one stays in memory.
                        Project.ProjectItems.ForEach(p =>
                        {
                            p.Iterate(c =>
                            {
                                // Other in-memory models are closed and dropped only when their
                                // binary is stored. Unsaved imports keep their models, because
                                // saving needs them.
                                if (c.FileRef != id && db.FileStorage.FindById(c.FileRef) != null)
                                {
                                    c.IfcModel?.Close();
                                    c.IfcModel = null;
                                }
                            });
                        });
                        // Collection follows the release of the other stores.
                        InitGarbageCollection();
                        return;
                    }
                    else
                    {
                        // The view is emptied first, so no released store remains on display.
                        SwitchDisplayModel(null, () =>
                        {
                            CurrentProjectItem = null;
                            RaisePropertyChanged("Title");
                            Raise3dTitleChanged();
                        });

                        // Covers every node in every branch, including the target item.
                        Project.ProjectItems.ForEach(p =>
                        {
                            p.Iterate(c =>
                            {
                                // All models backed by a stored binary are closed and dropped,
                                // including this item's own, and it is reloaded below.
                                if (db.FileStorage.FindById(c.FileRef) != null)
                                {
                                    c.IfcModel?.Close();
                                    c.IfcModel = null;
                                }
                            });
                        });

                        InitGarbageCollection();

                        // Reloaded with geometry; on cancel or failure the view stays empty and
                        // only a warning is logged.
                        OpenIfcFromDbLogic(db, projectItem, true, (model, filePath) =>
                        {
                            if (model == null)
                            {
                                mvLogger.Warn("IFC model for project item " + id + " was not received, either because of cancellation or an error");
                                return;
                            }

                            mvLogger.Info("IFC model for project item " + id + " was received, processing...");
                            // Every node with this FileRef gets the model, not only projectItem.
                            Project.ProjectItems.ForEach(p =>
                            {
                                p.Iterate(c =>
                                {
                                    if (c.FileRef == id)
                                    {
                                        c.IfcModel = model;
                                    }
                                });
                            });

                            // CurrentProjectItem and LastOpenedFile are set only after the switch,
                            // which clears them on its worker.
                            SwitchDisplayModel(model, () =>
                            {
                                CurrentProjectItem = projectItem;
                                Project.LastOpenedFile = id;
                                RaisePropertyChanged("Title");
                                Raise3dTitleChanged();
                            });
                            // Collection runs straight after the switch is started.
                            InitGarbageCollection();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Delete a whole project branch
        /// </summary>
        /// <param name="branch"></param>
        private void DeleteBranchLogic(string branch)
        {
            try
            {
                // Only Yes deletes. No, Cancel and any other result only log the refusal.
                var result = Xceed.Wpf.Toolkit.MessageBox.Show(lang.DeleteBranchConfirm, lang.DeleteBranch, MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Warning, MessageBoxResult.Cancel);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // Branches are matched by Metadata.Name. An unknown name deletes nothing
                        // and sends no notifications.
                        var projectBranch = Project.ProjectItems.FirstOrDefault(p => p.Metadata.Name == branch);
                        var displayedIsInside = false;
                        if (projectBranch != null)
                        {
                            // Checked before removal, while the displayed item can still be found
                            // in the branch.
                            projectBranch.Iterate(p =>
                            {
                                if (p.FileRef == CurrentProjectItem?.Node.FileRef)
                                {
                                    displayedIsInside = true;
                                }
                            });
                            mvLogger.Debug("Deleting project branch " + branch + "...");
                            // The branch is removed through EditProject and the project is marked
                            // as changed. Its binaries stay in the database until the next save
                            // prunes them.
                            projectManager.EditProject((project) =>
                            {
                                project.ProjectItems.Remove(projectBranch);
                                project.HasChanges = true;
                            });

                            // The view is cleared only when the displayed file was in the deleted
                            // branch.
                            if (displayedIsInside)
                            {
                                // LastOpenedFile is cleared when it equals the displayed file, so
                                // a later open does not look for a removed item.
                                if (Project.LastOpenedFile == CurrentProjectItem?.Node.FileRef)
                                {
                                    Project.LastOpenedFile = null;
                                }

                                Messenger.Default.Send(new NotificationMessage(MessagingConstants.ClearHiddenElementsInitiated));
                                CurrentProjectItem = null;
                                // Empties the viewer; its worker also clears the selection and the
                                // comparison.
                                SwitchDisplayModel(null, () => { return; });
                                RaisePropertyChanged("CurrentModel");
                                RaisePropertyChanged("CurrentItem");
                            }

                            // Sent after the removal so listeners see the tree without the branch.
                            Messenger.Default.Send(new NotificationMessage(this, MessagingConstants.ProjectItemRemoved));
                            RaisePropertyChanged("Title");
                            Raise3dTitleChanged();

                            RaisePropertyChanged("OpenCompareEnabled");

                            RaisePropertyChanged("ProjectItems");
                            RaisePropertyChanged("Project");
                            // With autosave on, the removal is written at once, and that save
                            // deletes the branch's binaries from the database because nothing
                            // references them any more.
                            CheckAutosave();

                            mvLogger.Info("Project branch " + branch + " removed from project.");
                        }
                        break;
                    case MessageBoxResult.No:
                    case MessageBoxResult.Cancel:
                    // Any answer other than Yes ends up here, including closing the box.
                    default:
                        mvLogger.Debug("User cancelled the deletion of branch " + branch);
                        break;

                }
            }
            catch (Exception e)
            {
                mvLogger.LogException(e, "DeleteBranchLogic");
                Messenger.Default.Send(new NotificationMessage(this, e, MessagingConstants.SendErrorReportInitiated));
            }
        }

        /// <summary>
        /// Delete file from project
        /// </summary>
        /// <param name="fileRef">Ifc file ID</param>
        private void DeleteProjectItemLogic(string fileRef)
        {
            try
            {
                var result = Xceed.Wpf.Toolkit.MessageBox.Show(lang.ProjectItemDeleteConfirm, lang.ProjectItemDelete, MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Warning, MessageBoxResult.Cancel);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        
                        EvvavanProjectItem projectItem = null;
                        EvvavanProjectItem parent = null;
                        // The parent branch is remembered so the item can be taken out of its
                        // Children list.
                        Project.ProjectItems.ForEach(p =>
                        {
                            var child = p.Find(c => c.FileRef == fileRef);
                            if (child != null)
                            {
                                parent = p;
                                projectItem = child as EvvavanProjectItem;
                            }
                        });

                        if (projectItem != null)
                        {
                            mvLogger.Debug("Deleting project item " + projectItem.Node.Name + " with id " + projectItem.Node.FileRef + "...");

                            // The item is removed from its parent's children directly; the parent
                            // branch stays even if it becomes empty.
                            parent.Children.Remove(projectItem);
                            // Comparisons that use this file as origin or destination are removed
                            // with it, and the project is marked as changed.
                            projectManager.EditProject((project) =>
                            {
                                if (project.ProjectComparisons != null)
                                {
                                    // Matches are copied with ToList before removal, since
                                    // removing from the list while enumerating it directly would
                                    // throw.
                                    using (var comparisonItems = project.ProjectComparisons.Where((p) => p.OriginFileRef == fileRef || p.DestinationFileRef == fileRef).ToList().GetEnumerator())
                                    {
                                        while (comparisonItems.MoveNext())
                                        {
                                            project.ProjectComparisons.Remove(comparisonItems.Current);
                                        }
                                    }
                                }
                                project.HasChanges = true;
                            });

                            // Reference equality with the displayed item decides whether the view
                            // is cleared.
                            if (CurrentProjectItem == projectItem)
                            {
                                Messenger.Default.Send(new NotificationMessage(MessagingConstants.ClearHiddenElementsInitiated));
                                CurrentProjectItem = null;
                                SwitchDisplayModel(null, () => { return; });
                                RaisePropertyChanged("CurrentModel");
                                RaisePropertyChanged("CurrentItem");
                            }

                            // Cleared so that reopening the project does not try to show a removed
                            // file.
                            if (Project.LastOpenedFile == projectItem.Node.FileRef)
                            {
                                Project.LastOpenedFile = null;
                            }

                            Messenger.Default.Send(new NotificationMessage(this, MessagingConstants.ProjectItemRemoved));
                            RaisePropertyChanged("Title");
                            Raise3dTitleChanged();

                            RaisePropertyChanged("OpenCompareEnabled");

                            RaisePropertyChanged("ProjectItems");
                            RaisePropertyChanged("Project");
                            // With autosave on, the save prunes the item's binary from the
                            // database.
                            CheckAutosave();

                            mvLogger.Info("Project item " + projectItem.Node.Name + " with id " + projectItem.Node.FileRef + " removed from project.");
                            
                        }
                        break;
                    case MessageBoxResult.No:
                    case MessageBoxResult.Cancel:
                    default:
                        mvLogger.Debug("User cancelled the deletion of project item " + fileRef);
                        break;

                }
            }
            catch(Exception e)
            {
                mvLogger.LogException(e, "DeleteProjectItemLogic");
                Messenger.Default.Send(new NotificationMessage(this, e, MessagingConstants.SendErrorReportInitiated));
            }
        }
        #endregion
        #region Other

        /// <summary>
        /// Log file to recent files logic
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="filePath">File path</param>
        private void RefreshRecentFiles(string fileName, string filePath)
        {
            // Recent files are stored in the app configuration, which persists across projects.
            appConfigurator.Edit((settings) =>
            {
                // Entries are unique by path. A file already listed keeps its old name and
                // position.
                if (settings.ApplicationConfiguration.RecentFiles.All(r => r.FilePath != filePath))
                {
                    mvLogger.Debug("Adding " + fileName + " (" + filePath + ") to recent files.");

                    settings.ApplicationConfiguration.RecentFiles.Add(new RecentFile()
                    {
                        FileName = fileName,
                        FilePath = filePath
                    });
                }
            });
        }

        /// <summary>
        /// Autosave if enabled
        /// </summary>
        private void CheckAutosave()
        {
            // The save result is ignored; callers do not wait for it.
            if (appConfigurator.Settings.ApplicationConfiguration.AutoSave)
            {
                SaveProjectLogic((result) => { return; });
            }
        }

        /// <summary>
        /// Force a garbage collection
        /// </summary>
        private void InitGarbageCollection()
        {
            // Forces a blocking collection of all generations, so the memory of released IFC
            // stores is reclaimed between large loads.
            GC.Collect();
        }

        /// <summary>
        /// Hide an elemnent logic
        /// </summary>
        private void HideSelectedElementLogic()
        {
            if (CurrentItem != null)
            {
                // The current item's entity label is sent in a one-element list to the views that
                // hide elements, and the selection is then cleared.
                Messenger.Default.Send(new NotificationMessage(this, new List<int> { CurrentItem.EntityLabel }, MessagingConstants.HideElementsInitiated));
                CurrentItem = null;
                RaisePropertyChanged("CurrentItem");
            }
        }

        /// <summary>
        /// Initialize ribbon tooltip
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="action">Action</param>
        private void InitRibbonTooltip(string message, Action action)
        {
            // The action runs when RibbonActionClick fires, until CloseRibbonTooltip clears it.
            RibbonTooltip = message;
            RibbonVisible = true;
            // Stored so RibbonActionClick can run it later; the command does nothing while it is
            // null.
            ribbonAction = action;
        }

        /// <summary>
        /// Close ribbon tooltip
        /// </summary>
        private void CloseRibbonTooltip()
        {
            // Clears the text, visibility and action together, so a hidden ribbon keeps no pending
            // action.
            RibbonTooltip = null;
            RibbonVisible = false;
            ribbonAction = null;
        }

        /// <summary>
        /// Resolve current title
        /// </summary>
        private void Raise3dTitleChanged()
        {
            // The 3D title is pushed as a message target rather than through a property change.
            Messenger.Default.Send(new NotificationMessage(this, Title3dViewer, MessagingConstants.Title3dViewerChanged));
        }

        /// <summary>
        /// Resolve title when project changed
        /// </summary>
        private void ProjectmanagerProjectChanged(object sender, EventArgs e)
        {
            // Fired by the project manager; re-raising Project refreshes views bound to the
            // project tree.
            RaisePropertyChanged("Title");
            RaisePropertyChanged("Project");
        }
        
        /// <summary>
        /// Delete all created temporary files when application is closed
        /// </summary>
        private void DeleteTemporaryFiles()
        {
            try
            {
                // Each delete is guarded on its own, so one locked file does not stop the rest.
                foreach (var file in createdTemporaryFiles)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception e)
                    {
                        mvLogger.LogException(e, "DeleteTemporaryFiles");
                    }
                }

                // Some extra xbim files might exist because of exceptions etc.
                foreach (var file in Directory.GetFiles(Path.GetTempPath(), "*.xbim"))
                {
                    try
                    {
                        // This loop covers every .xbim file in the system temp folder, not only
                        // those recorded in createdTemporaryFiles.
                        File.Delete(file);
                    }
                    catch (Exception e)
                    {
                        mvLogger.LogException(e, "DeleteTemporaryFiles");
                    }
                }
            }
            catch (Exception e)
            {
                mvLogger.LogException(e, "DeleteTemporaryFiles");
            }
        }

        #endregion
        #region Commands

        /// <summary>
        /// Register messenger
        /// </summary>
        private void RegisterMessenger()
        {
            mvLogger.Info("Registering messenger...");
            // Registered with this view model as recipient. Every NotificationMessage reaches
            // MessageReceived, which ignores notifications it does not handle.
            Messenger.Default.Register<NotificationMessage>(this, MessageReceived);
        }

        /// <summary>
        /// Message target resolution
        /// </summary>
        /// <param name="message">Message content</param>
        private void MessageReceived(NotificationMessage message)
        {
            // The file path arrives as the message target. An empty or non-string target is
            // ignored.
            if (message.Notification == MessagingConstants.OpenRecentFileInitiated) // Open evvavan project attempt
            {
                var filePath = message.Target as string;
                // OpenFile has no can-execute predicate, so this check passes; the path is opened
                // through OpenProjectLogic rather than through the command.
                if (!string.IsNullOrEmpty(filePath) && OpenFile.CanExecute(filePath))
                {
                    OpenProjectLogic(filePath);
                    return;
                }
            }
            else if (message.Notification == MessagingConstants.OpenProjectItemInitiated) // Open evvavan project item
            {
                var fileRef = message.Target as string;
                // The predicate accepts only ids held by direct children of a branch.
                if (OpenProjectItem.CanExecute(fileRef))
                {
                    OpenProjectItem.Execute(fileRef);
                    return;
                }
            }
            else if (message.Notification == MessagingConstants.WindowClosingInitiated) // Exit sign came from the main window and the evvavan project was closed.
            {
                // On window closing, temp files are deleted and Exit runs only if the project
                // closed. Exit then closes again, finds no project, succeeds and sends
                // ExitInitiated.
                CloseProjectLogic((result) =>
                {
                    if (!result) { return; }
                    DeleteTemporaryFiles();
                    Exit.Execute(null);
                });
                return;
            }
            else if (message.Notification == MessagingConstants.DeleteProjectItemInitiated) // Async delete project item
            {
                var fileRef = message.Target as string;
                if (!string.IsNullOrEmpty(fileRef) && DeleteProjectItem.CanExecute(fileRef))
                {
                    DeleteProjectItem.Execute(fileRef);
                    return;
                }
            }
            else if (message.Notification == MessagingConstants.ImportIfcInitated) // Async import project item
            {
                // A target that is not a project item is ignored.
                var projectItem = message.Target as EvvavanProjectItem;
                if (projectItem != null)
                {
                    ImportIfcLogic(projectItem);
                    return;
                }
            }
            else if (message.Notification == MessagingConstants.DeleteBranchInitated) // Delete whole project branch    
            {
                var branch = message.Target as string;
                if (!string.IsNullOrEmpty(branch))
                {
                    DeleteBranchLogic(branch);
                    return;
                }
            }
            else if (message.Notification == MessagingConstants.ResetViewInitiated) // Close ribbon tooltip
            {
                CloseRibbonTooltip();
                return;
            }
            else if (message.Notification == MessagingConstants.ZoomAndClipSelectedInitiated) // Ribbon tooltip
            {
                // The ribbon's action asks the view to reset with true as the target, while the
                // ResetView command sends false.
                InitRibbonTooltip(message.Target as string, () =>
                {
                    Messenger.Default.Send(new NotificationMessage(this, true, MessagingConstants.ResetViewInitiated));
                });
                return;
            }
            else if (message.Notification == MessagingConstants.ProjectViewerCompareInitiated) // Opened from the projects tree window
            {
                // Target must be a KeyValuePair of file ref and name; any other type makes this
                // unboxing cast throw.
                CompareWithItem = (KeyValuePair<string, string>)message.Target;
                RaisePropertyChanged("CompareWithItem");
                CompareLogic(true);
            }
            else if (message.Notification == MessagingConstants.ProjectViewerOpenSideBySideInitiated) // Compare items by opening them
            {
                CompareWithItem = (KeyValuePair<string, string>)message.Target;
                RaisePropertyChanged("CompareWithItem");
                OpenSideBySideLogic();
            }
            else if (message.Notification == MessagingConstants.ProjectViewerCompare3dInitiated) // Opened from the projects tree window
            {
                CompareWithItem = (KeyValuePair<string, string>)message.Target;
                RaisePropertyChanged("CompareWithItem");
                CompareLogic(true);
            }
            else if (message.Notification == MessagingConstants.ProjectViewerOpenSavedCompareInitiated) // Request to open certain comparison set
            {
                var comparison = (KeyValuePair<string, string>)message.Target;
                // Only the Key, the comparison id, is used.
                OpenSavedComparisonLogic(comparison.Key);
            }
            else if(message.Notification == MessagingConstants.ActivationWindowCloseInitiated) // Request to update title
            {
                // Refreshes the title after the activation window closes, so the brand or trial
                // brand follows the new state.
                RaisePropertyChanged("Title");
                return;
            }
        }

        /// <summary>
        /// Main vm command : Create new project
        /// </summary>
        public RelayCommand NewProject { get; set; }

        /// <summary>
        /// Main vm command : Exit app
        /// </summary>
        public RelayCommand Exit { get; set; }

        /// <summary>
        /// Main vm command : Open ifc menu
        /// </summary>
        public RelayCommand IfcMenuClick { get; set; }

        /// <summary>
        /// Main vm command : Open project file
        /// </summary>
        public RelayCommand<string> OpenFile { get; set; }

        /// <summary>
        /// Main vm command : Close project
        /// </summary>
        public RelayCommand CloseProject { get; set; }

        /// <summary>
        /// Main vm command : Save project
        /// </summary>
        public RelayCommand SaveProject { get; set; }

        /// <summary>
        /// Main vm command : Save project as
        /// </summary>
        public RelayCommand SaveProjectAs { get; set; }

        /// <summary>
        /// Main vm command : Autosave
        /// </summary>
        public RelayCommand AutoSave { get; set; }

        /// <summary>
        /// Main vm command : Import Ifc
        /// </summary>
        public RelayCommand ImportIfc { get; set; }

        /// <summary>
        /// Main vm command : Open project item
        /// </summary>
        public RelayCommand<string> OpenProjectItem { get; set; }

        /// <summary>
        /// Main vm command : Open ifc file directly
        /// </summary>
        public RelayCommand<string> OpenIfc { get; set; }

        /// <summary>
        /// Main vm command : Open ifc 3d view configuration
        /// </summary>
        public RelayCommand OpenViewConfiguration { get; set; }

        /// <summary>
        /// Main vm command : Reset 3D viewer
        /// </summary>
        public RelayCommand ResetView { get; set; }

        /// <summary>
        /// Main vm command : Open about window
        /// </summary>
        public RelayCommand OpenAbout { get; set; }

        /// <summary>
        /// Main vm command : Open activation window
        /// </summary>
        public RelayCommand OpenActivation { get; set; }

        /// <summary>
        /// Main vm command : Open settings
        /// </summary>
        public RelayCommand OpenSettings { get; set; }

        /// <summary>
        /// Main vm command : Delete project item
        /// </summary>
        public RelayCommand<string> DeleteProjectItem { get; set; }

        /// <summary>
        /// Main vm command : Check for updates
        /// </summary>
        public RelayCommand CheckForUpdates { get; set; }

        /// <summary>
        /// Main vm command : Hide currently selected element
        /// </summary>
        public RelayCommand HideSelectedElement { get; set; }

        /// <summary>
        /// Main vm command : Compare current items
        /// </summary>
        public RelayCommand CompareItems { get; set; }


        /// <summary>
        /// Main vm command : Compare current items in 3d
        /// </summary>
        public RelayCommand Compare3d { get; set; }

        /// <summary>
        /// Main vm command : Ribbon action click
        /// </summary>
        public RelayCommand RibbonActionClick { get; set; }

        /// <summary>
        /// Main vm command : Add remark
        /// </summary>
        public RelayCommand AddRemark { get; set; }

        /// <summary>
        /// Main vm command : Print remarks
        /// </summary>
        public RelayCommand PrintRemark { get; set; }
        /// <summary>
        /// Register commands
        /// </summary>
        [SuppressMessage("ReSharper", "AnonymousMethodEqualsUnusedParams")]
        private void RegisterCommands()
        {
            // Each command is a thin wrapper over a logic method or a NotificationMessage to the
            // views.
            mvLogger.Info("Registering commands...");
            // Exit
            Exit = new RelayCommand(() =>
            {
                // The project is closed first. ExitInitiated is sent only when closing succeeds,
                // so Cancel in the unsaved-changes prompt keeps the app open.
                CloseProjectLogic((result) =>
                {
                    if (result)
                    {
                        Messenger.Default.Send(new NotificationMessage(this, MessagingConstants.ExitInitiated));
                    }
                });
            });

            // Ifc menu click
            IfcMenuClick = new RelayCommand(() =>
            {
                // The flag is toggled in place and announced, because the property has no
                // notifying setter.
                IfcMenuVisible = !IfcMenuVisible;
                RaisePropertyChanged("IfcMenuVisible");
            });

            // Opening of a bmc file
            OpenFile = new RelayCommand<string>((s) => OpenProjectLogic(s));

            // Close project
            CloseProject = new RelayCommand(() => { CloseProjectLogic((result) => { return; }); });

            // Saving project
            SaveProject = new RelayCommand(() =>
            {
                // Eligibility is checked under the name "SaveProjectAsLogic" before the save
                // starts.
                if (!lingManager.CheckEligible(GetType(), "SaveProjectAsLogic"))
                {
                    return;
                }
                SaveProjectLogic((result) => { return; });
            });

            // Save project as
            SaveProjectAs = new RelayCommand(() => { SaveProjectAsLogic(); });

            // Autosave
            AutoSave = new RelayCommand(() =>
            {
                mvLogger.Debug("Changing autosave preference...");
                // The current settings are persisted; no value is changed here.
                appConfigurator.Save();
                mvLogger.Debug("Autosave preference changed.");
                RaisePropertyChanged("AutoSave");
            });

            // Open project item
            OpenProjectItem = new RelayCommand<string>((s) =>
            {
                OpenProjectItemLogic(s);
            },
            (s) =>
            {
                // An id is accepted only when a project is open and a branch's direct children
                // hold a node with this FileRef.
                return ProjectOpened && Project.ProjectItems.Any(p => p.Children.Any(item => item.Node.FileRef == s));
            });
            
            // Delete project item
            DeleteProjectItem = new RelayCommand<string>((s) =>
            {
                DeleteProjectItemLogic(s);
            },
            (s) =>
            {
                // Same test as OpenProjectItem, so only files listed directly under a branch can
                // be deleted through the command.
                return ProjectOpened && Project.ProjectItems.Any(p => p.Children.Any(item => item.Node.FileRef == s));
            });

            // Create a new project
            NewProject = new RelayCommand(() => { NewProjectLogic(); });

            // Import Ifc
            ImportIfc = new RelayCommand(() =>
            {
                // Eligibility is checked with the ImportIfcLogic attribute, then the project is
                // saved. The view is asked to pick a file only if the save succeeded.
                if (!lingManager.CheckEligible(GetType(), "ImportIfcLogic"))
                {
                    return;
                }
                SaveProjectLogic((completed) =>
                {
                    if (completed)
                    {
                        // The view answers OpenImportInitiated with its own import flow, which
                        // sends ImportIfcInitated back to MessageReceived.
                        Messenger.Default.Send(new NotificationMessage(this, MessagingConstants.OpenImportInitiated));
                    }
                });
            });



            // Configure Ifc view
            OpenViewConfiguration = new RelayCommand(() => { Messenger.Default.Send(new NotificationMessage(this, CurrentModel, MessagingConstants.OpenViewConfigurationInitiated)); });

            // Reset 3D view
            ResetView = new RelayCommand(() => { Messenger.Default.Send(new NotificationMessage(this, false, MessagingConstants.ResetViewInitiated)); });

            // Open about window
            OpenAbout = new RelayCommand(() => { Messenger.Default.Send(new NotificationMessage(this, MessagingConstants.OpenAboutInitiated)); });

            // Open Settings window
            OpenSettings = new RelayCommand(() => { Messenger.Default.Send(new NotificationMessage(this, MessagingConstants.OpenSettingsInitiated)); });
            
            // Check for updates
            CheckForUpdates = new RelayCommand(() => { Messenger.Default.Send(new NotificationMessage(this, true, MessagingConstants.CheckForUpdatesInitiated)); });

            // Hide selected element
            HideSelectedElement = new RelayCommand(() => { HideSelectedElementLogic(); });

            // Compare items
            CompareItems = new RelayCommand(() => { CompareLogic(); });

            // Compare 3d
            Compare3d = new RelayCommand(() => { OpenSideBySideLogic(); });

            // Ribbon action click
            RibbonActionClick = new RelayCommand(() => ribbonAction?.Invoke());

            // Open Activation window
            OpenActivation = new RelayCommand(() => Messenger.Default.Send(new NotificationMessage(this, MessagingConstants.ActivationWindowOpenInitiated)));

            // Open Add remark window
            AddRemark = new RelayCommand(() => Messenger.Default.Send(new NotificationMessage(this, MessagingConstants.AddRemarkInitiated)));

            // Print remarks
            PrintRemark = new RelayCommand(() => Messenger.Default.Send(new NotificationMessage(this, MessagingConstants.PrintRemarkInitiated)));
        }

        #endregion
    }
}
