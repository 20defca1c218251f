/*
 * Represents a project record stored with LiteDB, holding its identity, file path, a list of
 * project item trees, comments and saved comparisons. Properties marked BsonIgnore are not stored
 * and hold runtime state or values computed on each read. ProjectComments, ProjectFiles and
 * ProjectComparisonItems each build a fresh dictionary on every read, so edits to a returned
 * dictionary are not kept.
 */
using Evvavan.Model.Extensions;
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvavan.Model.Project
{
    public class EvvavanProject
    {
        [BsonId]
        public int Id { get; set; }

        public DateTime Created { get; set; }

        public string Name { get; set; }

        public string FilePath { get; set; }

        /// <summary>
        /// A runtime-only flag that is not written to the database.
        /// </summary>
        [BsonIgnore]
        public bool HasChanges { get; set; }
        
        public List<EvvavanProjectItem> ProjectItems { get; set; }

        public List<EvvavanProjectComment> Comments { get; set; }
        public List<EvvavanProjectItemComparison> ProjectComparisons { get; set; }

        public string LastOpenedFile { get; set; }
        /// <summary>
        /// Groups comments by ItemGlobalId, which must be non-null because it is a dictionary key.
        /// Each group is labelled "Element: " plus its first comment's ItemName and sorted newest
        /// first. When two elements share a name, the second group gets "-" and its GlobalId
        /// appended, so ids A and B both named Wall give "Element: Wall" and "Element: Wall-B".
        /// Null Comments yields an empty dictionary.
        /// </summary>
        [BsonIgnore]
        public Dictionary<string, List<EvvavanProjectComment>> ProjectComments
        {
            get
            {
                Dictionary<string, List<EvvavanProjectComment>> groupsByKey = new Dictionary<string, List<EvvavanProjectComment>>();
                Dictionary<string, List<EvvavanProjectComment>> ordered = new Dictionary<string, List<EvvavanProjectComment>>();
                if (Comments != null)
                {
                    Comments.ForEach(c =>
                    {
                        if (groupsByKey.ContainsKey(c.ItemGlobalId))
                        {
                            groupsByKey[c.ItemGlobalId].Add(c);
                        }
                        else
                        {
                            groupsByKey.Add(c.ItemGlobalId, new List<EvvavanProjectComment>() { c });
                        }
                    });

                    foreach (var keyValuePair in groupsByKey)
                    {
                        string key = "Element: " + keyValuePair.Value.FirstOrDefault()?.ItemName;

                        //vyřešíme výskyt stejného jména elementu ale různého unikátního Id
                        if (ordered.ContainsKey(key))
                        {
                            key += "-" + keyValuePair.Key;
                        }

                        ordered.Add(key, keyValuePair.Value.OrderByDescending(c => c.Created).ToList());
                    }
                }
                return ordered;
            }
        }


        /// <summary>
        /// Maps each FileRef in every project item tree to "Name (Version)", for example "Model
        /// (2)". ProjectItems must be non-null, and a FileRef that appears twice makes Add throw.
        /// </summary>
        [BsonIgnore]
        public Dictionary<string, string> ProjectFiles
        {
            get
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                this.ProjectItems.ForEach(p =>
                    p.Iterate<EvvavanProjectFile>(c => dict.Add(c.FileRef, c.Name + " (" + c.Version + ")")));
                return dict;
            }
        }

        /// <summary>
        /// Maps each comparison Id to "origin -&gt; destination", using the names stored when the
        /// comparison was created. Null ProjectComparisons gives an empty dictionary.
        /// </summary>
        [BsonIgnore]
        public Dictionary<string, string> ProjectComparisonItems
        {
            get
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                if (this.ProjectComparisons != null)
                {
                    this.ProjectComparisons.ForEach(p =>
                        dict.Add(p.Id, p.OriginProjectItemName + " -> " + p.DestinationProjectItemName));
                }
                return dict;
            }
        }


        [BsonIgnore]
        public string OriginalComparisonElement { get; set; }
        [BsonIgnore]
        public string DestinationComparisonElement { get; set; }

    }
}
