using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Ifc.ViewModels;
using Xbim.Ifc4.Interfaces;

namespace Evvavan.Model.Xbim.NonObservable
{
    /// <summary>
    /// Structure tree node of one object: its children are its parts (IsDecomposedBy) and, for a
    /// spatial element, the elements it contains. Serves both the structure tree and, as
    /// IXbimViewModel, the check box tree.
    /// </summary>
    public class NoXbimElementViewModel : INoXbimViewModel, IXbimViewModel
    {
        private readonly IIfcObjectDefinition entity;
        // Labels already placed in this tree, shared by all its nodes, so that an object both
        // contained and aggregated appears once, under the first node that lists it.
        private readonly HashSet<int> placedLabels;
        private List<INoXbimViewModel> children;

        public NoXbimElementViewModel(IIfcObjectDefinition entity, INoXbimViewModel parent, HashSet<int> placedLabels)
        {
            this.entity = entity;
            this.placedLabels = placedLabels;
            CreatingParent = parent;
        }

        /// <summary>
        /// Created on first read and kept, so each object is listed once.
        /// </summary>
        public IEnumerable<INoXbimViewModel> Children
        {
            get
            {
                if (children == null)
                {
                    IEnumerable<IIfcObjectDefinition> related = entity.IsDecomposedBy.SelectMany(r => r.RelatedObjects);
                    if (entity is IIfcSpatialElement spatial)
                    {
                        related = related.Concat(spatial.ContainsElements.SelectMany(r => r.RelatedElements));
                    }
                    children = related.Where(o => o != null && placedLabels.Add(o.EntityLabel))
                        .Select(o => (INoXbimViewModel)new NoXbimElementViewModel(o, this, placedLabels)).ToList();
                }
                return children;
            }
        }

        IEnumerable<IXbimViewModel> IXbimViewModel.Children => Children.Cast<IXbimViewModel>();

        /// <summary>
        /// The object's name, or its express type when it has none.
        /// </summary>
        public string Name
        {
            get
            {
                string name = entity.Name?.ToString();
                return string.IsNullOrEmpty(name) ? entity.ExpressType?.Name : name;
            }
        }

        public int EntityLabel => entity.EntityLabel;

        public IPersistEntity Entity => entity;

        public IModel Model => entity.Model;

        public INoXbimViewModel CreatingParent { get; set; }
    }
}
