/*
 * Records one difference found by a comparison. The two-argument constructor takes the origin
 * entity, the destination entity or both, and copies display fields from the origin when present,
 * else from the destination. Those copies and the two metadata objects are stored, while the live
 * entities are not.
 */
using Evvavan.Model.Extensions;
using Evvavan.Model.Xbim;
using LiteDB;
using Xbim.Common;
using Xbim.Ifc4.Interfaces;

namespace Evvavan.Model.Project
{
    public class EvvavanProjectItemComparisonItem
    {
        [BsonIgnore]
        public IPersistEntity SourceItem { get; set; }
        [BsonIgnore]
        public IPersistEntity DestItem { get; set; }
        public ComparisonResult ComparisonResult { get; set; }
        public IfcMetadata SourceItemMetadata { get; set; }
        public IfcMetadata DestItemMetadata { get; set; }

        public EvvavanProjectItemComparisonItem()
        {

        }

        public EvvavanProjectItemComparisonItem(IPersistEntity sourceItem, IPersistEntity destItem)
        {
            SourceItem = sourceItem;
            DestItem = destItem;
            // Name and Type prefer the origin, so a non-IIfcObject origin paired with an
            // IIfcObject destination takes the destination's name.
            Name = ((SourceItem as IIfcObject)?.Name ?? (DestItem as IIfcObject)?.Name ?? string.Empty);
            Label = (SourceItem?.EntityLabel.ToString() ?? DestItem?.EntityLabel.ToString() ?? string.Empty);
            IPersistEntity entity = SourceItem ?? DestItem;
            GlobalId = entity?.GetGlobalId();
            // ObjectType is null when there is no entity, empty for a non-IIfcObject, and
            // otherwise the entity's ObjectType text.
            ObjectType = entity == null ? null : entity is IIfcObject typedObject ? typedObject.ObjectType.ToString() : string.Empty;
            Type = SourceItem?.ExpressType?.Name ?? DestItem?.ExpressType?.Name ?? string.Empty;
        }



        public string Name { get; set; }
        public string Label { get; set; }
        public string GlobalId { get; set; }
        public string ObjectType { get; set; }
        public string Type { get; set; }


        /// <summary>
        /// Looks up the enum name, for example "Modified", with GetKeyForEnglishValue and passes
        /// the key to TranslateFromEnglish. It is computed on each read and not stored.
        /// </summary>
        [BsonIgnore]
        public string Result => this.ComparisonResult.ToString().GetKeyForEnglishValue().TranslateFromEnglish();
    }
}
