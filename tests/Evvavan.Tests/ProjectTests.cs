/*
 * Builds projects in memory the way the main window's commands do, then checks saving, editing,
 * remarks and comment grouping. Import and ProjectWithFiles add files to named branches, and
 * Comment makes a stored comment with a chosen author and time; the comparison and licence tests
 * reuse these helpers. Tests that give a project to the shared IProjectManager set it back to null
 * in finally, so later tests see no project.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evvavan.Dependencies;
using Evvavan.Model.Extensions;
using Evvavan.Model.Project;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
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
            // Each file gets a new FileRef, the key its content is stored under. The branch name
            // goes on the item's metadata and the version on its node.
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
            // Branches are matched by name among the top-level items only, and the first match
            // wins; otherwise a new branch is created with the file as its first child.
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

        /// <summary>
        /// Adds count files to branch Main with versions "1" to count, and count 0 gives an empty
        /// project. FilePath is a new file in the tests' folder, so each project gets its own
        /// database.
        /// </summary>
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
            // Every comment made here has type IfcWallStandardCase, the user name Old name, and
            // the text "Check " followed by the element name.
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
        /// The project record as SaveProjectLogic stores it, read back as OpenProjectLogic does while
        /// OpenProjectItemLogic opens the same file again to look up the stored models.
        /// </summary>
        [Fact]
        public void Saved_project_opens_with_its_tree_remarks_and_comparisons_while_its_item_opens_the_file_again()
        {
            var dbManager = TestEnvironment.Get<IDbManager>();
            var v1 = TestEnvironment.OpenData("house-v1.ifc");
            var v2 = TestEnvironment.OpenData("house-v2.ifc");
            var project = ProjectWithFiles(0);
            var first = Import(project, "Main", "1", v1);
            var second = Import(project, "Main", "2", v2);
            // This gives three files: versions 1 and 2 in Main and 2b in Variant, along with one
            // comment and the comparison of v2 against v1.
            Import(project, "Variant", "2b", v2);
            project.Comments.Add(Comment(House.SouthWall, "South wall", "me", DateTime.Now));
            project.ProjectComparisons = new List<EvvavanProjectItemComparison> { EvvavanProjectItemComparison.Create(v2, v1, second, first) };
            using (var db = dbManager.CreateInstance(project.FilePath))
            {
                db.GetCollection<EvvavanProject>().Upsert(project);
                // Uploads one byte under the first file's FileRef; the byte is read back below to
                // show that the lookup by that key works.
                db.FileStorage.Upload(first.Node.FileRef, first.Node.Name, new MemoryStream(new byte[] { 1 }));
            }

            using (var db = dbManager.CreateInstance(project.FilePath))
            {
                var opened = db.GetCollection<EvvavanProject>().FindAll().First();
                var stored = new MemoryStream();
                // This instance opens while the outer one is still open on the same path.
                using (var itemDb = dbManager.CreateInstance(project.FilePath))
                {
                    itemDb.FileStorage.OpenRead(first.Node.FileRef).CopyTo(stored);
                }

                Assert.Equal(new byte[] { 1 }, stored.ToArray());
                Assert.Equal(new[] { "Main", "Variant" }, opened.ProjectItems.Select(p => p.Metadata.Name));
                Assert.Equal(project.ProjectFiles, opened.ProjectFiles);
                Assert.Equal(new[] { "1", "2" }, opened.ProjectItems[0].Children.Select(c => c.Node.Version));
                // Comments are compared by id, element, user and text only.
                Assert.Equal(project.Comments.Select(c => (c.Id, c.ItemGlobalId, c.UserId, c.Comment)),
                    opened.Comments.Select(c => (c.Id, c.ItemGlobalId, c.UserId, c.Comment)));
                var saved = project.ProjectComparisons.Single();
                var reopened = opened.ProjectComparisons.Single();
                // The comparison must come back with its labels and, for each item, its result and
                // the metadata of both items.
                Assert.Equal(saved.AllLabels, reopened.AllLabels);
                Assert.Equal(saved.ComparisonItems.Select(i => (i.GlobalId, i.ComparisonResult, i.SourceItemMetadata, i.DestItemMetadata)),
                    reopened.ComparisonItems.Select(i => (i.GlobalId, i.ComparisonResult, i.SourceItemMetadata, i.DestItemMetadata)));
            }
        }

        [Fact]
        public void EditProject_marks_changes_and_raises_ProjectChanged_only_with_a_project()
        {
            var manager = TestEnvironment.Get<IProjectManager>();
            var raised = 0;
            EventHandler changed = (s, e) => raised++;
            // With no project set, the first edit has nothing to act on.
            manager.SetProject(null);
            manager.ProjectChanged += changed;
            try
            {
                manager.EditProject(p => p.Name = "Renamed");
                Assert.Equal(0, raised);

                var project = ProjectWithFiles(1);
                manager.SetProject(project);
                manager.EditProject(p => p.Name = "Renamed");

                // SetProject and EditProject between them raise the event twice, and the edit
                // marks the project as changed.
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
                // The remark takes the element's GlobalId, name and IFC type from the product, and
                // its author from the stored settings.
                var remark = EvvavanProjectComment.Create(model.Product<IIfcProduct>(House.SouthWall), "Check the fire rating", settings.UserId, settings.UserName);
                projects.EditProject(p => p.Comments.Add(remark));

                Assert.Equal((House.SouthWall, "South wall", "IfcWallStandardCase", settings.UserId), (remark.ItemGlobalId, remark.ItemName, remark.ItemType, remark.UserId));
                // The report groups remarks under "Element: " plus the element name, and holds the
                // very instance that was added.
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
            // They are added out of date order to show the sort; sameName is on another element
            // that shares the name Wall.
            project.Comments.AddRange(new[] { older, sameName, newer });

            var groups = project.ProjectComments;

            // The element added first is keyed "Element: Wall", and the other element with the
            // same name gets "-" and its GlobalId appended, so the two groups stay apart.
            Assert.Equal(new[] { "Element: Wall", "Element: Wall-" + House.EastWall }, groups.Keys);
            // Within a group the newest comes first, so newer precedes older.
            Assert.Equal(new[] { newer, older }, groups["Element: Wall"]);
            Assert.Equal(new[] { sameName }, groups["Element: Wall-" + House.EastWall]);
        }
    }
}
