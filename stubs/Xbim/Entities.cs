// Stands in for the xBIM library's entity classes; written from the callers in this project. One class per kind
// of entity the program reads, shared by IFC2X3 and IFC4 (the attributes read sit at the same positions in both);
// the per-schema classes in Schemas.cs derive from these. Attributes are read from the record when asked for.
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Common.Metadata;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.UtilityResource;
using Xbim.IO.Step21;

namespace Xbim.Ifc.Entities
{
    /// <summary>An entity made from one data record; records of types the program never reads are plain entities.</summary>
    public class Entity : IPersistEntity
    {
        private object[] args;
        internal IfcStore Store;
        /// <summary>The record's text after "#label=", written back unchanged.</summary>
        internal string Body;

        public int EntityLabel { get; internal set; }
        public IModel Model => Store;
        public ExpressType ExpressType { get; internal set; }

        internal object RawArg(int i)
        {
            var a = args ?? (args = StepReader.ParseArguments(Body));
            return i < a.Length ? a[i] : null;
        }

        internal object Arg(int i) => RawArg(i) is StepTyped t ? t.Value : RawArg(i);
        internal string Text(int i) => Arg(i) as string;
        internal double? Number(int i) => Arg(i) is double d ? d : Arg(i) is long l ? l : (double?)null;
        internal string Enum(int i) => (Arg(i) as StepEnum)?.Name;
        internal T Ref<T>(int i) where T : class => Arg(i) is StepRef r ? Store.Resolve(r.Label) as T : null;
        internal IEnumerable<T> Refs<T>(int i) where T : class =>
            (Arg(i) as List<object>)?.OfType<StepRef>().Select(r => Store.Resolve(r.Label)).OfType<T>() ?? Enumerable.Empty<T>();

        /// <summary>Relationships enter themselves into the inverse lists of the entities they relate.</summary>
        internal virtual void Link() { }

        internal static IEnumerable<T> Of<T>(List<T> list) => list ?? Enumerable.Empty<T>();
        internal static void Add<T>(ref List<T> list, T item) => (list ?? (list = new List<T>())).Add(item);

        public override string ToString() => "#" + EntityLabel + "=" + ExpressType?.Name;
    }

    public abstract class Root : Entity, IIfcRoot
    {
        public IfcGloballyUniqueId GlobalId => Text(0);
        public IfcLabel? Name => Text(2) is string s ? s : (IfcLabel?)null;
        public IfcText? Description => Text(3) is string s ? s : (IfcText?)null;
    }

    public abstract class ObjectDefinition : Root, IIfcObjectDefinition
    {
        /// <summary>
        /// These inverse lists are filled only by Link, once, after a file has been read, and stay
        /// null until then. A relationship that is not linked therefore never shows up in them.
        /// xBIM itself finds inverse relationships by searching the model's instances.
        /// </summary>
        internal List<IIfcRelAggregates> isDecomposedBy;
        internal List<IIfcRelAssociates> hasAssociations;
        internal List<IIfcRelDefinesByProperties> isDefinedBy;
        internal List<IIfcRelDefinesByType> isTypedBy;

        public IEnumerable<IIfcRelAggregates> IsDecomposedBy => Of(isDecomposedBy);
        public IEnumerable<IIfcRelAssociates> HasAssociations => Of(hasAssociations);
    }

    public abstract class ObjectEntity : ObjectDefinition, IIfcObject
    {
        public IfcLabel? ObjectType => Text(4) is string s ? s : (IfcLabel?)null;
        public IEnumerable<IIfcRelDefinesByProperties> IsDefinedBy => Of(isDefinedBy);
        public IEnumerable<IIfcRelDefinesByType> IsTypedBy => Of(isTypedBy);
    }

    public abstract class Product : ObjectEntity, IIfcProduct
    {
        internal IIfcSpatialElement containedIn;
        public IIfcSpatialElement IsContainedIn => containedIn;
    }

    public abstract class Element : Product { }
    public abstract class BuildingElement : Element { }
    public abstract class Slab : BuildingElement, IIfcSlab { }
    public abstract class Wall : BuildingElement, IIfcWall { }
    public abstract class WallStandardCase : Wall { }
    public abstract class Roof : BuildingElement, IIfcRoof { }
    public abstract class Covering : BuildingElement, IIfcCovering { }
    public abstract class BuildingElementProxy : BuildingElement { }

    public abstract class Window : BuildingElement, IIfcWindow
    {
        public IfcPositiveLengthMeasure? OverallHeight => Number(8);
        public IfcPositiveLengthMeasure? OverallWidth => Number(9);
    }

    public abstract class Door : BuildingElement, IIfcDoor { }

    public abstract class SpatialElement : Product, IIfcSpatialElement
    {
        internal List<IIfcRelContainedInSpatialStructure> containsElements;
        public IfcLabel? LongName => Text(7) is string s ? s : (IfcLabel?)null;
        public IEnumerable<IIfcRelContainedInSpatialStructure> ContainsElements => Of(containsElements);
    }

    public abstract class SpatialStructureElement : SpatialElement { }
    public abstract class Site : SpatialStructureElement { }
    public abstract class Building : SpatialStructureElement { }
    public abstract class BuildingStorey : SpatialStructureElement, IIfcBuildingStorey { }
    public abstract class Space : SpatialStructureElement { }

    public abstract class Project : ObjectDefinition, IIfcProject { }

    public abstract class TypeObject : ObjectDefinition, IIfcTypeObject
    {
        public IEnumerable<IIfcPropertySetDefinition> HasPropertySets => Refs<IIfcPropertySetDefinition>(5);
    }

    public abstract class Relationship : Root { }

    public abstract class RelAggregates : Relationship, IIfcRelAggregates
    {
        internal IIfcObjectDefinition RelatingObject => Ref<IIfcObjectDefinition>(4);
        public IEnumerable<IIfcObjectDefinition> RelatedObjects => Refs<IIfcObjectDefinition>(5);

        internal override void Link()
        {
            if (RelatingObject is ObjectDefinition whole) { Add(ref whole.isDecomposedBy, this); }
        }
    }

    public abstract class RelContainedInSpatialStructure : Relationship, IIfcRelContainedInSpatialStructure
    {
        public IEnumerable<IIfcProduct> RelatedElements => Refs<IIfcProduct>(4);
        internal IIfcSpatialElement RelatingStructure => Ref<IIfcSpatialElement>(5);

        internal override void Link()
        {
            var structure = RelatingStructure;
            if (structure is SpatialElement s) { Add(ref s.containsElements, this); }
            foreach (var product in RelatedElements.OfType<Product>()) { product.containedIn = structure; }
        }
    }

    public abstract class RelDefinesByProperties : Relationship, IIfcRelDefinesByProperties
    {
        internal IEnumerable<IIfcObjectDefinition> RelatedObjects => Refs<IIfcObjectDefinition>(4);

        /// <summary>One property set definition, or (IFC4) an IfcPropertySetDefinitionSet of several.</summary>
        public IIfcPropertySetDefinitionSelect RelatingPropertyDefinition =>
            Arg(5) is List<object> ? new PropertySetDefinitionSet(Refs<IIfcPropertySetDefinition>(5)) : Ref<IIfcPropertySetDefinitionSelect>(5);

        internal override void Link()
        {
            foreach (var o in RelatedObjects.OfType<ObjectDefinition>()) { Add(ref o.isDefinedBy, this); }
        }

        private class PropertySetDefinitionSet : IIfcPropertySetDefinitionSelect
        {
            public PropertySetDefinitionSet(IEnumerable<IIfcPropertySetDefinition> sets) { PropertySetDefinitions = sets; }
            public IEnumerable<IIfcPropertySetDefinition> PropertySetDefinitions { get; }
        }
    }

    public abstract class RelDefinesByType : Relationship, IIfcRelDefinesByType
    {
        internal IEnumerable<IIfcObject> RelatedObjects => Refs<IIfcObject>(4);
        public IIfcTypeObject RelatingType => Ref<IIfcTypeObject>(5);

        internal override void Link()
        {
            foreach (var o in RelatedObjects.OfType<ObjectDefinition>()) { Add(ref o.isTypedBy, this); }
        }
    }

    public abstract class RelAssociates : Relationship, IIfcRelAssociates
    {
        internal IEnumerable<ObjectDefinition> RelatedObjects => Refs<ObjectDefinition>(4);

        internal override void Link()
        {
            foreach (var o in RelatedObjects) { Add(ref o.hasAssociations, this); }
        }
    }

    public abstract class RelAssociatesMaterial : RelAssociates, IIfcRelAssociatesMaterial
    {
        public IIfcMaterialSelect RelatingMaterial => Ref<IIfcMaterialSelect>(5);
    }

    public abstract class PropertySetDefinition : Root, IIfcPropertySetDefinition
    {
        public IEnumerable<IIfcPropertySetDefinition> PropertySetDefinitions => new IIfcPropertySetDefinition[] { this };
    }

    public abstract class PropertySet : PropertySetDefinition, IIfcPropertySet
    {
        public IEnumerable<IIfcProperty> HasProperties => Refs<IIfcProperty>(4);
    }

    public abstract class ElementQuantity : PropertySetDefinition, IIfcElementQuantity
    {
        public IEnumerable<IIfcPhysicalQuantity> Quantities => Refs<IIfcPhysicalQuantity>(5);
    }

    public abstract class Property : Entity, IIfcProperty
    {
        public IfcIdentifier Name => Text(0);
    }

    public abstract class PropertySingleValue : Property, IIfcPropertySingleValue
    {
        public IIfcValue NominalValue => ValueFactory.Create(RawArg(2));
    }

    public abstract class PhysicalQuantity : Entity, IIfcPhysicalQuantity
    {
        public IfcLabel Name => Text(0);
    }

    public abstract class PhysicalSimpleQuantity : PhysicalQuantity { }
    public abstract class QuantityArea : PhysicalSimpleQuantity, IIfcQuantityArea { public IfcAreaMeasure AreaValue => Number(3) ?? 0; }
    public abstract class QuantityLength : PhysicalSimpleQuantity, IIfcQuantityLength { public IfcLengthMeasure LengthValue => Number(3) ?? 0; }
    public abstract class QuantityVolume : PhysicalSimpleQuantity, IIfcQuantityVolume { public IfcVolumeMeasure VolumeValue => Number(3) ?? 0; }
    public abstract class QuantityCount : PhysicalSimpleQuantity, IIfcQuantityCount { public IfcCountMeasure CountValue => Number(3) ?? 0; }
    public abstract class QuantityWeight : PhysicalSimpleQuantity, IIfcQuantityWeight { public IfcMassMeasure WeightValue => Number(3) ?? 0; }

    /// <summary>Material definitions the program reads only as a whole (profile and constituent sets, usages).</summary>
    public abstract class MaterialSelect : Entity, IIfcMaterialSelect { }

    public abstract class Material : MaterialSelect, IIfcMaterial
    {
        public IfcLabel Name => Text(0);
    }

    public abstract class MaterialList : MaterialSelect, IIfcMaterialList
    {
        public IEnumerable<IIfcMaterial> Materials => Refs<IIfcMaterial>(0);
    }

    public abstract class MaterialLayer : MaterialSelect, IIfcMaterialLayer
    {
        public IIfcMaterial Material => Ref<IIfcMaterial>(0);
        public IfcNonNegativeLengthMeasure LayerThickness => Number(1) ?? 0;
    }

    public abstract class MaterialLayerSet : MaterialSelect, IIfcMaterialLayerSet
    {
        public IEnumerable<IIfcMaterialLayer> MaterialLayers => Refs<IIfcMaterialLayer>(0);
        public IfcLabel? LayerSetName => Text(1) is string s ? s : (IfcLabel?)null;
    }

    public abstract class MaterialLayerSetUsage : MaterialSelect, IIfcMaterialLayerSetUsage
    {
        public IIfcMaterialLayerSet ForLayerSet => Ref<IIfcMaterialLayerSet>(0);
    }

    public abstract class Unit : Entity { }

    public abstract class UnitAssignment : Entity, IIfcUnitAssignment
    {
        private static readonly Dictionary<string, double> Prefixes = new Dictionary<string, double>
        {
            ["EXA"] = 1e18, ["PETA"] = 1e15, ["TERA"] = 1e12, ["GIGA"] = 1e9, ["MEGA"] = 1e6, ["KILO"] = 1e3, ["HECTO"] = 1e2, ["DECA"] = 1e1,
            ["DECI"] = 1e-1, ["CENTI"] = 1e-2, ["MILLI"] = 1e-3, ["MICRO"] = 1e-6, ["NANO"] = 1e-9, ["PICO"] = 1e-12, ["FEMTO"] = 1e-15, ["ATTO"] = 1e-18
        };

        private IEnumerable<Unit> Units => Refs<Unit>(0);

        /// <summary>Metres per model length unit: 0.001 for millimetres, 0.3048 for feet; 1 when no length unit is given.</summary>
        public double LengthUnitPower => Units.Where(u => u.Enum(1) == "LENGTHUNIT").Select(Power).FirstOrDefault(p => p != 0) is double p && p != 0 ? p : 1;

        private static double Power(Entity unit)
        {
            switch (unit?.ExpressType.Name.ToUpperInvariant())
            {
                case "IFCSIUNIT":
                    return unit.Enum(2) is string prefix && Prefixes.TryGetValue(prefix, out double f) ? f : 1;
                case "IFCCONVERSIONBASEDUNIT":
                case "IFCCONVERSIONBASEDUNITWITHOFFSET":
                    // ConversionFactor is an IfcMeasureWithUnit: (ValueComponent, UnitComponent).
                    var factor = unit.Ref<Entity>(3);
                    return (factor?.Number(0) ?? 0) * Power(factor?.Ref<Entity>(1));
                default:
                    return 0;
            }
        }
    }

    /// <summary>The plain attribute value handed to IIfcValue.Parse.</summary>
    internal sealed class PropertyValue : IPropertyValue
    {
        public object Value { get; set; }
    }

    /// <summary>Makes IIfcValue objects from typed values such as IFCLABEL('x') or IFCAREAMEASURE(12.5).</summary>
    internal static class ValueFactory
    {
        private static readonly Dictionary<string, Type> Types = typeof(IfcLabel).Assembly.GetTypes()
            .Where(t => t.Namespace == typeof(IfcLabel).Namespace && typeof(IIfcValue).IsAssignableFrom(t))
            .ToDictionary(t => t.Name.ToUpperInvariant());

        public static IIfcValue Create(object raw)
        {
            var typed = raw as StepTyped;
            var value = typed != null ? typed.Value : raw;
            if (value is StepEnum e) { value = e.Name == "U" ? null : e.Name; }
            if (value == null && typed == null) { return null; }
            // Value types without a class here fall back to the general type of their value.
            if (typed == null || !Types.TryGetValue(typed.Type, out Type type))
            {
                type = value is string ? typeof(IfcLabel) : value is long ? typeof(IfcInteger) : value is bool ? typeof(IfcBoolean) : value is double ? typeof(IfcReal) : null;
            }
            if (type == null) { return null; }
            try
            {
                var result = (IIfcValue)Activator.CreateInstance(type);
                result.Parse(0, new PropertyValue { Value = value }, null);
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
