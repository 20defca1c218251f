/*
 * Shows two IFC metadata panels side by side for one comparison item and keeps them in step.
 * Choosing a tab on either side selects the tab of the same name on the other side. It also starts
 * a half-second timer whose callback shades light yellow the rows that differ by position in both
 * grids. Toggling the verbose checkbox on either side re-runs that highlight. Scroll handlers
 * cache each side's ScrollViewer as it reports a scroll and copy the vertical offset to the other
 * side once both are known.
 */
using Evvavan.Model.Extensions;
using Evvavan.Model.Project;
using Evvavan.Model.Xbim;
using System;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Evvavan.View
{
    /// <summary>
    /// Interaction logic for IfcMetadataCompareWindow.xaml
    /// </summary>
    public partial class IfcMetadataCompareWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Delay in milliseconds before highlighting runs, used as the System.Timers.Timer interval
        /// (500 gives half a second).
        /// </summary>
        private const double debounce = 500;
        /// <summary>
        /// Guards timer creation in InitHighlightTabs; it is only assigned at the end of the
        /// constructor.
        /// </summary>
        private object highlightTimerLock;

        /// <summary>
        /// Both viewers stay null until their side raises a scroll event, and mirroring waits for
        /// the opposite one.
        /// </summary>
        private ScrollViewer originMetadataScrollViewer;
        private ScrollViewer destMetadataScrollViewer;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public IfcMetadata OriginEntityMetadata { get; set; }
        public IfcMetadata DestEntityMetadata { get; set; }

        public EvvavanProjectItemComparisonItem ComparisonItem { get; set; }
        public IfcMetadataCompareWindow(EvvavanProjectItemComparisonItem item)
        {
            InitializeComponent();
            ComparisonItem = item;
            
            // Each side is set independently, so missing metadata leaves that control's
            // IfcMetadata and the matching property unset.
            if (ComparisonItem.SourceItemMetadata != null)
            {
                OriginEntityMetadata = ComparisonItem.SourceItemMetadata;
                OriginMetadataControl.IfcMetadata = OriginEntityMetadata;

            }
            if (ComparisonItem.DestItemMetadata != null)
            {
                DestEntityMetadata = ComparisonItem.DestItemMetadata;
                DestMetadataControl.IfcMetadata = DestEntityMetadata;
            }

            // Set up two way select event bindings
            OriginMetadataControl.TheTabs.SelectionChanged += OnOriginMetadataControlTabSelectionChanged;
            DestMetadataControl.TheTabs.SelectionChanged += OnDestinationMetadataControlTabSelectionChanged;

            // The verbose toggle re-highlights the opposite control against the tab currently
            // selected on this side, using that tab's Name to find the counterpart.
            OriginMetadataControl.ChkVerbose.Click += (object sender, RoutedEventArgs args) =>
            {
                TabItem selectedTab = OriginMetadataControl.TheTabs.SelectedItem as TabItem;
                InitHighlightTabs(DestMetadataControl, selectedTab, selectedTab.Name);
            };
            DestMetadataControl.ChkVerbose.Click += (object sender, RoutedEventArgs args) =>
            {
                TabItem selectedTab = DestMetadataControl.TheTabs.SelectedItem as TabItem;
                InitHighlightTabs(OriginMetadataControl, selectedTab, selectedTab.Name);
            };

            // These notifications follow the assignments so that bindings to the two properties
            // read the new values; with no subscriber they do nothing.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("OriginEntityMetadata"));
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("DestEntityMetadata"));

            highlightTimerLock = new object();
        }

        private void OnDestinationMetadataControlTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, so selection changes inside nested selectors
            // such as the DataGrids also bubble here. Only the first added item is used, and the
            // TabItem check discards non-tab items.
            if (e.AddedItems.Count > 0)
            {
                TabItem selectedTab = e.AddedItems[0] as TabItem;
                if (selectedTab != null)
                {
                    // The counterpart is selected first and highlighting is deferred, so the
                    // target tab's grid can generate its rows before comparison.
                    SwitchTab(OriginMetadataControl, selectedTab, selectedTab.Name);
                    InitHighlightTabs(OriginMetadataControl, selectedTab, selectedTab.Name);
                }

            }
        }

        private void OnOriginMetadataControlTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                TabItem selectedTab = e.AddedItems[0] as TabItem;
                if (selectedTab != null)
                {
                    SwitchTab(DestMetadataControl, selectedTab, selectedTab.Name);
                    InitHighlightTabs(DestMetadataControl, selectedTab, selectedTab.Name);
                }
            }
        }

        /// <summary>
        /// Returns the tab content when it is a DataGrid, or the last DataGrid among a Grid's
        /// direct children; deeper nesting or other content yields null.
        /// </summary>
        private DataGrid GetDataGrid(TabItem selectedTab)
        {
            DataGrid theDataGrid = null;
            if (selectedTab.Content is DataGrid)
            {
                theDataGrid = selectedTab.Content as DataGrid;
            } else if (selectedTab.Content is Grid)
            {
                Grid theGrid = selectedTab.Content as Grid;
                foreach (var gridChild in theGrid.Children)
                {
                    if (gridChild is DataGrid)
                    {
                        theDataGrid = gridChild as DataGrid;
                    }
                }
            }
            return theDataGrid;
        }

        /// <summary>
        /// Maps the tab name to the same-named tab on the other control, then compares the two
        /// tabs' grids row by row.
        /// </summary>
        private void HighlightTabs(IfcMetaDataControl control, TabItem selectedTab, string tabName)
        {
            TabItem toSwitch = null;
            switch (tabName)
            {
                case "ObjectTab":
                    toSwitch = control.ObjectTab;
                    break;

                case "TypeTab":
                    toSwitch = control.TypeTab;
                    break;

                case "MaterialTab":
                    toSwitch = control.MaterialTab;
                    break;

                case "PropertyTab":
                    toSwitch = control.PropertyTab;
                    break;

                case "QuantityTab":
                    toSwitch = control.QuantityTab;
                    break;
            }

            DataGrid thatGrid = GetDataGrid(selectedTab);
            DataGrid originGrid = GetDataGrid(toSwitch);

            if (thatGrid != null && originGrid != null)
            {
                // Rows are paired by index only, up to the shorter grid; rows beyond the other
                // grid's count get no highlight.
                for (int i = 0; i < thatGrid.Items.Count; i++)
                {
                    if (i < thatGrid.Items.Count && i < originGrid.Items.Count)
                    {
                        PropertyItem thatPropItem = thatGrid.Items[i] as PropertyItem;
                        PropertyItem origPropItem = originGrid.Items[i] as PropertyItem;

                        if (thatPropItem != null && origPropItem != null)
                        {
                            // Difference is judged by PropertyItem hash codes, so equal hashes
                            // count as the same; if row 3 hashes differ, row 3 in both grids is
                            // shaded.
                            if (thatPropItem.GetHashCode() != origPropItem.GetHashCode())
                            {

                                // The following two operations are necessary to retrieve the actual
                                // source UI control being rendered. Yes, it's a context switch hit
                                // headache
                                DataGridRow thatGridRow = thatGrid.ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;
                                DataGridRow origGridRow = originGrid.ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;

                                // ContainerFromIndex gives null for rows without a generated
                                // container, such as rows not yet rendered, so those rows are
                                // skipped.
                                if (thatGridRow != null)
                                {
                                    // Only the yellow background is applied here; no other
                                    // background is set on these rows.
                                    thatGridRow.Background = Brushes.LightYellow;
                                }
                                if (origGridRow != null)
                                {
                                    origGridRow.Background = Brushes.LightYellow;
                                }
                            }
                        }
                    }
                 
                }
            }
        }

        private void InitHighlightTabs(IfcMetaDataControl control,
                                     TabItem selectedTab, string tabName)
        {
            // A new one-shot timer is made per call, so several calls within the delay each
            // schedule their own highlight.
            lock (highlightTimerLock)
            {
                // Highlighting is deferred by 'debounce' milliseconds so that
                // the grid rows have been generated when it runs.

                var highlightTimer = new System.Timers.Timer(debounce);
                // System.Timers.Timer raises Elapsed on a thread-pool thread and repeats by
                // default. Disposing on the first tick stops repeats, and Dispatch hands the grid
                // work to the window.
                highlightTimer.Elapsed += (object sender, ElapsedEventArgs e) => {
                    highlightTimer.Dispose();
                    this.Dispatch(() =>
                        HighlightTabs(control, selectedTab, tabName)
                    );
                };
                highlightTimer.Start();
            }
        }



        /// <summary>
        /// Selects the same-named tab on the given control; selectedTab is not read here.
        /// </summary>
        private void SwitchTab(IfcMetaDataControl control, TabItem selectedTab, string tabName)
        {
            TabItem toSwitch = null;
            switch (tabName)
            {
                case "ObjectTab":
                    toSwitch = control.ObjectTab;
                    break;

                case "TypeTab":
                    toSwitch = control.TypeTab;
                    break;

                case "MaterialTab":
                    toSwitch = control.MaterialTab;
                    break;

                case "PropertyTab":
                    toSwitch = control.PropertyTab;
                    break;

                case "QuantityTab":
                    toSwitch = control.QuantityTab;
                    break;
            }

            // Setting IsSelected on a TabItem selects it in its TabControl, which raises that
            // control's SelectionChanged and its handler in turn.
            toSwitch.IsSelected = true;
        }



        private void OnOriginMetadataControlScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // OriginalSource is the ScrollViewer that actually scrolled, and it is cached as this
            // side's viewer.
            if (e.OriginalSource != null && e.OriginalSource is ScrollViewer)
            {
                originMetadataScrollViewer = e.OriginalSource as ScrollViewer;
            }

            if (destMetadataScrollViewer != null)
            {
                // Only the vertical offset is mirrored, using the offset this side reports after
                // the change.
                destMetadataScrollViewer.ScrollToVerticalOffset(e.VerticalOffset);
            }
        }

        private void OnDestMetadataControlScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            
            if (e.OriginalSource != null && e.OriginalSource is ScrollViewer)
            {
                destMetadataScrollViewer = e.OriginalSource as ScrollViewer;
            }
            
            if (originMetadataScrollViewer != null)
            {
                originMetadataScrollViewer.ScrollToVerticalOffset(e.VerticalOffset);
            }
        }

        /// <summary>
        /// Returns the first child of the control's first visual child if that is a ScrollViewer,
        /// and null if either level has no children.
        /// </summary>
        private ScrollViewer GetScrollViewer(DependencyObject control)
        {
            if (VisualTreeHelper.GetChildrenCount(control) == 0)
            {
                return null;
            }
            DependencyObject firstChild = VisualTreeHelper.GetChild(control, 0);
            if (firstChild == null)
            {
                return null;
            }
            if (VisualTreeHelper.GetChildrenCount(firstChild) == 0)
            {
                return null;
            }
            return VisualTreeHelper.GetChild(firstChild, 0) as ScrollViewer;
        }
    }
}
