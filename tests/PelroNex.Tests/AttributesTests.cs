using PelroNex.Photogrammetry;
using PelroNex.UserDefined;
using System;
using System.IO;
using Xunit;

namespace PelroNex.Tests
{
    public class AttributesTests
    {
        [Fact]
        public void UserAttributesRoundTripThroughTheJsonFile()
        {
            var folder = Path.Combine(Path.GetTempPath(), "attr-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            var point = new WorldStereoImagePoint(1, 2, 3, 4, 5, 6, 7, PointTypeEnum.Control) { Name = "P1" };
            var height = new DesignerAttributeDefinition("Height", typeof(double));
            var attributes = new UserAttributes(folder);
            attributes.ModifyRootObject_AddAttribute(height);
            attributes.ModifyRootObject_AddAttribute(new DesignerAttributeDefinition("height", typeof(int)));
            attributes.ModifyRootObject_UpdateValue(2.5, point, height);
            attributes.WriteRootToFile();

            var read = new UserAttributes(folder);
            Assert.Equal(new[] { "Height System.Double" }, read.GetAttributes().ConvertAll(a => a.ToString()));
            Assert.Equal(2.5, double.Parse(read.GetUserDefinedValue(height, point), System.Globalization.CultureInfo.InvariantCulture));
            read.ModifyRootObject_ReplaceAttribute(height, new DesignerAttributeDefinition("Depth", typeof(double)));
            Assert.Throws<Exception>(() => read.GetUserDefinedValue(height, point));
        }

        [Fact]
        public void PointTypesGetTheirFlagIcons()
        {
            var control = new WorldImagePoint(1, 1, 0, 0, 0, PointTypeEnum.Control);
            var match = new WorldImagePoint(1, 1, 0, 0, 0, PointTypeEnum.MatchPoint);
            var temp = new WorldImagePoint(1, 1, 0, 0, 0, PointTypeEnum.AutoTemp);
            Assert.NotNull(control.Icon);
            Assert.NotSame(control.Icon, temp.Icon);
            Assert.True(match.IsLocked);
            Assert.False(control.IsLocked);
        }
    }
}
