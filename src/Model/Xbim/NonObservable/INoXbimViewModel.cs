using System.Collections.Generic;
using Xbim.Common;

namespace Evvavan.Model.Xbim.NonObservable
{
    /// <summary>
    /// Lightweight non-observable view model for the model tree, tied to one entity of an xBIM
    /// model.
    /// </summary>
    public interface INoXbimViewModel
    {
        /// <summary>
        /// Elements, which will be displayed in the Model Tree,
        /// when the parents is expanded.
        /// </summary>
        IEnumerable<INoXbimViewModel> Children { get; }

        /// <summary>
        /// Name of the Model Tree member, will be shown in the Model Tree.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Label of the model member, its defines, where it is located inside of the IFC.
        /// </summary>
        int EntityLabel { get; }

        /// <summary>
        /// <see cref="IPersistEntity"/>
        /// </summary>
        IPersistEntity Entity { get; }
        /// <summary>
        /// <inheritdoc cref="IModel"/>
        /// </summary>
        IModel Model { get; }
        
        /// <summary>
        /// <see cref="INoXbimViewModel"/>.
        /// Element's parent <see cref="INoXbimViewModel"/>
        /// </summary>
        INoXbimViewModel CreatingParent { get; set; }
    }
}
