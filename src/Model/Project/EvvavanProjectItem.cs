/*
 * A project tree item whose metadata is an EvvavanProjectItemMetadata and whose node is an
 * EvvavanProjectFile.
 */
using Evvavan.Model.Tree;

namespace Evvavan.Model.Project
{
    public class EvvavanProjectItem : GenericMetadataTree<EvvavanProjectItemMetadata, EvvavanProjectFile>
    {
        public EvvavanProjectItem(EvvavanProjectItemMetadata metadata) : base(metadata)
        {
        }

        public EvvavanProjectItem()
        {
        }
    }
}
