/*
 * Contract for computing an area for one IFC product within its loaded model.
 */
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;

namespace Evvavan.Dependencies
{
    public interface IAreaCalculator
    {
        double GetArea(IIfcProduct product, IfcStore model);
    }
}
