// Stands in for the xBIM library's per-schema entity classes (Xbim.Ifc2x3.* and Xbim.Ifc4.*); written from the
// callers in this project. Thin classes over Xbim.Ifc.Entities, so that an entity's class names its schema. Express
// types without a class of their own get a subclass of their supertype's class, made by SchemaTable.
using Xbim.Ifc.Entities;
using Xbim.Ifc4.Interfaces;

namespace Xbim.Ifc2x3.Kernel
{
    /// <summary>
    /// Every class in this stub has an empty body and none is abstract, so IfcRoot, IfcObject or
    /// IfcProduct can be instantiated here; xBIM declares such abstract entities as abstract
    /// classes and gives each class its schema attributes as its own properties.
    /// </summary>
    public class IfcRoot : Root { }
    public class IfcObject : ObjectEntity { }
    public class IfcProject : ObjectEntity, IIfcProject { }
    public class IfcTypeObject : TypeObject { }
    public class IfcRelationship : Relationship { }
    public class IfcRelAggregates : RelAggregates { }
    public class IfcRelDefinesByProperties : RelDefinesByProperties { }
    public class IfcRelDefinesByType : RelDefinesByType { }
    public class IfcRelAssociates : RelAssociates { }
    public class IfcPropertySetDefinition : PropertySetDefinition { }
    public class IfcPropertySet : PropertySet { }
    public class IfcProduct : Product { }
}

namespace Xbim.Ifc2x3.ProductExtension
{
    public class IfcElement : Element { }
    public class IfcSpatialStructureElement : SpatialStructureElement { }
    public class IfcSite : Site { }
    public class IfcBuilding : Building { }
    public class IfcBuildingStorey : BuildingStorey { }
    public class IfcSpace : Space { }
    public class IfcRelContainedInSpatialStructure : RelContainedInSpatialStructure { }
    public class IfcRelAssociatesMaterial : RelAssociatesMaterial { }
    public class IfcElementQuantity : ElementQuantity { }
    public class IfcBuildingElement : BuildingElement { }
}

namespace Xbim.Ifc2x3.SharedBldgElements
{
    public class IfcSlab : Slab { }
    public class IfcWall : Wall { }
    public class IfcWallStandardCase : WallStandardCase { }
    public class IfcWindow : Window { }
    public class IfcDoor : Door { }
    public class IfcRoof : Roof { }
    public class IfcCovering : Covering { }
    public class IfcBuildingElementProxy : BuildingElementProxy { }
}

namespace Xbim.Ifc2x3.PropertyResource
{
    public class IfcProperty : Property { }
    public class IfcPropertySingleValue : PropertySingleValue { }
}

namespace Xbim.Ifc2x3.QuantityResource
{
    public class IfcPhysicalQuantity : PhysicalQuantity { }
    public class IfcPhysicalSimpleQuantity : PhysicalSimpleQuantity { }
    public class IfcQuantityArea : QuantityArea { }
    public class IfcQuantityLength : QuantityLength { }
    public class IfcQuantityVolume : QuantityVolume { }
    public class IfcQuantityCount : QuantityCount { }
    public class IfcQuantityWeight : QuantityWeight { }
}

namespace Xbim.Ifc2x3.MaterialResource
{
    public class IfcMaterial : Material { }
    public class IfcMaterialList : MaterialList { }
    public class IfcMaterialLayer : MaterialLayer { }
    public class IfcMaterialLayerSet : MaterialLayerSet { }
    public class IfcMaterialLayerSetUsage : MaterialLayerSetUsage { }
}

namespace Xbim.Ifc2x3.MeasureResource
{
    public class IfcUnitAssignment : UnitAssignment { }
    public class IfcNamedUnit : Unit { }
    public class IfcDerivedUnit : Unit { }
    public class IfcMonetaryUnit : Unit { }
}

namespace Xbim.Ifc4.Kernel
{
    public class IfcRoot : Root { }
    public class IfcObject : ObjectEntity { }
    public class IfcProject : Project { }
    public class IfcTypeObject : TypeObject { }
    public class IfcRelationship : Relationship { }
    public class IfcRelAggregates : RelAggregates { }
    public class IfcRelDefinesByProperties : RelDefinesByProperties { }
    public class IfcRelDefinesByType : RelDefinesByType { }
    public class IfcRelAssociates : RelAssociates { }
    public class IfcPropertySetDefinition : PropertySetDefinition { }
    public class IfcPropertySet : PropertySet { }
    public class IfcProduct : Product { }
}

namespace Xbim.Ifc4.ProductExtension
{
    public class IfcElement : Element { }
    public class IfcSpatialElement : SpatialElement { }
    public class IfcSpatialStructureElement : SpatialStructureElement { }
    public class IfcSite : Site { }
    public class IfcBuilding : Building { }
    public class IfcBuildingStorey : BuildingStorey { }
    public class IfcSpace : Space { }
    public class IfcRelContainedInSpatialStructure : RelContainedInSpatialStructure { }
    public class IfcRelAssociatesMaterial : RelAssociatesMaterial { }
    public class IfcElementQuantity : ElementQuantity { }
    public class IfcBuildingElement : BuildingElement { }
}

namespace Xbim.Ifc4.SharedBldgElements
{
    public class IfcSlab : Slab { }
    public class IfcWall : Wall { }
    public class IfcWallStandardCase : WallStandardCase { }
    public class IfcWindow : Window { }
    public class IfcDoor : Door { }
    public class IfcRoof : Roof { }
    public class IfcCovering : Covering { }
    public class IfcBuildingElementProxy : BuildingElementProxy { }
}

namespace Xbim.Ifc4.PropertyResource
{
    public class IfcProperty : Property { }
    public class IfcPropertySingleValue : PropertySingleValue { }
}

namespace Xbim.Ifc4.QuantityResource
{
    public class IfcPhysicalQuantity : PhysicalQuantity { }
    public class IfcPhysicalSimpleQuantity : PhysicalSimpleQuantity { }
    public class IfcQuantityArea : QuantityArea { }
    public class IfcQuantityLength : QuantityLength { }
    public class IfcQuantityVolume : QuantityVolume { }
    public class IfcQuantityCount : QuantityCount { }
    public class IfcQuantityWeight : QuantityWeight { }
}

namespace Xbim.Ifc4.MaterialResource
{
    public class IfcMaterialDefinition : MaterialSelect { }
    public class IfcMaterialUsageDefinition : MaterialSelect { }
    public class IfcMaterial : Material { }
    public class IfcMaterialList : MaterialList { }
    public class IfcMaterialLayer : MaterialLayer { }
    public class IfcMaterialLayerSet : MaterialLayerSet { }
    public class IfcMaterialLayerSetUsage : MaterialLayerSetUsage { }
}

namespace Xbim.Ifc4.MeasureResource
{
    public class IfcUnitAssignment : UnitAssignment { }
    public class IfcNamedUnit : Unit { }
    public class IfcDerivedUnit : Unit { }
    public class IfcMonetaryUnit : Unit { }
}
