using System.Collections.Generic;
using LiteDB;

namespace Evvavan.Model.Tree
{
    /// <summary>
    /// Tree node whose Children list exists from construction. Parent is not stored, since it
    /// would make the stored document recurse.
    /// </summary>
    public class GenericTree<E> : IGenericTreeItem<E>
    {
        public E Node { get; set; }

        [BsonIgnore]
        public IGenericTreeItem<E> Parent { get; set; }

        public List<IGenericTreeItem<E>> Children { get; set; } = new List<IGenericTreeItem<E>>();
    }

    /// <summary>
    /// Tree node that also carries metadata, for example the name of a branch.
    /// </summary>
    public class GenericMetadataTree<M, E> : GenericTree<E>
    {
        public M Metadata { get; set; }

        public GenericMetadataTree()
        {
        }

        public GenericMetadataTree(M metadata)
        {
            Metadata = metadata;
        }
    }
}
