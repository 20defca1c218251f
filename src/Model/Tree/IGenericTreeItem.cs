using System.Collections.Generic;

namespace Evvavan.Model.Tree
{
    /// <summary>
    /// Generic tree node: a group carries Node, and a leaf object is found through its Parent.
    /// </summary>
    public interface IGenericTreeItem<E>
    {
        /// <summary>
        /// If the item represents class, structural definition or a group. 
        /// This is optional
        /// </summary>
        E Node { get; set; }

        /// <summary>
        /// If item is a node, gets passed to children.
        /// If item is an object, then this is how you find the object.
        /// </summary>
        IGenericTreeItem<E> Parent { get; set; }

        /// <summary>
        /// Children of this node
        /// </summary>
        List<IGenericTreeItem<E>> Children { get; set; }
    }
}
