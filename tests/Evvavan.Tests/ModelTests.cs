/*
 * Opens the two versions of the test house and checks what they yield in the comparison, the
 * structure tree, the 3D colouring, the tree's tick boxes and the metadata tabs. The comparison
 * tests put both files in one branch through ProjectTests.Import and compare v2 against v1; the
 * other tests work on a single opened model. Expected values come from the House constants, whose
 * comments give the properties behind them.
 */
using System.Collections.Generic;
using System.Linq;
using Evvavan.Model.Extensions;
using Evvavan.Model.Project;
using Evvavan.Model.Tree;
using Evvavan.Model.Xbim;
using Evvavan.Model.Xbim.NonObservable;
using Xbim.Ifc4.Interfaces;
using Xbim.Presentation.LayerStyling;
using Xunit;

namespace Evvavan.Tests
{
    /// <summary>
    /// Comparison, structure tree and metadata on the two versions of the test house.
    /// </summary>
    public class ModelTests
    {
        [Fact]
        public void Comparison_reports_exactly_the_modified_new_and_missing_elements()
        {
            var v1 = TestEnvironment.OpenData("house-v1.ifc");
            var v2 = TestEnvironment.OpenData("house-v2.ifc");
            var project = ProjectTests.ProjectWithFiles(0);
            var first = ProjectTests.Import(project, "Main", "1", v1);
            var second = ProjectTests.Import(project, "Main", "2", v2);

            // MainViewModel.CompareLogic always compares the newer version to the older one.
            var comparison = EvvavanProjectItemComparison.Create(v2, v1, second, first);

            // The comparison yields exactly three items, in this order: the south wall, whose
            // FireRating goes from F30 to F90; the roof, which exists only in v2; and the inner
            // wall, which exists only in v1. Unchanged elements yield no item.
            Assert.Equal(new[]
                {
                    (House.SouthWall, ComparisonResult.Modified),
                    (House.Roof, ComparisonResult.New),
                    (House.InnerWall, ComparisonResult.Missing)
                },
                comparison.ComparisonItems.Select(i => (i.GlobalId, i.ComparisonResult)));
            // The grid's Result column.
            Assert.Equal(new[] { "Modified", "New", "Missing" }, comparison.ComparisonItems.Select(i => i.Result));
            // AllLabels holds every node of the newer model's flattened tree, not only the changed
            // elements.
            Assert.Equal(NonObservableXbimStructureTree.Create(v2).Flatten().Select(e => e.EntityLabel), comparison.AllLabels);
        }

        [Fact]
        public void Structure_tree_goes_from_project_to_storeys_to_elements_each_once()
        {
            // In v2 the roof slab is both contained in the attic and a part of the roof.
            var model = TestEnvironment.OpenData("house-v2.ifc");

            var tree = NonObservableXbimStructureTree.Create(model);

            var building = tree.Children.Single().Children.Single();
            Assert.Equal(House.Project, tree.Node.Entity.Id());
            Assert.Equal(House.Building, building.Node.Entity.Id());
            Assert.Equal(new[] { House.GroundFloor, House.Attic }, building.Children.Select(c => c.Node.Entity.Id()));
            Assert.Equal(new[] { House.FloorSlab, House.SouthWall, House.EastWall, House.Window, House.Door },
                building.Children[0].Children.Select(c => c.Node.Entity.Id()));
            Assert.Equal(new[] { House.RoofSlab, House.Roof }, building.Children[1].Children.Select(c => c.Node.Entity.Id()));
            var labels = tree.Flatten().Select(e => e.EntityLabel).ToList();
            // Twelve nodes: the project, the node between it and the building, the building, two
            // storeys, five ground-floor elements and two attic elements.
            Assert.Equal(12, labels.Count);
            // No label repeats, so the roof slab reached by two relationships is listed only once.
            Assert.Equal(labels.Count, labels.Distinct().Count());
        }

        [Fact]
        public void Comparison_3d_colours_each_result_at_its_elements_label()
        {
            var v1 = TestEnvironment.OpenData("house-v1.ifc");
            var v2 = TestEnvironment.OpenData("house-v2.ifc");
            var project = ProjectTests.ProjectWithFiles(0);

            // This is the same v2-against-v1 comparison, with the items made inline; it expects
            // Modified to map to yellow, New to green and Missing to blue, and each item's Label
            // to parse to its element's entity label.
            var comparison = EvvavanProjectItemComparison.Create(v2, v1, ProjectTests.Import(project, "Main", "2", v2), ProjectTests.Import(project, "Main", "1", v1));

            // What MainWindow.SetSpecialStates draws: the state at the label it parses; missing elements are v1's.
            Assert.Equal(new[]
                {
                    (v2.Product<IIfcProduct>(House.SouthWall).EntityLabel, LayerStylerState.Yellow),
                    (v2.Product<IIfcProduct>(House.Roof).EntityLabel, LayerStylerState.Green),
                    (v1.Product<IIfcProduct>(House.InnerWall).EntityLabel, LayerStylerState.Blue)
                },
                comparison.ComparisonItems.Select(i => (int.Parse(i.Label), i.ComparisonResult.ToLayerStylerState())));
        }

        [Fact]
        public void Unticking_a_structure_node_unticks_its_whole_subtree()
        {
            var model = TestEnvironment.OpenData("house-v2.ifc");
            // As IfcTreeviewControl.ShowModel builds the Structure tab.
            var root = new XbimElementViewModel(new NoXbimModelViewModel(model.Instances.OfType<IIfcProject>().First(), null));
            // The exclusion list is empty, so nothing is excluded before the change; the expected
            // unticked list below then holds only what the change causes.
            root.InitialiseExclusions(new List<int>());
            var building = root.Children.Single().Children.Single();

            building.Children[0].IsChecked = false;

            // Returns a node followed by its descendants depth-first, so the unticked nodes come
            // out in tree order.
            IEnumerable<XbimElementViewModel> All(XbimElementViewModel node) => node.Children.SelectMany(All).Prepend(node);
            Assert.Equal(new[] { House.GroundFloor, House.FloorSlab, House.SouthWall, House.EastWall, House.Window, House.Door },
                All(root).Where(n => n.IsChecked == false).Select(n => ((NoXbimElementViewModel)n.Element).Entity.Id()));
            // The building is null because one storey is unticked and the attic is not.
            Assert.Null(building.IsChecked);
        }

        [Fact]
        public void Metadata_of_a_wall_fills_each_tab()
        {
            var metadata = IfcMetadata.Create(TestEnvironment.OpenData("house-v1.ifc").Product<IIfcProduct>(House.SouthWall));

            // Each row becomes (property set, name, value), and rows must match in order.
            IEnumerable<(string, string, string)> Rows(PropertyItemContainer tab) => tab.Items.Select(i => (i.PropertySetName, i.Name, i.Value));
            // Attribute rows have an empty set name, and the absent Description and ObjectType
            // show as empty strings.
            Assert.Equal(new[] { ("", "Type", "IfcWallStandardCase"), ("", "GlobalId", House.SouthWall), ("", "Name", "South wall"), ("", "Description", ""), ("", "ObjectType", "") },
                Rows(metadata.ObjectAttributes));
            Assert.Equal(new[] { ("", "Type", "IfcWallType"), ("", "Name", "Basic Wall 200") }, Rows(metadata.TypeProperties));
            // The material row sits under the set name Material, with the material in the Name
            // column and no value.
            Assert.Equal(new[] { ("Material", "Concrete", "") }, Rows(metadata.Materials));
            Assert.Equal(new[] { ("Pset_WallCommon", "FireRating", "F30"), ("Pset_WallCommon", "IsExternal", "true") }, Rows(metadata.Properties));
            // GrossSideArea 12 and NetSideArea 10.5, as noted on House.SouthWall.
            Assert.Equal(new[] { ("BaseQuantities", "GrossSideArea", "12"), ("BaseQuantities", "NetSideArea", "10.5") }, Rows(metadata.Quantities));
        }
    }
}
