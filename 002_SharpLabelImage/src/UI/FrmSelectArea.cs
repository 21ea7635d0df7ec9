/*
 * Lets the user frame a screen area by dragging the form itself. A left press records the cursor's
 * screen position, the form's bounds and which edge bands it hit. Each later mouse move computes
 * new bounds from those saved values, either shifting the whole form or moving only the grabbed
 * edges, and a mouse up ends the drag. Every resize re-centres the buttons and repaints the red
 * border.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace SharpLabelImage.UI
{
    /// <summary>
    /// A borderless, see-through frame the user moves (drag inside) and sizes (drag an edge) over
    /// the part of the screen to capture. Its own Location and Size are the framed area; OK (or
    /// Enter) hides it before returning, so the screen beneath can be copied, and Esc cancels.
    /// </summary>
    public partial class FrmSelectArea : Form
    {
        /// <summary>
        /// Width in pixels of the band inside each side where a press resizes the frame instead of
        /// moving it.
        /// </summary>
        private const int Edge = 10;
        /// <summary>
        /// Drag state: set in OnMouseDown, read in OnMouseMove and cleared in OnMouseUp.
        /// </summary>
        private Point _dragStart;
        private Rectangle _boundsAtDragStart;
        private AnchorStyles _dragEdges;
        private bool _dragging;

        public FrmSelectArea()
        {
            InitializeComponent();
            var screen = Screen.PrimaryScreen.Bounds;
            // Starts over the middle of the primary screen at half its size; a 1920x1080 screen
            // gives a 960x540 frame at (480, 270).
            Bounds = new Rectangle(screen.Left + screen.Width / 4, screen.Top + screen.Height / 4, screen.Width / 2, screen.Height / 2);
            // At 30x30 the 10-pixel edge bands still leave a 10-pixel middle strip that moves the
            // frame.
            MinimumSize = new Size(3 * Edge, 3 * Edge);
            PlaceButtons();
        }

        private void PlaceButtons()
        {
            // OK sits left of centre and Cancel right of it, with a 10-pixel gap between them,
            // both vertically centred.
            btnOk.Location = new Point(ClientSize.Width / 2 - btnOk.Width - 5, ClientSize.Height / 2 - btnOk.Height / 2);
            btnCancel.Location = new Point(ClientSize.Width / 2 + 5, btnOk.Top);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            PlaceButtons();
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var pen = new Pen(Color.Red, 2))
            {
                e.Graphics.DrawRectangle(pen, 1, 1, ClientSize.Width - 2, ClientSize.Height - 2);
            }
        }

        /// <summary>
        /// The frame is hidden and the windows beneath are left to repaint before the dialog
        /// returns, so the capture shows them and not the frame.
        /// </summary>
        private void BtnOk_Click(object sender, EventArgs e)
        {
            Opacity = 0;
            Hide();
            // Five rounds of pumping messages and sleeping 50 ms give the screen about a quarter
            // second to redraw.
            for (int i = 0; i < 5; i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            // Setting DialogResult last closes the modal dialog only after the wait above.
            DialogResult = DialogResult.OK;
        }

        private AnchorStyles EdgesAt(Point p)
        {
            var edges = AnchorStyles.None;
            // Flags combine, so a press at (3, 3) gives Left|Top and drags that corner.
            if (p.X < Edge) edges |= AnchorStyles.Left;
            if (p.X >= ClientSize.Width - Edge) edges |= AnchorStyles.Right;
            if (p.Y < Edge) edges |= AnchorStyles.Top;
            if (p.Y >= ClientSize.Height - Edge) edges |= AnchorStyles.Bottom;
            return edges;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                _dragging = true;
                // Screen coordinates, because the form moves under the mouse while dragging and
                // client coordinates would move with it.
                _dragStart = Cursor.Position;
                _boundsAtDragStart = Bounds;
                _dragEdges = EdgesAt(e.Location);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!_dragging)
            {
                var edges = EdgesAt(e.Location);
                // A corner shows the NW-SE arrow even for the top-right and bottom-left corners.
                Cursor = edges == AnchorStyles.None ? Cursors.SizeAll
                    : (edges & (AnchorStyles.Left | AnchorStyles.Right)) == 0 ? Cursors.SizeNS
                    : (edges & (AnchorStyles.Top | AnchorStyles.Bottom)) == 0 ? Cursors.SizeWE
                    : Cursors.SizeNWSE;
                return;
            }
            // Offsets are taken from the press, not from the last move, so each move recomputes
            // the bounds from the saved start.
            int dx = Cursor.Position.X - _dragStart.X, dy = Cursor.Position.Y - _dragStart.Y;
            var b = _boundsAtDragStart;
            if (_dragEdges == AnchorStyles.None)
            {
                Location = new Point(b.X + dx, b.Y + dy);
                return;
            }
            int left = b.Left, top = b.Top, right = b.Right, bottom = b.Bottom;
            // Each clamp keeps the minimum size: with left 100, right 200 and a minimum width of
            // 30, dragging the left edge by +90 stops at 170.
            if (_dragEdges.HasFlag(AnchorStyles.Left)) left = Math.Min(left + dx, right - MinimumSize.Width);
            if (_dragEdges.HasFlag(AnchorStyles.Right)) right = Math.Max(right + dx, left + MinimumSize.Width);
            if (_dragEdges.HasFlag(AnchorStyles.Top)) top = Math.Min(top + dy, bottom - MinimumSize.Height);
            if (_dragEdges.HasFlag(AnchorStyles.Bottom)) bottom = Math.Max(bottom + dy, top + MinimumSize.Height);
            Bounds = Rectangle.FromLTRB(left, top, right, bottom);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Releasing any mouse button ends the drag.
            _dragging = false;
        }
    }
}
