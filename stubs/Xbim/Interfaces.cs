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

    public interface IIfcDefinitionSelect : IPersistEntity { }

    public interface IIfcRoot : IPersistEntity
    {
        IfcGloballyUniqueId GlobalId { get; }
        IfcLabel? Name { get; }
        IfcText? Description { get; }
    }

    public interface IIfcObjectDefinition : IIfcRoot, IIfcDefinitionSelect
    {
        IEnumerable<IIfcRelAggregates> IsDecomposedBy { get; }
        IEnumerable<IIfcRelAggregates> Decomposes { get; }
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

    public interface IIfcElement : IIfcProduct { }
    public interface IIfcBuildingElement : IIfcElement { }
    public interface IIfcSlab : IIfcBuildingElement { }
    public interface IIfcWall : IIfcBuildingElement { }
    public interface IIfcWallStandardCase : IIfcWall { }
    public interface IIfcRoof : IIfcBuildingElement { }
    public interface IIfcCovering : IIfcBuildingElement { }
    public interface IIfcBuildingElementProxy : IIfcBuildingElement { }

    public interface IIfcWindow : IIfcBuildingElement
    {
        IfcPositiveLengthMeasure? OverallHeight { get; }
        IfcPositiveLengthMeasure? OverallWidth { get; }
    }

    public interface IIfcDoor : IIfcBuildingElement
    {
        IfcPositiveLengthMeasure? OverallHeight { get; }
        IfcPositiveLengthMeasure? OverallWidth { get; }
    }

    public interface IIfcSpatialElement : IIfcProduct
    {
        IfcLabel? LongName { get; }
        IEnumerable<IIfcRelContainedInSpatialStructure> ContainsElements { get; }
    }

    public interface IIfcSpatialStructureElement : IIfcSpatialElement { }
    public interface IIfcSite : IIfcSpatialStructureElement { }
    public interface IIfcBuilding : IIfcSpatialStructureElement { }
    public interface IIfcBuildingStorey : IIfcSpatialStructureElement { }
    public interface IIfcSpace : IIfcSpatialStructureElement { }

    public interface IIfcProject : IIfcObjectDefinition
    {
        IfcLabel? LongName { get; }
        IIfcUnitAssignment UnitsInContext { get; }
    }

    public interface IIfcTypeObject : IIfcObjectDefinition
    {
        IEnumerable<IIfcPropertySetDefinition> HasPropertySets { get; }
    }

    public interface IIfcRelationship : IIfcRoot { }

    public interface IIfcRelAggregates : IIfcRelationship
    {
        IIfcObjectDefinition RelatingObject { get; }
        IEnumerable<IIfcObjectDefinition> RelatedObjects { get; }
    }

    public interface IIfcRelContainedInSpatialStructure : IIfcRelationship
    {
        IEnumerable<IIfcProduct> RelatedElements { get; }
        IIfcSpatialElement RelatingStructure { get; }
    }

    public interface IIfcRelDefinesByProperties : IIfcRelationship
    {
        IEnumerable<IIfcObjectDefinition> RelatedObjects { get; }
        IIfcPropertySetDefinitionSelect RelatingPropertyDefinition { get; }
    }

    public interface IIfcRelDefinesByType : IIfcRelationship
    {
        IEnumerable<IIfcObject> RelatedObjects { get; }
        IIfcTypeObject RelatingType { get; }
    }

    public interface IIfcRelAssociates : IIfcRelationship
    {
        IEnumerable<IIfcDefinitionSelect> RelatedObjects { get; }
    }

    public interface IIfcRelAssociatesMaterial : IIfcRelAssociates
    {
        IIfcMaterialSelect RelatingMaterial { get; }
    }

    public interface IIfcPropertySetDefinitionSelect
    {
        IEnumerable<IIfcPropertySetDefinition> PropertySetDefinitions { get; }
    }

    public interface IIfcPropertySetDefinition : IIfcRoot, IIfcPropertySetDefinitionSelect, IIfcDefinitionSelect { }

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
        IfcText? Description { get; }
    }

    public interface IIfcPropertySingleValue : IIfcProperty
    {
        IIfcValue NominalValue { get; }
    }

    public interface IIfcPhysicalQuantity : IPersistEntity
    {
        IfcLabel Name { get; }
        IfcText? Description { get; }
    }

    public interface IIfcPhysicalSimpleQuantity : IIfcPhysicalQuantity { }
    public interface IIfcQuantityArea : IIfcPhysicalSimpleQuantity { IfcAreaMeasure AreaValue { get; } }
    public interface IIfcQuantityLength : IIfcPhysicalSimpleQuantity { IfcLengthMeasure LengthValue { get; } }
    public interface IIfcQuantityVolume : IIfcPhysicalSimpleQuantity { IfcVolumeMeasure VolumeValue { get; } }
    public interface IIfcQuantityCount : IIfcPhysicalSimpleQuantity { IfcCountMeasure CountValue { get; } }
    public interface IIfcQuantityWeight : IIfcPhysicalSimpleQuantity { IfcMassMeasure WeightValue { get; } }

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

    public interface IIfcUnit : IPersistEntity { }

    public interface IIfcUnitAssignment : IPersistEntity
    {
        IEnumerable<IIfcUnit> Units { get; }
    }
}
