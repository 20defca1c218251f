/*
 * Hosts two 3D drawing controls, original and destination, each with a tree view, and keeps their
 * visible elements and document titles in step with messages and events. Title notifications from
 * the MVVM Light messenger rename the first or last docked document. Tree view hide and show
 * events edit a control's excluded label list and then reload its model. A double-click zooms to
 * the selection and clips around it only when the zoom left the camera where it was. After
 * rendering, the window asks for its view model to be initialized, and on closing it disposes both
 * tree views.
 */
using Evvavan.Model;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Evvavan.View
{
    /// <summary>
    /// Interaction logic for IfcCompare3dWindow.xaml
    /// </summary>
    public partial class IfcCompare3dWindow : Window
    {
        /// <summary>
        /// SetTitle only tests for titleOriginal, so any other key, this one included, selects the
        /// last document.
        /// </summary>
        const string titleDestination = "TitleDestination";
        const string titleOriginal = "TitleOriginal";

        public IfcCompare3dWindow()
        {
            InitializeComponent();
            RegisterMessenger();
        }

        /// <summary>
        /// Set only by OnCameraChanged while SpatialControlMouseDoubleClick has it attached, and
        /// read straight after the zoom.
        /// </summary>
        private bool camChanged = false;

        private void RegisterMessenger()
        {
            // The window itself is the recipient. Every NotificationMessage reaches
            // MessageReceived, which picks out the two title notifications.
            Messenger.Default.Register<NotificationMessage>(this, MessageReceived);
        }

        private void MessageReceived(NotificationMessage message)
        {
            // Target is read with an as cast, so a non-string target becomes null, and SetTitle
            // then leaves the title unchanged.
            if (message.Notification == MessagingConstants.TitleDestination3dViewerChanged)
            {
                SetTitle(titleDestination, message.Target as string);
            }
            else if (message.Notification == MessagingConstants.TitleOriginal3dViewerChanged)
            {
                SetTitle(titleOriginal, message.Target as string);
            }
        }

        private void OnOriginalSpatialControlMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SpatialControlMouseDoubleClick(OriginalDrawingControl);
        }

        private void OnOriginalIfcTreeviewControlElementsHidden(object sender, int[] e)
        {
            HideElements(new List<int>(e), OriginalDrawingControl);
        }

        private void OnOriginalIfcTreeviewControlElementsShown(object sender, int[] e)
        {
            ShowElements(new List<int>(e), OriginalDrawingControl);
        }

        protected override void OnContentRendered(EventArgs e)
        {
            // Sent only once the content has rendered, after the drawing and tree view controls
            // exist.
            Messenger.Default.Send(new NotificationMessage(this, MessagingConstants.InitializeCompare3dViewModel));
            base.OnContentRendered(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Any exception from Dispose is swallowed so the window still closes. If the first
            // call throws, the second is not reached.
            try
            {
                OriginalTreeviewControl.Dispose();
                DestinationTreeviewControl.Dispose();
            }
            catch { }
            base.OnClosing(e);
        }

        private void OnDestinationSpatialControlMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SpatialControlMouseDoubleClick(DestinationDrawingControl);
        }
        private void OnDestinationIfcTreeviewControlElementsHidden(object sender, int[] e)
        {
            HideElements(new List<int>(e), DestinationDrawingControl);
        }
        private void OnDestinationIfcTreeviewControlElementsShown(object sender, int[] e)
        {
            ShowElements(new List<int>(e), DestinationDrawingControl);
        }
        private void OnCameraChanged(object sender, EventArgs e)
        {
            camChanged = true;
        }

        private void OnLoadGeometryStarted(object sender, EventArgs e)
        {
        }

        private void OnLoadGeometryEnded(object sender, EventArgs e)
        {
        }

        private void SetTitle(string document, string title)
        {
            if (!string.IsNullOrEmpty(title))
            {
                // Documents are taken in layout order: the original is the first LayoutDocument
                // and the destination is the last. With only one document, both titles go to it.
                var layout = document == titleOriginal
                    ? DockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocument>().FirstOrDefault()
                    : DockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocument>().LastOrDefault();
                if (layout != null)
                {
                    layout.Title = title;
                }
            }
        }

        private void HideElements(List<int> elements, Xbim.Presentation.DrawingControl3D control)
        {
            // Labels already excluded are skipped, so each label appears in the list at most once.
            elements.ForEach(e =>
            {
                if (!control.ExcludedIfcLabels.Contains(e))
                    control.ExcludedIfcLabels.Add(e);
            });
            // The exclusions only show after a reload, and these flags keep the camera, selection
            // and cutting plane as they were.
            control.ReloadModel(
                Xbim.Presentation.DrawingControl3D.ModelRefreshOptions.ViewPreserveCameraPosition |
                Xbim.Presentation.DrawingControl3D.ModelRefreshOptions.ViewPreserveSelection |
                Xbim.Presentation.DrawingControl3D.ModelRefreshOptions.ViewPreserveCuttingPlane
            );
        }

        private void ShowElements(List<int> elements, Xbim.Presentation.DrawingControl3D control)
        {
            elements.ForEach(e =>
            {
                // Labels that are not in the list are ignored.
                if (control.ExcludedIfcLabels.Contains(e))
                    control.ExcludedIfcLabels.Remove(e);
            });
            control.ReloadModel(
               Xbim.Presentation.DrawingControl3D.ModelRefreshOptions.ViewPreserveCameraPosition |
               Xbim.Presentation.DrawingControl3D.ModelRefreshOptions.ViewPreserveSelection |
               Xbim.Presentation.DrawingControl3D.ModelRefreshOptions.ViewPreserveCuttingPlane
           );
        }

        private void SpatialControlMouseDoubleClick(Xbim.Presentation.DrawingControl3D control)
        {
            // Reset before attaching the handler, so only camera changes raised by ZoomSelected
            // count. The handler is detached straight away, so later camera moves do not set the
            // flag.
            camChanged = false;
            control.Viewport.Camera.Changed += OnCameraChanged;
            control.ZoomSelected();
            control.Viewport.Camera.Changed -= OnCameraChanged;
            // If the zoom moved the camera, no clip is applied. If the camera did not change, the
            // view is clipped around the selection instead.
            if (!camChanged)
            {
                control.ClipBaseSelected(0.15);
            }
        }
    }
}
