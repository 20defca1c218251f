using System.Collections.Generic;

namespace Evvavan.Model.Xbim
{
    /// <summary>
    /// Element that can expand into ObjectViewModel children.
    /// </summary>
    internal interface ITreeElement
    {
        /// <summary>
        /// Returns set of children (either itself or descendant elements);
        /// </summary>
        IEnumerable<ObjectViewModel> GetChildren();
    }
}
