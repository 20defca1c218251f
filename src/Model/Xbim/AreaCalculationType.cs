/*
 * Element categories that ProductSelector maps, one each, to six selection methods.
 */
namespace Evvavan.Model.Xbim
{
    public enum AreaCalculationType
    {
        FirstFloorElements,
        AllFloorElements,
        RoofElements,
        Facade,
        AllWindows,
        AllDoors
    }
}
