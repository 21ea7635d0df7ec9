/*
 * Tests UserAttributes, which keeps user-defined attribute definitions and per-point values in
 * user_attributes.json inside a folder, and checks the flag icons and lock state that
 * WorldImagePoint gives each point type. The first test writes definitions and a value, reads them
 * back through a fresh instance, and then tries renames. It then feeds an empty file and a
 * truncated one, and checks that the truncated file survives a write.
 */
using PelroNex.Photogrammetry;
using PelroNex.UserDefined;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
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
            // This name differs from "Height" only in letter case, and the read-back below expects
            // one definition, so a case-insensitive duplicate name must not be added.
            attributes.ModifyRootObject_AddAttribute(new DesignerAttributeDefinition("height", typeof(int)));
            attributes.ModifyRootObject_UpdateValue(2.5, point, height);
            attributes.WriteRootToFile();

            // A second instance over the same folder sees only what WriteRootToFile put on disk.
            var read = new UserAttributes(folder);
            Assert.Equal(new[] { "Height System.Double" }, read.GetAttributes().ConvertAll(a => a.ToString()));
            // Values come back as strings and are parsed with the invariant culture, so "2.5"
            // reads as 2.5 whatever the machine's locale.
            Assert.Equal(2.5, double.Parse(read.GetUserDefinedValue(height, point), System.Globalization.CultureInfo.InvariantCulture));
            // A rename onto another definition's name fails and keeps the attribute and its value.
            read.ModifyRootObject_AddAttribute(new DesignerAttributeDefinition("Width", typeof(double)));
            // "width" clashes with the just-added "Width" in everything but case, so the rename
            // throws.
            Assert.Throws<Exception>(() => read.ModifyRootObject_ReplaceAttribute(height, new DesignerAttributeDefinition("width", typeof(double))));
            Assert.Equal("2.5", read.GetUserDefinedValue(height, point));
            read.ModifyRootObject_ReplaceAttribute(height, new DesignerAttributeDefinition("Depth", typeof(double)));
            // After the rename to "Depth", the old definition no longer finds the value.
            Assert.Throws<Exception>(() => read.GetUserDefinedValue(height, point));

            // An empty file reads as no attributes.
            var file = Path.Combine(folder, "user_attributes.json");
            File.WriteAllText(file, "");
            Assert.Empty(new UserAttributes(folder).GetAttributes());
            // A file that cannot be read is not overwritten by the empty root used in its place;
            // the read and the write error boxes this thread shows are closed.
            File.WriteAllText(file, "{\"AttributesDefinitions\":{\"Height\":");
            // A WinForms timer ticks on this thread's message loop, and that loop keeps running
            // inside a modal dialog. Every 10 ms it sets DialogResult to OK on each modal form
            // owned by this thread, which ends that form's ShowDialog.
            using (var closer = new Timer { Interval = 10 })
            {
                closer.Tick += (s, e) => Application.OpenForms.OfType<Form>().Where(f => f.Modal && !f.InvokeRequired).ToList().ForEach(f => f.DialogResult = DialogResult.OK);
                closer.Start();
                var corrupt = new UserAttributes(folder);
                Assert.Empty(corrupt.GetAttributes());
                corrupt.WriteRootToFile();
            }
            // The truncated JSON is still byte for byte on disk after WriteRootToFile.
            Assert.Equal("{\"AttributesDefinitions\":{\"Height\":", File.ReadAllText(file));
        }

        [Fact]
        public void PointTypesGetTheirFlagIcons()
        {
            var control = new WorldImagePoint(1, 1, 0, 0, 0, PointTypeEnum.Control);
            var match = new WorldImagePoint(1, 1, 0, 0, 0, PointTypeEnum.MatchPoint);
            var temp = new WorldImagePoint(1, 1, 0, 0, 0, PointTypeEnum.AutoTemp);
            Assert.NotNull(control.Icon);
            Assert.NotSame(control.Icon, temp.Icon);
            // A MatchPoint is locked and a Control point is not.
            Assert.True(match.IsLocked);
            Assert.False(control.IsLocked);
        }
    }
}
