/*
 * Checks the area calculator, the product selector and the area calculation view model against the
 * house test files. Models come either straight from a data file through TestEnvironment.OpenData,
 * or from IfcReadingTests.HouseWith, which edits the house file's text before reading it, so one
 * file can imitate the ways exporters place elements. Selections are compared by GlobalId as
 * ordered sequences. The view model test swaps the main view model's current model and puts the
 * previous one back, even on failure, so later tests see the model they expect.
 */
using System.Linq;
using Evvavan.Dependencies;
using Evvavan.Model.Extensions;
using Evvavan.Model.Xbim;
using Evvavan.ViewModel;
using Xbim.Ifc4.Interfaces;
using Xunit;

namespace Evvavan.Tests
{
    public class AreaTests
    {
        /// <summary>
        /// Each row pairs a product's GlobalId with its expected area in square metres; the row
        /// comments name the source the calculator has to pick for that product, so a change to
        /// that order of preference shows up here.
        /// </summary>
        [Theory]
        [InlineData(House.FloorSlab, 42.5)]   // its only area quantity, whatever its name
        [InlineData(House.SouthWall, 10.5)]   // NetSideArea before GrossSideArea
        [InlineData(House.EastWall, 8.25)]    // an area property
        [InlineData(House.Door, 1.89)]        // Width x Height properties, millimetres
        [InlineData(House.Window, 1.2)]       // overall width x height, millimetres
        public void Area_of_a_product(string globalId, double area)
        {
            var model = TestEnvironment.OpenData("house-v1.ifc");

            Assert.Equal(area, TestEnvironment.Get<IAreaCalculator>().GetArea(model.Product<IIfcProduct>(globalId), model));
        }

        [Fact]
        public void Area_of_a_product_of_a_second_model_takes_that_models_length_unit()
        {
            // One calculator instance serves both models, so the length unit has to come from the
            // model passed with each call, not from a model read earlier.
            var calculator = TestEnvironment.Get<IAreaCalculator>();
            var millimetres = TestEnvironment.OpenData("house-v1.ifc");
            // Only the length unit's prefix changes, from milli to centi, so every stored number
            // now reads as centimetres: the same door gives 189 instead of 1.89, because a square
            // centimetre is 100 times a square millimetre.
            var centimetres = IfcReadingTests.HouseWith(".MILLI.,.METRE.", ".CENTI.,.METRE.");

            Assert.Equal(1.89, calculator.GetArea(millimetres.Product<IIfcProduct>(House.Door), millimetres));
            Assert.Equal(189, calculator.GetArea(centimetres.Product<IIfcProduct>(House.Door), centimetres));
        }

        /// <summary>
        /// The params array holds the GlobalIds expected, in order; a row with none after the type
        /// expects an empty selection.
        /// </summary>
        [Theory]
        [InlineData("house-v1.ifc", AreaCalculationType.FirstFloorElements, House.FloorSlab)]
        [InlineData("house-v1.ifc", AreaCalculationType.AllFloorElements, House.FloorSlab, House.RoofSlab)]
        [InlineData("house-v2.ifc", AreaCalculationType.RoofElements, House.Roof)]
        [InlineData("house-v1.ifc", AreaCalculationType.RoofElements, House.RoofSlab)] // no roof: the last storey's slabs
        [InlineData("house-v1.ifc", AreaCalculationType.Facade, House.SouthWall, House.EastWall, House.InnerWall)]
        [InlineData("house-v1.ifc", AreaCalculationType.AllWindows, House.Window)]
        [InlineData("house-v1.ifc", AreaCalculationType.AllDoors, House.Door)]
        public void Selector_picks_the_elements_of_a_calculation(string file, AreaCalculationType type, params string[] expected)
        {
            var model = TestEnvironment.OpenData(file);

            var selected = TestEnvironment.Get<IProductSelector>().GetAllElementsByCalculationType(model, type);

            // Assert.Equal on two sequences compares them element by element, so the selector's
            // order matters as well as its contents.
            Assert.Equal(expected, selected.Select(p => p.GetGlobalId()));
        }

        /// <summary>
        /// Each row replaces the first occurrence pattern given by find with replacement in the
        /// house text; replacements may also append new entity lines, such as the aggregation #90
        /// and the covering #91, after the edited relation.
        /// </summary>
        [Theory]
        // the floor slab aggregated under the first storey, not contained in it
        [InlineData("(#21,#22,#23,#24,#25,#26),#16);", "(#22,#23,#24,#25,#26),#16);#90=IFCRELAGGREGATES('3Wq1Lz7Xk0uB5cN2vE8mTa',#5,$,$,#16,(#21));",
            AreaCalculationType.FirstFloorElements, House.FloorSlab)]
        // no slab in the first storey, a covering aggregated under it
        [InlineData("(#21,#22,#23,#24,#25,#26),#16);", "(#22,#23,#24,#25,#26),#16);#90=IFCRELAGGREGATES('3Wq1Lz7Xk0uB5cN2vE8mTa',#5,$,$,#16,(#91));"
            + "#91=IFCCOVERING('1Rb4Ty6Uo8Ip0As2Df4Gh6',#5,'Floor covering',$,$,$,$,$,.FLOORING.);", AreaCalculationType.FirstFloorElements, "1Rb4Ty6Uo8Ip0As2Df4Gh6")]
        // no storey at all
        [InlineData("IFCBUILDINGSTOREY(", "IFCBUILDING(", AreaCalculationType.FirstFloorElements)]
        // a plain wall
        [InlineData("IFCWALLSTANDARDCASE('1TMPs6v0r7fgcdI3kOUgkD'", "IFCWALL('1TMPs6v0r7fgcdI3kOUgkD'", AreaCalculationType.Facade, House.SouthWall, House.EastWall, House.InnerWall)]
        public void Selector_picks_the_elements_of_a_calculation_as_exporters_place_them(string find, string replacement, AreaCalculationType type, params string[] expected)
        {
            // The third row renames the storey entity to a building, so the model has no storey
            // left and the selection must come back empty rather than throw.
            var model = IfcReadingTests.HouseWith(find, replacement);

            var selected = TestEnvironment.Get<IProductSelector>().GetAllElementsByCalculationType(model, type);

            Assert.Equal(expected, selected.Select(p => p.GetGlobalId()));
        }

        [Fact]
        public void Coverings_stand_in_for_slabs_in_a_model_without_slabs()
        {
            // Every slab becomes a covering, with floor and roof types swapped for their covering
            // counterparts; the GlobalIds stay the same, so the expected ids are still the slabs'
            // ids.
            var model = IfcReadingTests.HouseWith(text => text
                .Replace("IFCSLAB(", "IFCCOVERING(").Replace(".FLOOR.)", ".FLOORING.)").Replace(".ROOF.)", ".ROOFING.)"));
            var selector = TestEnvironment.Get<IProductSelector>();

            Assert.Equal(new[] { House.FloorSlab }, selector.GetFirstFloorElements(model).Select(p => p.GetGlobalId()));
            Assert.Equal(new[] { House.FloorSlab, House.RoofSlab }, selector.GetAllSlabElements(model).Select(p => p.GetGlobalId()));
        }

        [Fact]
        public void Area_tab_sums_included_minus_subtracted_areas_of_the_chosen_type()
        {
            // Main is shared through the locator, so its current model is remembered here and
            // restored in finally.
            var main = TestEnvironment.Locator.Main;
            var shown = main.CurrentModel;
            main.CurrentModel = TestEnvironment.OpenData("house-v1.ifc");
            try
            {
                var areas = TestEnvironment.Locator.AreaCalculation;
                // Choosing the Facade type fills Items with the walls and their areas; the inner
                // wall is expected to have an area of 0.
                areas.SelectedType = areas.Types.Single(t => t.Type == AreaCalculationType.Facade);
                Assert.Equal(new[] { ("South wall", 10.5), ("East wall", 8.25), ("Inner wall", 0.0) }, areas.Items.Select(i => (i.Name, i.Area)));
                areas.Calculate.Execute(null);
                // With every item included, Sum is 10.5 + 8.25 + 0 = 18.75.
                Assert.Equal(18.75, areas.Sum);

                areas.Items[0].Inclusion = AreaCalculationInclusion.Exclude;
                // Excluding the south wall drops it, and subtracting the east wall negates it: 0 −
                // 8.25 + 0 = −8.25.
                areas.Items[1].Inclusion = AreaCalculationInclusion.Subtract;
                areas.Calculate.Execute(null);
                Assert.Equal(-8.25, areas.Sum);
            }
            finally
            {
                main.CurrentModel = shown;
            }
        }
    }
}
