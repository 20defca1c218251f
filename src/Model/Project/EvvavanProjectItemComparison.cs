/*
 * Compares two IFC models by element GlobalId and records the differences. Create builds a
 * structure tree for each model and flattens both into entity lists, then makes two passes. The
 * origin pass matches origin elements against destination elements to record New and Modified
 * entries, and the destination pass records Missing ones. Matching elements with equal IfcMetadata
 * produce no entry, so Unchanged never appears, and entities that are not IIfcObject are skipped.
 * Entries hold live entities as well, but only their metadata and copied fields are stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Evvavan.Model.Extensions;
using Evvavan.Model.Tree;
using Evvavan.Model.Xbim;
using LiteDB;
using Xbim.Common;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;

namespace Evvavan.Model.Project
{
    public class EvvavanProjectItemComparison
    {
        /// <summary>
        /// Create sets this to a GUID in "N" format: 32 hex digits without hyphens.
        /// </summary>
        public string Id { get; set; }
        public string OriginFileRef { get; set; }
        public string DestinationFileRef { get; set; }
        public string OriginProjectItemName { get; set; }
        public string DestinationProjectItemName { get; set; }
        /// <summary>
        /// Holds the entity labels of the origin elements only, in flatten order.
        /// </summary>
        public List<int> AllLabels { get; set; }
        [BsonIgnore]
        public bool Is3d { get; set; }

        public List<EvvavanProjectItemComparisonItem> ComparisonItems { get; set; }



        /// <summary>
        /// Starts with empty lists, so entries can be added without null checks.
        /// </summary>
        public EvvavanProjectItemComparison()
        {
            ComparisonItems = new List<EvvavanProjectItemComparisonItem>();
            AllLabels = new List<int>();
        }

        public static EvvavanProjectItemComparison Create(IfcStore origin, IfcStore dest, EvvavanProjectItem originProjectItem, EvvavanProjectItem destProjectItem, BackgroundWorker worker = null)
        {
            EvvavanProjectItemComparison comparison = new EvvavanProjectItemComparison
            {
                Id = Guid.NewGuid().ToString("N"),
                OriginFileRef = originProjectItem.Node.FileRef,
                OriginProjectItemName = originProjectItem.Node.Name + " v: " + originProjectItem.Node.Version,
                DestinationFileRef = destProjectItem.Node.FileRef,
                DestinationProjectItemName = destProjectItem.Node.Name + " v: " + destProjectItem.Node.Version,
            };

            // A tree has no node when its model is null or has no IIfcProject, and then its
            // element list is empty.
            NonObservableXbimStructureTree originTree = NonObservableXbimStructureTree.Create(origin);
            NonObservableXbimStructureTree destinationTree = NonObservableXbimStructureTree.Create(dest);

            List<IPersistEntity> originItems = originTree.Flatten().Select(e => e.Entity).ToList();
            List<IPersistEntity> destItems = destinationTree.Flatten().Select(e => e.Entity).ToList();

            comparison.AllLabels = originItems.Select(e => e.EntityLabel).ToList();

            int processedCount = 0;

            foreach (IPersistEntity origItem in originItems)
            {
                processedCount++;
                // The denominator counts both passes, so the origin pass ends at the origin share
                // and the destination pass reaches 100. With 30 origin and 20 destination
                // elements, the 15th origin element reports 30 and the last destination element
                // reports 100. Without a worker, nothing is reported.
                int progressPercentage =
                    (int)(((double)processedCount / (originItems.Count + destItems.Count)) * 100);
                worker?.ReportProgress(progressPercentage, Resources.lang.CompareComparing);

                EvvavanProjectItemComparisonItem item = null;

                // Origin entities that are not IIfcObject get no id and never produce an entry.
                string originGlobalId = (origItem is IIfcObject originEntity ? originEntity.GlobalId.ToString() : null);

                if (!string.IsNullOrEmpty(originGlobalId))
                {
                    // Searches all destination elements linearly for each origin element, and uses
                    // the first one with the same GlobalId.
                    IPersistEntity destEntity = destItems.FirstOrDefault(e =>
                    {
                        string destGlobalId = (e is IIfcObject destObject ? destObject.GlobalId.ToString() : null);
                        return !string.IsNullOrEmpty(destGlobalId) && originGlobalId == destGlobalId;
                    });

                    IfcMetadata originMetadata = IfcMetadata.Create(origItem);

                    if (destEntity == null)
                    {
                        // An origin element with no destination counterpart is recorded as New,
                        // carrying only source metadata.
                        item = new EvvavanProjectItemComparisonItem(origItem, null)
                        {
                            ComparisonResult = ComparisonResult.New,
                            SourceItemMetadata = originMetadata
                        };
                    }
                    else
                    {
                        IfcMetadata destMetadata = IfcMetadata.Create(destEntity);


                        // Equality is decided by IfcMetadata.Equals. Equal metadata leaves item
                        // null, so unchanged elements are not recorded.
                        if (!originMetadata.Equals(destMetadata))
                        {
                            item = new EvvavanProjectItemComparisonItem(origItem, destEntity)
                            {
                                ComparisonResult = ComparisonResult.Modified,
                                SourceItemMetadata = originMetadata,
                                DestItemMetadata = destMetadata
                            };
                        }
                    }
                }

                if (item != null)
                {
                    comparison.ComparisonItems.Add(item);
                }
            }

            foreach (IPersistEntity destItem in destItems)
            {
                EvvavanProjectItemComparisonItem item = null;

                processedCount++;
                int progressPercentage =
                    (int)(((double)processedCount / (originItems.Count + destItems.Count)) * 100);
                worker?.ReportProgress(progressPercentage, Resources.lang.CompareComparing);

                // GetGlobalId returns an empty string for non-IIfcObject entities, which skips
                // them here just as the origin pass does.
                string destGlobalId = destItem.GetGlobalId();

                if (!string.IsNullOrEmpty(destGlobalId))
                {
                    IPersistEntity origEntity = originItems.FirstOrDefault(e =>
                    {
                        string origGlobalId = (e is IIfcObject origObject ? origObject.GlobalId.ToString() : null);
                        // destGlobalId is never empty here, so origin entities without an id
                        // (null) never match.
                        return origGlobalId == destGlobalId;
                    });

                    if (origEntity == null)
                    {
                        // Only unmatched destination elements are recorded, since matched ones
                        // were handled in the origin pass.
                        IfcMetadata destMetadata = IfcMetadata.Create(destItem);

                        item = new EvvavanProjectItemComparisonItem(null, destItem)
                        {
                            DestItemMetadata = destMetadata,
                            ComparisonResult = ComparisonResult.Missing
                        };
                    }
                }

                if (item != null)
                {
                    comparison.ComparisonItems.Add(item);
                }
            }

            // Runs a full collection once the temporary trees and entity lists are no longer used.
            GC.Collect();
            return comparison;
        }




    }
 }
