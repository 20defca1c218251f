/*
 * Three options for how an element counts in an area calculation.
 */
namespace Evvavan.Model.Xbim
{
    public enum AreaCalculationInclusion
    {
        Exclude,
        Include,
        Subtract
    }
}
