/*
 * Code-behind for the main window. It turns MvvmLight notification messages, and its own control
 * events, into window actions: modal dialogs, hiding and showing elements in the 3D
 * DrawingControl, comparison colour states, grid filtering and the 3D context menu. State shared
 * across methods lives mostly on the DrawingControl: ExcludedIfcLabels holds hidden elements and
 * SpecialLabels holds per-label styler states, with savedSpecialLabels keeping a copy of the last
 * comparison states. Grid filters take a round trip: FilterGrid sends the labels that fail the
 * filter as a message, and MessageReceived hands them to the ignore-state methods, which reload
 * the model. Camera-change handlers feed flags that the mouse handlers read to decide whether a
 * right click opens the context menu.
 */
using Evvavan.Dependencies;
using Evvavan.Model;
using Evvavan.Model.Extensions;
using Evvavan.Model.Ling;
using Evvavan.Model.Project;
using Evvavan.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Xbim.Ifc4.Interfaces;
using Xbim.Presentation;
using Xbim.Presentation.LayerStyling;

namespace Evvavan
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Named "MainWindow"; used by SendErrorReport both to send the report and to record a
        /// failure to send it.
        /// </summary>
        private readonly ILog logger;


        /// <summary>
        /// Resolved from SimpleIoc in the constructor; supplies the current project, which gates
        /// the context menu and remarks, and takes project edits.
        /// </summary>
        private IProjectManager projectManager;

        /// <summary>
        /// Resolved from SimpleIoc; its activation flag decides whether the trial window opens, and
        /// its EligibilityFailed event is subscribed once the window first renders.
        /// </summary>
        private ILingManager lingManager;

        //we set this to true from the canvas if a non-trivial pan/zoom/rotate operation has been detected
        //so we can avoid a ctx menu operation when a user actually wants to move the camera.
        private bool camChanged;

        /// <summary>
        /// Cleared when the right button goes down, set by OnDrawingControlCameraChanged and consumed
        /// by the right button release, which then suppresses the 3D context menu once.
        /// </summary>
        private bool contextCameraChanged; // set to true when a non-trivial zoom/pan/pitch/yaw is detected

        /// <summary>
        /// Set by the first OnContentRendered call so the one-time setup after it never runs twice,
        /// although the 3D title is set on every call.
        /// </summary>
        private bool shown;

        /// <summary>
        /// Created once by RegisterWindows; closing only hides it, so the same instance is shown
        /// again on each UpdateAvailable message.
        /// </summary>
        private Evvavan.View.UpdateWindow updateWindow;

        /// <summary>
        /// Non-null while the geometry-loading modal is open; OnLoadGeometryStarted opens no second
        /// one, and OnLoadGeometryEnded closes it and resets it to null.
        /// </summary>
        private Evvavan.View.ProgressWindow splash;

        /// <summary>
        /// Only assigned when the product is not activated at first render.
        /// </summary>
        private Evvavan.View.TrialWindow trialWindow;

        /// <summary>
        /// Starts at the origin, so on the first camera change the previous values are zero; an
        /// axis with no previous value counts as unchanged.
        /// </summary>
        private Point3D prevCameraPosition; // to compare smallish camera pan/zoom/pitch/yaw

        /// <summary>
        /// Far plane distance recorded with prevCameraPosition; zero until the first camera change,
        /// so that change has no previous products to compare against.
        /// </summary>
        private double prevCameraFpd; // to compare smallish camera pan/zoom/pitch/yaw

        /// <summary>
        /// Copy of SpecialLabels taken after a comparison's states are applied. The compare-grid
        /// filter restores it before marking filtered rows, and RemoveAllSpecialStates empties it.
        /// </summary>
        private Dictionary<int, LayerStylerState> savedSpecialLabels;

        /// <summary>
        /// Set only when the DataContext loaded by the XAML is a MainViewModel; otherwise it stays
        /// null.
        /// </summary>
        private MainViewModel viewmodel;

        /// <summary>
        /// Resolves the project and licence services from the MvvmLight container and picks up the
        /// view model. Further setup waits until the window has rendered.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // Registration happens here, before the services are resolved, so this window receives
            // notification messages for its whole lifetime.
            RegisterMessenger();

            this.logger = LogManager.GetLogger("MainWindow");

            this.projectManager = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<IProjectManager>();

            this.lingManager = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<ILingManager>();

            this.savedSpecialLabels = new Dictionary<int, LayerStylerState>();

            // InitializeComponent has already run, so a DataContext assigned in the XAML is
            // visible here.
            if (this.DataContext is MainViewModel)
            {
                this.viewmodel = (MainViewModel)this.DataContext;
            }
        }

        /// <summary>
        /// Runs on each render of the content, but only the first call hooks the camera and licence
        /// events, prepares the update window and starts the activation and update checks.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            this.Set3dTitle(Evvavan.Resources.lang.View3dView);

            if (shown) return;

            shown = true;

            this.RegisterWindows();

            // This handler drives contextCameraChanged, which decides whether a right-button
            // release opens the 3D context menu.
            this.DrawingControl.Viewport.Camera.Changed += this.OnDrawingControlCameraChanged;

            this.lingManager.EligibilityFailed += this.OnEligibilityFailed;

            // ShowDialog blocks, so when the trial window opens the update check is sent only
            // after it is closed.
            this.CheckActivationStatus();

            this.CheckForUpdates();
        }

        private void CheckActivationStatus()
        {
            if (!lingManager.IsActivated)
            {
                trialWindow = new View.TrialWindow();
                trialWindow.Owner = this;
                trialWindow.ShowDialog();
            }
        }



        /// <summary>
        /// Renames the first LayoutDocument found in the docking layout. A null or empty title,
        /// such as a Title3dViewerChanged message whose target is not a string, leaves the current
        /// title as it is.
        /// </summary>
        private void Set3dTitle(string title)
        {
            if (!string.IsNullOrEmpty(title))
            {
                var layoutDocument = this.DockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocument>().FirstOrDefault();
                if(layoutDocument != null)
                layoutDocument.Title = title;
            }
        }

        /// <summary>
        /// Cancelling Closing and hiding instead keeps the window object alive, so UpdateAvailable
        /// can show it again and CloseUpdate can hide it.
        /// </summary>
        private void RegisterWindows()
        {
            this.updateWindow = new View.UpdateWindow();
            this.updateWindow.Owner = this;
            this.updateWindow.Closing += (s, args) =>
            {
                args.Cancel = true;
                this.updateWindow.Hide();
            };
        }

        /// <summary>
        /// The message carries this window as sender and false as its target.
        /// </summary>
        private void CheckForUpdates()
        {
            Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, false, MessagingConstants.CheckForUpdatesInitiated));
        }

        private void RegisterMessenger()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage>(this,
               new Action<GalaSoft.MvvmLight.Messaging.NotificationMessage>(this.MessageReceived));
        }

        /// <summary>
        /// Picks one action per notification string, comparing in the order written; notifications
        /// not listed are ignored. Targets are read with "as" casts, so a target of the wrong type
        /// arrives as null.
        /// </summary>
        private void MessageReceived(GalaSoft.MvvmLight.Messaging.NotificationMessage message)
        {
            if (message.Notification == MessagingConstants.OpenViewConfigurationInitiated)
            {
                this.OpenViewConfiguration(message.Target as Xbim.Ifc.IfcStore);
            }
            else if (message.Notification == MessagingConstants.ResetViewInitiated)
            {
                bool retainPosition = false;

                try
                {
                    // Unboxing throws when the target is null or not a bool, and the catch then
                    // leaves retainPosition false, so a bare reset message reloads without keeping
                    // the camera.
                    retainPosition = (bool)message.Target;
                }
                catch
                {
                    // ignore any errors as this should be a standard message to reset the model view
                }

                this.ResetView(retainPosition);
            }
            else if (message.Notification == MessagingConstants.OpenAboutInitiated)
            {
                this.OpenAbout();
            }
            else if (message.Notification == MessagingConstants.ProjectItemAdded
                || message.Notification == MessagingConstants.ProjectItemRemoved)
            {
                // Added and removed items share one handler because both only need the item lists
                // read again.
                this.ProjectItemsChanged();
            }
            else if (message.Notification == MessagingConstants.OpenSettingsInitiated)
            {
                this.OpenSettings();
            }
            else if (message.Notification == MessagingConstants.HideElementsInitiated)
            {
                // Target is expected to be a List<int> of element labels.
                this.HideElements(message.Target as List<int>);
            }
            else if (message.Notification == MessagingConstants.UpdateAvailable)
            {
                this.UpdateAvailable();
            }
            else if (message.Notification == MessagingConstants.UpdateSkipInitiated)
            {
                this.CloseUpdate();
            }
            else if (message.Notification == MessagingConstants.ClearHiddenElementsInitiated)
            {
                // Clears both the hidden labels and every comparison state, including the saved
                // copy; neither call reloads the model.
                this.ClearHiddenElements();
                this.RemoveAllSpecialStates();
            }
            else if (message.Notification == MessagingConstants.OpenImportInitiated)
            {
                this.OpenImport();
            }
            else if (message.Notification == MessagingConstants.ComparisonCreated)
            {
                this.OpenCompare(message.Target as EvvavanProjectItemComparison);
            }
            else if (message.Notification == MessagingConstants.OpenCompareWindowInitiated)
            {
                this.OpenComparisonWindow(message.Target as EvvavanProjectItemComparisonItem);
            }
            else if (message.Notification == MessagingConstants.NewElementDisplayed)
            {
                this.SwitchToStructureGrid();
            }
            else if (message.Notification == MessagingConstants.ZoomAndClipSelectedInitiated)
            {
                this.ZoomAndClipSelected();
            }
            else if (message.Notification == MessagingConstants.Title3dViewerChanged)
            {
                this.Set3dTitle(message.Target as string);
            } else if (message.Notification == MessagingConstants.StructureGridFilteredLabelsCreated)
            {
                // These two filter notifications are sent by FilterGrid in this window, one for
                // each grid, carrying the labels that did not match.
                this.SetElementsToIgnoreState(message.Target as List<int>);
            } else if (message.Notification == MessagingConstants.ComparisonGridFilteredLabelsCreated)
            {
                this.SetElementsToIgnoreStateSaved(message.Target as List<int>);
            } else if (message.Notification == MessagingConstants.ActivationWindowOpenInitiated)
            {
                this.OpenActivationWindow();
            } else if (message.Notification == MessagingConstants.AddRemarkInitiated)
            {
                this.AddRemark();
            } else if (message.Notification == MessagingConstants.PrintRemarkInitiated)
            {
                this.PrintRemarks();
            } else if(message.Notification == MessagingConstants.SendErrorReportInitiated)
            {
                // Only the message and title from the resources are passed; the additional text
                // stays empty.
                this.SendErrorReport(message.Target as Exception, Evvavan.Resources.lang.GeneralError, Evvavan.Resources.lang.GeneralErrorTitle);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the check on the window's thread, whichever thread raises the
        /// event. Only the ModalFail action shows a message box; other actions do nothing here.
        /// </summary>
        private void OnEligibilityFailed(object sender, EligibilityResult e)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (e.Action == EligibilityAction.ModalFail)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(e.Message, Evvavan.Resources.lang.EligibleNotEligibleError, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            });
        }

        /// <summary>
        /// The tree view gives an array; HideElements and ShowElements take a list.
        /// </summary>
        private void OnIfcTreeviewControlElementsHidden(object sender, int[] e)
        {
            this.HideElements(new List<int>(e));
        }

        private void OnIfcTreeviewControlElementsShown(object sender, int[] e)
        {
            this.ShowElements(new List<int>(e));
        }

        private void OnDrawingControlPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a camera move made while this button is held keeps the menu closed.
            this.contextCameraChanged = false;
        }

        /// <summary>
        /// When the camera moved noticeably while the button was held, the flag is consumed and the
        /// menu stays closed. Otherwise the menu opens, but only when a project is loaded.
        /// </summary>
        private void OnDrawingControlMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.contextCameraChanged)
            {
                this.contextCameraChanged = false;
                this.ContextMenu3d.Visibility = Visibility.Hidden;
                this.ContextMenu3d.IsOpen = false;
            }
            else
            {
                if (this.projectManager.GetProject() != null)
                {
                    this.ContextMenu3d.Visibility = Visibility.Visible;
                    this.ContextMenu3d.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// A left click anywhere on the drawing control closes an open context menu.
        /// </summary>
        private void OnDrawingControlMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ContextMenu3d.Visibility = Visibility.Hidden;
            this.ContextMenu3d.IsOpen = false;
        }

        /// <summary>
        /// Sets contextCameraChanged when a camera change is large. For each axis the position is
        /// multiplied by the far plane distance, and the ratio of the current product to the
        /// previous one is checked against 0.98..1.02. The sender is cast as a PerspectiveCamera.
        /// </summary>
        private void OnDrawingControlCameraChanged(object sender, EventArgs e)
        {
            var cmr = sender as PerspectiveCamera;

            var position = cmr.Position;

            var fpd = cmr.FarPlaneDistance;

            // if the camera has not moved there is nothing to compare
            var xDiff = Math.Abs(position.X - prevCameraPosition.X);
            var yDiff = Math.Abs(position.Y - prevCameraPosition.Y);
            var zDiff = Math.Abs(position.Z - prevCameraPosition.Z);

            // An event with an identical position returns here, before the ratios and before the
            // previous values are updated.
            if (xDiff == 0 && yDiff == 0 && zDiff == 0)
            {
                return;
            }

            // to work out a range, we need to work out a point on the far plane based on the camera position (which is a directional vector
            var currentX = Math.Abs(position.X * fpd);
            var currentY = Math.Abs(position.Y * fpd);
            var currentZ = Math.Abs(position.Z * fpd);

            // Absolute values make sign flips count as unchanged: X moving from 10 to -10 with the
            // same distance gives a ratio of 1.
            var previousX = Math.Abs((prevCameraPosition.X) * prevCameraFpd);
            var previousY = Math.Abs((prevCameraPosition.Y) * prevCameraFpd);
            var previousZ = Math.Abs((prevCameraPosition.Z) * prevCameraFpd);

            // Ratios are rounded to 3 places, so for example a current X of 102 against a previous
            // 100 gives 1.02 and still counts as small, while 103 gives 1.03 and sets the flag. A
            // previous value of zero gives no ratio, and that axis counts as unchanged.
            double xRange = previousX == 0 ? 1 : Math.Round(Math.Abs(currentX / previousX), 3);
            double yRange = previousY == 0 ? 1 : Math.Round(Math.Abs(currentY / previousY), 3);
            double zRange = previousZ == 0 ? 1 : Math.Round(Math.Abs(currentZ / previousZ), 3);

            // unless all the ranges are close to 1 (a smallish pan/zoom/pitch/yaw), flag the camera as changed
            if (!(xRange >= 0.98 && xRange <= 1.02 && yRange >= 0.98 && yRange <= 1.02 && zRange >= 0.98 && zRange <= 1.02))
            {
                contextCameraChanged = true;
            }


            // The previous values move on after every change, so each step is compared only with
            // the step before it. A drag made of many steps that are each within 2% never sets the
            // flag.
            prevCameraPosition = position;
            prevCameraFpd = cmr.FarPlaneDistance;
        }

        /// <summary>
        /// Cancelling here means the window never closes through this event; ending the application
        /// is left to whatever receives WindowClosingInitiated.
        /// </summary>
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, MessagingConstants.WindowClosingInitiated));
            e.Cancel = true;
        }

        private void OnMenuClicked(object sender, string e)
        {
            // The menu's string argument becomes the message target.
            Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, e, MessagingConstants.OpenRecentFileInitiated));
        }

        private void OnProjectOpenMenuClicked(object sender, string e)
        {
            // The clicked item's DataContext must be a KeyValuePair<string, string>; the unboxing
            // cast throws on anything else. Opening sends only the key, while the compare,
            // saved-comparison, side-by-side and 3D handlers below send the whole pair.
            var kvp = (KeyValuePair<string, string>)(sender as MenuItem).DataContext;
            Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, kvp.Key, MessagingConstants.OpenProjectItemInitiated));
        }

        private void OnProjectCompareMenuClicked(object sender, string e)
        {
            var kvp = (KeyValuePair<string, string>)(sender as MenuItem).DataContext;
            Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, kvp, MessagingConstants.ProjectViewerCompareInitiated));
        }

        private void OnProjectSavedComparisonMenuClicked(object sender, string e)
        {
            var kvp = (KeyValuePair<string, string>)(sender as MenuItem).DataContext;
            Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, kvp, MessagingConstants.ProjectViewerOpenSavedCompareInitiated));
        }

        private void OnProjectOpenSideBySideMenuClicked(object sender, string e)
        {
            var kvp = (KeyValuePair<string, string>)(sender as MenuItem).DataContext;
            Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, kvp, MessagingConstants.ProjectViewerOpenSideBySideInitiated));
        }

        private void OnProjectCompare3dMenuClicked(object sender, string e)
        {
            var kvp = (KeyValuePair<string, string>)(sender as MenuItem).DataContext;
            Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, kvp, MessagingConstants.ProjectViewerCompare3dInitiated));
        }

        private void OnProjectDeleteMenuClicked(object sender, string e)
        {
            // The two delete handlers pass the string argument itself as the target, not the
            // item's DataContext.
            Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, e, MessagingConstants.DeleteProjectItemInitiated));
        }

        private void OnProjectBranchDeleteMenuClicked(object sender, string e)
        {
            Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, e, MessagingConstants.DeleteBranchInitated));
        }

        private void OnFileMenuOpened(object sender, RoutedEventArgs e)
        {
            // The recent files list has no change notification, so it is read again when the File
            // menu opens (not when a submenu below it opens).
            if (e.OriginalSource == sender)
            {
                this.RecentFilesMenu.Items.Refresh();
            }
        }

        private void OnProjectFilesListMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Nothing is sent when no row is selected, because the type pattern fails on null.
            if (this.ProjectFilesList.SelectedItem is KeyValuePair<string, string> item)
            {
                Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, item.Key, MessagingConstants.OpenProjectItemInitiated));
            }
        }

        /// <summary>
        /// Both filter boxes run the same FilterGrid and differ only in the notification sent,
        /// which later decides whether the saved comparison states are restored before filtered
        /// rows are marked.
        /// </summary>
        private void OnStructureFilterChanged(object sender, TextChangedEventArgs e)
        {
            this.FilterGrid(this.StructureGrid, this.StructureFilter.Text, MessagingConstants.StructureGridFilteredLabelsCreated);
        }

        private void OnCompareFilterChanged(object sender, TextChangedEventArgs e)
        {
            this.FilterGrid(this.CompareGrid, this.CompareFilter.Text, MessagingConstants.ComparisonGridFilteredLabelsCreated);
        }

        private void OnStructureGridShowElement(object sender, RoutedEventArgs e)
        {
            this.ShowGridElement(this.StructureGrid.SelectedItem as EvvavanProjectItemComparisonItem);
        }

        private void OnCompareGridShowElement(object sender, RoutedEventArgs e)
        {
            this.ShowGridElement(this.CompareGrid.SelectedItem as EvvavanProjectItemComparisonItem);
        }

        private void OnCompareGridCompareClick(object sender, RoutedEventArgs e)
        {
            // SelectedItem may be null or another type; OpenComparisonWindow ignores anything that
            // is not a comparison row.
            Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, this.CompareGrid.SelectedItem, MessagingConstants.OpenCompareWindowInitiated));
        }

        /// <summary>
        /// Shows the rows whose label, name, global id or types contain the text, and sends the
        /// labels of the others so the 3D view greys them out.
        /// </summary>
        private void FilterGrid(DataGrid grid, string text, string notification)
        {
            // A grid whose ItemsSource is null or holds other row types is left unfiltered, and no
            // message is sent.
            var rows = grid.ItemsSource as IEnumerable<EvvavanProjectItemComparisonItem>;
            if (rows == null) return;

            // IndexOf returns 0 for empty text, so an empty filter matches every row that has at
            // least one non-null field, and the list sent is then normally empty.
            Func<EvvavanProjectItemComparisonItem, bool> matches = r => new[] { r.Label, r.Name, r.GlobalId, r.Type, r.ObjectType }
                .Any(v => v != null && v.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            // The rows are tested twice, once by the view filter and once for the list of labels
            // that do not match.
            grid.Items.Filter = o => matches((EvvavanProjectItemComparisonItem)o);
            // Labels must parse as integers, or int.Parse throws. Example: rows labelled "12" and
            // "15" with the text "wall" matching only row 12 send [15], which then gets state 0 in
            // SpecialLabels.
            Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, rows.Where(r => !matches(r)).Select(r => int.Parse(r.Label)).ToList(), notification));
        }

        /// <summary>
        /// Selects the row's element in the 3D view and asks to zoom to it. Comparison rows come from
        /// other stores, so the element is looked up by its GlobalId in the displayed model.
        /// </summary>
        private void ShowGridElement(EvvavanProjectItemComparisonItem row)
        {
            if (row == null) return;

            // A linear scan over the model's products that compares GlobalIds as strings. With no
            // current model the result is null and the "not available" box is shown.
            var element = this.viewmodel.CurrentModel?.Instances.OfType<IIfcProduct>().FirstOrDefault(p => p.GlobalId.ToString() == row.GlobalId);
            if (element == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(Evvavan.Resources.lang.ComparisonControlGridShowElementNotAvailableDesc, Evvavan.Resources.lang.ComparisonControlGridShowElementNotAvailable, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            this.viewmodel.CurrentItem = element;
            // The target text is ignored by the receiver; MessageReceived routes this notification
            // to ZoomAndClipSelected.
            Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, Evvavan.Resources.lang.CompareControlGridViewingElement, MessagingConstants.ZoomAndClipSelectedInitiated));
        }

        /// <summary>
        /// Listens to camera changes only for the length of the ZoomSelected call, which assumes
        /// the Changed event fires inside that call. The 0.15 clip is applied only when the zoom
        /// left the camera unchanged.
        /// </summary>
        private void OnSpatialControlMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.camChanged = false;
            this.DrawingControl.Viewport.Camera.Changed += this.OnCameraChanged;
            this.DrawingControl.ZoomSelected();
            this.DrawingControl.Viewport.Camera.Changed -= this.OnCameraChanged;

            if (!this.camChanged)
            {
                this.DrawingControl.ClipBaseSelected(0.15);
            }
        }

        private void OnCameraChanged(object sender, EventArgs e)
        {
            this.camChanged = true;
        }

        /// <summary>
        /// Acts as a radio group over the three highlight menu items. The clicked item is checked
        /// even when its name matches no case, and in that case the highlight mode stays as it was.
        /// </summary>
        private void OnSelectionModeClick(object sender, RoutedEventArgs e)
        {
            var mnu = sender as MenuItem;
            if (mnu == null) return;

            this.WholeMesh.IsChecked = false;
            this.Normals.IsChecked = false;
            this.WireFrame.IsChecked = false;
            mnu.IsChecked = true;

            switch (mnu.Name)
            {
                case "WholeMesh":
                    this.DrawingControl.SelectionHighlightMode = DrawingControl3D.SelectionHighlightModes.WholeMesh;
                    break;
                case "Normals":
                    this.DrawingControl.SelectionHighlightMode = DrawingControl3D.SelectionHighlightModes.Normals;
                    break;
                case "WireFrame":
                    this.DrawingControl.SelectionHighlightMode = DrawingControl3D.SelectionHighlightModes.WireFrame;
                    break;
                default:
                    break;
            }
        }

        

        private void OnLoadGeometryStarted(object sender, EventArgs e)
        {
            // The splash opens through the dispatcher at Send priority. ShowDialog then blocks
            // inside that callback, and the nested message loop it runs lets the end callback
            // below close it.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
            {
                if (this.splash == null)
                {
                    this.splash = Model.Extensions.ModalExtensions.GetModal(Evvavan.Resources.lang.XbimIfcBuilding, false);
                    this.splash.ShowDialog();
                }

            }));

            // Runs on the calling thread right after queuing, without waiting for the splash.
            GC.Collect();
        }

        private void OnLoadGeometryEnded(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
            {
                if (this.splash != null)
                {
                    // The reference is cleared so the next load can open a new splash.
                    this.splash.Close();
                    this.splash = null;
                }

                // Shown once: the flag is reset before the prompt, and only Yes starts another
                // import; No and Cancel do nothing.
                if (this.viewmodel.FirstImport)
                {
                    this.viewmodel.FirstImport = false;
                    if(Xceed.Wpf.Toolkit.MessageBox.Show(Evvavan.Resources.lang.ImportImportAnotherOneDesc, Evvavan.Resources.lang.ImportImportAnotherOne, MessageBoxButton.YesNoCancel) == MessageBoxResult.Yes)
                    {
                        viewmodel.ImportIfc.Execute(null);
                    }
                }

            }));

            GC.Collect();
        }

        private void UpdateAvailable()
        {
            // Shows the instance hidden by RegisterWindows's Closing handler; CloseUpdate hides it
            // again when a skip is requested.
            if (this.updateWindow != null)
            {
                this.updateWindow.ShowDialog();
            }
        }

        private void CloseUpdate()
        {
            if (this.updateWindow != null)
            {
                this.updateWindow.Hide();
            }
        }

        private void OpenActivationWindow()
        {
            Evvavan.View.ActivationWindow activationWindow = new View.ActivationWindow();
            activationWindow.Owner = Application.Current.MainWindow;
            activationWindow.ShowDialog();
        }

        /// <summary>
        /// Opens new modal window for configuring view
        /// </summary>
        /// <param name="model"></param>
        private void OpenViewConfiguration(Xbim.Ifc.IfcStore model)
        {
            var config = new Evvavan.View.SurfaceLayerStylerConfiguration(model);
            config.Owner = System.Windows.Application.Current.MainWindow;
            // Passing in the current exclusions makes the dialog start from the types already
            // hidden.
            if(this.DrawingControl.ExcludedTypes != null)
            {
                config.InitialiseSettings(this.DrawingControl.ExcludedTypes);
            }

            config.ShowDialog();

            // When the dialog reports nothing to apply, the exclusions and the model are left as
            // they are.
            if (!config.MustUpdate)
            {
                return;
            }

            this.DrawingControl.ExcludedTypes = config.ExcludedTypes;
            this.DrawingControl.ReloadModel(DrawingControl3D.ModelRefreshOptions.ViewPreserveCameraPosition);
        }

        /// <summary>
        /// Clears the hidden labels and replaces the layer styler with a new SurfaceLayerStyler;
        /// SpecialLabels is not touched. With retainPosition true the camera and selection survive
        /// the reload; with false the reload uses no preserve options.
        /// </summary>
        private void ResetView(bool retainPosition = false)
        {
            this.DrawingControl.ExcludedIfcLabels.Clear();

            this.DrawingControl.DefaultLayerStyler = new Xbim.Presentation.LayerStyling.SurfaceLayerStyler();

            if (retainPosition)
            {
                this.DrawingControl.ReloadModel(DrawingControl3D.ModelRefreshOptions.ViewPreserveCameraPosition | DrawingControl3D.ModelRefreshOptions.ViewPreserveSelection);
            }
            else
            {
                this.DrawingControl.ReloadModel(DrawingControl3D.ModelRefreshOptions.None);
            }
        }

        private void OpenAbout()
        {
            Evvavan.View.AboutWindow about = new Evvavan.View.AboutWindow();
            about.Owner = System.Windows.Application.Current.MainWindow;
            about.ShowDialog();
        }

        private void ProjectItemsChanged()
        {
            // The project's item lists have no change notification, so the list and the menus
            // built from them read them again.
            this.Dispatcher.Invoke(new Action(() =>
            {
                foreach (var items in new ItemsControl[] { this.ProjectFilesList, this.OpenItemMenu, this.CompareWithMenu, this.Compare3dMenu, this.SideBySideMenu, this.DeleteItemMenu, this.DeleteBranchMenu })
                {
                    // UpdateTarget reads the bound list again; "?." skips controls whose
                    // ItemsSource has no binding. Items.Refresh then rebuilds the displayed
                    // entries.
                    items.GetBindingExpression(ItemsControl.ItemsSourceProperty)?.UpdateTarget();
                    items.Items.Refresh();
                }
            }));
        }

        /// <summary>
        /// Needs a selected element with a non-empty GlobalId. An element that is not an IIfcRoot
        /// yields null and gets the same empty-id warning. The remark is saved only when the dialog
        /// returns true, and it carries the user id and name from the settings.
        /// </summary>
        private void AddRemark()
        {
            var element = this.viewmodel.CurrentItem;
            if (element == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(Evvavan.Resources.lang.CommentViewerNoSelectedElement, Evvavan.Resources.lang.CommentViewerNoSelectedElementTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (string.IsNullOrEmpty((element as IIfcRoot)?.GlobalId.ToString()))
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(Evvavan.Resources.lang.CommentViewerEmptyGlobalId, Evvavan.Resources.lang.CommentViewerEmptyGlobalIdTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Evvavan.View.RemarkWindow window = new View.RemarkWindow();
            window.Owner = this;
            if (window.ShowDialog() != true)
            {
                return;
            }

            var settings = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<IApplicationConfigurator>().Settings;
            var comment = EvvavanProjectComment.Create(element, window.Remark, settings.UserId, settings.UserName);
            this.projectManager.EditProject(project => project.Comments.Add(comment));
        }

        /// <summary>
        /// With no open project nothing happens. The save dialog starts with the project name as
        /// the file name, and a false result from the PDF generator shows an error box.
        /// </summary>
        private void PrintRemarks()
        {
            var project = this.projectManager.GetProject();
            if (project == null) return;

            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "PDF (*.pdf)|*.pdf", DefaultExt = ".pdf", FileName = project.Name };
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            var generator = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<IHtmlPdfGenerator>();
            if (!generator.Generate("RemarkReport.cshtml", RemarkReport.Create(project), dialog.FileName))
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(Evvavan.Resources.lang.CommentViewerPdfReportError, Evvavan.Resources.lang.CommentViewerPdfReportErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OpenSettings()
        {
            Evvavan.View.SettingsWindow settings = new View.SettingsWindow();
            settings.Owner = System.Windows.Application.Current.MainWindow;
            settings.ShowDialog();
        }

        private void OpenImport()
        {
            Evvavan.View.ImportWindow import = new View.ImportWindow();
            import.Owner = System.Windows.Application.Current.MainWindow;
            import.ShowDialog();
        }

        /// <summary>
        /// A null row, from a failed cast or an empty selection, opens no window.
        /// </summary>
        private void OpenComparisonWindow(EvvavanProjectItemComparisonItem comparisonItem)
        {
            if (comparisonItem != null)
            {
                Evvavan.View.IfcMetadataCompareWindow window = new View.IfcMetadataCompareWindow(comparisonItem);
                window.Owner = System.Windows.Application.Current.MainWindow;
                window.ShowDialog();
            }
        }

        private void ClearHiddenElements()
        {
            // Only empties the list; the 3D view keeps its content until the next reload.
            this.DrawingControl.ExcludedIfcLabels.Clear();
        }

        /// <summary>
        /// Labels already hidden are skipped, so the list holds no duplicates. The reload keeps
        /// camera and selection.
        /// </summary>
        private void HideElements(List<int> elements)
        {
            elements.ForEach(e =>
            {
                if (!this.DrawingControl.ExcludedIfcLabels.Contains(e))
                {
                    this.DrawingControl.ExcludedIfcLabels.Add(e);
                }
            });

            this.DrawingControl.ReloadModel(DrawingControl3D.ModelRefreshOptions.ViewPreserveAll);
        }

        /// <summary>
        /// Labels that were not hidden are ignored.
        /// </summary>
        private void ShowElements(List<int> elements)
        {
            elements.ForEach(e =>
            {
                if (this.DrawingControl.ExcludedIfcLabels.Contains(e))
                {
                    this.DrawingControl.ExcludedIfcLabels.Remove(e);
                }
            });

            this.DrawingControl.ReloadModel(DrawingControl3D.ModelRefreshOptions.ViewPreserveAll);
        }

        /// <summary>
        /// Used for the structure grid. Every special state is dropped first, the saved comparison
        /// copy included, so afterwards only the given labels remain, each with state 0. Removing
        /// before Add avoids the exception Add throws on an existing key.
        /// </summary>
        private void SetElementsToIgnoreState(List<int> elements)
        {
            this.RemoveAllSpecialStates();

            elements.ForEach(e =>
            {
                if (this.DrawingControl.SpecialLabels.ContainsKey(e))
                {
                    this.DrawingControl.SpecialLabels.Remove(e);
                }

                this.DrawingControl.SpecialLabels.Add(e, 0);
            });

            this.DrawingControl.ReloadModel(DrawingControl3D.ModelRefreshOptions.ViewPreserveAll);
        }

        /// <summary>
        /// Used for the comparison grid. A fresh copy of the saved comparison states comes back
        /// first, then the filtered labels are set to 0 over it. Example: saved {12: a, 15: b};
        /// filtering out 15 gives {12: a, 15: 0}; clearing the filter sends an empty list and
        /// brings back {12: a, 15: b}.
        /// </summary>
        private void SetElementsToIgnoreStateSaved(List<int> elements)
        {
            this.RestoreSpecialState();

            elements.ForEach(e =>
            {
                if (this.DrawingControl.SpecialLabels.ContainsKey(e))
                {
                    this.DrawingControl.SpecialLabels.Remove(e);
                }

                this.DrawingControl.SpecialLabels.Add(e, 0);
            });

            this.DrawingControl.ReloadModel(DrawingControl3D.ModelRefreshOptions.ViewPreserveAll);
        }

        /// <summary>
        /// Every label in the comparison first gets state 0. Then each compared item overwrites its
        /// own label with the state mapped from its result, so the order of the two loops matters.
        /// Item labels must parse as integers.
        /// </summary>
        private void SetSpecialStates(EvvavanProjectItemComparison comparison)
        {
            this.RemoveAllSpecialStates();
            comparison.AllLabels.ForEach(c =>
            {
                if (this.DrawingControl.SpecialLabels.ContainsKey(c))
                {
                    this.DrawingControl.SpecialLabels.Remove(c);
                }

                this.DrawingControl.SpecialLabels.Add(c, 0);
            });

            comparison.ComparisonItems.ForEach(c =>
            {
                var label = int.Parse(c.Label);

                if (this.DrawingControl.SpecialLabels.ContainsKey(label))
                {
                    this.DrawingControl.SpecialLabels.Remove(label);
                }

                this.DrawingControl.SpecialLabels.Add(label, c.ComparisonResult.ToLayerStylerState());
            });

           
            // A copy, so later changes to SpecialLabels by the grid filters leave this snapshot
            // intact.
            this.savedSpecialLabels = this.DrawingControl.SpecialLabels.ToDictionary(d => d.Key, d => d.Value);

            this.DrawingControl.ReloadModel(DrawingControl3D.ModelRefreshOptions.ViewPreserveAll);
        }

        private void RemoveAllSpecialStates()
        {
            this.DrawingControl.SpecialLabels.Clear();
            savedSpecialLabels.Clear();
        }

        private void RestoreSpecialState()
        {
            // Assigns a new copy, so marks added afterwards never reach the snapshot.
            this.DrawingControl.SpecialLabels = this.savedSpecialLabels.ToDictionary(d => d.Key, d => d.Value);
        }

        /// <summary>
        /// Resets the compare filter and shows the comparison grid, with the origin and destination
        /// item names in the pane title. Only 3D comparisons retitle the 3D view and apply colour
        /// states.
        /// </summary>
        private void OpenCompare(EvvavanProjectItemComparison comparison)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // When the text was not already empty, clearing it raises OnCompareFilterChanged,
                // which filters the grid before any new states are applied.
                this.CompareFilter.Text = string.Empty;
                this.CompareControlGridPane.IsSelected = true;
                this.CompareControlGridPane.Title = Evvavan.Resources.lang.ComparisonControlGridView + $" ({comparison.OriginProjectItemName} -> {comparison.DestinationProjectItemName})";
                if (comparison.Is3d)
                {
                    this.Set3dTitle(Evvavan.Resources.lang.View3dComparisonView + $" ({comparison.OriginProjectItemName} -> {comparison.DestinationProjectItemName})");
                    this.SetSpecialStates(comparison);
                }
            }));
        }

        /// <summary>
        /// Clears both filters and fills the structure grid with one row per product of the current
        /// model. With no model the grid source becomes null, and FilterGrid then does nothing for
        /// it.
        /// </summary>
        private void SwitchToStructureGrid()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.StructureControlGridPane.IsSelected = true;
                this.CompareControlGridPane.Title = Evvavan.Resources.lang.ComparisonControlGridView ?? "";
                this.StructureFilter.Text = string.Empty;
                this.CompareFilter.Text = string.Empty;
                // The rows keep each element's label, name, global id and types as text, as the
                // comparison grid's rows do.
                this.StructureGrid.ItemsSource = this.viewmodel.CurrentModel?.Instances.OfType<IIfcProduct>().Select(p => new EvvavanProjectItemComparisonItem(p, null)).ToList();
            }));
        }

        /// <summary>
        /// The same 0.15 clip the double-click handler uses, but applied without checking whether
        /// the zoom moved the camera.
        /// </summary>
        private void ZoomAndClipSelected()
        {
            this.DrawingControl.ZoomSelected();
            this.DrawingControl.ClipBaseSelected(0.15);
        }

        /// <summary>
        /// Asks the user first and sends the exception only on Yes or OK, then reports whether the
        /// sending succeeded. Any exception raised while asking or sending is logged instead of
        /// being raised.
        /// </summary>
        private void SendErrorReport(Exception ex, string error, string errorTitle, string additional = "")
        {
            this.Dispatch(() =>
            {
                try
                {
                    MessageBoxResult r = MessageBox.Show(error + Evvavan.Resources.lang.GeneralErrorSend, Evvavan.Resources.lang.GeneralErrorTitle, MessageBoxButton.YesNoCancel, MessageBoxImage.Error);

                    if (r == MessageBoxResult.Yes || r == MessageBoxResult.OK)
                    {
                        if (this.logger.LogExceptionSentry(ex, additional))
                        {
                            Xceed.Wpf.Toolkit.MessageBox.Show(Evvavan.Resources.lang.GeneralErrorSent, Evvavan.Resources.lang.GeneralErrorTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            Xceed.Wpf.Toolkit.MessageBox.Show(Evvavan.Resources.lang.GeneralErrorSendError, Evvavan.Resources.lang.GeneralErrorTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                        }

                    }
                }
                catch (Exception ex2)
                {
                    this.logger.LogException(ex2, "Could not send error report.");
                }

            });
        }
    }
}
