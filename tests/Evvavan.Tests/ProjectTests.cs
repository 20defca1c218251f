using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evvavan.Dependencies;
using Evvavan.Model.Extensions;
using Evvavan.Model.Project;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xbim.IO;
using Xunit;

namespace Evvavan.Tests
{
    public class ProjectTests
    {
        /// <summary>
        /// Adds a file to a branch as MainViewModel.ImportIfcLogic does.
        /// </summary>
        internal static EvvavanProjectItem Import(EvvavanProject project, string branch, string version, IfcStore model = null)
        {
            var item = new EvvavanProjectItem(new EvvavanProjectItemMetadata { Name = branch })
            {
                Node = new EvvavanProjectFile
                {
                    FileRef = Guid.NewGuid().ToString("N"),
                    Name = "house",
                    Version = version,
                    Date = DateTime.Now,
                    Extension = ".xbim",
                    IfcModel = model
                }
            };
            var parent = project.ProjectItems.FirstOrDefault(p => p.Metadata.Name == branch);
            if (parent != null)
            {
                parent.AddChild(item);
            }
            else
            {
                var newBranch = new EvvavanProjectItem(new EvvavanProjectItemMetadata { Name = branch });
                newBranch.Children.Add(item);
                project.ProjectItems.Add(newBranch);
            }
            return item;
        }

        internal static EvvavanProject ProjectWithFiles(int count)
        {
            var project = new EvvavanProject
            {
                Name = "House",
                FilePath = TestEnvironment.TempFile(".bmc"),
                Created = DateTime.Now,
                ProjectItems = new List<EvvavanProjectItem>(),
                Comments = new List<EvvavanProjectComment>()
            };
            for (int i = 1; i <= count; i++)
            {
                Import(project, "Main", i.ToString());
            }
            return project;
        }

        internal static EvvavanProjectComment Comment(string globalId, string name, string userId, DateTime created)
        {
            return new EvvavanProjectComment
            {
                Id = Guid.NewGuid(),
                Created = created,
                UserId = userId,
                UserName = "Old name",
                ItemGlobalId = globalId,
                ItemName = name,
                ItemType = "IfcWallStandardCase",
                Comment = "Check " + name
            };
        }

        /// <summary>
        /// The steps of MainViewModel.SaveProjectLogic's worker (temp files in the tests' folder).
        /// </summary>
        private static void Save(IDbManager dbManager, EvvavanProject project)
        {
            using (var db = dbManager.CreateInstance(project.FilePath))
            {
                db.GetCollection<EvvavanProject>().Upsert(project);
                foreach (var branch in project.ProjectItems)
                {
                    branch.Iterate(file =>
                    {
                        if (!db.FileStorage.Exists(file.FileRef))
                        {
                            var tempFile = TestEnvironment.TempFile(".tmp");
                            file.IfcModel.SaveAs(tempFile, IfcStorageType.Xbim);
                            using (var stream = File.OpenRead(tempFile.Replace(".tmp", file.Extension)))
                            {
                                db.FileStorage.Upload(file.FileRef, file.Name, stream);
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// The steps of MainViewModel.OpenProjectLogic and OpenIfcFromDbLogic: the first project
        /// record, then each stored model through a temp file with the node's extension.
        /// </summary>
        private static (EvvavanProject project, Dictionary<string, IfcStore> models) Open(IDbManager dbManager, string path)
        {
            using (var db = dbManager.CreateInstance(path))
            {
                var project = db.GetCollection<EvvavanProject>().FindAll().First();
                project.FilePath = path;
                var models = new Dictionary<string, IfcStore>();
                foreach (var branch in project.ProjectItems)
                {
                    branch.Iterate(file =>
                    {
                        var tempFile = TestEnvironment.TempFile(file.Extension);
                        using (var fs = File.OpenWrite(tempFile))
                        {
                            db.FileStorage.OpenRead(file.FileRef).CopyTo(fs);
                        }
                        models[file.FileRef] = TestEnvironment.Open(tempFile);
                    });
                }
                return (project, models);
            }
        }

        [Fact]
        public void Saved_project_opens_with_its_tree_files_remarks_comparisons_and_models()
        {
            var dbManager = TestEnvironment.Get<IDbManager>();
            var v1 = TestEnvironment.OpenData("house-v1.ifc");
            var v2 = TestEnvironment.OpenData("house-v2.ifc");
            var project = ProjectWithFiles(0);
            var first = Import(project, "Main", "1", v1);
            var second = Import(project, "Main", "2", v2);
            Import(project, "Variant", "2b", v2);
            project.Comments.Add(Comment(House.SouthWall, "South wall", "me", DateTime.Now));
            project.ProjectComparisons = new List<EvvavanProjectItemComparison> { EvvavanProjectItemComparison.Create(v2, v1, second, first) };

            Save(dbManager, project);
            var (opened, models) = Open(dbManager, project.FilePath);

            Assert.Equal(new[] { "Main", "Variant" }, opened.ProjectItems.Select(p => p.Metadata.Name));
            Assert.Equal(project.ProjectFiles, opened.ProjectFiles);
            Assert.Equal(new[] { "1", "2" }, opened.ProjectItems[0].Children.Select(c => c.Node.Version));
            Assert.Equal(project.Comments.Select(c => (c.Id, c.ItemGlobalId, c.UserId, c.Comment)),
                opened.Comments.Select(c => (c.Id, c.ItemGlobalId, c.UserId, c.Comment)));
            var saved = project.ProjectComparisons.Single();
            var reopened = opened.ProjectComparisons.Single();
            Assert.Equal(saved.AllLabels, reopened.AllLabels);
            Assert.Equal(saved.ComparisonItems.Select(i => (i.GlobalId, i.ComparisonResult, i.SourceItemMetadata, i.DestItemMetadata)),
                reopened.ComparisonItems.Select(i => (i.GlobalId, i.ComparisonResult, i.SourceItemMetadata, i.DestItemMetadata)));
            Assert.Equal(GlobalIds(v1), GlobalIds(models[first.Node.FileRef]));
            Assert.Equal(GlobalIds(v2), GlobalIds(models[second.Node.FileRef]));
        }

        private static IEnumerable<string> GlobalIds(IfcStore model)
        {
            return model.Instances.OfType<IIfcRoot>().Select(r => r.GlobalId.ToString()).OrderBy(g => g, StringComparer.Ordinal);
        }

        [Fact]
        public void EditProject_marks_changes_and_raises_ProjectChanged_only_with_a_project()
        {
            var manager = TestEnvironment.Get<IProjectManager>();
            var raised = 0;
            EventHandler changed = (s, e) => raised++;
            manager.SetProject(null);
            manager.ProjectChanged += changed;
            try
            {
                manager.EditProject(p => p.Name = "Renamed");
                Assert.Equal(0, raised);

                var project = ProjectWithFiles(1);
                manager.SetProject(project);
                manager.EditProject(p => p.Name = "Renamed");

                Assert.Equal(2, raised);
                Assert.True(project.HasChanges);
                Assert.Equal("Renamed", project.Name);
            }
            finally
            {
                manager.ProjectChanged -= changed;
                manager.SetProject(null);
            }
        }

        /// <summary>
        /// As MainWindow adds a remark and builds the report it prints (the PDF generator itself
        /// needs a WPF type and cannot run here).
        /// </summary>
        [Fact]
        public void Remark_on_an_element_is_kept_and_reported_under_it()
        {
            var model = TestEnvironment.OpenData("house-v1.ifc");
            var settings = TestEnvironment.Get<IApplicationConfigurator>().Settings;
            var projects = TestEnvironment.Get<IProjectManager>();
            var project = ProjectWithFiles(1);
            projects.SetProject(project);
            try
            {
                var remark = EvvavanProjectComment.Create(model.Product<IIfcProduct>(House.SouthWall), "Check the fire rating", settings.UserId, settings.UserName);
                projects.EditProject(p => p.Comments.Add(remark));

                Assert.Equal((House.SouthWall, "South wall", "IfcWallStandardCase", settings.UserId), (remark.ItemGlobalId, remark.ItemName, remark.ItemType, remark.UserId));
                Assert.Same(remark, RemarkReport.Create(project).Elements["Element: South wall"].Single());
                // HtmlPdfGenerator reads "Resources.Templates.<name>" beside MainWindow (namespace Evvavan).
                Assert.Contains("Evvavan.Resources.Templates.RemarkReport.cshtml", typeof(RemarkReport).Assembly.GetManifestResourceNames());
            }
            finally
            {
                projects.SetProject(null);
            }
        }

        [Fact]
        public void ProjectComments_groups_by_element_newest_first()
        {
            var project = ProjectWithFiles(0);
            var older = Comment(House.SouthWall, "Wall", "me", DateTime.Now.AddDays(-1));
            var newer = Comment(House.SouthWall, "Wall", "other", DateTime.Now);
            var sameName = Comment(House.EastWall, "Wall", "me", DateTime.Now);
            project.Comments.AddRange(new[] { older, sameName, newer });

            var groups = project.ProjectComments;

            Assert.Equal(new[] { "Element: Wall", "Element: Wall-" + House.EastWall }, groups.Keys);
            Assert.Equal(new[] { newer, older }, groups["Element: Wall"]);
            Assert.Equal(new[] { sameName }, groups["Element: Wall-" + House.EastWall]);
        }
    }
}
