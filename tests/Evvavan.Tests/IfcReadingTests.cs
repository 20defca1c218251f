/*
 * Edits the text of the test house file before opening it, so that each test can hand the readers
 * records in forms the file itself does not use. These are a name with an escaped character, extra
 * or overriding property relationships, and structural and IFC2x3 distribution entities. HouseWith
 * writes the edited text to a new temporary file and opens that copy, so the data file is never
 * changed.
 */
using System;
using System.IO;
using System.Linq;
using Evvavan.Dependencies;
using Evvavan.Model.Tree;
using Evvavan.Model.Xbim;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xunit;

namespace Evvavan.Tests
{
    /// <summary>
    /// Records of the test house as exporters also write them.
    /// </summary>
    public class IfcReadingTests
    {
        /// <summary>
        /// string.Replace changes every occurrence of find; if find is absent, the house opens
        /// unedited and the test runs on the original records.
        /// </summary>
        internal static IfcStore HouseWith(string find, string replacement) => HouseWith(text => text.Replace(find, replacement));

        internal static IfcStore HouseWith(Func<string, string> edit)
        {
            // A new name per call gives each edited copy its own file, next to the other temporary
            // files in the tests' AppData.
            var path = TestEnvironment.TempFile(".ifc");
            File.WriteAllText(path, edit(File.ReadAllText(TestEnvironment.DataFile("house-v1.ifc"))));
            return TestEnvironment.Open(path);
        }

        [Fact]
        public void Metadata_reads_a_name_with_a_character_outside_the_basic_plane()
        {
            // The replacement writes the name with the STEP \X2\ … \X0\ escape, and the assertion
            // expects the single character it encodes in the name read back.
            var model = HouseWith("'East wall'", @"'East wall \X2\D83DDE00\X0\'");

            var metadata = IfcMetadata.Create(model.Product<IIfcProduct>(House.EastWall));

            Assert.Contains(new PropertyItem("", "Name", "East wall \U0001F600"), metadata.ObjectAttributes.Items);
        }

        /// <summary>
        /// Replacing "#53=" with new records that end in "#53=" again inserts them ahead of record
        /// 53 without removing it. The first case adds a lining property set related to entity #26.
        /// The second turns relationship #42 into an override that also lists #38.
        /// </summary>
        [Theory]
        [InlineData("#53=", "#54=IFCDOORLININGPROPERTIES('2kD7Lh0Ij4JPRqvUqLn0Xz',#5,'Lining',$,50.,$,$,$,$,$,$,$,$,$,$);"
            + "#55=IFCRELDEFINESBYPROPERTIES('1bPm0VZ4D6p8sCeW9dfrQa',#5,$,$,(#26),#54);#53=")]
        [InlineData("#42=IFCRELDEFINESBYPROPERTIES('3ZgUTnVkT3RwLB6aAfX3Zv',#5,$,$,(#26),#41)",
            "#42=IFCRELOVERRIDESPROPERTIES('3ZgUTnVkT3RwLB6aAfX3Zv',#5,$,$,(#26),#41,(#38))")]
        public void Door_area_comes_from_its_width_and_height_properties(string find, string replacement)
        {
            var model = HouseWith(find, replacement);

            // Both edits leave the door's Width 900 and Height 2100 mm in place, so the area stays
            // 0.9 m × 2.1 m = 1.89 m².
            Assert.Equal(1.89, TestEnvironment.Get<IAreaCalculator>().GetArea(model.Product<IIfcProduct>(House.Door), model));
        }

        [Fact]
        public void Structural_members_are_in_the_tree_and_ifc2x3_distribution_types_in_the_metadata()
        {
            // The edit adds a structural curve member and a flow terminal typed by a sanitary
            // terminal type through #57. A containment places both members in #17, and "#53=" is
            // written back so the original record still follows.
            var model = HouseWith("#53=", "#54=IFCSTRUCTURALCURVEMEMBER('0sTm4Vb8X1Oh2n5Qc7Ee9a',#5,'Ridge beam axis',$,$,$,$,.RIGID_JOINED_MEMBER.);"
                + "#55=IFCFLOWTERMINAL('3fLt6Wc0Y2Pi4o7Rd9Ff1b',#5,'Basin',$,$,$,$,$);"
                + "#56=IFCSANITARYTERMINALTYPE('1gMu8Xd2Z3Qj6p9Se1Gg3c',#5,'Basin type',$,$,$,$,$,$,.WASHHANDBASIN.);"
                + "#57=IFCRELDEFINESBYTYPE('2hNv0Ye4_4Rk8qBTf3Hh5d',#5,$,$,(#55),#56);"
                + "#58=IFCRELCONTAINEDINSPATIALSTRUCTURE('0iOw2Zf6$5Sl0rDUg5Ii7e',#5,$,$,(#54,#55),#17);#53=");

            // This goes from the project to its single child, then to that child's single child,
            // which ModelTests reads as the building. Children[1] is the building's second storey.
            var attic = NonObservableXbimStructureTree.Create(model).Children.Single().Children.Single().Children[1];
            var basin = model.Product<IIfcProduct>("3fLt6Wc0Y2Pi4o7Rd9Ff1b");

            // The new members come after the roof slab, in the order the containment lists them.
            Assert.Equal(new[] { "Roof slab", "Ridge beam axis", "Basin" }, attic.Children.Select(c => c.Node.Name));
            // The Type row gives the IFC class of the type linked through the new relationship.
            Assert.Contains(new PropertyItem("", "Type", "IfcSanitaryTerminalType"), IfcMetadata.Create(basin).TypeProperties.Items);
        }
    }
}
