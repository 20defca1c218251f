/*
 * Lists the outcomes of comparing two model versions, with Unchanged as the default value.
 */
using Xbim.Presentation.LayerStyling;

namespace Evvavan.Model.Project
{
    public enum ComparisonResult
    {
        Unchanged,
        Missing,
        New,
        Modified,
    }

    
}
