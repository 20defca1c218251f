/*
 * Holds the display name given to a project tree item.
 */
namespace Evvavan.Model.Project
{
    public class EvvavanProjectItemMetadata
    {
        public string Name { get; set; }
    }
}
