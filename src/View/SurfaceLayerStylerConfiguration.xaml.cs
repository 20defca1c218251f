using Evvavan.Model.Xbim;
using System;
using System.Collections.Generic;
using System.Windows;
using Xbim.Ifc;

namespace Evvavan.View
{
    /// <summary>
    /// Lets the user tick which product types the 3D view shows; the unticked types end up in
    /// ExcludedTypes, and MustUpdate tells whether the dialog was confirmed.
    /// </summary>
    public partial class SurfaceLayerStylerConfiguration : Window
    {
        private readonly ObjectViewModel root;

        public List<Type> ExcludedTypes { get; private set; } = new List<Type>();

        public bool MustUpdate { get; private set; }

        public SurfaceLayerStylerConfiguration(IfcStore model)
        {
            InitializeComponent();

            if (model != null)
            {
                root = new ObjectViewModel { Tag = new ExpressTypeExpander(model.Metadata.ExpressType("IFCPRODUCT"), model), IsChecked = true, IsExpanded = true };
                TypesTree.ItemsSource = new List<ObjectViewModel> { root };
            }
        }

        /// <summary>
        /// Unticks the nodes of the types that are excluded now, with their subtypes.
        /// </summary>
        public void InitialiseSettings(List<Type> excludedTypes)
        {
            if (root != null)
            {
                Untick(root, excludedTypes);
            }
        }

        private static void Untick(ObjectViewModel node, List<Type> excludedTypes)
        {
            if (excludedTypes.Contains(TypeOf(node)))
            {
                node.IsChecked = false;
            }
            node.Children.ForEach(c => Untick(c, excludedTypes));
        }

        private static void CollectUnticked(ObjectViewModel node, List<Type> excluded)
        {
            if (node.IsChecked == false)
            {
                excluded.Add(TypeOf(node));
            }
            node.Children.ForEach(c => CollectUnticked(c, excluded));
        }

        private static Type TypeOf(ObjectViewModel node)
        {
            return ((ExpressTypeExpander)node.Tag).ExpressType.Type;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            ExcludedTypes = new List<Type>();
            if (root != null)
            {
                CollectUnticked(root, ExcludedTypes);
            }
            MustUpdate = true;
            Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
