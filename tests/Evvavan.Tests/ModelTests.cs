using System.Linq;
using Evvavan.Model.Extensions;
using Evvavan.Model.Project;
using Evvavan.Model.Tree;
using Evvavan.Model.Xbim;
using Xbim.Ifc4.Interfaces;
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

            Assert.Equal(new[]
                {
                    (House.SouthWall, ComparisonResult.Modified),
                    (House.Roof, ComparisonResult.New),
                    (House.InnerWall, ComparisonResult.Missing)
                },
                comparison.ComparisonItems.Select(i => (i.GlobalId, i.ComparisonResult)));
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
            Assert.Equal(12, labels.Count);
            Assert.Equal(labels.Count, labels.Distinct().Count());
        }

        [Theory]
        [InlineData(House.EastWall, true)]
        [InlineData(House.SouthWall, false)]
        public void Metadata_is_equal_unless_a_property_changed(string globalId, bool equal)
        {
            var v1 = TestEnvironment.OpenData("house-v1.ifc");
            var v2 = TestEnvironment.OpenData("house-v2.ifc");

            var before = IfcMetadata.Create(v1.Product<IIfcProduct>(globalId));
            var after = IfcMetadata.Create(v2.Product<IIfcProduct>(globalId));

            Assert.Equal(equal, before.Equals(after));
        }
    }
}
