using System.IO;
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
        private static IfcStore HouseWith(string find, string replacement)
        {
            var path = TestEnvironment.TempFile(".ifc");
            File.WriteAllText(path, File.ReadAllText(TestEnvironment.DataFile("house-v1.ifc")).Replace(find, replacement));
            return TestEnvironment.Open(path);
        }

        [Fact]
        public void Metadata_reads_a_name_with_a_character_outside_the_basic_plane()
        {
            var model = HouseWith("'East wall'", @"'East wall \X2\D83DDE00\X0\'");

            var metadata = IfcMetadata.Create(model.Product<IIfcWall>(House.EastWall));

            Assert.Contains(new PropertyItem("", "Name", "East wall \U0001F600"), metadata.ObjectAttributes.Items);
        }
    }
}
