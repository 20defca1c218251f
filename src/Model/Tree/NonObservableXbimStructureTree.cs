/*
 * Builds a plain tree of xBIM view models for a model, rooted at its first IIfcProject. Create
 * sets the root node, and ExpandChildren then mirrors each view model's Children into tree items,
 * recursively to full depth.
 */
using Evvavan.Model.Extensions;
using Evvavan.Model.Xbim.NonObservable;
using System.Linq;
using Xbim.Common;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;

namespace Evvavan.Model.Tree
{
    public class NonObservableXbimStructureTree : GenericTree<INoXbimViewModel>
    {

        public static NonObservableXbimStructureTree Create(IfcStore model)
        {
            var item = new NonObservableXbimStructureTree();

            if (model != null)
            {
                // With no model or no IIfcProject, the returned tree has no node and no children.
                var firstProject = model.Instances.OfType<IIfcProject>().FirstOrDefault();
                if (firstProject != null)
                {
                    item.Node = new NoXbimModelViewModel(firstProject, null);
                    item.ExpandChildren();
                }
            }

            return item;
        }

        public void ExpandChildren()
        {
            // Node must be non-null. All direct children are added before any of them is expanded,
            // and recursion depth equals the depth of the view-model hierarchy.
            foreach (var item in Node.Children)
            {
                this.AddChild(new NonObservableXbimStructureTree { Node = item });
            }

            foreach (var child in this.Children)
            {
                (child as NonObservableXbimStructureTree).ExpandChildren();
            }
        }
    }
}
