using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Ifc4.Interfaces;

namespace Evvavan.Model.Xbim
{
    /// <summary>
    /// Metadata of one element, one container per tab of the metadata control. The entity label is
    /// left out, because it differs between two exports of the same model; stored in LiteDB with
    /// the comparison items.
    /// </summary>
    public class IfcMetadata
    {
        /// <summary>
        /// Express type, GlobalId, Name, Description, ObjectType and LongName (ObjectTab).
        /// </summary>
        public PropertyItemContainer ObjectAttributes { get; set; }

        /// <summary>
        /// The type object and its property sets (TypeTab).
        /// </summary>
        public PropertyItemContainer TypeProperties { get; set; }

        /// <summary>
        /// Associated materials, layers with their thickness (MaterialTab).
        /// </summary>
        public PropertyItemContainer Materials { get; set; }

        /// <summary>
        /// Properties of the property sets, grouped by set name (PropertyTab).
        /// </summary>
        public PropertyItemContainer Properties { get; set; }

        /// <summary>
        /// Quantities of the element quantities, grouped by set name (QuantityTab).
        /// </summary>
        public PropertyItemContainer Quantities { get; set; }

        public IfcMetadata()
        {
            ObjectAttributes = new PropertyItemContainer();
            TypeProperties = new PropertyItemContainer();
            Materials = new PropertyItemContainer();
            Properties = new PropertyItemContainer();
            Quantities = new PropertyItemContainer();
        }

        public static IfcMetadata Create(IPersistEntity entity)
        {
            var metadata = new IfcMetadata();
            if (entity == null)
            {
                return metadata;
            }

            metadata.ObjectAttributes.Add(new PropertyItem("", "Type", entity.ExpressType?.Name));
            if (entity is IIfcRoot root)
            {
                metadata.ObjectAttributes.Add(new PropertyItem("", "GlobalId", root.GlobalId.ToString()));
                metadata.ObjectAttributes.Add(new PropertyItem("", "Name", root.Name?.ToString()));
                metadata.ObjectAttributes.Add(new PropertyItem("", "Description", root.Description?.ToString()));
            }
            if (entity is IIfcObject obj)
            {
                metadata.ObjectAttributes.Add(new PropertyItem("", "ObjectType", obj.ObjectType?.ToString()));

                foreach (var type in obj.IsTypedBy.Select(r => r.RelatingType).Where(t => t != null))
                {
                    metadata.TypeProperties.Add(new PropertyItem("", "Type", type.ExpressType?.Name));
                    metadata.TypeProperties.Add(new PropertyItem("", "Name", type.Name?.ToString()));
                    AddPropertySets(type.HasPropertySets, metadata.TypeProperties, metadata.TypeProperties);
                }

                AddPropertySets(obj.IsDefinedBy.Where(r => r.RelatingPropertyDefinition != null)
                    .SelectMany(r => r.RelatingPropertyDefinition.PropertySetDefinitions), metadata.Properties, metadata.Quantities);
            }
            if (entity is IIfcSpatialElement spatial)
            {
                metadata.ObjectAttributes.Add(new PropertyItem("", "LongName", spatial.LongName?.ToString()));
            }
            if (entity is IIfcObjectDefinition definition)
            {
                foreach (var material in definition.HasAssociations.OfType<IIfcRelAssociatesMaterial>().Select(r => r.RelatingMaterial))
                {
                    AddMaterial(material, metadata.Materials);
                }
            }

            return metadata;
        }

        /// <summary>
        /// Rows are sorted by set and name, so that rows of two versions pair up by index in the
        /// compare window.
        /// </summary>
        private static void AddPropertySets(IEnumerable<IIfcPropertySetDefinition> sets, PropertyItemContainer properties, PropertyItemContainer quantities)
        {
            var setList = sets.ToList();
            properties.Items.AddRange(Sorted(setList.OfType<IIfcPropertySet>().SelectMany(s => s.HasProperties.Select(p =>
                new PropertyItem(s.Name?.ToString(), p.Name.ToString(), (p as IIfcPropertySingleValue)?.NominalValue?.ToString())))));
            quantities.Items.AddRange(Sorted(setList.OfType<IIfcElementQuantity>().SelectMany(s => s.Quantities.Select(q =>
                new PropertyItem(s.Name?.ToString(), q.Name.ToString(), QuantityValue(q))))));
        }

        private static IEnumerable<PropertyItem> Sorted(IEnumerable<PropertyItem> items)
        {
            return items.OrderBy(i => i.PropertySetName, StringComparer.Ordinal).ThenBy(i => i.Name, StringComparer.Ordinal);
        }

        private static string QuantityValue(IIfcPhysicalQuantity quantity)
        {
            switch (quantity)
            {
                case IIfcQuantityArea area: return area.AreaValue.ToString();
                case IIfcQuantityLength length: return length.LengthValue.ToString();
                case IIfcQuantityVolume volume: return volume.VolumeValue.ToString();
                case IIfcQuantityCount count: return count.CountValue.ToString();
                case IIfcQuantityWeight weight: return weight.WeightValue.ToString();
                default: return string.Empty;
            }
        }

        private static void AddMaterial(IIfcMaterialSelect material, PropertyItemContainer materials)
        {
            switch (material)
            {
                case IIfcMaterial single:
                    materials.Add(new PropertyItem("Material", single.Name.ToString(), ""));
                    break;
                case IIfcMaterialList list:
                    foreach (var item in list.Materials)
                    {
                        materials.Add(new PropertyItem("Material list", item.Name.ToString(), ""));
                    }
                    break;
                case IIfcMaterialLayerSetUsage usage:
                    AddMaterial(usage.ForLayerSet, materials);
                    break;
                case IIfcMaterialLayerSet layerSet:
                    foreach (var layer in layerSet.MaterialLayers)
                    {
                        materials.Add(new PropertyItem(layerSet.LayerSetName?.ToString() ?? "Layer set",
                            layer.Material?.Name.ToString(), layer.LayerThickness.ToString()));
                    }
                    break;
            }
        }

        /// <summary>
        /// Equal when every tab holds the same rows; this is what marks an element Modified.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is IfcMetadata other && Equals(ObjectAttributes, other.ObjectAttributes) && Equals(TypeProperties, other.TypeProperties)
                && Equals(Materials, other.Materials) && Equals(Properties, other.Properties) && Equals(Quantities, other.Quantities);
        }

        /// <summary>
        /// Built from the row counts only, because the containers compare rows regardless of order.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                foreach (var container in new[] { ObjectAttributes, TypeProperties, Materials, Properties, Quantities })
                {
                    hash = hash * 31 + (container?.Count ?? 0);
                }
                return hash;
            }
        }
    }
}
