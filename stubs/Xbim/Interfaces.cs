// Stands in for the xBIM library's schema interfaces (Xbim.Ifc4.Interfaces), shared by IFC2X3 and IFC4 models;
// written from the callers in this project.
using System;
using System.Collections.Generic;
using Xbim.Common;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.UtilityResource;

namespace Xbim.Ifc4.Interfaces
{
    public interface IIfcValue
    {
        object Value { get; }
        Type UnderlyingSystemType { get; }
        void Parse(int propIndex, IPropertyValue value, int[] nested);
    }

    public interface IIfcRoot : IPersistEntity
    {
        IfcGloballyUniqueId GlobalId { get; }
        IfcLabel? Name { get; }
        IfcText? Description { get; }
    }

    public interface IIfcObjectDefinition : IIfcRoot
    {
        IEnumerable<IIfcRelAggregates> IsDecomposedBy { get; }
        IEnumerable<IIfcRelAssociates> HasAssociations { get; }
    }

    public interface IIfcObject : IIfcObjectDefinition
    {
        IfcLabel? ObjectType { get; }
        IEnumerable<IIfcRelDefinesByProperties> IsDefinedBy { get; }
        IEnumerable<IIfcRelDefinesByType> IsTypedBy { get; }
    }

    public interface IIfcProduct : IIfcObject
    {
        /// <summary>The spatial element holding this product through IfcRelContainedInSpatialStructure.</summary>
        IIfcSpatialElement IsContainedIn { get; }
    }

    /// <summary>
    /// IIfcSlab, IIfcWall, IIfcRoof and IIfcCovering, like IIfcWindow and IIfcDoor below, derive
    /// straight from IIfcProduct in this stub, whereas in IFC4 and in xBIM they come through
    /// IIfcBuildingElement and IIfcElement.
    /// </summary>
    public interface IIfcSlab : IIfcProduct { }
    public interface IIfcWall : IIfcProduct { }
    public interface IIfcRoof : IIfcProduct { }
    public interface IIfcCovering : IIfcProduct { }

    public interface IIfcWindow : IIfcProduct
    {
        IfcPositiveLengthMeasure? OverallHeight { get; }
        IfcPositiveLengthMeasure? OverallWidth { get; }
    }

    public interface IIfcDoor : IIfcProduct { }

    public interface IIfcSpatialElement : IIfcProduct
    {
        IfcLabel? LongName { get; }
        IEnumerable<IIfcRelContainedInSpatialStructure> ContainsElements { get; }
    }

    /// <summary>
    /// IIfcBuildingStorey derives directly from IIfcSpatialElement here, without the
    /// IIfcSpatialStructureElement level that IFC4 and xBIM put between them.
    /// </summary>
    public interface IIfcBuildingStorey : IIfcSpatialElement { }

    /// <summary>
    /// IIfcProject derives straight from IIfcObjectDefinition in this stub, whereas IFC4 and xBIM
    /// place IIfcContext between the two.
    /// </summary>
    public interface IIfcProject : IIfcObjectDefinition { }

    public interface IIfcTypeObject : IIfcObjectDefinition
    {
        IEnumerable<IIfcPropertySetDefinition> HasPropertySets { get; }
    }

    public interface IIfcRelAggregates : IIfcRoot
    {
        IEnumerable<IIfcObjectDefinition> RelatedObjects { get; }
    }

    public interface IIfcRelContainedInSpatialStructure : IIfcRoot
    {
        IEnumerable<IIfcProduct> RelatedElements { get; }
    }

    public interface IIfcRelDefinesByProperties : IIfcRoot
    {
        IIfcPropertySetDefinitionSelect RelatingPropertyDefinition { get; }
    }

    public interface IIfcRelDefinesByType : IIfcRoot
    {
        IIfcTypeObject RelatingType { get; }
    }

    public interface IIfcRelAssociates : IIfcRoot { }

    public interface IIfcRelAssociatesMaterial : IIfcRelAssociates
    {
        IIfcMaterialSelect RelatingMaterial { get; }
    }

    public interface IIfcPropertySetDefinitionSelect
    {
        IEnumerable<IIfcPropertySetDefinition> PropertySetDefinitions { get; }
    }

    public interface IIfcPropertySetDefinition : IIfcRoot, IIfcPropertySetDefinitionSelect { }

    public interface IIfcPropertySet : IIfcPropertySetDefinition
    {
        IEnumerable<IIfcProperty> HasProperties { get; }
    }

    public interface IIfcElementQuantity : IIfcPropertySetDefinition
    {
        IEnumerable<IIfcPhysicalQuantity> Quantities { get; }
    }

    public interface IIfcProperty : IPersistEntity
    {
        IfcIdentifier Name { get; }
    }

    public interface IIfcPropertySingleValue : IIfcProperty
    {
        IIfcValue NominalValue { get; }
    }

    public interface IIfcPhysicalQuantity : IPersistEntity
    {
        IfcLabel Name { get; }
    }

    public interface IIfcQuantityArea : IIfcPhysicalQuantity { IfcAreaMeasure AreaValue { get; } }
    public interface IIfcQuantityLength : IIfcPhysicalQuantity { IfcLengthMeasure LengthValue { get; } }
    public interface IIfcQuantityVolume : IIfcPhysicalQuantity { IfcVolumeMeasure VolumeValue { get; } }
    public interface IIfcQuantityCount : IIfcPhysicalQuantity { IfcCountMeasure CountValue { get; } }
    public interface IIfcQuantityWeight : IIfcPhysicalQuantity { IfcMassMeasure WeightValue { get; } }

    public interface IIfcMaterialSelect : IPersistEntity { }

    public interface IIfcMaterial : IIfcMaterialSelect
    {
        IfcLabel Name { get; }
    }

    public interface IIfcMaterialList : IIfcMaterialSelect
    {
        IEnumerable<IIfcMaterial> Materials { get; }
    }

    public interface IIfcMaterialLayer : IIfcMaterialSelect
    {
        IIfcMaterial Material { get; }
        IfcNonNegativeLengthMeasure LayerThickness { get; }
    }

    public interface IIfcMaterialLayerSet : IIfcMaterialSelect
    {
        IEnumerable<IIfcMaterialLayer> MaterialLayers { get; }
        IfcLabel? LayerSetName { get; }
    }

    public interface IIfcMaterialLayerSetUsage : IIfcMaterialSelect
    {
        IIfcMaterialLayerSet ForLayerSet { get; }
    }

    public interface IIfcUnitAssignment : IPersistEntity { }
}
