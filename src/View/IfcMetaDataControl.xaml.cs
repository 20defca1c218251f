/*
 * Two handlers share one visibility rule: OnAutoGeneratingColumn covers the Set columns created
 * whenever a grid regenerates, and OnVerboseClick reapplies the rule to columns that already exist
 * when the box changes.
 */
using Evvavan.Model.Xbim;
using System.Windows;
using System.Windows.Controls;
using Xbim.Common;

namespace Evvavan.View
{
    /// <summary>
    /// Metadata of one element in five tabs; set IfcMetadata directly, or bind SelectedEntity to a
    /// 3D view's selection. The property set column shows only when ChkVerbose is ticked.
    /// </summary>
    public partial class IfcMetaDataControl : UserControl
    {
        public static readonly DependencyProperty IfcMetadataProperty = DependencyProperty.Register("IfcMetadata", typeof(IfcMetadata), typeof(IfcMetaDataControl));

        /// <summary>
        /// The callback rebuilds IfcMetadata on each change; a null or non-entity value yields
        /// empty containers, so the tabs clear instead of keeping the previous element.
        /// </summary>
        public static readonly DependencyProperty SelectedEntityProperty = DependencyProperty.Register("SelectedEntity", typeof(IPersistEntity), typeof(IfcMetaDataControl),
            new PropertyMetadata(null, (d, e) => ((IfcMetaDataControl)d).IfcMetadata = IfcMetadata.Create(e.NewValue as IPersistEntity)));

        public IfcMetadata IfcMetadata
        {
            get { return (IfcMetadata)GetValue(IfcMetadataProperty); }
            set { SetValue(IfcMetadataProperty, value); }
        }

        public IPersistEntity SelectedEntity
        {
            get { return (IPersistEntity)GetValue(SelectedEntityProperty); }
            set { SetValue(SelectedEntityProperty, value); }
        }

        public IfcMetaDataControl()
        {
            InitializeComponent();
        }

        private void OnAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (e.PropertyName == nameof(PropertyItem.PropertySetName))
            {
                e.Column.Header = "Set";
                // IsChecked is bool?, so an indeterminate null counts as unticked.
                e.Column.Visibility = ChkVerbose.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void OnVerboseClick(object sender, RoutedEventArgs e)
        {
            // Each tab's Content must be a DataGrid, or the cast throws.
            foreach (TabItem tab in TheTabs.Items)
            {
                foreach (var column in ((DataGrid)tab.Content).Columns)
                {
                    if (column.SortMemberPath == nameof(PropertyItem.PropertySetName))
                    {
                        column.Visibility = ChkVerbose.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
        }
    }
}
