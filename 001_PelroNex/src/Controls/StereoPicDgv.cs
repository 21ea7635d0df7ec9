/*
 * Hosts a stereo image pair (left and right zoomable pictures) over a grid of measured stereo
 * points, and keeps both views and the grid in step with the loaded frame's point and line lists.
 * A position picked in one picture is passed to Mocalib.Match to find the matching position in the
 * other picture, and GetWorldPoint builds a stereo point with world coordinates from the pair. The
 * ActiveTool property is the state machine behind the mouse and menu handlers: each tool change
 * first ends or cancels the action in progress through endAction. Edits go into the Points and
 * Lines lists, which are the frame's own lists. Refresh then rebuilds every drawn marker, segment
 * and box from those lists, so the lists, not the pictures, hold the state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NetTopologySuite.Geometries;
using Geonoesis.WinForm.Controls;
using Geonoesis.WinForm.Drawing;
using PelroNex.Controls.WorldImageControls.StereoControls;
using PelroNex.Controls.WorldImageControls.StereoControls.UI;
using PelroNex.GeometryObjects;
using PelroNex.Photogrammetry;
using PointF = System.Drawing.PointF;
using Size = System.Drawing.Size;



namespace PelroNex.Controls
{
    public class StereoPicDgv : UserControl
    {
        /// <summary>
        /// Shared pens. Their identity also tags drawn lines: OnMouseMove removes preview lines by
        /// comparing each line's Pen to Pens.DrawRectangle, Pens.Measure or Pens.DrawLine. Each pen
        /// must stay a separate object even where two look alike, or one kind of preview would
        /// erase another.
        /// </summary>
        private static class Pens
        {
            public static System.Drawing.Pen Measure;
            public static System.Drawing.Pen MeasureSegment;
            public static System.Drawing.Pen DrawRectangle;
            public static System.Drawing.Pen ActiveRectangle;
            public static System.Drawing.Pen DrawLine;
            public static System.Drawing.Pen ActiveLine;

            static Pens()
            {
                Measure = new System.Drawing.Pen(Color.Red);
                Measure.Width = 2;
                Measure.DashPattern = new float[] { 4, 2, 1, 3 };

                MeasureSegment = new System.Drawing.Pen(Color.Red);
                MeasureSegment.Width = 2;
                MeasureSegment.DashPattern = new float[] { 4, 2, 1, 3 };

                DrawRectangle = new System.Drawing.Pen(Color.Red);
                DrawRectangle.Width = 2;
                DrawRectangle.DashPattern = new float[] { 4, 2, 1, 3 };

                ActiveRectangle = new System.Drawing.Pen(Color.Red);
                ActiveRectangle.Width = 2;
                ActiveRectangle.DashPattern = new float[] { 4, 2, 1, 3 };

                DrawLine = new System.Drawing.Pen(Color.Red);
                DrawLine.Width = 2;
                DrawLine.DashPattern = new float[] { 4, 2, 1, 3 };

                ActiveLine = new System.Drawing.Pen(Color.Blue);
                ActiveLine.Width = 3;
            }
        }

        /// <summary>
        /// The value held by ActiveTool. The four Size tools are never picked from a menu:
        /// OnMouseDown sets one of them according to which bounding-box edge was pressed, and
        /// OnMouseUp returns to None.
        /// </summary>
        public enum Tool
        {
            None = 0,
            Measure = 1,
            DrawPoint = 2,
            DrawLine = 3,
            MovePoint = 4,
            DrawRectangle = 5,
            SizeRectangleWELeft = 6,
            SizeRectangleWERight = 7,
            SizeRectangleNSBottom = 8,
            SizeRectangleNSTop = 9,
        }

        private readonly ZoomablePictureBox pic1;
        private readonly ZoomablePictureBox pic2;

        /// <summary>
        /// Only point types in this list are drawn and put in the grid, and it starts with Control
        /// only. GetWorldPoint creates Control points, so those show by default, while the
        /// MatchPoint points that GetMatches adds stay hidden unless the filter includes
        /// MatchPoint.
        /// </summary>
        private List<PointTypeEnum> filterPointTypes = new List<PointTypeEnum>() { PointTypeEnum.Control };
        /// <summary>
        /// Points and Lines are set from the frame in the Image setter and refer to the frame's own
        /// lists, so each add or remove here also changes the frame.
        /// </summary>
        private List<WorldStereoImagePoint> Points;
        private List<WorldStereoImageLine> Lines;
        private GeoRefStereoFrame geoRefStereoFrame;
        /// <summary>
        /// The last vertex of the line or measurement in progress. The live preview segment starts
        /// here, and the End Line and End Measure menu items are enabled only while it is set.
        /// </summary>
        private WorldStereoImagePoint basepoint;
        /// <summary>
        /// The picture last clicked or pressed. The menu handlers, endRectangle and
        /// DeleteObsItem_Click use it to decide between the left and the right image.
        /// </summary>
        private ZoomablePictureBox currentpic;
        private Tool activeTool = Tool.None;

        /// <summary>
        /// Vertices of the line or measurement being drawn. Null when none is in progress;
        /// addLineVertex creates it on the first vertex.
        /// </summary>
        private WorldStereoImageLine CurrentLine;
        /// <summary>
        /// Rectangle.Empty means no rectangle is being drawn or resized; the mouse handlers test
        /// for it to know whether a drag is active.
        /// </summary>
        private Rectangle CurrentRectangle;

        private IContainer components = null;
        private SplitContainer splitContainer1;
        private SplitContainer splitContainer2;
        private ContextMenuStrip menuStrip;
        private ToolStripMenuItem mnuAddPoint;
        private ToolStripMenuItem mnuPlacePoint;
        private ToolStripMenuItem mnuAddRectangle;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem mnuDeletePoint;
        private ToolStripMenuItem mnuDeleteObservation;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripMenuItem mnuAddLine;
        private ToolStripMenuItem mnuAddLineVertex;
        private ToolStripMenuItem mnuEndLine;
        private ToolStripSeparator toolStripMenuItem3;
        private ToolStripMenuItem mnuZoomToPoint;
        private ToolStripSeparator toolStripMenuItem4;
        private ToolStripMenuItem mnuMeasure;
        private ToolStripMenuItem mnuEndMeasure;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel lblMessages;
        private ToolStripSplitButton toolStripSplitButton1;
        private DataGridView _grid;

        public string PointNamePrefix { get; set; } = "Point";
        public GeoRefStereoAviProject Project { get; set; }

        public StereoPicDgv()
        {
            // The pictures are created after InitializeComponent because their parents are its
            // split panels. Both pictures get the same handlers, and each handler tells them apart
            // by sender.
            InitializeComponent();

            pic1 = new ZoomablePictureBox();
            pic1.Parent = splitContainer2.Panel1;
            pic1.Dock = DockStyle.Fill;
            pic1.PointsChanged += OnPointsChanged;
            pic1.PointsChanging += OnPointsChanging;
            pic1.ZoomChanged += OnZoomChanged;
            pic1.MouseMove += OnMouseMove;
            pic1.MouseClick += OnClick;
            pic1.DoubleClick += OnDoubleClick;
            pic1.PreviewKeyDown += OnKeyDown;
            pic1.MouseUp += OnMouseUp;
            pic1.MouseDown += OnMouseDown;

            pic2 = new ZoomablePictureBox();
            pic2.Parent = splitContainer2.Panel2;
            pic2.Dock = DockStyle.Fill;
            pic2.PointsChanged += OnPointsChanged;
            pic2.PointsChanging += OnPointsChanging;
            pic2.ZoomChanged += OnZoomChanged;
            pic2.MouseMove += OnMouseMove;
            pic2.MouseClick += OnClick;
            pic2.DoubleClick += OnDoubleClick;
            pic2.PreviewKeyDown += OnKeyDown;
            pic2.MouseUp += OnMouseUp;
            pic2.MouseDown += OnMouseDown;
        }

        private void StereoPicDgv_Load(object sender, EventArgs e)
        {
            // The StereoDataTable is built from Project as it is at Load, so Project must be
            // assigned before the control loads.
            SetupStereoTable();
            // A frame set before Load had no table to fill.
            SetDataTable(GetFilteredPoints());
        }

        private int pointNameIndex = 0;
        public int PointNameIndex
        {
            get
            {
                if (Points != null && Points.Any())
                {
                    // The next number is the larger of the stored index and the highest numeric
                    // suffix after PointNamePrefix, plus one. With prefix "Point" and names "Point
                    // 3", "Point 7" and "Bridge": " 3" and " 7" parse (int.TryParse accepts
                    // leading spaces), while "Bridge" gives the substring "e", which fails and
                    // counts as int.MinValue. The maximum is 7, so the next index is 8 unless
                    // pointNameIndex is higher. If no name parses, int.MinValue + 1 loses to
                    // pointNameIndex.
                    return Math.Max(pointNameIndex, Points.Max(
                        x =>
                        {
                            int i;
                            if (x.Name.Length >= PointNamePrefix.Length
                                && int.TryParse(x.Name.Substring(PointNamePrefix.Length), out i))
                                return i;
                            else
                                return int.MinValue;
                        }) + 1);
                }
                return pointNameIndex;
            }
            set => pointNameIndex = value;
        }

        /// <summary>
        /// Evaluated on each read, so two points created before either is added to Points get the
        /// same name.
        /// </summary>
        public string PointNameToBeAdded => $"{PointNamePrefix} {PointNameIndex.ToString()}";

        private readonly BindingSource _bs = new BindingSource();
        private void SetupStereoTable()
        {
            // The grid generates its columns from the table, and AllowUserToAddRows is false so
            // that every grid row stays backed by a stereo point.
            _bs.DataSource = new StereoDataTable(Project);
            _grid.AutoGenerateColumns = true;
            _grid.MouseClick += OnClick;
            _grid.CellEndEdit += DgvPoints_CellEndEdit;
            _grid.DataSource = _bs;
            _grid.AllowUserToAddRows = false;
        }

        private void SetDataTable(List<WorldStereoImagePoint> points)
        {
            StereoTable?.Initialize(points);
        }

        private StereoDataTable StereoTable => _bs.DataSource as StereoDataTable;

        // The grid shows the table's view, which a click on a column header sorts, so a grid row
        // index is not a table row index: rows and points are looked up through the bound row.
        private WorldStereoImagePoint GetPointFromGridRow(int row) => ((StereoDataRow)((System.Data.DataRowView)_grid.Rows[row].DataBoundItem).Row).StereoPoint;

        /// <summary>
        /// A linear scan of the grid rows that returns -1 when no row holds the point, for example
        /// a line vertex or a point whose type is filtered out.
        /// </summary>
        private int GetGridRowFromPoint(WorldStereoImagePoint p) => _grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => GetPointFromGridRow(r.Index) == p)?.Index ?? -1;

        private void AddPoint_Table(WorldStereoImagePoint point) => StereoTable.AddNewRow(point);

        private void DeletePoint_Table(WorldStereoImagePoint point) => StereoTable.DeleteRow(point);

        private void Update_Table(WorldStereoImagePoint p) => StereoTable.UpdateRowFromPoint(p);

        /// <summary>
        /// Reading gives the point of the first selected row, or null. Writing selects that point's
        /// row if it has one; null is ignored.
        /// </summary>
        public WorldStereoImagePoint CurPointAlt
        {
            get
            {
                if (_grid.SelectedRows.Count > 0)
                {
                    var rowindex = _grid.SelectedRows[0].Index;
                    return GetPointFromGridRow(rowindex);
                }
                return null;
            }
            set
            {
                if (value == null)
                    return;

                var i = GetGridRowFromPoint(value);
                if (i > - 1)
                    _grid.Rows[i].Selected = true;

                _grid.Refresh();
            }
        }

        public Tool ActiveTool
        {
            get => activeTool;
            set
            {
                // Each tool change first cancels the action in progress (an unfinished line is
                // dropped, a measurement cleared, a rectangle drag discarded). Callers that want
                // to keep the work must call endLine, endMeasure or endRectangle with cancel false
                // before changing the tool.
                endAction(true);
                activeTool = value;
                // None, DrawPoint and MovePoint use the default cursor. The NS and WE size tools
                // use the matching resize cursors. Measure, DrawLine and DrawRectangle use the
                // cross.
                var cursor = (activeTool == Tool.None || activeTool == Tool.DrawPoint || activeTool == Tool.MovePoint) ? Cursors.Default :
                    activeTool == Tool.SizeRectangleNSBottom || activeTool == Tool.SizeRectangleNSTop ? Cursors.SizeNS :
                    activeTool == Tool.SizeRectangleWERight || activeTool == Tool.SizeRectangleWELeft ? Cursors.SizeWE :
                    Cursors.Cross;
                pic1.Cursor = cursor;
                pic2.Cursor = cursor;
            }
        }

        /// <summary>
        /// The mouse, zoom and matching code returns early unless the frame and both of its bitmaps
        /// are present.
        /// </summary>
        public bool HasValidImage => Image != null && Image.LeftBitmap != null && Image.RightBitmap != null;

        #region Events
        /// <summary>
        /// Raised by endLine when a line is finished with two or more vertices. The line is already
        /// in Lines by then.
        /// </summary>
        public event EventHandler<LineEventArg> LineAdded;

        public class LineEventArg : EventArgs
        {
            public WorldStereoImageLine Line;
        }

        /// <summary>
        /// PointAdded is raised by addPoint after the point has its grid row and is selected.
        /// PointDeleted is raised once for each point that DeleteItem_Click removes.
        /// </summary>
        public event EventHandler<PointEventArg> PointAdded;
        public event EventHandler<PointEventArg> PointDeleted;
        public event EventHandler<PointEventArg> CurrentPointChanged;

        public class PointEventArg : EventArgs
        {
            public WorldStereoImagePoint Point;
        }
        #endregion

        private void EndMeasureItem_Click(object sender, EventArgs e)
        {
            endMeasure();
            ActiveTool = Tool.None;
        }

        private void ZoomToItem_Click(object sender, EventArgs e)
        {
            WorldStereoImagePoint point;
            if (mnuDeletePoint.Tag.GetType() == typeof(WorldStereoImagePoint))
                point = (WorldStereoImagePoint)mnuDeletePoint.Tag;
            else
                point = GetWorldStereoImagePoint((WorldImagePoint)mnuDeletePoint.Tag);
            // Each picture keeps its own current zoom and only re-centres. Tag holds a stereo
            // point when the menu was opened from the grid, and a single-image point when it was
            // opened from a picture.
            pic1.ZoomTo(point.LeftPoint.PointF, pic1.ZoomInfo.Zoom);
            pic2.ZoomTo(point.RightPoint.PointF, pic2.ZoomInfo.Zoom);
        }

        private void AddItem_Click(object sender, EventArgs e)
        {
            var wp = GetWorldPoint(currentpic, GetPopupMenuPoint());
            if (wp == null)
                return;
            // DrawPoint stays active after the menu, so later left clicks keep adding points until
            // the tool changes.
            ActiveTool = Tool.DrawPoint;
            addPoint(wp);
        }

        private void AddLine_Click(object sender, EventArgs e)
        {

            var wp = GetWorldPoint(currentpic, GetPopupMenuPoint());
            // When the menu point cannot be matched no line is started, so no empty line is added.
            if (wp == null)
                return;
            ActiveTool = Tool.DrawLine;
            // addLineVertex creates CurrentLine when it is null, so CurrentLine is set before it
            // is added to Lines.
            addLineVertex(wp);
            Lines.Add(CurrentLine);
        }

        private void AddRectangleItem_Click(object sender, EventArgs e)
        {
            // A rectangle belongs to the selected point. If no point is selected, a point is first
            // added at the menu position, which also selects it; if that match fails, no rectangle
            // tool starts.
            if(CurPointAlt == null)
            {
                var wp = GetWorldPoint(currentpic, GetPopupMenuPoint());
                if (wp == null)
                    return;
                addPoint(wp);
            }
            if (CurPointAlt != null)
                ActiveTool = Tool.DrawRectangle;
        }

        /// <summary>
        /// The line is committed before the tool changes, so the cancel that runs in the setter
        /// finds no current line to discard.
        /// </summary>
        private void EndLine_Click(object sender, EventArgs e)
        {
            endLine(false);
            ActiveTool = Tool.None;
        }

        /// <summary>
        /// A null point from a failed match is ignored by addLineVertex.
        /// </summary>
        private void AddLineVertex_Click(object sender, EventArgs e)
        {
            var wp = GetWorldPoint(currentpic, GetPopupMenuPoint());
            addLineVertex(wp);
        }

        /// <summary>
        /// The first vertex becomes the base of the distance readout that OnMouseMove draws.
        /// Measure vertices are never added to Lines, so ending the measurement discards them.
        /// </summary>
        private void MeasureItem_Click(object sender, EventArgs e)
        {
            ActiveTool = Tool.Measure;
            basepoint = GetWorldPoint(currentpic, GetPopupMenuPoint());
            addLineVertex(basepoint);
        }

        private void DeleteItem_Click(object sender, EventArgs e)
        {
            var listToDelete = new List<WorldStereoImagePoint>();
            // For a stereo point (menu opened from the grid), every other selected grid row is
            // deleted with it. For a single-image point, only its stereo point is deleted.
            if (mnuDeletePoint.Tag.GetType() == typeof(WorldStereoImagePoint))
            {
                listToDelete.Add((WorldStereoImagePoint)mnuDeletePoint.Tag);

                if (_grid.SelectedRows.Count > 0)
                {
                    foreach (DataGridViewRow selectedRow in _grid.SelectedRows)
                    {
                        var ir = selectedRow.Index;
                        var point = GetPointFromGridRow(ir);
                        if (point != (WorldStereoImagePoint)mnuDeletePoint.Tag)
                            listToDelete.Add(point);
                    }
                }
            }
            else
                listToDelete.Add(GetWorldStereoImagePoint((WorldImagePoint)mnuDeletePoint.Tag));

            foreach (var selectedpoint in listToDelete)
            {
                Points.Remove(selectedpoint);
                // The point is also removed from every line, and a line left with one vertex or
                // none is dropped, since it can no longer draw a segment.
                foreach (var line in Lines)
                    line.Remove(selectedpoint);

                Lines.RemoveAll(x => x.Count <= 1);

                DeletePoint_Table(selectedpoint);
                PointDeleted?.Invoke(this, new PointEventArg() { Point = selectedpoint });
            }

            Refresh();
        }

        /// <summary>
        /// Clears only the observation in the image last clicked; the stereo point stays in Points
        /// and in the table.
        /// </summary>
        private void DeleteObsItem_Click(object sender, EventArgs e)
        {
            WorldStereoImagePoint selectedpoint;
            if (mnuDeletePoint.Tag.GetType() == typeof(WorldStereoImagePoint))
                selectedpoint = (WorldStereoImagePoint)mnuDeletePoint.Tag;
            else
                selectedpoint = GetWorldStereoImagePoint((WorldImagePoint)mnuDeletePoint.Tag);

            // currentpic decides the side: pic1 is the left image and any other picture is the
            // right.
            if (currentpic == pic1)
                selectedpoint.LeftPoint.ClearImageCoords();
            else
                selectedpoint.RightPoint.ClearImageCoords();

            Refresh();
        }

        private void PlaceItem_Click(object sender, EventArgs e)
        {
            // A side whose X and Y are both 0 counts as unobserved there, the same test
            // PopulatePicVectors uses to hide a marker. Only points missing on the clicked side
            // are offered.
            var missingpoints = currentpic == pic1 ? Points.Where(x => x.LeftX == 0 && x.LeftY == 0).Select(x => x.LeftPoint).ToList() : Points.Where(x => x.RightX == 0 && x.RightY == 0).Select(x => x.RightPoint).ToList();
            var fp = new frmPlaceItem(missingpoints);
            fp.Left = menuStrip.Left;
            fp.Top = menuStrip.Top;
            fp.StartPosition = FormStartPosition.Manual;
            if (CurPointAlt != null && !string.IsNullOrEmpty(CurPointAlt.Name))
                fp.SetCurrent(CurPointAlt.Name);
            if (fp.ShowDialog() == DialogResult.OK)
            {
                // The menu's Left and Top are screen coordinates. They are turned into picture
                // client coordinates and then into image coordinates, so the chosen point lands
                // where the menu was opened.
                var p = new System.Drawing.Point(menuStrip.Left, menuStrip.Top);
                var mp = currentpic.PointToClient(p);
                var iPoint = currentpic.CurrentViewToPicture(mp.X, mp.Y);
                fp.Retpoint.X = iPoint.X;
                fp.Retpoint.Y = iPoint.Y;
                // The returned image point is one side of an existing stereo point, so its world
                // coordinates are recomputed from both sides and its table row is refreshed.
                var placed = GetWorldStereoImagePoint(fp.Retpoint);
                placed.CalculateWorldCoords(Image.Ring, Image.LeftExterior);
                Update_Table(placed);
                Refresh();
            }
        }

        /// <summary>
        /// Null is ignored and the previous frame stays. Otherwise the bitmaps, lists, drawings and
        /// table are all replaced, and the tool is reset.
        /// </summary>
        public GeoRefStereoFrame Image
        {
            get => geoRefStereoFrame;
            set
            {
                if (value == null)
                    return;
                geoRefStereoFrame = value;
                pic1.Image = geoRefStereoFrame.LeftBitmap;
                pic2.Image = geoRefStereoFrame.RightBitmap;
                Points = geoRefStereoFrame.Points;
                Lines = geoRefStereoFrame.Lines;
                PopulatePicVectors();
                var fpoints = GetFilteredPoints();
                SetDataTable(fpoints);
                ActiveTool = Tool.None;
            }
        }

        public ReadOnlyCollection<PointTypeEnum> FilterPointTypes
        {
            get => filterPointTypes.AsReadOnly();
            set
            {
                // The given collection is copied, so later changes to it have no effect until the
                // property is set again.
                filterPointTypes = value.ToList();
                var fpoints = GetFilteredPoints();
                SetDataTable(fpoints);
                this.Refresh();
            }
        }

        /// <summary>
        /// Returns null while no frame is loaded.
        /// </summary>
        private List<WorldStereoImagePoint> GetFilteredPoints()
        {
            return Points?.Where(x => FilterPointTypes.Contains(x.PointType)).ToList();
        }

        /// <summary>
        /// An edit in the grid can change what the pictures show, so both repaint.
        /// </summary>
        private void DgvPoints_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            pic1.Invalidate();
            pic2.Invalidate();
        }

        /// <summary>
        /// One handler serves both pictures and the grid. A right click sets up and shows the
        /// context menu; a left click on a picture applies the active tool.
        /// </summary>
        private void OnClick(object sender, MouseEventArgs e)
        {
            if (!HasValidImage) return;
            if (sender.GetType() == typeof(ZoomablePictureBox))
            {
                var pic = (ZoomablePictureBox)sender;
                // The clicked picture becomes currentpic, which the menu handlers later use to
                // tell left from right.
                currentpic = pic;
                var pos = pic.CurrentViewToPicture(e.X, e.Y);
                if (e.Button == MouseButtons.Right)
                {
                    var worldPoint = GetWorldPoint(pic, pos);
                    var hasWp = worldPoint != null;
                    mnuAddPoint.Enabled = hasWp;
                    mnuAddLine.Enabled = hasWp;
                    mnuMeasure.Enabled = hasWp;
                    mnuPlacePoint.Enabled = true;
                    // The hit test allows 5 view pixels divided by the zoom in image units, so the
                    // grab area stays about the same size on screen at every zoom. Only the first
                    // marker in range is taken.
                    var testp = pic.Points.FirstOrDefault(x => Math.Abs(x.X - pos.X) < 5 / pic.ZoomInfo.Zoom && Math.Abs(x.Y - pos.Y) < 5 / pic.ZoomInfo.Zoom);
                    mnuDeletePoint.Enabled = testp != null;
                    // Tag carries the hit marker to the delete, zoom and delete-observation
                    // handlers; it is null when nothing was hit.
                    mnuDeletePoint.Tag = testp;
                    mnuZoomToPoint.Enabled = testp != null;
                    // Add Rectangle needs either a selected point to attach to, or a matchable
                    // position where a point can be created.
                    mnuAddRectangle.Enabled = (CurPointAlt != null || hasWp);
                    mnuEndMeasure.Enabled = basepoint != null;
                    mnuEndLine.Enabled = basepoint != null;
                    mnuAddLineVertex.Enabled = basepoint != null && hasWp;
                    menuStrip.Show((Control)sender, e.Location);
                    mnuDeleteObservation.Enabled = mnuDeletePoint.Enabled;
                }
                else if (e.Button == MouseButtons.Left)
                {
                    if (ActiveTool == Tool.None)
                        return;
                    // A rectangle is drawn by press, drag and release, so a click adds nothing
                    // while DrawRectangle is active. Clicks that cannot be matched in the other
                    // image are ignored.
                    if (ActiveTool != Tool.DrawRectangle)
                    {
                        var wp = GetWorldPoint(currentpic, pos);
                        if (wp == null)
                            return;

                        if (ActiveTool == Tool.DrawPoint)
                            addPoint(wp);
                        else if (ActiveTool == Tool.DrawLine)
                            addLineVertex(wp);
                        else if (ActiveTool == Tool.Measure)
                            addLineVertex(wp);
                    }
                }
            }
            else if (sender == _grid && e.Button == MouseButtons.Right)
            {
                // From the grid only row actions make sense: adding, placing, lines and measuring
                // need an image position and are disabled.
                mnuAddPoint.Enabled = false;
                mnuPlacePoint.Enabled = false;
                mnuAddLine.Enabled = false;
                mnuMeasure.Enabled = false;
                mnuEndMeasure.Enabled = false;
                mnuEndLine.Enabled = false;
                mnuAddLineVertex.Enabled = false;
                mnuAddRectangle.Enabled = CurPointAlt != null;
                // The current row's stereo point goes in Tag, so the delete and zoom handlers take
                // the stereo-point branch.
                mnuDeletePoint.Enabled = _grid.CurrentRow != null;
                mnuZoomToPoint.Enabled = mnuDeletePoint.Enabled;
                if (_grid.CurrentRow != null)
                {
                    var ir = _grid.CurrentRow.Index;
                    var point = GetPointFromGridRow(ir);
                    mnuDeletePoint.Tag = point;
                }
                menuStrip.Show((Control)sender, e.Location);
                mnuDeleteObservation.Enabled = mnuDeletePoint.Enabled;
            }
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            var pic = (ZoomablePictureBox)sender;
            currentpic = pic;
            var pos = pic.CurrentViewToPicture(e.X, e.Y);
            // Starting a rectangle fixes its corner at the press with zero size, and OnMouseMove
            // then stretches it.
            if (ActiveTool == Tool.DrawRectangle && CurrentRectangle == System.Drawing.Rectangle.Empty)
                CurrentRectangle = new Rectangle((int)pos.X, (int)pos.Y, 0, 0);
            else if (Cursor == Cursors.SizeWE || Cursor == Cursors.SizeNS)
            {
                // A resize starts only when OnMouseMove has set a resize cursor because the mouse
                // is over a box edge in this picture's image.
                var rectangles = pic == pic1 ? Points.Select(x => x.LeftPoint.BndBox) : Points.Select(x => x.RightPoint.BndBox);
                var imagePoints = pic == pic1 ? Points.Select(x => x.LeftPoint) : Points.Select(x => x.RightPoint);

                // The side is chosen in the order left, right, top, bottom. Setting ActiveTool
                // also gives the pictures the matching cursor.
                if (rectangles.Any(x => IsOnLeft(x, pos)))
                    ActiveTool = Tool.SizeRectangleWELeft;
                else if (rectangles.Any(x => IsOnRight(x, pos)))
                    ActiveTool = Tool.SizeRectangleWERight;
                else if (rectangles.Any(x => IsOnTop(x, pos)))
                    ActiveTool = Tool.SizeRectangleNSTop;
                else if (rectangles.Any(x => IsOnBottom(x, pos)))
                    ActiveTool = Tool.SizeRectangleNSBottom;
                else throw new Exception();
                // The first box with any edge under the mouse is taken, and the point that owns it
                // on either side is selected.
                CurrentRectangle = rectangles.First(x => IsOnBottom(x, pos) || IsOnTop(x, pos) || IsOnLeft(x, pos) || IsOnRight(x, pos));
                CurPointAlt = Points.FirstOrDefault(x => x.LeftPoint.BndBox == CurrentRectangle || x.RightPoint.BndBox == CurrentRectangle);

                var currentimagepoint = imagePoints.First(x => x.BndBox == CurrentRectangle);
                // The stored box is cleared while the drag runs, so Refresh stops drawing the old
                // outline. The dragged copy in CurrentRectangle is drawn instead until
                // endRectangle stores it.
                currentimagepoint.BndBox = Rectangle.Empty;

                Refresh();

            }
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            // endRectangle runs before the tool changes. ActiveTool is still DrawRectangle at that
            // moment, so the points are changed too, and the rectangle is stored before the cancel
            // in the setter could discard it.
            if (ActiveTool == Tool.DrawRectangle && CurrentRectangle != System.Drawing.Rectangle.Empty)
            {
                endRectangle(false);
                ActiveTool = Tool.None;
                // After drawing, the user picks a feature type for the selected point. If the type
                // is new, the project's feature classes are rebuilt.
                var frm = new frmType(GetTypes());
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    CurPointAlt.Type = frm.Type;
                    if (!Project.FeatureClasses.ContainsKey(frm.Type))
                        Project.RebuildFeatureClasses();
                }
                frm.Dispose();
                Refresh();
            }
            else if ((ActiveTool == Tool.SizeRectangleNSBottom || ActiveTool == Tool.SizeRectangleNSTop || ActiveTool == Tool.SizeRectangleWELeft || ActiveTool == Tool.SizeRectangleWERight) && CurrentRectangle != System.Drawing.Rectangle.Empty)
            {
                // A resize finishes the same way, but changePoints is false because the active
                // tool is a Size tool.
                endRectangle(false);
                ActiveTool = Tool.None;
                Refresh();
            }
        }

        /// <summary>
        /// Keeps the other picture looking at the same scene when one picture zooms or pans. The
        /// other view is shifted by the offset between the cursor position and its match.
        /// </summary>
        private void OnZoomChanged(object sender, ZoomablePictureBox.ZoomChangedEvenArgs e)
        {
            if (!HasValidImage) return;
            var senderPicture = (ZoomablePictureBox)sender;
            var otherPicture = sender == pic1 ? pic2 : pic1;
            // A zero X or Y offset is handled by copying the view settings as they are, with no
            // matching and no ZoomBase.
            if (e.ZoomInfo.X == 0 || e.ZoomInfo.Y == 0)
            {
                otherPicture.ZoomInfo = senderPicture.ZoomInfo;
                otherPicture.Invalidate();
                ZoomBase = null;
            }
            else
            {
                var matchMethod = sender == pic1 ? Mocalib.MatchMethodEnum.LeftToRight : Mocalib.MatchMethodEnum.RightToLeft;

                var imagePointCrt = GetImagePosition(senderPicture);
                var result = Mocalib.Match(geoRefStereoFrame, matchMethod, imagePointCrt);

                PointF? matchedPosition = null;
                // When image matching fails, the nearest existing point or line vertex within 20
                // image units of the cursor on this side supplies the other side's position.
                if (result.Status == ActionStatusEnum.OK)
                    matchedPosition = result.PointF;
                else
                {
                    var candidates = Points.ToList();
                    candidates.AddRange(Lines.SelectMany(x => x));

                    if (matchMethod == Mocalib.MatchMethodEnum.LeftToRight)
                        matchedPosition = candidates?.OrderBy(x => Extensions.Distance(x.LeftPoint.PointF, imagePointCrt)).FirstOrDefault(x => Extensions.Distance(x.LeftPoint.PointF, imagePointCrt) < 20)?.RightPoint.PointF;
                    else
                        matchedPosition = candidates?.OrderBy(x => Extensions.Distance(x.RightPoint.PointF, imagePointCrt)).FirstOrDefault(x => Extensions.Distance(x.RightPoint.PointF, imagePointCrt) < 20)?.LeftPoint.PointF;
                }
                // With a match, ZoomBase becomes a temporary AutoTemp point at the cursor with
                // world coordinates. Without one, the other view simply copies the zoom and
                // offset.
                if (matchedPosition.HasValue)
                {
                    if (matchMethod == Mocalib.MatchMethodEnum.LeftToRight)
                        ZoomBase = new WorldStereoImagePoint(imagePointCrt.X, imagePointCrt.Y, matchedPosition.Value.X, matchedPosition.Value.Y, 0, 0, 0, PointTypeEnum.AutoTemp);
                    else
                        ZoomBase = new WorldStereoImagePoint(matchedPosition.Value.X, matchedPosition.Value.Y, imagePointCrt.X, imagePointCrt.Y, 0, 0, 0, PointTypeEnum.AutoTemp);
                    ZoomBase.CalculateWorldCoords(Image.Ring, Image.LeftExterior);
                    // The other view's offset is moved by the matched position minus the cursor
                    // position. With X = 100, cursor x = 500 and matched x = 470, the other view's
                    // X is 100 + 470 - 500 = 70, and Y works the same way.
                    var newZoomInfo = new ZoomablePictureBox.ZoomInfoClass(Convert.ToInt32(e.ZoomInfo.X + matchedPosition.Value.X - imagePointCrt.X),
                        Convert.ToInt32(e.ZoomInfo.Y + matchedPosition.Value.Y - imagePointCrt.Y),
                        e.ZoomInfo.Zoom);
                    otherPicture.ZoomInfo = newZoomInfo;
                    otherPicture.Invalidate();
                }
                else
                {
                    ZoomBase = null;
                    otherPicture.ZoomInfo = senderPicture.ZoomInfo;
                    otherPicture.Invalidate();
                }
                // Updated only on the matching path; a zoom change with a zero offset leaves Zoom
                // as it was.
                Zoom = senderPicture.ZoomInfo.Zoom;
            }
        }

        /// <summary>
        /// The last matched stereo position under the cursor at a zoom change, or null when the
        /// last zoom change could not match one.
        /// </summary>
        public WorldStereoImagePoint ZoomBase { get; private set; }
        public double Zoom { get; private set; }

        private void OnKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if ((ActiveTool == Tool.DrawLine || ActiveTool == Tool.Measure) && e.KeyCode == Keys.Back)
            {
                // Backspace removes the last vertex but always keeps the first, and the new last
                // vertex becomes the base for distances. Before the first vertex it does nothing.
                if (CurrentLine?.Count > 1)
                {
                    CurrentLine.Remove(CurrentLine.Last());
                    basepoint = CurrentLine.Last();
                    Refresh();
                }
            }
            else if (e.KeyCode == Keys.Escape)
            {
                // Escape cancels the action in progress through the ActiveTool setter.
                ActiveTool = Tool.None;
            }
        }

        private void OnDoubleClick(object sender, EventArgs e)
        {
            // The action is committed before the tool changes, so a double click finishes a line,
            // rectangle or measurement instead of cancelling it.
            endAction(false);
            ActiveTool = Tool.None;
        }

        private void OnPointsChanging(object sender, EventArgs e, Geonoesis.WinForm.Drawing.Point pointIcon)
        {
            // DrawLine is kept because switching tools would cancel the line being drawn. Any
            // other tool in progress is cancelled by the setter.
            if (ActiveTool != Tool.DrawLine)
                ActiveTool = Tool.MovePoint;
        }

        private void OnPointsChanged(object sender, EventArgs e, Geonoesis.WinForm.Drawing.Point point)
        {
            var imagepoint = (WorldImagePoint)point;
            var pic = (ZoomablePictureBox)sender;
            var wspoint = GetWorldStereoImagePoint(imagepoint);
            // The moved marker's new position is matched into the other image. On success both
            // sides are replaced by the match; on failure the stored coordinates stay as they are
            // and only a message is shown.
            var wpoint = GetWorldPoint(pic, point.PointF);
            if (wpoint != null)
            {
                wspoint.LeftX = wpoint.LeftX;
                wspoint.LeftY = wpoint.LeftY;
                wspoint.RightX = wpoint.RightX;
                wspoint.RightY = wpoint.RightY;
                this.DisplayMessage("Updated match");
            }
            else
            {

                this.DisplayMessage("Could not match point");
            }
            // World coordinates are recomputed in both cases, so they follow whatever image
            // coordinates the point now has.
            wspoint.CalculateWorldCoords(geoRefStereoFrame.Ring, geoRefStereoFrame.LeftExterior);
            try
            {
                Update_Table(wspoint);
                int ir = GetGridRowFromPoint(wspoint);
                // Selecting cell 1 of the row moves the grid to the changed point. A point with no
                // grid row (a line vertex or a filtered-out type) selects nothing but is redrawn.
                if (ir > -1)
                    _grid.CurrentCell = _grid.Rows[ir].Cells[1];
                Refresh();
            }
            catch (Exception ex)
            {
                // A failure while updating the table or the selection is only written to the debug
                // output; the point keeps its new coordinates.
                Debug.WriteLine(ex.Message);
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!HasValidImage) 
                return;
            // The position is read from the screen cursor, not from the event, and converted to
            // image coordinates of the picture under the mouse.
            var ptemp = Cursor.Position;
            var pic = sender as ZoomablePictureBox;
            System.Drawing.PointF pos = pic.CurrentViewToPicture(pic.PointToClient(ptemp).X, pic.PointToClient(ptemp).Y);
            // While a rectangle is drawn, the preview is rebuilt on each move: the old outline is
            // removed by its pen and a new one added. Dragging up or left gives a negative width
            // or height.
            if (activeTool == Tool.DrawRectangle && CurrentRectangle != System.Drawing.Rectangle.Empty)
            {
                pic.Lines.RemoveAll(x => x.Pen == Pens.DrawRectangle);
                CurrentRectangle = new System.Drawing.Rectangle(CurrentRectangle.Left, CurrentRectangle.Top, (int)pos.X - CurrentRectangle.Left, (int)pos.Y - CurrentRectangle.Top);
                pic.Lines.AddRange(GetLines(CurrentRectangle, Pens.DrawRectangle));
                pic.Invalidate();
            }
            else if ((activeTool == Tool.SizeRectangleWELeft || activeTool == Tool.SizeRectangleWERight || activeTool == Tool.SizeRectangleNSBottom || activeTool == Tool.SizeRectangleNSTop) && CurrentRectangle != System.Drawing.Rectangle.Empty)
            {
                pic.Lines.RemoveAll(x => x.Pen == Pens.DrawRectangle);
                // Each Size tool moves only its own edge and keeps the opposite one fixed. For
                // WELeft with Left 10 and width 40 (Right 50), moving to x = 20 gives Left 20 and
                // width 30.
                if (activeTool == Tool.SizeRectangleWELeft)
                    CurrentRectangle = new System.Drawing.Rectangle((int)pos.X, CurrentRectangle.Top, CurrentRectangle.Right - (int)pos.X, CurrentRectangle.Height);
                else if (activeTool == Tool.SizeRectangleWERight)
                    CurrentRectangle = new System.Drawing.Rectangle(CurrentRectangle.Left, CurrentRectangle.Top, (int)pos.X - CurrentRectangle.Left, CurrentRectangle.Height);
                else if (activeTool == Tool.SizeRectangleNSTop)
                    CurrentRectangle = new System.Drawing.Rectangle(CurrentRectangle.Left, (int)pos.Y, CurrentRectangle.Width, CurrentRectangle.Bottom - (int)pos.Y);
                else if (activeTool == Tool.SizeRectangleNSBottom)
                    CurrentRectangle = new System.Drawing.Rectangle(CurrentRectangle.Left, CurrentRectangle.Top, CurrentRectangle.Width, (int)pos.Y - CurrentRectangle.Top);
                pic.Lines.AddRange(GetLines(CurrentRectangle, Pens.DrawRectangle));
                pic.Invalidate();
            }
            else if (activeTool != Tool.DrawRectangle)
            {
                var wp = GetWorldPoint(pic, pos);

                // With no drag active, the hover sets the control's cursor: a resize cursor over a
                // box edge, No where the position cannot be matched, otherwise the default. This
                // hover logic is skipped while the control's cursor is Hand.
                if (Cursor != Cursors.Hand)
                {
                    var rectangles = pic == pic1 ? Points.Select(x => x.LeftPoint.BndBox) : Points.Select(x => x.RightPoint.BndBox);
                    if (rectangles.Any(x => IsOnLeft(x, pos) || IsOnRight(x, pos)))
                    {
                        Cursor = Cursors.SizeWE;
                    }
                    else if (rectangles.Any(x => IsOnTop(x, pos) || IsOnBottom(x, pos)))
                    {
                        Cursor = Cursors.SizeNS;
                    }
                    else if (wp == null)
                        Cursor = Cursors.No;
                    else
                    {
                        if (basepoint != null && (activeTool == Tool.Measure || activeTool == Tool.DrawLine))
                        {
                            // Off every box edge, so a resize cursor left from an edge is dropped.
                            Cursor = Cursors.Default;
                            // The label reads "segment (total)": the 3D distance from the base
                            // vertex to the mouse, then that distance added to the line length so
                            // far. A line of 12.50 and a segment of 3.25 give "3.25 (15.75)".
                            var accdist = CurrentLine.Length3D + wp.WorldPoint.Distance3D(basepoint.WorldPoint);
                            var dplabel = $"{wp.WorldPoint.Distance3D(basepoint.WorldPoint).ToString("0.00")} ({accdist.ToString("0.00")})";
                            // The preview is drawn in both pictures, each from its own side of the
                            // two stereo points. Only one preview segment per picture exists at a
                            // time.
                            pic1.Lines.RemoveAll(x => x.Pen == Pens.Measure || x.Pen == Pens.DrawLine);
                            pic1.Lines.Add(new Geonoesis.WinForm.Drawing.Line
                            {
                                StartPoint = basepoint.LeftPoint.PointF,
                                EndPoint = wp.LeftPoint.PointF,
                                Label = dplabel,
                                Pen = Pens.Measure
                            });
                            pic1.Invalidate();

                            pic2.Lines.RemoveAll(x => x.Pen == Pens.Measure || x.Pen == Pens.DrawLine);
                            pic2.Lines.Add(new Geonoesis.WinForm.Drawing.Line
                            {
                                StartPoint = basepoint.RightPoint.PointF,
                                EndPoint = wp.RightPoint.PointF,
                                Label = dplabel,
                                Pen = Pens.Measure
                            });
                            pic2.Invalidate();
                        }
                        else
                            Cursor = Cursors.Default;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the project's feature classes first if any point has a type that is not yet a
        /// key there, so the list offered includes every type in use.
        /// </summary>
        public List<GeoRefStereoAviProject.FeatureClass> GetTypes()
        {


            if (Points.Where(x => !string.IsNullOrEmpty(x.Type)).Select(x => x.Type).Any(x => !Project.FeatureClasses.Keys.Contains(x)))
                Project.RebuildFeatureClasses();

            return Project.FeatureClasses.Values.ToList();
        }

        /// <summary>
        /// Projects the world point into both images; a side whose projection is empty (0, 0) is
        /// not moved.
        /// </summary>
        public void ZoomTo(PelroNex.GeometryObjects.Point WorldPoint, double zoom)
        {
            var projected = new WorldStereoImagePoint(0, 0, 0, 0, WorldPoint, PointTypeEnum.AutoTemp);
            projected.CalculateImageCoords(Image.Ring, Image.LeftExterior);
            if (!projected.LeftPoint.PointF.IsEmpty)
                pic1.ZoomTo(projected.LeftPoint.PointF, (float)zoom);
            if (!projected.RightPoint.PointF.IsEmpty)
                pic2.ZoomTo(projected.RightPoint.PointF, (float)zoom);
        }

        public void ZoomAll()
        {
            pic1.ZoomAll();
            pic2.ZoomAll();
        }

        /// <summary>
        /// Replaces Control.Refresh. It rebuilds all drawn vectors from Points and Lines before
        /// repainting, which also clears any live preview.
        /// </summary>
        public void Refresh()
        {
            PopulatePicVectors();
            pic1.Invalidate();
            pic1.Refresh();
            pic2.Invalidate();
            pic2.Refresh();
            _grid.Refresh();
        }

        /// <summary>
        /// Drawn from back to front: point markers, committed line segments, line vertices, the
        /// current line's segments, then each point's bounding box.
        /// </summary>
        private void PopulatePicVectors()
        {
            if (Points == null)
                return;
            var filteredPoints = GetFilteredPoints();
            pic1.Points.Clear();
            pic2.Points.Clear();
            // A side with X and Y both 0 counts as unobserved and gets no marker there.
            pic1.Points.AddRange(filteredPoints?.Where(x => x.LeftX != 0 || x.LeftY != 0)?.Select(x => x.LeftPoint)?.ToList());
            pic2.Points.AddRange(filteredPoints?.Where(x => x.RightX != 0 || x.RightY != 0)?.Select(x => x.RightPoint)?.ToList());
            pic1.Lines.Clear();
            pic2.Lines.Clear();
            // Line vertices are drawn in both pictures whether or not their type passes the
            // filter.
            pic1.Lines.AddRange(Lines?.SelectMany(x => x.ToLeftLines(Pens.ActiveLine))?.ToList());
            pic2.Lines.AddRange(Lines?.SelectMany(x => x.ToRightLines(Pens.ActiveLine))?.ToList());
            pic1.Points.AddRange(Lines?.SelectMany(x => x.Select(xx => xx.LeftPoint)));
            pic2.Points.AddRange(Lines?.SelectMany(x => x.Select(xx => xx.RightPoint)));
            if (CurrentLine != null)
            {
                pic1.Lines.AddRange(CurrentLine?.ToLeftLines(Pens.MeasureSegment)?.ToList());
                pic2.Lines.AddRange(CurrentLine?.ToRightLines(Pens.MeasureSegment)?.ToList());
            }

            // Every filtered point adds four box edges on each side.
            pic1.Lines.AddRange(filteredPoints?.SelectMany(p => GetLines(p.LeftPoint.BndBox, Pens.ActiveRectangle)));
            pic2.Lines.AddRange(filteredPoints?.SelectMany(p => GetLines(p.RightPoint.BndBox, Pens.ActiveRectangle)));

        }

        /// <summary>
        /// Returns the four edges clockwise from the top-left corner.
        /// </summary>
        private List<Geonoesis.WinForm.Drawing.Line> GetLines(Rectangle bbox, System.Drawing.Pen pen)
        {
            var lines = new List<Geonoesis.WinForm.Drawing.Line>();
            lines.Add(new Geonoesis.WinForm.Drawing.Line { StartPoint = new PointF(bbox.Left, bbox.Top), EndPoint = new PointF(bbox.Right, bbox.Top), Pen = pen });
            lines.Add(new Geonoesis.WinForm.Drawing.Line { StartPoint = new PointF(bbox.Right, bbox.Top), EndPoint = new PointF(bbox.Right, bbox.Bottom), Pen = pen });
            lines.Add(new Geonoesis.WinForm.Drawing.Line { StartPoint = new PointF(bbox.Right, bbox.Bottom), EndPoint = new PointF(bbox.Left, bbox.Bottom), Pen = pen });
            lines.Add(new Geonoesis.WinForm.Drawing.Line { StartPoint = new PointF(bbox.Left, bbox.Bottom), EndPoint = new PointF(bbox.Left, bbox.Top), Pen = pen });
            return lines;
        }

        #region Helper Functions

        /// <summary>
        /// The current mouse position in this picture's image coordinates.
        /// </summary>
        private PointF GetImagePosition(ZoomablePictureBox pic)
        {
            return pic.CurrentViewToPicture(pic.PointToClient(Cursor.Position).X, pic.PointToClient(Cursor.Position).Y);
        }

        /// <summary>
        /// Finds the stereo point that owns a single-image point, searching Points first and then
        /// every line vertex. Returns null when neither has it.
        /// </summary>
        private WorldStereoImagePoint GetWorldStereoImagePoint(WorldImagePoint point)
        {
            var stereoPoint = Points.FirstOrDefault(x => x.LeftPoint == point || x.RightPoint == point);
            if (stereoPoint == null)
            {
                stereoPoint = Lines.SelectMany(x => x).FirstOrDefault(x => x.LeftPoint == point || x.RightPoint == point);
            }
            return stereoPoint;
        }

        /// <summary>
        /// The image position where the context menu was opened in currentpic. The menu's Left and
        /// Top are screen coordinates.
        /// </summary>
        private PointF GetPopupMenuPoint()
        {
            var p = new System.Drawing.Point(menuStrip.Left, menuStrip.Top);
            var mp = currentpic.PointToClient(p);
            return currentpic.CurrentViewToPicture(mp.X, mp.Y);
        }

        /// <summary>
        /// Returns null if there is no valid image or the match fails. Otherwise it builds an
        /// unsaved Control point named by PointNameToBeAdded, with world coordinates. The clicked
        /// side keeps the given position and the other side takes the matched one.
        /// </summary>
        private WorldStereoImagePoint GetWorldPoint(ZoomablePictureBox currentpic,
            PointF pos)
        {
            if (!HasValidImage)
                return null;
            var matchMethod = currentpic == pic1 ? Mocalib.MatchMethodEnum.LeftToRight : Mocalib.MatchMethodEnum.RightToLeft;

            var result = Mocalib.Match(geoRefStereoFrame, matchMethod, pos);
            if (result.Status != ActionStatusEnum.OK)
                return null;
            WorldStereoImagePoint wp;
            if (matchMethod == Mocalib.MatchMethodEnum.LeftToRight)
                wp = new WorldStereoImagePoint(pos.X, pos.Y, result.PointF.X, result.PointF.Y, 0, 0, 0, PointTypeEnum.Control) { Name = PointNameToBeAdded };
            else
                wp = new WorldStereoImagePoint(result.PointF.X, result.PointF.Y, pos.X, pos.Y, 0, 0, 0, PointTypeEnum.Control) { Name = PointNameToBeAdded };

            wp.CalculateWorldCoords(geoRefStereoFrame.Ring, geoRefStereoFrame.LeftExterior);
            return wp;
        }

        /// <summary>
        /// Samples a samples by samples grid over the visible part of the left image and keeps each
        /// position that matches into the right image. The result replaces all MatchPoint points in
        /// the frame.
        /// </summary>
        private List<WorldStereoImagePoint> GetMatches(float samples)
        {
            var matchingpoints = new List<WorldStereoImagePoint>();
            var start = pic1.CurrentViewToPicture(0, 0);
            var end = pic1.CurrentViewToPicture(pic1.Width, pic1.Height);

            // X is limited to the middle 90% of the left bitmap; a width of 1000 gives x from 50
            // to 950.
            var factor = 0.9f;

            var start2 = new PointF(Math.Max(start.X, (1 - factor) / 2 * Image.LeftBitmap.Width), start.Y);
            var end2 = new PointF(Math.Min(end.X, (factor + ((1 - factor) / 2)) * Image.LeftBitmap.Width), end.Y);

            // Each step is 1/samples of the span starting at the lower edge, so the far edge is
            // not sampled. 20 samples means 400 match attempts.
            for (int ix = 0; ix < samples; ix++)
            {
                for (int iy = 0; iy < samples; iy++)
                {
                    PointF delta = new PointF(start2.X + ((end2.X - start2.X) * (ix / samples)),
                        start2.Y + ((end2.Y - start2.Y) * (iy / samples)));
                    var result = Mocalib.Match(geoRefStereoFrame, Mocalib.MatchMethodEnum.LeftToRight, delta);
                    if (result.Status == ActionStatusEnum.OK)
                    {
                        var wp = new WorldStereoImagePoint(delta.X, delta.Y, result.PointF.X, result.PointF.Y, 0, 0, 0, PointTypeEnum.MatchPoint);
                        matchingpoints.Add(wp);
                    }
                }
            }
            geoRefStereoFrame.Points.RemoveAll(x => x.PointType == PointTypeEnum.MatchPoint);
            geoRefStereoFrame.Points.AddRange(matchingpoints);
            Refresh();
            return matchingpoints;
        }
        #endregion

        private void addLineVertex(WorldStereoImagePoint p)
        {
            if (p == null)
                return;
            if (CurrentLine == null)
            {
                CurrentLine = new WorldStereoImageLine();
            }

            // Vertices carry no name; the name GetWorldPoint gave the point is dropped.
            p.Name = "";

            CurrentLine.Add(p);
            basepoint = p;
            Refresh();
        }

        /// <summary>
        /// Ends whichever action the current tool has open; other tools have nothing to end.
        /// </summary>
        private void endAction(bool cancel)
        {
            if (ActiveTool == Tool.DrawLine)
                endLine(cancel);
            else if (activeTool == Tool.Measure)
                endMeasure();
            else if (activeTool == Tool.DrawRectangle)
                endRectangle(cancel);
        }

        /// <summary>
        /// The rectangle is taken and cleared first, so the drag ends even if it is cancelled. With
        /// cancel false, it is stored as the selected point's left or right box, depending on
        /// currentpic.
        /// </summary>
        private void endRectangle(bool cancel)
        {
            var rect = CurrentRectangle;
            CurrentRectangle = System.Drawing.Rectangle.Empty;

            if (!cancel)
            {
                // Only a newly drawn rectangle passes changePoints as true; a resize passes false.
                var changePoints = ActiveTool == Tool.DrawRectangle;
                if (currentpic == pic1)
                    CurPointAlt.SetLeftBoundingBox(rect, changePoints);
                else
                    CurPointAlt.SetRightBoundingBox(rect, changePoints);
            }
            Refresh();
        }

        private void endMeasure()
        {
            CurrentLine = null;
            basepoint = null;
            Refresh();
        }

        /// <summary>
        /// A cancelled line or one with a single vertex is removed from Lines. Any other line
        /// stays, and LineAdded is raised.
        /// </summary>
        private void endLine(bool cancel)
        {
            var line = CurrentLine;
            CurrentLine = null;
            basepoint = null;
            if (cancel || line.Count == 1)
                Lines.Remove(line);
            else
                LineAdded?.Invoke(this, new LineEventArg() {Line = line});
            Refresh();
        }

        private void addPoint(WorldStereoImagePoint np)
        {
            Points.Add(np);
            Refresh();
            // The table row must exist before CurPointAlt is set, because the setter selects the
            // point's grid row.
            AddPoint_Table(np);
            CurPointAlt = np;
            PointAdded?.Invoke(this, new PointEventArg() { Point = np });
        }

        /// <summary>
        /// Edge tests use a 5 image-unit band and require the other coordinate to lie strictly
        /// between the box ends. For Left 100, Top 50, Bottom 80: (103, 60) is on the left edge,
        /// and (103, 85) is not.
        /// </summary>
        private bool IsOnLeft(Rectangle x, PointF p)
        {
            return Math.Abs(x.Left - (int)p.X) < 5 && p.Y < x.Bottom && p.Y > x.Top;
        }

        private bool IsOnRight(Rectangle x, PointF p)
        {
            return Math.Abs(x.Right - (int)p.X) < 5 && p.Y < x.Bottom && p.Y > x.Top;
        }

        private bool IsOnTop(Rectangle x, PointF p)
        {
            return Math.Abs(x.Top - (int)p.Y) < 5 && p.X < x.Right && p.X > x.Left;
        }

        private bool IsOnBottom(Rectangle x, PointF p)
        {
            return Math.Abs(x.Bottom - (int)p.Y) < 5 && p.X < x.Right && p.X > x.Left;
        }

        /// <summary>
        /// Captures the left view as displayed, overlays included, at the picture's size. The
        /// caller owns the new bitmap.
        /// </summary>
        public Bitmap GetLeftBitmap()
        {
            var bmp = new Bitmap(pic1.Width, pic1.Height);
            pic1.DrawToBitmap(bmp, pic1.ClientRectangle);
            return bmp;
        }

        public Bitmap GetRightBitmap()
        {
            var bmp = new Bitmap(pic2.Width, pic2.Height);
            pic2.DrawToBitmap(bmp, pic2.ClientRectangle);
            return bmp;
        }

        public void ShowAttributeDesigner()
        {
            // The designer works on the bound table directly and is modal, so the grid is rebound
            // only after it closes.
            new FrmUserColumnTemplateDesigner(StereoTable, Project).ShowDialog();
            // Mono's grid makes its columns only when it is bound, so it is bound again to show
            // the added, renamed or deleted attribute columns.
            _grid.DataSource = null;
            _grid.DataSource = _bs;
        }

        public void ShowFakeCols(bool show)
        {
            _grid.Columns["Height"].Visible = show;
            _grid.Columns["Length"].Visible = show;
        }

        private void DisplayMessage(string message)
        {
            lblMessages.Text = message;
        }

        /// <summary>
        /// Runs a 20 by 20 matching grid over the visible left view.
        /// </summary>
        private void toolStripSplitButton1_ButtonClick(object sender, EventArgs e)
        {
            GetMatches(20);
        }

        /// <summary>
        /// components holds the context menu. The pictures and other child controls are disposed
        /// with the control tree in base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a horizontal split with the image pair above (a second split whose
        /// panels later receive pic1 and pic2) and the grid below. It also builds the context menu
        /// wired to the item handlers and a status strip with the match button and message label,
        /// and hooks Load.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            splitContainer1 = new SplitContainer();
            splitContainer2 = new SplitContainer();
            _grid = new DataGridView();
            menuStrip = new ContextMenuStrip(components);
            mnuAddPoint = new ToolStripMenuItem();
            mnuPlacePoint = new ToolStripMenuItem();
            mnuAddRectangle = new ToolStripMenuItem();
            toolStripMenuItem1 = new ToolStripSeparator();
            mnuDeletePoint = new ToolStripMenuItem();
            mnuDeleteObservation = new ToolStripMenuItem();
            toolStripMenuItem2 = new ToolStripSeparator();
            mnuAddLine = new ToolStripMenuItem();
            mnuAddLineVertex = new ToolStripMenuItem();
            mnuEndLine = new ToolStripMenuItem();
            toolStripMenuItem3 = new ToolStripSeparator();
            mnuZoomToPoint = new ToolStripMenuItem();
            toolStripMenuItem4 = new ToolStripSeparator();
            mnuMeasure = new ToolStripMenuItem();
            mnuEndMeasure = new ToolStripMenuItem();
            statusStrip1 = new StatusStrip();
            toolStripSplitButton1 = new ToolStripSplitButton();
            lblMessages = new ToolStripStatusLabel();
            ((ISupportInitialize)splitContainer1).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            ((ISupportInitialize)splitContainer2).BeginInit();
            splitContainer2.SuspendLayout();
            ((ISupportInitialize)_grid).BeginInit();
            menuStrip.SuspendLayout();
            statusStrip1.SuspendLayout();
            SuspendLayout();

            splitContainer1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            splitContainer1.Location = new System.Drawing.Point(0, 0);
            splitContainer1.Margin = new Padding(4, 5, 4, 5);
            splitContainer1.Name = "splitContainer1";
            splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            splitContainer1.Panel1.Controls.Add(splitContainer2);
            splitContainer1.Panel2.Controls.Add(_grid);
            splitContainer1.Size = new Size(1438, 1034);
            splitContainer1.SplitterDistance = 696;
            splitContainer1.SplitterWidth = 6;
            splitContainer1.TabIndex = 0;

            splitContainer2.Dock = DockStyle.Fill;
            splitContainer2.Location = new System.Drawing.Point(0, 0);
            splitContainer2.Margin = new Padding(4, 5, 4, 5);
            splitContainer2.Name = "splitContainer2";
            splitContainer2.Size = new Size(1438, 696);
            splitContainer2.SplitterDistance = 768;
            splitContainer2.SplitterWidth = 6;
            splitContainer2.TabIndex = 0;

            _grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            _grid.Location = new System.Drawing.Point(13, 3);
            _grid.Name = "_grid";
            _grid.RowHeadersWidth = 62;
            _grid.RowTemplate.Height = 28;
            _grid.Size = new Size(1422, 318);
            _grid.TabIndex = 2;

            menuStrip.ImageScalingSize = new Size(24, 24);
            menuStrip.Items.AddRange(new ToolStripItem[]
            {
                mnuAddPoint,
                mnuPlacePoint,
                mnuAddRectangle,
                toolStripMenuItem1,
                mnuDeletePoint,
                mnuDeleteObservation,
                toolStripMenuItem2,
                mnuAddLine,
                mnuAddLineVertex,
                mnuEndLine,
                toolStripMenuItem3,
                mnuZoomToPoint,
                toolStripMenuItem4,
                mnuMeasure,
                mnuEndMeasure
            });
            menuStrip.Name = "contextMenuStrip1";
            menuStrip.Size = new Size(237, 380);

            mnuAddPoint.Name = "mnuAddPoint";
            mnuAddPoint.Size = new Size(236, 32);
            mnuAddPoint.Text = "Add Point";
            mnuAddPoint.Click += AddItem_Click;

            mnuPlacePoint.Name = "mnuPlacePoint";
            mnuPlacePoint.Size = new Size(236, 32);
            mnuPlacePoint.Text = "Place Point";
            mnuPlacePoint.Click += PlaceItem_Click;

            mnuAddRectangle.Name = "mnuAddRectangle";
            mnuAddRectangle.Size = new Size(236, 32);
            mnuAddRectangle.Text = "Add Rectangle";
            mnuAddRectangle.Click += AddRectangleItem_Click;

            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.Size = new Size(233, 6);

            mnuDeletePoint.Name = "mnuDeletePoint";
            mnuDeletePoint.Size = new Size(236, 32);
            mnuDeletePoint.Text = "Delete Point";
            mnuDeletePoint.Click += DeleteItem_Click;

            mnuDeleteObservation.Name = "mnuDeleteObservation";
            mnuDeleteObservation.Size = new Size(236, 32);
            mnuDeleteObservation.Text = "Delete Observation";
            mnuDeleteObservation.Click += DeleteObsItem_Click;

            toolStripMenuItem2.Name = "toolStripMenuItem2";
            toolStripMenuItem2.Size = new Size(233, 6);

            mnuAddLine.Name = "mnuAddLine";
            mnuAddLine.Size = new Size(236, 32);
            mnuAddLine.Text = "Add Line";
            mnuAddLine.Click += AddLine_Click;

            mnuAddLineVertex.Name = "mnuAddLineVertex";
            mnuAddLineVertex.Size = new Size(236, 32);
            mnuAddLineVertex.Text = "Add Line Vertex";
            mnuAddLineVertex.Click += AddLineVertex_Click;

            mnuEndLine.Name = "mnuEndLine";
            mnuEndLine.Size = new Size(236, 32);
            mnuEndLine.Text = "End Line";
            mnuEndLine.Click += EndLine_Click;

            toolStripMenuItem3.Name = "toolStripMenuItem3";
            toolStripMenuItem3.Size = new Size(233, 6);

            mnuZoomToPoint.Name = "mnuZoomToPoint";
            mnuZoomToPoint.Size = new Size(236, 32);
            mnuZoomToPoint.Text = "Zoom to";
            mnuZoomToPoint.Click += ZoomToItem_Click;

            toolStripMenuItem4.Name = "toolStripMenuItem4";
            toolStripMenuItem4.Size = new Size(233, 6);

            mnuMeasure.Name = "mnuMeasure";
            mnuMeasure.Size = new Size(236, 32);
            mnuMeasure.Text = "Measure";
            mnuMeasure.Click += MeasureItem_Click;

            mnuEndMeasure.Name = "mnuEndMeasure";
            mnuEndMeasure.Size = new Size(236, 32);
            mnuEndMeasure.Text = "End Measure";
            mnuEndMeasure.Click += EndMeasureItem_Click;

            statusStrip1.ImageScalingSize = new Size(24, 24);
            statusStrip1.Items.AddRange(new ToolStripItem[]
            {
                toolStripSplitButton1,
                lblMessages
            });
            statusStrip1.Location = new System.Drawing.Point(0, 1039);
            statusStrip1.Name = "statusStrip1";
            statusStrip1.Padding = new Padding(2, 0, 21, 0);
            statusStrip1.Size = new Size(1442, 32);
            statusStrip1.TabIndex = 1;
            statusStrip1.Text = "statusStrip1";

            toolStripSplitButton1.DisplayStyle = ToolStripItemDisplayStyle.Text;
            toolStripSplitButton1.ImageTransparentColor = Color.Magenta;
            toolStripSplitButton1.Name = "toolStripSplitButton1";
            toolStripSplitButton1.Size = new Size(162, 29);
            toolStripSplitButton1.Text = "Display Matches";
            toolStripSplitButton1.ButtonClick += toolStripSplitButton1_ButtonClick;

            lblMessages.Name = "lblMessages";
            lblMessages.Size = new Size(0, 25);

            AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(statusStrip1);
            Controls.Add(splitContainer1);
            Margin = new Padding(4, 5, 4, 5);
            Name = "StereoPicDgv";
            Size = new Size(1442, 1071);
            Load += StereoPicDgv_Load;

            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel2.ResumeLayout(false);
            ((ISupportInitialize)splitContainer1).EndInit();
            splitContainer1.ResumeLayout(false);
            ((ISupportInitialize)splitContainer2).EndInit();
            splitContainer2.ResumeLayout(false);
            ((ISupportInitialize)_grid).EndInit();
            menuStrip.ResumeLayout(false);
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
