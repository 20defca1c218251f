using Evvavan.Model.Xbim;
using Evvavan.Model.Xbim.NonObservable;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;

namespace Evvavan.View
{
    /// <summary>
    /// Spatial structure of a model as a tree with check boxes; unticking or ticking an element
    /// raises ElementsHidden or ElementsShown with the entity labels of its whole subtree.
    /// </summary>
    public partial class IfcTreeviewControl : UserControl, IDisposable
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(IfcStore), typeof(IfcTreeviewControl),
            new PropertyMetadata(null, (d, e) => ((IfcTreeviewControl)d).ShowModel(e.NewValue as IfcStore)));

        public IfcStore Model
        {
            get { return (IfcStore)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public event EventHandler<int[]> ElementsHidden;

        public event EventHandler<int[]> ElementsShown;

        public IfcTreeviewControl()
        {
            InitializeComponent();
        }

        private void ShowModel(IfcStore model)
        {
            var project = model?.Instances.OfType<IIfcProject>().FirstOrDefault();
            if (project == null)
            {
                Tree.ItemsSource = null;
                return;
            }

            // A newly loaded model shows every element, so the whole tree starts ticked.
            var root = new XbimElementViewModel(new NoXbimModelViewModel(project, null));
            root.InitialiseExclusions(new List<int>());
            Tree.ItemsSource = new List<XbimElementViewModel> { root };
        }

        private void OnCheckBoxClick(object sender, RoutedEventArgs e)
        {
            // Click comes after the binding has pushed the new state, which the view model has
            // already passed down to the subtree; a box that is not three-state ends ticked or not.
            var item = (sender as FrameworkElement)?.DataContext as XbimElementViewModel;
            if (item == null)
            {
                return;
            }

            var labels = new List<int>();
            CollectLabels(item, labels);
            if (item.IsChecked == true)
            {
                ElementsShown?.Invoke(this, labels.ToArray());
            }
            else
            {
                ElementsHidden?.Invoke(this, labels.ToArray());
            }
        }

        private static void CollectLabels(XbimElementViewModel item, List<int> labels)
        {
            labels.Add(item.Element.EntityLabel);
            item.Children.ForEach(c => CollectLabels(c, labels));
        }

        public void Dispose()
        {
            Tree.ItemsSource = null;
            ClearValue(ModelProperty);
        }
    }
}
