/*
 * Tests the StereoPicDgv and PicDgv measuring controls by calling their private menu, mouse, key
 * and grid handlers through reflection, against a project folder made by ProjectFolder.Create.
 * xUnit builds a new instance for each test, so every test starts with a shown form on frame 12,
 * with both pictures at zoom 1 from the origin, so that picture positions equal image positions.
 * Modal dialogs are driven by Answer, which must be called before the step that opens the dialog.
 * Dispose closes the form and then the project.
 */
using Geonoesis.WinForm.Controls;
using PelroNex.Controls;
using PelroNex.Controls.WorldImageControls.StereoControls;
using PelroNex.Controls.WorldImageControls.StereoControls.UI;
using PelroNex.Photogrammetry;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static PelroNex.Tests.ProjectFolder;

namespace PelroNex.Tests
{
    /// <summary>The measuring controls, driven through their own menu, mouse and dialog handlers.</summary>
    public sealed class ControlTests : IDisposable
    {
        readonly string folder = Create();
        readonly GeoRefStereoAviProject project;
        readonly Form form = new Form { Width = 1200, Height = 900 };
        readonly StereoPicDgv view;
        readonly ZoomablePictureBox pic1, pic2;
        readonly DataGridView grid;

        public ControlTests()
        {
            project = GeoRefStereoAviProject.FromFolder(folder);
            view = new StereoPicDgv { Dock = DockStyle.Fill, Project = project };
            view.Image = project.GetFrame(12);
            form.Controls.Add(view);
            form.Show();
            // Lets the shown form handle its pending messages before the controls' private fields
            // are read.
            Application.DoEvents();
            pic1 = Field<ZoomablePictureBox>(view, "pic1");
            pic2 = Field<ZoomablePictureBox>(view, "pic2");
            grid = Field<DataGridView>(view, "_grid");
            // Zoom 1 at offset (0, 0) makes a mouse position such as (150, 100) the same image
            // pixel in the handlers.
            pic1.ZoomInfo = pic2.ZoomInfo = new ZoomablePictureBox.ZoomInfoClass(0, 0, 1);
        }

        public void Dispose()
        {
            form.Dispose();
            project.Dispose();
        }

        /// <summary>
        /// BindingFlags.DeclaredOnly restricts the search to methods declared on the target's own
        /// runtime type. A misspelt name makes GetMethod return null, and the test then fails with
        /// a NullReferenceException.
        /// </summary>
        internal static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly).Invoke(target, args);
        internal static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

        /// <summary>Runs the action on the next dialog of that type once it shows on this thread.</summary>
        internal static void Answer<T>(Action<T> action) where T : Form
        {
            // ShowDialog blocks the test, but this timer still ticks inside the dialog's message
            // loop, so the action runs while the dialog is open.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Application.OpenForms lists forms in the order they opened, so the last visible
                // modal T is the newest dialog. This matters when T is Form and an outer dialog is
                // still open.
                var dialog = Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible && f.Modal && !f.InvokeRequired);
                // No dialog yet: wait for the next tick.
                if (dialog == null) return;
                // Disposed before the action runs, because the action may open a nested dialog
                // whose loop would fire this tick again.
                timer.Dispose();
                action(dialog);
            };
            timer.Start();
        }

        static MouseEventArgs Mouse(MouseButtons button, int x, int y) => new MouseEventArgs(button, 1, x, y, 0);

        /// <summary>Right-clicks the picture at a picture position (zoom 1) and runs a menu item.</summary>
        void Menu(ZoomablePictureBox pic, int x, int y, string item)
        {
            // The right-click opens the context menu and records the clicked picture position,
            // which the menu item's handler then uses.
            Call(view, "OnClick", pic, Mouse(MouseButtons.Right, x, y));
            Call(view, item, null, EventArgs.Empty);
            // Closed so that an open menu does not carry over into the next step.
            Field<ContextMenuStrip>(view, "menuStrip").Close();
        }

        /// <summary>
        /// A snapshot of frame 12's points, taken again on each read.
        /// </summary>
        WorldStereoImagePoint[] Points => project.Points[12].ToArray();

        [Fact]
        public void PointsAreAddedPlacedDeletedAndZoomedToFromTheMenu()
        {
            WorldStereoImagePoint added = null, deleted = null;
            view.PointAdded += (s, e) => added = e.Point;
            view.PointDeleted += (s, e) => deleted = e.Point;
            Menu(pic1, 150, 100, "AddItem_Click");
            var a = Points.Single();
            Assert.Same(a, added);
            // The first point is "Point 0", and its right X is 130: 20 pixels left of the left X
            // of 150 in this frame's pair.
            Assert.Equal(("Point 0", 130f), (a.Name, (float)Math.Round(a.RightX)));
            Assert.Contains(a.LeftPoint, pic1.Points);
            Assert.Contains(a.RightPoint, pic2.Points);
            Assert.Single(grid.Rows.Cast<DataGridViewRow>());
            // A plain left click also adds a point, numbered after the existing one.
            Call(view, "OnClick", pic1, Mouse(MouseButtons.Left, 200, 60));
            Assert.Equal("Point 1", Points.Last().Name);

            // Deleting the observation resets the left image position to (0, 0) but keeps the
            // point in the frame.
            Menu(pic1, 150, 100, "DeleteObsItem_Click");
            Assert.Equal((0f, 0f), (a.LeftX, a.LeftY));
            var worldX = a.WorldX;
            // Answer is set up before PlaceItem_Click, which opens frmPlaceItem modally.
            // SelectAndClose picks the point to place.
            Answer<frmPlaceItem>(f => Call(f, "SelectAndClose", null, EventArgs.Empty));
            grid.ClearSelection();
            Menu(pic1, 170, 110, "PlaceItem_Click");
            Assert.Equal((170f, 110f), (a.LeftX, a.LeftY));
            // The placed point, not the grid's selection (here none), is computed again and shown.
            Assert.NotEqual(worldX, a.WorldX);
            Assert.Equal(a.WorldX, (double)grid.Rows[0].Cells["World X"].Value);

            // Zoom to goes to the right-clicked point, with no grid row current.
            grid.CurrentCell = null;
            // (200, 60) is Point 1. Zoom to centres it, so the zoom X becomes 200 minus half the
            // picture width, within one pixel, and pic2 centres on the point's right X.
            Menu(pic1, 200, 60, "ZoomToItem_Click");
            Assert.InRange(pic1.ZoomInfo.X - (200 - pic1.Width / 2), -1, 1);
            Assert.InRange(pic2.ZoomInfo.X - (Points.Last().RightX - pic2.Width / 2), -1, 1);
            // Reset so that later right-clicks map straight to image pixels again.
            pic1.ZoomInfo = pic2.ZoomInfo = new ZoomablePictureBox.ZoomInfoClass(0, 0, 1);

            // (170, 110) is where point a was placed. Deleting it raises PointDeleted and leaves
            // only Point 1's grid row.
            Menu(pic1, 170, 110, "DeleteItem_Click");
            Assert.Same(a, deleted);
            Assert.DoesNotContain(a, Points);
            Assert.Single(grid.Rows.Cast<DataGridViewRow>());

            // The grid's menu offers Zoom to for its current row only, not for the deleted point
            // that the picture's menu was last opened on.
            var zoomTo = Field<ToolStripMenuItem>(view, "mnuZoomToPoint");
            grid.CurrentCell = null;
            // A right-click in the grid with no current cell.
            Call(view, "OnClick", grid, Mouse(MouseButtons.Right, 5, 30));
            Field<ContextMenuStrip>(view, "menuStrip").Close();
            Assert.False(zoomTo.Enabled);
        }

        [Fact]
        public void LinesAndMeasuresFollowTheClicks()
        {
            WorldStereoImageLine line = null;
            view.LineAdded += (s, e) => line = e.Line;
            // At the screen's bottom the menu opens above the pointer, where nothing matches: Add
            // Line then adds no line, and Backspace in a measure with no point yet does nothing.
            var top = form.Top;
            // Moves the form so that picture row 200 lies 10 pixels above the bottom of the
            // primary screen: the shift is the screen bottom less 10 less that row's current
            // screen Y. The form's top is restored afterwards.
            form.Top += Screen.PrimaryScreen.Bounds.Bottom - 10 - pic1.PointToScreen(new System.Drawing.Point(0, 200)).Y;
            Application.DoEvents();
            Menu(pic1, 150, 200, "AddLine_Click");
            view.Refresh();
            Assert.Empty(project.Lines[12]);
            Menu(pic1, 150, 200, "MeasureItem_Click");
            // A Backspace with no measured point must not throw.
            Call(view, "OnKeyDown", pic1, new PreviewKeyDownEventArgs(Keys.Back));
            view.ActiveTool = StereoPicDgv.Tool.None;
            form.Top = top;
            Application.DoEvents();

            // The line starts at (100, 150), a left click adds (200, 150), and the vertex item
            // adds (250, 160): three vertices that span a non-zero 3D length.
            Menu(pic1, 100, 150, "AddLine_Click");
            Call(view, "OnClick", pic1, Mouse(MouseButtons.Left, 200, 150));
            Menu(pic1, 250, 160, "AddLineVertex_Click");
            Call(view, "EndLine_Click", null, EventArgs.Empty);
            Assert.Equal(3, line.Count);
            Assert.Same(line, project.Lines[12].Single());
            Assert.True(line.Length3D > 0);

            Menu(pic1, 100, 100, "MeasureItem_Click");
            // The screen cursor and the event arguments are both set to (200, 100), so the handler
            // sees the same spot from either source.
            Cursor.Position = pic1.PointToScreen(new System.Drawing.Point(200, 100));
            Call(view, "OnMouseMove", pic1, Mouse(MouseButtons.None, 200, 100));
            // The rubber-band line is the only picture line with a label, such as "12.34 (56.78)":
            // two numbers with two decimals each.
            var rubber = pic1.Lines.Single(l => !string.IsNullOrEmpty(l.Label));
            Assert.Matches(@"^\d+\.\d\d \(\d+\.\d\d\)$", rubber.Label);
            // Ending the measure clears the base point and adds no line to the frame.
            Call(view, "EndMeasureItem_Click", null, EventArgs.Empty);
            Assert.Null(Field<object>(view, "basepoint"));
            Assert.Single(project.Lines[12]);
        }

        [Fact]
        public void RectangleIsDrawnTypedAndResized()
        {
            // The grid's menu offers Add Rectangle only for a selected row: before any, there is
            // no picture position to make a point at.
            var addRectangle = Field<ToolStripMenuItem>(view, "mnuAddRectangle");
            // Right-click in the grid before frame 12 has any point.
            Call(view, "OnClick", grid, Mouse(MouseButtons.Right, 5, 30));
            Field<ContextMenuStrip>(view, "menuStrip").Close();
            Assert.False(addRectangle.Enabled);
            Menu(pic1, 150, 100, "AddItem_Click");
            var a = Points.Single();
            Call(view, "OnClick", grid, Mouse(MouseButtons.Right, 5, 30));
            // With a point row present, Add Rectangle switches the control to the rectangle tool.
            Call(view, "AddRectangleItem_Click", null, EventArgs.Empty);
            Field<ContextMenuStrip>(view, "menuStrip").Close();
            Assert.True(addRectangle.Enabled);
            Assert.Equal(StereoPicDgv.Tool.DrawRectangle, view.ActiveTool);
            Call(view, "OnMouseDown", pic1, Mouse(MouseButtons.Left, 140, 90));
            Cursor.Position = pic1.PointToScreen(new System.Drawing.Point(170, 110));
            Call(view, "OnMouseMove", pic1, Mouse(MouseButtons.Left, 170, 110));
            // The type dialog opens on mouse-up, so it is answered in advance: typing "manhole"
            // and pressing its accept button.
            Answer<frmType>(f =>
            {
                f.Controls.OfType<ComboBox>().Single().Text = "manhole";
                ((Button)f.AcceptButton).PerformClick();
            });
            Call(view, "OnMouseUp", pic1, Mouse(MouseButtons.Left, 170, 110));
            // Dragging from (140, 90) to (170, 110) gives a 30 x 20 box. The right box has the
            // same size, shifted about 20 pixels left, to 119 or 120 after rounding.
            Assert.Equal(new Rectangle(140, 90, 30, 20), a.LeftPoint.BndBox);
            Assert.Equal(new Size(30, 20), a.RightPoint.BndBox.Size);
            Assert.InRange(a.RightPoint.BndBox.X, 119, 120);
            Assert.Equal("manhole", a.Type);
            Assert.True(project.FeatureClasses.ContainsKey("manhole"));

            // Hovering on the box's right edge (x = 170) shows the horizontal resize cursor.
            // Dragging from there to 180 widens the box to 40.
            Cursor.Position = pic1.PointToScreen(new System.Drawing.Point(170, 100));
            Call(view, "OnMouseMove", pic1, Mouse(MouseButtons.None, 170, 100));
            Assert.Equal(Cursors.SizeWE, view.Cursor);
            Call(view, "OnMouseDown", pic1, Mouse(MouseButtons.Left, 170, 100));
            Cursor.Position = pic1.PointToScreen(new System.Drawing.Point(180, 100));
            Call(view, "OnMouseMove", pic1, Mouse(MouseButtons.Left, 180, 100));
            Call(view, "OnMouseUp", pic1, Mouse(MouseButtons.Left, 180, 100));
            Assert.Equal(new Rectangle(140, 90, 40, 20), a.LeftPoint.BndBox);

            // While measuring, a pointer that crossed a box edge and moved on is no longer a
            // resize pointer: the next press measures on.
            Menu(pic1, 100, 150, "MeasureItem_Click");
            // The pointer first lands on the widened box's right edge at (180, 100), then moves
            // away to (220, 150).
            foreach (var (x, y) in new[] { (180, 100), (220, 150) })
            {
                Cursor.Position = pic1.PointToScreen(new System.Drawing.Point(x, y));
                Call(view, "OnMouseMove", pic1, Mouse(MouseButtons.None, x, y));
            }
            Call(view, "OnMouseDown", pic1, Mouse(MouseButtons.Left, 220, 150));
            Assert.Equal(StereoPicDgv.Tool.Measure, view.ActiveTool);
        }

        [Fact]
        public void DraggedPointIsMatchedAgainAndZoomIsFollowed()
        {
            Menu(pic1, 150, 100, "AddItem_Click");
            var a = Points.Single();
            var before = a.WorldX;
            a.LeftPoint.X = 200;
            // OnPointsChanged takes the moved point as a third argument. Moving the left X from
            // 150 to 200 matches the right image again, giving a right X of about 180 and new
            // world coordinates.
            Call(view, "OnPointsChanged", pic1, EventArgs.Empty, a.LeftPoint);
            Assert.Equal(180, a.RightX, 0);
            Assert.NotEqual(before, a.WorldX);

            pic1.ZoomInfo = new ZoomablePictureBox.ZoomInfoClass(100, 60, 2);
            Cursor.Position = pic1.PointToScreen(new System.Drawing.Point(100, 80));
            // pic2 follows pic1's zoom: the same Y and zoom factor, with X shifted left by
            // Disparity.
            Call(view, "OnZoomChanged", pic1, new ZoomablePictureBox.ZoomChangedEvenArgs(pic1.ZoomInfo));
            Assert.Equal((100 - Disparity, 60, 2f), (pic2.ZoomInfo.X, pic2.ZoomInfo.Y, pic2.ZoomInfo.Zoom));
        }

        [Fact]
        public void GridShowsTheFramePointsTheTypeFilterAndSortedRows()
        {
            var frame = project.GetFrame(13);
            // Frame 13 gets two Control points and one AutoTemp point.
            frame.Points.Add(new WorldStereoImagePoint(150, 100, 130, 100, 0, 0, 0, PointTypeEnum.Control) { Name = "A" });
            frame.Points.Add(new WorldStereoImagePoint(200, 100, 180, 100, 0, 0, 0, PointTypeEnum.Control) { Name = "B" });
            frame.Points.Add(new WorldStereoImagePoint(100, 100, 80, 100, 0, 0, 0, PointTypeEnum.AutoTemp) { Name = "T" });
            using (var other = new Form())
            {
                // Project is set before Image in the initializer, and the grid already shows only
                // the 2 Control points once the control is shown.
                var early = new StereoPicDgv { Dock = DockStyle.Fill, Project = project, Image = frame };
                other.Controls.Add(early);
                other.Show();
                Application.DoEvents();
                Assert.Equal(2, Field<DataGridView>(early, "_grid").Rows.Count);
            }
            view.Image = frame;
            Assert.Equal(2, grid.Rows.Count);
            Assert.Equal(2, pic1.Points.Count);
            // Adding AutoTemp to the filter puts the third point on the picture.
            view.FilterPointTypes = new[] { PointTypeEnum.Control, PointTypeEnum.AutoTemp }.ToList().AsReadOnly();
            Assert.Equal(3, pic1.Points.Count);

            // Sorted by name descending, the rows read T, B, A, so the current cell on row 0 is T.
            grid.Sort(grid.Columns["Name"], ListSortDirection.Descending);
            grid.CurrentCell = grid.Rows[0].Cells[1];
            Call(view, "OnClick", grid, Mouse(MouseButtons.Right, 5, 30));
            Call(view, "DeleteItem_Click", null, EventArgs.Empty);
            Field<ContextMenuStrip>(view, "menuStrip").Close();
            // Sorted descending, the first row is T: that is the point the grid's menu deletes.
            Assert.Equal(new[] { "A", "B" }, frame.Points.Select(p => p.Name).OrderBy(n => n));
        }
    
        [Fact]
        public void AttributeColumnsAreDesignedEditedAndSaved()
        {
            Menu(pic1, 150, 100, "AddItem_Click");
            // Fills the create-attribute dialog and then runs its OK handler directly.
            void Define(FrmCreateAttribute f, string name)
            {
                // The text boxes are bound to the definition, which a click on OK would validate.
                Field<TextBox>(f, "txbAttributeName").Text = name;
                Field<ComboBox>(f, "cmbAttributesTypes").SelectedItem = "System.Double";
                var attribute = Field<UserDefined.DesignerAttributeDefinition>(f, "_attribute");
                attribute.AttributeName = name;
                attribute.TypeAsString = "System.Double";
                Call(f, "BtnOK_Click", null, EventArgs.Empty);
            }
            // Nested answers: inside the designer, each Answer for the create dialog is set up
            // before the button that opens it. Depth is added and then edited into Width, leaving
            // a single definition.
            Answer<FrmUserColumnTemplateDesigner>(d =>
            {
                Answer<FrmCreateAttribute>(f => Define(f, "Depth"));
                Call(d, "BtnAdd_Click", null, EventArgs.Empty);
                d.Controls.OfType<ListBox>().Single().SelectedIndex = 0;
                Answer<FrmCreateAttribute>(f => Define(f, "Width"));
                Call(d, "BtnEdit_Click", null, EventArgs.Empty);
                d.Close();
            });
            // Blocks until the designer closes, which the action above does with d.Close.
            view.ShowAttributeDesigner();
            Assert.Contains("Width", grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Name));
            // A clone of the table has its columns, the designed one too.
            var table = (StereoDataTable)Field<BindingSource>(view, "_bs").DataSource;
            // Clone copies every column, including the designed Width column.
            Assert.Equal(table.Columns.Cast<DataColumn>().Select(c => c.ColumnName), table.Clone().Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            grid.CurrentCell = grid.Rows[0].Cells["Width"];
            grid.BeginEdit(false);
            grid.EditingControl.Text = "1.5";
            var redrawn = false;
            pic1.Invalidated += (s, e) => redrawn = true;
            // Committing the cell edit redraws pic1.
            grid.EndEdit();
            Assert.True(redrawn);
            // SaveShapes writes to the folder, and the reloaded project reads one definition and
            // 1.5 for frame 12's single point.
            project.SaveShapes(folder);
            using (var reloaded = GeoRefStereoAviProject.FromFolder(folder))
            {
                var width = reloaded.CustomAttributes.GetAttributes().Single();
                Assert.Equal("Width System.Double", width.ToString());
                Assert.Equal(1.5, double.Parse(reloaded.CustomAttributes.GetUserDefinedValue(width, reloaded.Points[12].Single()), System.Globalization.CultureInfo.InvariantCulture));
            }
            Answer<FrmUserColumnTemplateDesigner>(d =>
            {
                d.Controls.OfType<ListBox>().Single().SelectedIndex = 0;
                // The delete's confirmation box is the newest modal Form, so Answer<Form> picks it
                // over the designer and answers OK.
                Answer<Form>(box => box.DialogResult = DialogResult.OK);
                Call(d, "BtnDelete_Click", null, EventArgs.Empty);
                d.Close();
            });
            view.ShowAttributeDesigner();
            Assert.DoesNotContain("Width", grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Name));
            // Deleting the definition removes both the grid column and the project's attribute.
            Assert.Empty(project.CustomAttributes.GetAttributes());
        }
    
        [Fact]
        public void SinglePictureGridAddsPlacesMovesSortsAndDeletesPoints()
        {
            var left = project.GetFrame(12).LeftFrame;
            // A single-picture grid over frame 12's left image, with the measure item shown.
            var single = new PicDgv { Dock = DockStyle.Fill, Image = left, ShowMeasureItem = true };
            form.Controls.Clear();
            form.Controls.Add(single);
            Application.DoEvents();
            var pic = single.pic;
            var rows = Field<DataGridView>(single, "dgvPoints");
            pic.ZoomInfo = new ZoomablePictureBox.ZoomInfoClass(0, 0, 1);
            void Click(int x, int y, string item)
            {
                Call(single, "rightClick", pic, Mouse(MouseButtons.Right, x, y));
                Call(single, item, null, EventArgs.Empty);
                Field<ContextMenuStrip>(single, "menuStrip").Close();
            }
            // Zoom to is offered on a point only, so not in a frame with no points.
            Call(single, "rightClick", pic, Mouse(MouseButtons.Right, 150, 100));
            Field<ContextMenuStrip>(single, "menuStrip").Close();
            Assert.False(Field<ToolStripItem>(single, "ZoomToItem").Enabled);
            WorldImagePoint added = null;
            // PointAdded reads the new point as the last one in the frame.
            single.PointAdded += (s, e) => added = (WorldImagePoint)left.Points.Last();
            Click(150, 100, "AddItem_Click");
            Assert.Equal((150f, 100f, "Point"), (added.X, added.Y, added.Name));
            // Point B starts unplaced at (0, 0) as AutoTemp, and PlaceItem then moves it to (200,
            // 120).
            left.Points.Add(new WorldImagePoint(0, 0, 0, 0, 0, PointTypeEnum.AutoTemp) { Name = "B" });
            Answer<frmPlaceItem>(f => Call(f, "SelectAndClose", null, EventArgs.Empty));
            Click(200, 120, "PlaceItem_Click");
            var b = left.Points.Last();
            Assert.Equal((200f, 120f), (b.X, b.Y));
            // Zoom to goes to the right-clicked point, with no grid row current.
            rows.CurrentCell = null;
            Click(200, 120, "ZoomToItem_Click");
            Assert.InRange(pic.ZoomInfo.X - (200 - pic.Width / 2), -1, 1);
            pic.ZoomInfo = new ZoomablePictureBox.ZoomInfoClass(0, 0, 1);

            single.ShowWorldCoords = true;
            Assert.True(rows.Columns.Cast<DataGridViewColumn>().Where(c => c.HeaderText.StartsWith("World")).All(c => c.Visible));
            // The first column header is clicked twice. After both clicks, row 0 holds "Point".
            Call(single, "dgvPoints_ColumnHeaderMouseClick", rows, new DataGridViewCellMouseEventArgs(0, -1, 0, 0, Mouse(MouseButtons.Left, 0, 0)));
            Call(single, "dgvPoints_ColumnHeaderMouseClick", rows, new DataGridViewCellMouseEventArgs(0, -1, 0, 0, Mouse(MouseButtons.Left, 0, 0)));
            Assert.Equal("Point", ((WorldImagePoint)rows.Rows[0].DataBoundItem).Name);
            b.X = 210;
            // Moving B and raising the change turns it into a Control point and makes its row
            // current.
            Call(single, "Pic_PointsChanged", pic, EventArgs.Empty, b);
            Assert.Equal((PointTypeEnum.Control, b), (b.PointType, (WorldImagePoint)rows.CurrentRow.DataBoundItem));

            single.AutoZoom = true;
            // With AutoZoom on, making row 0 ("Point", at x = 150) current centres the picture on
            // it.
            rows.CurrentCell = rows.Rows[0].Cells[0];
            Assert.InRange(pic.ZoomInfo.X - (150 - pic.Width / 2), -1, 1);
            single.AutoZoom = false;
            PointF measureFrom = PointF.Empty;
            single.StartMeasure += (s, e) => measureFrom = e.Point;
            Click(150, 100, "MeasureItem_Click");
            Assert.NotEqual(PointF.Empty, measureFrom);

            // Reset the zoom that AutoZoom moved, so that the right-clicks below hit image pixels.
            pic.ZoomInfo = new ZoomablePictureBox.ZoomInfoClass(0, 0, 1);
            // (210, 120) is B after its move. Deleting the observation resets it to (0, 0), and
            // deleting at (150, 100) removes "Point", leaving only B.
            Click(210, 120, "DeleteObsItem_Click");
            Assert.Equal((0f, 0f), (b.X, b.Y));
            Click(150, 100, "DeleteItem_Click");
            Assert.Equal(new[] { "B" }, left.Points.Select(p => p.Name));
        }
    }
}
