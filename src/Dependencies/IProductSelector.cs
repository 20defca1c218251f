/*
 * Contract for picking IFC products out of a loaded IfcStore by building category; in
 * ProductSelector, GetAllElementsByCalculationType dispatches to the other methods by
 * AreaCalculationType value.
 */
using System.Collections.Generic;
using Evvavan.Model.Xbim;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;

namespace Evvavan.Dependencies
{
    public interface IProductSelector
    {
        List<IIfcProduct> GetFirstFloorElements(IfcStore model);
        List<IIfcProduct> GetRoofElements(IfcStore model);
        List<IIfcProduct> GetAllSlabElements(IfcStore model);
        List<IIfcProduct> GetAllFacadeElements(IfcStore model);
        List<IIfcProduct> GetAllWindowElements(IfcStore model);
        List<IIfcProduct> GetAllDoorElements(IfcStore model);
        List<IIfcProduct> GetAllElementsByCalculationType(IfcStore model, AreaCalculationType type);
    }
}
