/*
 * Shows a georeferenced frame's image in a zoomable picture box above a grid of its points, and
 * keeps both views in step. The Image setter hands the frame's point list to the picture (through
 * PopulatePicPoints) and to the grid's binding source. Sorting swaps in a sorted copy, so adding
 * and deleting must touch both lists. A right-click records the target point in DeleteItem.Tag,
 * and the delete, clear and zoom actions read it from there. Points whose image X and Y are both
 * zero count as unplaced: the picture omits them and Place Point offers them. After each change
 * the handlers call Refresh, which rebuilds both views.
 */
using Geonoesis.WinForm.Controls;
using PelroNex.Photogrammetry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PointF = System.Drawing.PointF;
using Geonoesis.WinForm.Drawing;
using PelroNex.Helper;
using System.Data;

namespace PelroNex.Controls
{
    public class PicDgv : UserControl
    {
        /// <summary>
        /// One shared context menu for both the picture and the grid. Its Left/Top give the screen
        /// position where it was last opened, and the menu handlers read that position.
        /// </summary>
        ContextMenuStrip menuStrip = new ContextMenuStrip();

        

        public ZoomablePictureBox pic;
        GeoRefFrame geoRefFrame;
        /// <summary>
        /// Same list instance as geoRefFrame.Points. bndPoints.DataSource may instead hold a sorted
        /// copy of it.
        /// </summary>
        List<WorldImagePoint> Points;

        ToolStripItem DeleteItem;
        ToolStripItem AddItem;
        ToolStripItem placeItem;
        ToolStripItem ZoomToItem;
        ToolStripItem DeleteObsItem;
        ToolStripItem MeasureItem;
        /// <summary>
        /// Base point built by the last Measure click, at world 0,0,0.
        /// </summary>
        private WorldImagePoint basepoint;
        /// <summary>
        /// Filled in the constructor with the three world columns, so ShowWorldCoords can toggle
        /// them together.
        /// </summary>
        List<DataGridViewColumn> worldColumns = new List<DataGridViewColumn>();

        private System.ComponentModel.IContainer components = null;
        private SplitContainer splitContainer1;
        private DataGridView dgvPoints;
        private BindingSource bndPoints;
        private DataGridViewTextBoxColumn dgvColPointName;
        private DataGridViewTextBoxColumn dgvColX;
        private DataGridViewTextBoxColumn dgvColY;
        private DataGridViewTextBoxColumn dgvColWorldX;
        private DataGridViewTextBoxColumn dgvColWorldY;
        private DataGridViewTextBoxColumn dgvColWorldZ;
        private DataGridViewTextBoxColumn dgvColErrorXY;
        private DataGridViewComboBoxColumn dgvColPointType;

        /// <summary>
        /// The getter reads only World X, and the setter changes all three world columns.
        /// </summary>
        public bool ShowWorldCoords
        {
            get
            {
                return dgvColWorldX.Visible;
            }
            set
            {
                foreach (var item in worldColumns) 
                    item.Visible = value;
            }
        }

        public bool ShowMeasureItem
        {
            get
            {
                return MeasureItem.Visible;
            }
            set
            {
                MeasureItem.Visible = value;
            }
        }
        /// <summary>
        /// Turns the cursor's screen position into picture-client coordinates, then into image
        /// coordinates.
        /// </summary>
        public PointF GetImagePosition()
        {
            return pic.CurrentViewToPicture(pic.PointToClient(Cursor.Position).X, pic.PointToClient(Cursor.Position).Y);
        }

        /// <summary>
        /// Setting a frame replaces the bitmap, shares its point list, and rebinds the grid to the
        /// original list, which drops any sorted copy.
        /// </summary>
        public GeoRefFrame Image
        {
            get
            {
                return geoRefFrame;
            }
            set
            {
                geoRefFrame = value;
                pic.Image = Image.Bitmap;
                Points = geoRefFrame.Points;
                PopulatePicPoints();
                dgvPoints.AutoGenerateColumns = false;
                bndPoints.DataSource = geoRefFrame.Points;
            }
        }

        /// <summary>
        /// PointsUpdated follows a finished grid cell edit; PointAdded and PointDeleted follow the
        /// context-menu actions; ZoomChanged forwards the picture's own event.
        /// </summary>
        public event EventHandler<EventArgs> PointsUpdated;
        public event EventHandler<PointEventArg> PointAdded;
        public event EventHandler<PointEventArg> PointDeleted;
        public event EventHandler<PointEventArg> StartMeasure;
        public event EventHandler<ZoomablePictureBox.ZoomChangedEvenArgs> ZoomChanged;


        public ZoomablePictureBox.ZoomInfoClass ZoomInfo
        {
            get
            {
                return pic.ZoomInfo;
            }

            set
            {
                pic.ZoomInfo = value;
            }
        }

        public bool AutoZoom { get; set; } = false;

        /// <summary>
        /// The picture box is created here, outside the designer, and docked into the split
        /// container's top panel. A "-" menu entry becomes a separator. World columns and Measure
        /// start hidden.
        /// </summary>
        public PicDgv()
        {
            InitializeComponent();
            pic = new ZoomablePictureBox();
            this.pic.Parent = this.splitContainer1.Panel1;
            pic.Dock = DockStyle.Fill;
            pic.PointsChanged += Pic_PointsChanged;

            AddItem = menuStrip.Items.Add("Add Point");
            placeItem = menuStrip.Items.Add("Place Point");
            menuStrip.Items.Add("-");
            DeleteItem = menuStrip.Items.Add("Delete Point");
            DeleteObsItem = menuStrip.Items.Add("Delete Observation");
            menuStrip.Items.Add("-");
            MeasureItem = menuStrip.Items.Add("Measure");
            menuStrip.Items.Add("-");
            ZoomToItem = menuStrip.Items.Add("Zoom to");

            pic.MouseClick += rightClick;
            pic.ZoomChanged += Pic_ZoomChanged;

            this.placeItem.Click += PlaceItem_Click;
            this.DeleteItem.Click += DeleteItem_Click;
            this.DeleteObsItem.Click += DeleteObsItem_Click;
            this.AddItem.Click += AddItem_Click;
            this.ZoomToItem.Click += ZoomToItem_Click;
            this.MeasureItem.Click += MeasureItem_Click;
            worldColumns.Add(this.dgvColWorldX);
            worldColumns.Add(this.dgvColWorldY);
            worldColumns.Add(this.dgvColWorldZ);
            ShowWorldCoords = false;
            this.ShowMeasureItem = false;

            this.dgvColPointType.DataSource = EnumUtil.GetValues<PointTypeEnum>();
        }

        /// <summary>
        /// Unlike Add and Place, this keeps the menu's raw screen position without converting it to
        /// image coordinates.
        /// </summary>
        private void MeasureItem_Click(object sender, EventArgs e)
        {
            PointF point = new PointF(menuStrip.Left, menuStrip.Top);
            basepoint = new WorldImagePoint(point.X, point.Y, 0, 0, 0,PointTypeEnum.Control);
            StartMeasure(this, new PointEventArg() { WorldPoint = basepoint.WorldPoint,Point = point});
        }

        /// <summary>
        /// Error XY cells of AutoTemp points show "-" instead of a number.
        /// </summary>
        private void dgv_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (dgvPoints.Columns[e.ColumnIndex]== dgvColErrorXY && e.Value != null)
            {
                WorldImagePoint point = (WorldImagePoint)dgvPoints.Rows[e.RowIndex].DataBoundItem;
                if (point.PointType == PointTypeEnum.AutoTemp)
                {
                    e.Value = "-";
                }
            }
        }

        /// <summary>
        /// Only placed points are drawn: a point at image 0,0 is skipped. A null list gives a null
        /// picture list.
        /// </summary>
        private void PopulatePicPoints()
        {
            pic.Points = Points?.Where(x => x.X != 0 || x.Y != 0).Select(x=>(Geonoesis.WinForm.Drawing.Point)x).ToList();
        }

        private void ZoomToItem_Click(object sender, EventArgs e)
        {
            // Zooms to the point the menu was opened on but keeps the present zoom level.
            pic.ZoomTo(((Geonoesis.WinForm.Drawing.Point)DeleteItem.Tag).PointF, pic.ZoomInfo.Zoom);
        }

        /// <summary>
        /// The dialog lists only unplaced points and preselects the grid's current row when it has
        /// a name. On OK, the chosen point gets the image coordinates under the menu, and Refresh
        /// then draws it because it is no longer at 0,0.
        /// </summary>
        private void PlaceItem_Click(object sender, EventArgs e)
        {


            var f = new frmPlaceItem(Points.Where(x=>x.X == 0 && x.Y == 0).ToList());
            f.Left = menuStrip.Left;
            f.Top = menuStrip.Top;
            f.StartPosition = FormStartPosition.Manual;
            if (bndPoints.Current != null && !string.IsNullOrEmpty(((WorldImagePoint)bndPoints.Current).Name))
                f.SetCurrent(((WorldImagePoint)bndPoints.Current).Name);
            if (f.ShowDialog() == DialogResult.OK)
            {
                System.Drawing.Point mousePoint = new System.Drawing.Point(menuStrip.Left, menuStrip.Top);
                var pctPoint = this.PointToClient(mousePoint);
                var imagePoint = pic.CurrentViewToPicture(pctPoint.X, pctPoint.Y);

                f.Retpoint.X = imagePoint.X;
                f.Retpoint.Y = imagePoint.Y;
                Refresh();
            }
        }
        /// <summary>
        /// Adds a Control point named "Point" at the image position under the menu. When the grid
        /// shows a sorted copy, the point goes into that copy too, and the grid selection then
        /// moves to the new row.
        /// </summary>
        private void AddItem_Click(object sender, EventArgs e)
        {
            System.Drawing.Point mousePoint = new System.Drawing.Point(menuStrip.Left, menuStrip.Top);
            var pctPoint = this.PointToClient(mousePoint);
            var imagePoint = pic.CurrentViewToPicture(pctPoint.X, pctPoint.Y);

            var wPoint = new WorldImagePoint(imagePoint.X, imagePoint.Y, 0, 0, 0, PointTypeEnum.Control) { Name="Point"};
            Points.Add(wPoint);
            if (bndPoints.DataSource!=Points)
                ((List<WorldImagePoint>)bndPoints.DataSource).Add(wPoint);
            Refresh();

            bndPoints.Position = ((List<WorldImagePoint>)bndPoints.DataSource).IndexOf(wPoint);
            PointAdded?.Invoke(this, new PointEventArg() { WorldPoint = wPoint.WorldPoint, Point = imagePoint });
        }

        /// <summary>
        /// Removes the tagged point from the frame's list and, when sorting is active, from the
        /// sorted copy as well.
        /// </summary>
        private void DeleteItem_Click(object sender, System.EventArgs e)
        {
            var point = (WorldImagePoint)DeleteItem.Tag;
            Points.Remove(point);
            if (bndPoints.DataSource!=Points)
                ((List<WorldImagePoint>)bndPoints.DataSource).Remove(point);
            Refresh();
            PointDeleted?.Invoke(this, new PointEventArg() { WorldPoint = point.WorldPoint });
        }

        /// <summary>
        /// Keeps the point in the list and clears only its image coordinates. Refresh then rebuilds
        /// the drawn points.
        /// </summary>
        private void DeleteObsItem_Click(object sender, EventArgs e)
        {
            var point = (WorldImagePoint)DeleteItem.Tag;
            point.ClearImageCoords();
            Refresh();
        }

        /// <summary>
        /// Picture clicks look for a drawn point within 5 screen pixels: the tolerance is 5 / zoom
        /// in image units, so at zoom 2 that is 2.5 image pixels. Grid clicks target the current
        /// row and disable Add and Place.
        /// </summary>
        private void rightClick(object sender, MouseEventArgs e)
        {
            if (Image == null) return;
            if (e.Button == MouseButtons.Right)
            {
                if (sender == pic)
                {
                    AddItem.Enabled = true;
                    placeItem.Enabled = true;
                    var pos = pic.CurrentViewToPicture(e.X, e.Y);

                    var point = pic.Points.FirstOrDefault(x => Math.Abs(x.X - pos.X) < 5.0 / pic.ZoomInfo.Zoom && Math.Abs(x.Y - pos.Y) < 5.0 / pic.ZoomInfo.Zoom);
                    DeleteItem.Enabled = point != null;
                    DeleteItem.Tag = point;
                    menuStrip.Show(this, e.Location);
                }
                else if (sender == dgvPoints)
                {
                    AddItem.Enabled = false;
                    placeItem.Enabled = false;
                    DeleteItem.Enabled = dgvPoints.CurrentRow != null;
                    DeleteItem.Tag = (WorldImagePoint)dgvPoints.CurrentRow?.DataBoundItem;
                    menuStrip.Show(dgvPoints, e.Location);
                }
                // Delete Observation and Zoom to act on the same Tag as Delete Point, so they are
                // enabled under the same condition.
                DeleteObsItem.Enabled = DeleteItem.Enabled;
                ZoomToItem.Enabled = DeleteItem.Enabled;
            }
        }

        /// <summary>
        /// Raised while Pic_PointsChanged moves the grid selection, so the SelectionChanged it
        /// causes does not auto-zoom the picture.
        /// </summary>
        bool donotMove = false;
        private void dgvPoints_SelectionChanged(object sender, EventArgs e)
        {

          if (AutoZoom && !donotMove && dgvPoints.CurrentRow != null)
                pic.ZoomTo(((Geonoesis.WinForm.Drawing.Point)dgvPoints.CurrentRow.DataBoundItem).PointF, pic.ZoomInfo.Zoom);
        }

        /// <summary>
        /// X and Y have programmatic sort mode, so sorting happens here. Clicking sorts a new list
        /// by the column's bound property (read by reflection) and toggles the glyph: ascending
        /// first, then descending. The frame's list keeps its order.
        /// </summary>
        private void dgvPoints_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (dgvPoints.DataSource != null && Points != null)
            {
                var col = dgvPoints.Columns[e.ColumnIndex];
                if (col.HeaderCell.SortGlyphDirection == SortOrder.Ascending)
                {
                    bndPoints.DataSource = Points.OrderByDescending(x => x.GetType().GetProperty(col.DataPropertyName).GetValue(x, null)).ToList();
                    col.HeaderCell.SortGlyphDirection = SortOrder.Descending;
                }
                else
                {
                    bndPoints.DataSource = Points.OrderBy(x => x.GetType().GetProperty(col.DataPropertyName).GetValue(x, null)).ToList();
                    col.HeaderCell.SortGlyphDirection = SortOrder.Ascending;
                }
            }
        }

        /// <summary>
        /// Repaints the picture so edited X/Y values show, then notifies listeners.
        /// </summary>
        private void dgvPoints_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            pic.Refresh();
            PointsUpdated?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// The point reported by the picture becomes a Control point, and its row is selected at
        /// the X column. The lookup uses the bound list, so it also works when a sorted copy is
        /// shown.
        /// </summary>
        private void Pic_PointsChanged(object sender, EventArgs e,Geonoesis.WinForm.Drawing.Point point)
        {
            donotMove = true;
            var wpoint = (WorldImagePoint)point;
            wpoint.PointType = PointTypeEnum.Control;
            dgvPoints.CurrentCell = dgvPoints.Rows[((List<WorldImagePoint>)bndPoints.DataSource).IndexOf(wpoint)].Cells[1];
            dgvPoints.Refresh();
            pic.Refresh();
            donotMove = false;
        }

        private void Pic_ZoomChanged(object sender, ZoomablePictureBox.ZoomChangedEvenArgs e)
        {
            ZoomChanged?.Invoke(this, e);
        }

        /// <summary>
        /// The bound lists are plain lists that send no change notices. This rebuilds the drawn
        /// points before repainting, and ResetBindings(false) rereads the rows without changing the
        /// grid's columns.
        /// </summary>
        public void Refresh()
        {
            PopulatePicPoints();
            pic.Invalidate();
            pic.Refresh();
            bndPoints.ResetBindings(false);
            dgvPoints.Refresh();
        }

        /// <summary>
        /// The menu is not added to components, so it is disposed separately here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                menuStrip.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Horizontal split: picture on top (219 px), grid below. Bound columns show three
        /// decimals. World and error columns are read-only, and the point type column is hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle4 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle5 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle6 = new DataGridViewCellStyle();
            this.splitContainer1 = new SplitContainer();
            this.dgvPoints = new DataGridView();
            this.bndPoints = new BindingSource(this.components);
            this.dgvColPointName = new DataGridViewTextBoxColumn();
            this.dgvColX = new DataGridViewTextBoxColumn();
            this.dgvColY = new DataGridViewTextBoxColumn();
            this.dgvColWorldX = new DataGridViewTextBoxColumn();
            this.dgvColWorldY = new DataGridViewTextBoxColumn();
            this.dgvColWorldZ = new DataGridViewTextBoxColumn();
            this.dgvColErrorXY = new DataGridViewTextBoxColumn();
            this.dgvColPointType = new DataGridViewComboBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvPoints)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bndPoints)).BeginInit();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = Orientation.Horizontal;
            this.splitContainer1.Panel2.Controls.Add(this.dgvPoints);
            this.splitContainer1.Size = new System.Drawing.Size(883, 406);
            this.splitContainer1.SplitterDistance = 219;
            this.splitContainer1.TabIndex = 0;
            // 
            // dgvPoints
            // 
            this.dgvPoints.AllowUserToAddRows = false;
            this.dgvPoints.AllowUserToDeleteRows = false;
            this.dgvPoints.AutoGenerateColumns = false;
            this.dgvPoints.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvPoints.Columns.AddRange(new DataGridViewColumn[] {
            this.dgvColPointName,
            this.dgvColX,
            this.dgvColY,
            this.dgvColWorldX,
            this.dgvColWorldY,
            this.dgvColWorldZ,
            this.dgvColErrorXY,
            this.dgvColPointType});
            this.dgvPoints.DataSource = this.bndPoints;
            this.dgvPoints.Dock = DockStyle.Fill;
            this.dgvPoints.Location = new System.Drawing.Point(0, 0);
            this.dgvPoints.Name = "dgvPoints";
            this.dgvPoints.Size = new System.Drawing.Size(883, 183);
            this.dgvPoints.TabIndex = 7;
            this.dgvPoints.CellEndEdit += new DataGridViewCellEventHandler(this.dgvPoints_CellEndEdit);
            this.dgvPoints.CellFormatting += new DataGridViewCellFormattingEventHandler(this.dgv_CellFormatting);
            this.dgvPoints.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(this.dgvPoints_ColumnHeaderMouseClick);
            this.dgvPoints.SelectionChanged += new EventHandler(this.dgvPoints_SelectionChanged);
            this.dgvPoints.MouseClick += new MouseEventHandler(this.rightClick);
            // 
            // dgvColPointName
            // 
            this.dgvColPointName.DataPropertyName = "Name";
            this.dgvColPointName.HeaderText = "Point Name";
            this.dgvColPointName.Name = "dgvColPointName";
            // 
            // dgvColX
            // 
            this.dgvColX.DataPropertyName = "X";
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle1.Format = "F3";
            this.dgvColX.DefaultCellStyle = dataGridViewCellStyle1;
            this.dgvColX.HeaderText = "X";
            this.dgvColX.Name = "dgvColX";
            this.dgvColX.SortMode = DataGridViewColumnSortMode.Programmatic;
            // 
            // dgvColY
            // 
            this.dgvColY.DataPropertyName = "Y";
            dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle2.Format = "F3";
            this.dgvColY.DefaultCellStyle = dataGridViewCellStyle2;
            this.dgvColY.HeaderText = "Y";
            this.dgvColY.Name = "dgvColY";
            this.dgvColY.SortMode = DataGridViewColumnSortMode.Programmatic;
            // 
            // dgvColWorldX
            // 
            this.dgvColWorldX.DataPropertyName = "WorldX";
            dataGridViewCellStyle3.Alignment = DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle3.Format = "F3";
            this.dgvColWorldX.DefaultCellStyle = dataGridViewCellStyle3;
            this.dgvColWorldX.HeaderText = "World X";
            this.dgvColWorldX.Name = "dgvColWorldX";
            this.dgvColWorldX.ReadOnly = true;
            // 
            // dgvColWorldY
            // 
            this.dgvColWorldY.DataPropertyName = "WorldY";
            dataGridViewCellStyle4.Alignment = DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle4.Format = "F3";
            this.dgvColWorldY.DefaultCellStyle = dataGridViewCellStyle4;
            this.dgvColWorldY.HeaderText = "World Y";
            this.dgvColWorldY.Name = "dgvColWorldY";
            this.dgvColWorldY.ReadOnly = true;
            // 
            // dgvColWorldZ
            // 
            this.dgvColWorldZ.DataPropertyName = "WorldZ";
            dataGridViewCellStyle5.Alignment = DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle5.Format = "F3";
            this.dgvColWorldZ.DefaultCellStyle = dataGridViewCellStyle5;
            this.dgvColWorldZ.HeaderText = "World Z";
            this.dgvColWorldZ.Name = "dgvColWorldZ";
            this.dgvColWorldZ.ReadOnly = true;
            // 
            // dgvColErrorXY
            // 
            this.dgvColErrorXY.DataPropertyName = "ErrorXY";
            dataGridViewCellStyle6.Alignment = DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle6.Format = "F3";
            this.dgvColErrorXY.DefaultCellStyle = dataGridViewCellStyle6;
            this.dgvColErrorXY.HeaderText = "Error XY";
            this.dgvColErrorXY.Name = "dgvColErrorXY";
            this.dgvColErrorXY.ReadOnly = true;
            // 
            // dgvColPointType
            // 
            this.dgvColPointType.DataPropertyName = "Type";
            this.dgvColPointType.HeaderText = "Point Type";
            this.dgvColPointType.Name = "dgvColPointType";
            this.dgvColPointType.Resizable = DataGridViewTriState.True;
            this.dgvColPointType.SortMode = DataGridViewColumnSortMode.Automatic;
            this.dgvColPointType.Visible = false;
            // 
            // PicDgv
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "PicDgv";
            this.Size = new System.Drawing.Size(883, 406);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvPoints)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bndPoints)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Point holds the image position for Add, but the raw menu screen position for Measure.
        /// Delete fills only WorldPoint.
        /// </summary>
        public class PointEventArg : EventArgs
        {
            public PointF Point;
            public PelroNex.GeometryObjects.Point WorldPoint;
        }
    }
}
