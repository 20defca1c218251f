using System.Collections.Generic;
using System.Linq;
using Evvavan.Model.Xbim;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xbim.Presentation;

namespace Evvavan.Dependencies
{
    /// <summary>
    /// Implements <see cref="IProductSelector"/>
    /// <remarks>Selectors are used because we can't dynamically (or I don't know how)
    /// choose a method to call depending on the enumeration passed over to the selector.</remarks>
    /// </summary>
    public class ProductSelector : IProductSelector
    {
        public List<IIfcProduct> GetAllElementsByCalculationType(IfcStore model, AreaCalculationType type)
        {
            // Each calculation type maps to one selector method; an unmapped value yields an empty
            // list rather than throwing, so callers must handle an empty result.
            switch (type)
            {
                case AreaCalculationType.FirstFloorElements: return GetFirstFloorElements(model);
                case AreaCalculationType.RoofElements: return GetRoofElements(model);
                case AreaCalculationType.AllFloorElements: return GetAllSlabElements(model);
                case AreaCalculationType.Facade: return GetAllFacadeElements(model);
                case AreaCalculationType.AllDoors: return GetAllDoorElements(model);
                case AreaCalculationType.AllWindows: return GetAllWindowElements(model);
                default: return new List<IIfcProduct>();
            }
        }

        public List<IIfcProduct> GetAllDoorElements(IfcStore model)
        {
            return model.Instances
                .OfType<IIfcDoor>()
                .ToList()
                .Cast<IIfcProduct>()
                .ToList();
        }

        public List<IIfcProduct> GetAllWindowElements(IfcStore model)
        {
            return model.Instances
                .OfType<IIfcWindow>()
                .ToList()
                .Cast<IIfcProduct>()
                .ToList();
        }

        public List<IIfcProduct> GetFirstFloorElements(IfcStore model)
        {
            // The first storey is whichever the model lists first, not the lowest by elevation; a
            // model with no storeys gives null here, and then only contained elements are looked at.
            var firstStory = model.Instances.OfType<IIfcBuildingStorey>().FirstOrDefault();
            
            // first try to fetch slabs from the first floor
            var slabs = model.Instances.OfType<IIfcSlab>()
                .Where(s => s.IsContainedIn?.GlobalId == firstStory?.GlobalId).ToList();
            
            // fetch all slabs from the first story locations (edge cases)
            if (slabs.Count == 0 && firstStory != null)
            {
                slabs = firstStory.IsDecomposedBy.SelectMany(s => s.RelatedObjects.OfType<IIfcSlab>()).ToList();
            }

            // fetch all covering elements from the first story (some models use lower amount of slabs and cover an area with covering areas)
            if (slabs.Count == 0)
            {
                var coverings = model.Instances.OfType<IIfcCovering>()
                    .Where(s => s.IsContainedIn?.GlobalId == firstStory?.GlobalId).ToList();

                // fetch all coverings from the first story locations (edge cases)
                if (coverings.Count == 0 && firstStory != null)
                {
                    coverings = firstStory.IsDecomposedBy.SelectMany(s => s.RelatedObjects.OfType<IIfcCovering>().ToList()).ToList();
                }
                
                return coverings.Cast<IIfcProduct>().ToList();
            }

            return slabs.Cast<IIfcProduct>().ToList();
        }

        public List<IIfcProduct> GetRoofElements(IfcStore model)
        {
            var roofs = model.Instances.OfType<IIfcRoof>().ToList();
            // Only when the model has no roof instance at all does the last-storey fallback run.
            if (roofs.Count == 0)
            {
                // this is fallback for model authors that do not use roof instance to define model roof
                // we will try to guess, what slabs belong to roof based on the last story placement
                var lastStory = model.Instances.OfType<IIfcBuildingStorey>().LastOrDefault();
                // This query runs only when the roof list is empty, so it always returns an empty
                // list and the slab query below decides the result.
                var slabs = model.Instances.OfType<IIfcRoof>().Where(s => s.IsContainedIn?.GlobalId == lastStory?.GlobalId).ToList();

                if (slabs.Count == 0)
                {
                    // The last storey is the last one in instance order, which need not be the
                    // topmost by elevation.
                    return model.Instances.OfType<IIfcSlab>()
                        .Where(s => s.IsContainedIn?.GlobalId == lastStory?.GlobalId).ToList().Cast<IIfcProduct>().ToList();
                }

                return slabs.Cast<IIfcProduct>().ToList();
            }

            return roofs.Cast<IIfcProduct>().ToList();
        }

        public List<IIfcProduct> GetAllSlabElements(IfcStore model)
        {
            var slabs = model.Instances.OfType<IIfcSlab>().ToList();
            // Coverings replace slabs only when the model contains no slab at all.
            if (slabs.Count == 0)
            {
                return model.Instances
                    .OfType<IIfcCovering>().ToList()
                    .Cast<IIfcProduct>()
                    .ToList();
            }
            return slabs.Cast<IIfcProduct>().ToList();
        }

        public List<IIfcProduct> GetAllFacadeElements(IfcStore model)
        {
            // Every wall counts, the standard-case walls of IFC2X3 among them.
            return model.Instances
                .OfType<IIfcWall>()
                .Cast<IIfcProduct>()
                .ToList();
        }
    }
}
