/*
 * Drives the labelling forms and the tag and border classes directly, without a user. The
 * constructor resets the shared folders first, so each test starts with empty image and sample
 * folders. Private fields, handlers and key processing are reached through reflection, while modal
 * dialogs are answered from their Shown event. Tags are checked with worked coordinates for hit
 * testing, resizing and bounds.
 */
using Geonoesis.WinForm.Controls;
using SharpLabelImage.ApplicationStorage;
using SharpLabelImage.Components;
using SharpLabelImage.Extensions;
using SharpLabelImage.UI;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SharpLabelImage.Tests
{
    public class FormTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this reset runs once before each one.
        /// </summary>
        public FormTests() => Folders.Reset();

        /// <summary>
        /// Reads a private instance field by name; a wrong name makes GetField return null and the
        /// call throw, and a wrong T fails the cast.
        /// </summary>
        static T Field<T>(object form, string name) =>
            (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        [Fact]
        public void MainFormStartsWithTheImageFolderInTheTitleAndCaptureEnabled()
        {
            using (var frm = new FrmMain())
            {
                Assert.Contains(Folders.Images, frm.Text);
                Assert.True(Field<Button>(frm, "btnCapture").Enabled);
                Assert.True(Field<Button>(frm, "btnDrawTag").Enabled);
            }
        }

        [Fact]
        public void LabelDialogMakesTheLabelASampleClassAndKeepsUnsafeCharactersOut()
        {
            using (var thumbnail = new Bitmap(30, 20))
            using (var frm = new FrmLabelImage(thumbnail, ""))
            {
                var txt = frm.Controls.OfType<TextBox>().Single();
                // ShowDialog blocks until the dialog closes, so the text and the click must happen
                // inside the dialog's own message loop, here once it is shown.
                frm.Shown += (s, e) =>
                {
                    // The surrounding spaces check that the label is trimmed to "car".
                    txt.Text = " car ";
                    ((Button)frm.AcceptButton).PerformClick();
                };
                Assert.Equal(DialogResult.OK, frm.ShowDialog());
                Assert.Equal("car", frm.SelectedLabel);
                // A file name cannot hold '/', while editing keys such as backspace still work.
                var keys = new[] { new KeyPressEventArgs('/'), new KeyPressEventArgs('\b') };
                // Invoking the protected OnKeyPress raises the box's KeyPress handlers; Handled
                // set to true means the character was refused.
                foreach (var keyPress in keys)
                    typeof(TextBox).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(txt, new object[] { keyPress });
                Assert.Equal(new[] { true, false }, keys.Select(k => k.Handled));
            }
            // After the dialog closes, storage holds exactly one label, and its sample keeps the
            // 30 by 20 thumbnail size.
            Assert.Equal(new[] { "car" }, Storage.GetLabelNames());
            using (var sample = new Bitmap(Storage.GetSampleImageFile("car", false)))
                Assert.Equal(new Size(30, 20), sample.Size);
        }

        [Fact]
        public void EditLabelsListsTheImagesHoldingALabelAndReportsTheChosenOne()
        {
            // Only 1.jpg gets a tag, labelled "CAR" in upper case, and 2.jpg stays untagged, so
            // the single listed image must be 1.jpg.
            var jpg = Folders.Jpg(Folders.Images, "1.jpg");
            Folders.Jpg(Folders.Images, "2.jpg");
            using (var c = TagsContainer.FromJpg(jpg))
            {
                c.Tags.Add(new Tag(new PointF(1, 1), new PointF(9, 9), "CAR"));
                c.Save();
            }
            Storage.GetSampleImageFile("car", true);
            using (var frm = new FrmEdit())
            {
                string reported = null;
                frm.ReportImageChanged += (s, e) => reported = e.ReportImageFile;
                var lists = frm.Controls.OfType<SplitContainer>().Single();
                var labels = lists.Panel1.Controls.OfType<ListBox>().Single();
                var images = lists.Panel2.Controls.OfType<ListBox>().Single();
                // Setting SelectedIndex raises the selection handlers at once, which is what fills
                // the image list and, below, raises ReportImageChanged.
                labels.SelectedIndex = 0;
                Assert.Single(images.Items);
                images.SelectedIndex = 0;
                Assert.Equal(jpg, reported);
            }
        }

        [Fact]
        public void StartingANewTagKeepsTheHoveredTagAndItsThumbnail()
        {
            var jpg = Folders.Jpg(Folders.Images, "1.jpg");
            using (var container = TagsContainer.FromJpg(jpg))
            using (var frm = new FrmMain())
            {
                // Calls a private FrmMain method by name; an exception inside it arrives wrapped
                // in a TargetInvocationException.
                void Call(string name, params object[] args) =>
                    typeof(FrmMain).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frm, args);
                var tag = new Tag(new PointF(10, 10), new PointF(50, 40), "car");
                tag.SetThumbnail((Bitmap)container.Capture.CapturedImage);
                container.Tags.Add(tag);
                Call("LoadContainer", container);
                var pcb = Field<ZoomablePictureBox>(frm, "_pcbCapture");
                // Hover over the picture, then Draw Tag and press the left button on it.
                Call("PbCapture_MouseMove", pcb, new MouseEventArgs(MouseButtons.None, 0, 100, 80, 0));
                Call("BtnDrawTag_Click", frm, System.EventArgs.Empty);
                // The press comes at the same point as the hover, after Draw Tag, which is the
                // order that must not lose the tag's thumbnail.
                Call("PbCapture_MouseDown", pcb, new MouseEventArgs(MouseButtons.Left, 1, 100, 80, 0));
                Assert.NotNull(tag.ThumbNail);
            }
        }

        [Fact]
        public void BordersAreReplacedNotPiledUpAndRemovedPerTag()
        {
            using (var pcb = new ZoomablePictureBox())
            {
                var a = new Tag(new PointF(0, 0), new PointF(10, 10), "a");
                var b = new Tag(new PointF(20, 20), new PointF(30, 30), "b");
                // Each tag has four border lines, so two tags give 8; adding a's borders again
                // after resizing replaces its four, so the count stays 8 instead of 12.
                pcb.AddTagBorderLines(new[] { a, b });
                a.ResizeBasedOn(new PointF(15, 15));
                pcb.AddTagBorderLines(a);
                Assert.Equal(8, pcb.Lines.Count);
                // Only one line per tag carries a label and the rest are empty, so exactly "b" and
                // "c" remain after a is renamed.
                pcb.RenameTags("c", a);
                Assert.Equal(new[] { "b", "c" }, pcb.Lines.Select(l => l.Label).Where(l => l != "").OrderBy(l => l));
                pcb.RemoveTagBorders(a);
                // Removing a's borders leaves only lines owned by b.
                Assert.All(pcb.Lines, l => Assert.Same(b, ((TagBorder)l).BelongingTag));
            }
        }

        [Fact]
        public void TagEdgesAreHitWithinFivePixelsAndResizeOnlyTheirSide()
        {
            // The tag spans 10 to 110 in x and 10 to 60 in y: x = 113 is 3 pixels past the right
            // edge and y = 8 is 2 above the top, both within five, while (50, 30) lies inside.
            var tag = new Tag(new PointF(10, 10), new PointF(110, 60), "t");
            Assert.Equal(CursorPosition.IsOnRight, tag.GetCursorPosition(new PointF(113, 30), out var cursor));
            Assert.Equal(Cursors.SizeWE, cursor);
            Assert.Equal(CursorPosition.IsOnTop, tag.GetCursorPosition(new PointF(50, 8), out _));
            Assert.Equal(CursorPosition.IsAway, tag.GetCursorPosition(new PointF(50, 30), out _));
            // Only the right edge follows the drag, so x moves from 110 to 200, giving width 190,
            // and y = 999 is ignored.
            tag.ResizeBasedOn(new PointF(200, 999), CursorPosition.IsOnRight);
            Assert.Equal(new RectangleF(10, 10, 190, 50), tag.BorderRectangle);
            // A hidden tag is never hit, even on its new right edge at x = 200.
            tag.Visible = false;
            Assert.Equal(CursorPosition.IsAway, tag.GetCursorPosition(new PointF(200, 30), out _));
            // Bounds include the edges: the corner (10, 60) is inside, while x = 9 is one pixel
            // outside.
            Assert.True(tag.IsPointWithinBounds(new PointF(10, 60)));
            Assert.False(tag.IsPointWithinBounds(new PointF(9, 60)));
            // A tag drawn toward the upper left keeps its other edges when its top edge is dragged.
            var drawn = new Tag(new PointF(110, 60));
            // Dragging from (110, 60) back to (10, 10) still gives the rectangle from 10 to 110
            // and 10 to 60, so the top edge at y = 10 is hit from y = 8.
            drawn.ResizeBasedOn(new PointF(10, 10));
            Assert.Equal(CursorPosition.IsOnTop, drawn.GetCursorPosition(new PointF(50, 8), out _));
            // Moving the top to y = 0 keeps the bottom at 60, giving height 60, and leaves x and
            // width unchanged.
            drawn.ResizeBasedOn(new PointF(50, 0), CursorPosition.IsOnTop);
            Assert.Equal(new RectangleF(10, 0, 100, 60), drawn.BorderRectangle);
        }
    }
}
