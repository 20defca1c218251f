// Stands in for Xbim.Presentation.DrawingControl3D (xBIM WPF 3D viewer). Plain stand-in: no geometry
// engine here, so it draws nothing; it keeps the view settings its windows set and raises the load events.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using Xbim.Common;
using Xbim.Presentation.LayerStyling;

namespace Xbim.Presentation
{
    public class DrawingControl3D : UserControl
    {
        [Flags]
        public enum ModelRefreshOptions
        {
            None = 0,
            ViewPreserveCameraPosition = 1,
            ViewPreserveSelection = 2,
            ViewPreserveCuttingPlane = 4,
            ViewPreserveAll = ViewPreserveCameraPosition | ViewPreserveSelection | ViewPreserveCuttingPlane
        }

        public enum SelectionHighlightModes
        {
            WholeMesh,
            Normals,
            WireFrame
        }

        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(nameof(Model), typeof(IModel),
            typeof(DrawingControl3D), new PropertyMetadata(null, (d, e) => ((DrawingControl3D)d).ReloadModel(ModelRefreshOptions.None)));

        public static readonly DependencyProperty SelectedEntityProperty = DependencyProperty.Register(nameof(SelectedEntity), typeof(IPersistEntity),
            typeof(DrawingControl3D), new PropertyMetadata(null));

        public DrawingControl3D()
        {
            this.Viewport = new Viewport3D { Camera = new PerspectiveCamera() };
            this.Content = this.Viewport;
        }

        public event EventHandler LoadGeometryStarted;

        public event EventHandler LoadGeometryEnded;

        public IModel Model
        {
            get { return (IModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public IPersistEntity SelectedEntity
        {
            get { return (IPersistEntity)GetValue(SelectedEntityProperty); }
            set { SetValue(SelectedEntityProperty, value); }
        }

        /// <summary>
        /// Empty 3D viewport; its PerspectiveCamera only moves when something moves it.
        /// </summary>
        public Viewport3D Viewport { get; }

        public List<int> ExcludedIfcLabels { get; } = new List<int>();

        public List<Type> ExcludedTypes { get; set; } = new List<Type>();

        public Dictionary<int, LayerStylerState> SpecialLabels { get; set; } = new Dictionary<int, LayerStylerState>();

        public SurfaceLayerStyler DefaultLayerStyler { get; set; } = new SurfaceLayerStyler();

        public SelectionHighlightModes SelectionHighlightMode { get; set; }

        /// <summary>
        /// Reloads the model's geometry with the current settings; with no geometry engine there is
        /// nothing to build between the two events. Does nothing without a model.
        /// </summary>
        public void ReloadModel(ModelRefreshOptions options)
        {
            if (this.Model == null)
            {
                return;
            }

            this.LoadGeometryStarted?.Invoke(this, EventArgs.Empty);
            this.LoadGeometryEnded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// No shapes are shown, so there is nothing to frame and the camera stays where it is.
        /// </summary>
        public void ZoomSelected()
        {
        }

        /// <summary>
        /// No shapes are shown, so there is nothing to clip.
        /// </summary>
        public void ClipBaseSelected(double offset)
        {
        }
    }
}
