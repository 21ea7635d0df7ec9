/*
 * Tests for the image-labelling storage layer: saving and loading Pascal VOC XML, stepping through
 * images in natural order, screen capture into the next serial file, importing tagged folders, and
 * renaming or deleting labels. Each test builds its files through the Folders helper and then
 * drives TagsContainer, Storage or PascalXml directly. It then checks the results on disk or after
 * reading them back.
 */
using SharpLabelImage.ApplicationStorage;
using SharpLabelImage.Components;
using SharpLabelImage.UI;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace SharpLabelImage.Tests
{
    public class StorageTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test method, so this reset runs before each test
        /// and no test sees another test's files.
        /// </summary>
        public StorageTests() => Folders.Reset();

        [Fact]
        public void SaveWritesPascalVocBesideTheImageAndLoadReadsItBack()
        {
            var jpg = Folders.Jpg(Folders.Images, "1.jpg");
            using (var container = TagsContainer.FromJpg(jpg))
            {
                container.Tags.Add(new Tag(new PointF(10, 20), new PointF(50, 60), "car"));
                container.Tags.Add(new Tag(new PointF(90, 80), new PointF(70, 30), "dog"));
                container.Save();
            }
            var doc = new XmlDocument();
            doc.Load(Path.Combine(Folders.Images, "1.xml"));
            Assert.Equal(jpg, doc.SelectSingleNode("/annotation/path").InnerText);
            Assert.Equal("200", doc.SelectSingleNode("/annotation/size/width").InnerText);
            var box = doc.SelectNodes("/annotation/object/bndbox")[1];
            Assert.Equal(new[] { "70", "30", "90", "80" }, new[] { "xmin", "ymin", "xmax", "ymax" }.Select(n => box[n].InnerText));

            using (var loaded = TagsContainer.FromJpg(jpg))
            {
                Assert.Equal(new[] { "car", "dog" }, loaded.Tags.Select(t => t.Name));
                // The rectangle is rebuilt from the stored corners: width 90 − 70 = 20 and height
                // 80 − 30 = 50.
                Assert.Equal(new RectangleF(70, 30, 20, 50), loaded.Tags[1].BorderRectangle);
            }
            // A coordinate with a decimal point, as other tools write it, reads the same under a
            // decimal-comma culture.
            doc.SelectSingleNode("/annotation/object/bndbox/xmin").InnerText = "12.5";
            // The edited document is written back over 1.xml so that PascalXml reads the "12.5"
            // value rather than the saved integer.
            doc.Save(Path.Combine(Folders.Images, "1.xml"));
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // de-DE uses a comma as its decimal separator, so parsing that depends on the
                // current culture would not read "12.5" as 12.5.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(12.5f, PascalXml.GetFromXml(Path.Combine(Folders.Images, "1.xml")).tags[0].BorderRectangle.X);
            }
            finally
            {
                // The culture is restored in finally, so a failed assertion does not leave de-DE
                // in place for later tests.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void NextAndPreviousFollowNaturalOrderAndWrapAround()
        {
            foreach (var name in new[] { "10.jpg", "2.jpg", "1.jpg" }) Folders.Jpg(Folders.Images, name);
            // Each local function disposes the container and keeps only the image file name.
            string Next(string current) { using (var c = TagsContainer.FromNextJpg(current)) return c.Capture.ImageFileName; }
            string Previous(string current) { using (var c = TagsContainer.FromPreviousJpg(current)) return c.Capture.ImageFileName; }

            Assert.Equal("2.jpg", Next("1.jpg"));
            Assert.Equal("10.jpg", Next("2.jpg"));
            // Natural order is 1, 2, 10, whereas ordinal string order would be 1, 10, 2. Next from
            // the last file wraps around to the first.
            Assert.Equal("1.jpg", Next("10.jpg"));
            Assert.Equal("10.jpg", Previous("1.jpg"));
            // A null current name yields null rather than a container.
            Assert.Null(TagsContainer.FromNextJpg(null));
            // Names with digit runs beyond Int32, such as timestamps, still sort by value.
            foreach (var name in new[] { "20240512152750456.jpg", "20240512152749123.jpg" }) Folders.Jpg(Folders.Images, name);
            // Compared by numeric value, 10 is smaller than both long digit runs, so the smaller
            // of the two follows it.
            Assert.Equal("20240512152749123.jpg", Next("10.jpg"));
            Assert.Equal("20240512152750456.jpg", Next("20240512152749123.jpg"));
        }

        [Fact]
        public void CaptureCopiesTheFramedAreaAfterTheFrameIsGoneAndSavesTheNextSerial()
        {
            Folders.Jpg(Folders.Images, "1.jpg");
            Folders.Jpg(Folders.Images, "3.jpg");
            using (var frm = new FrmSelectArea { Location = new Point(10, 20), Size = new Size(64, 48) })
            {
                // Clicking the accept button once the form is shown closes the modal dialog with
                // OK, so ShowDialog returns without any user input.
                frm.Shown += (s, e) => ((Button)frm.AcceptButton).PerformClick();
                Assert.Equal(DialogResult.OK, frm.ShowDialog());
                Assert.False(frm.Visible);
                using (var container = TagsContainer.FromScreenShot(frm))
                {
                    // With 1.jpg and 3.jpg present, the new capture is named 4.jpg: one past the
                    // highest number, not the gap at 2.
                    Assert.Equal("4.jpg", container.Capture.ImageFileName);
                    using (var saved = new Bitmap(Path.Combine(Folders.Images, "4.jpg")))
                        Assert.Equal(new Size(64, 48), saved.Size);
                }
            }
        }

        [Fact]
        public void ImportCopiesImagesRewritesPathsSavesSamplesAndReportsErrors()
        {
            var source = Path.Combine(Folders.Root, "import");
            // Any leftover import folder is removed, so the source holds only the files created
            // below.
            if (Directory.Exists(source)) Directory.Delete(source, true);
            Directory.CreateDirectory(source);
            var jpg = Folders.Jpg(source, "a.jpg");
            using (var c = TagsContainer.FromJpg(jpg))
            {
                c.Tags.Add(new Tag(new PointF(10, 10), new PointF(40, 30), "cat"));
                c.Save();
            }
            // An image that cannot be read, with marks: the error names it and the import goes on.
            File.Copy(Path.Combine(source, "a.xml"), Path.Combine(source, "c.xml"));
            // A text file with a .jpg name is paired with a copy of valid marks, giving an image
            // that has tags but cannot be decoded.
            File.WriteAllText(Path.Combine(source, "c.jpg"), "not an image");

            string errors;
            using (var bar = new ProgressBar())
                errors = Storage.ImportTaggedImages(source, bar);

            var copiedXml = Path.Combine(Folders.Images, "a.xml");
            // The imported XML's path now points at the copy in the images folder, not at the
            // source.
            Assert.Equal(Path.Combine(Folders.Images, "a.jpg"), PascalXml.GetFromXml(copiedXml).imagePath);
            // The sample for "cat" is cut from the box (10,10)–(40,30), so it measures 30 × 20.
            using (var sample = new Bitmap(Storage.GetSampleImageFile("cat", false)))
                Assert.Equal(new Size(30, 20), sample.Size);
            // The unreadable image is named in the returned error text, yet a.jpg is still
            // imported.
            Assert.Contains("c.jpg", errors);
        }

        [Fact]
        public void RenameAndDeleteLabelChangeEveryXmlAndSampleFolder()
        {
            foreach (var name in new[] { "1.jpg", "2.jpg" })
            {
                using (var c = TagsContainer.FromJpg(Folders.Jpg(Folders.Images, name)))
                {
                    c.Tags.Add(new Tag(new PointF(1, 1), new PointF(9, 9), "Car"));
                    c.Tags.Add(new Tag(new PointF(1, 1), new PointF(9, 9), "tree"));
                    c.Save();
                }
            }
            Storage.GetSampleImageFile("Car", true);
            Storage.GetSampleImageFile("tree", true);

            TagsContainer.RenameLabel("Car", "truck");
            TagsContainer.DeleteLabel("tree");

            // Only "truck" remains: "Car" was renamed and "tree" deleted, in both the XML files
            // and the sample folders.
            Assert.Equal(new[] { "truck" }, Storage.GetLabelNames());
            foreach (var xml in Storage.GetAllCaptureXmlFiles())
                Assert.Equal(new[] { "truck" }, PascalXml.GetFromXml(xml).tags.Select(t => t.Name));
        }
    }
}
