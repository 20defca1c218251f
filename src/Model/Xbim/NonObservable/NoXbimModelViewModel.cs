using System.Collections.Generic;
using Xbim.Ifc4.Interfaces;

namespace Evvavan.Model.Xbim.NonObservable
{
    /// <summary>
    /// Root of the structure tree: the project, whose parts are the sites (or buildings), down to
    /// storeys, spaces and the elements they contain.
    /// </summary>
    public class NoXbimModelViewModel : NoXbimElementViewModel
    {
        public NoXbimModelViewModel(IIfcProject project, INoXbimViewModel parent)
            : base(project, parent, new HashSet<int> { project.EntityLabel })
        {
        }
    }
}
