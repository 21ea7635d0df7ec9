// Stand-in for the zoomable picture control of the maker's Geonoesis WinForms library, which cannot
// be had. A replacement written from the callers: it shows an image scaled and offset, draws Lines
// and Points in picture coordinates, zooms with the wheel, pans with the middle button and lets the
// left button drag unlocked points.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using GPoint = Geonoesis.WinForm.Drawing.Point;
using GLine = Geonoesis.WinForm.Drawing.Line;

namespace Geonoesis.WinForm.Controls
{
    public delegate void PointsChangedEventHandler(object sender, EventArgs e, GPoint point);

    public class ZoomablePictureBox : Control
    {
        /// <summary>X, Y: picture coordinates of the view's top-left corner; Zoom: view pixels per picture pixel.</summary>
        public class ZoomInfoClass
        {
            public ZoomInfoClass(int x, int y, float zoom)
            {
                X = x;
                Y = y;
                Zoom = zoom;
            }
            public int X { get; }
            public int Y { get; }
            public float Zoom { get; }
        }

        public class ZoomChangedEvenArgs : EventArgs
        {
            public ZoomChangedEvenArgs(ZoomInfoClass zoomInfo) => ZoomInfo = zoomInfo;
            public ZoomInfoClass ZoomInfo { get; }
        }

        const float HitRadius = 5;
        Image image;
        List<GPoint> points = new List<GPoint>();
        ZoomInfoClass zoomInfo = new ZoomInfoClass(0, 0, 1);
        System.Drawing.Point? panStart;
        ZoomInfoClass panStartZoom;
        GPoint dragged;
        bool dragMoved;

        public event PointsChangedEventHandler PointsChanging;
        public event PointsChangedEventHandler PointsChanged;
        public event EventHandler<ZoomChangedEvenArgs> ZoomChanged;

        public ZoomablePictureBox()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
                | ControlStyles.UserPaint | ControlStyles.Selectable, true);
            BackColor = Color.DimGray;
        }

        /// <summary>Setting it does not dispose the old image; a first image or one of another size is fitted to the view.</summary>
        public Image Image
        {
            get => image;
            set
            {
                var refit = value != null && (image == null || image.Size != value.Size);
                image = value;
                if (refit) ZoomAll();
                Invalidate();
            }
        }

        public List<GLine> Lines { get; } = new List<GLine>();

        /// <summary>Null means none.</summary>
        public List<GPoint> Points
        {
            get => points;
            set { points = value ?? new List<GPoint>(); Invalidate(); }
        }

        /// <summary>Setting it applies and repaints; it does not raise ZoomChanged.</summary>
        public ZoomInfoClass ZoomInfo
        {
            get => zoomInfo;
            set { zoomInfo = value; Invalidate(); }
        }

        public PointF CurrentViewToPicture(int x, int y) => new PointF(zoomInfo.X + x / zoomInfo.Zoom, zoomInfo.Y + y / zoomInfo.Zoom);

        PointF PictureToView(PointF p) => new PointF((p.X - zoomInfo.X) * zoomInfo.Zoom, (p.Y - zoomInfo.Y) * zoomInfo.Zoom);

        /// <summary>Centres the view on a picture position at the given zoom.</summary>
        public void ZoomTo(PointF pictureCentre, float zoom)
        {
            ZoomInfo = new ZoomInfoClass((int)Math.Round(pictureCentre.X - Width / 2f / zoom), (int)Math.Round(pictureCentre.Y - Height / 2f / zoom), zoom);
        }

        /// <summary>Fits the whole image into the view, anchored at its top-left corner.</summary>
        public void ZoomAll()
        {
            var zoom = image == null || Width == 0 || Height == 0 ? 1f
                : Math.Min((float)Width / image.Width, (float)Height / image.Height);
            ZoomInfo = new ZoomInfoClass(0, 0, zoom);
        }

        void UserZoom(ZoomInfoClass info)
        {
            ZoomInfo = info;
            ZoomChanged?.Invoke(this, new ZoomChangedEvenArgs(info));
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            Focus();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            var at = CurrentViewToPicture(e.X, e.Y);
            var zoom = e.Delta > 0 ? zoomInfo.Zoom * 1.25f : zoomInfo.Zoom / 1.25f;
            UserZoom(new ZoomInfoClass((int)Math.Round(at.X - e.X / zoom), (int)Math.Round(at.Y - e.Y / zoom), zoom));
            base.OnMouseWheel(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            if (e.Button == MouseButtons.Middle)
            {
                panStart = e.Location;
                panStartZoom = zoomInfo;
            }
            else if (e.Button == MouseButtons.Left)
            {
                var at = CurrentViewToPicture(e.X, e.Y);
                var radius = HitRadius / zoomInfo.Zoom;
                dragged = points.LastOrDefault(p => p != null && !p.IsLocked && Math.Abs(p.X - at.X) < radius && Math.Abs(p.Y - at.Y) < radius);
                dragMoved = false;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (panStart.HasValue)
            {
                ZoomInfo = new ZoomInfoClass((int)Math.Round(panStartZoom.X - (e.X - panStart.Value.X) / panStartZoom.Zoom),
                    (int)Math.Round(panStartZoom.Y - (e.Y - panStart.Value.Y) / panStartZoom.Zoom), panStartZoom.Zoom);
            }
            else if (dragged != null && e.Button == MouseButtons.Left)
            {
                if (!dragMoved)
                {
                    dragMoved = true;
                    PointsChanging?.Invoke(this, EventArgs.Empty, dragged);
                }
                var at = CurrentViewToPicture(e.X, e.Y);
                dragged.X = at.X;
                dragged.Y = at.Y;
                Invalidate();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Middle && panStart.HasValue)
            {
                panStart = null;
                UserZoom(zoomInfo);
            }
            else if (e.Button == MouseButtons.Left && dragged != null)
            {
                var point = dragged;
                dragged = null;
                if (dragMoved) PointsChanged?.Invoke(this, EventArgs.Empty, point);
            }
            base.OnMouseUp(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(BackColor);
            if (image != null)
            {
                g.InterpolationMode = zoomInfo.Zoom > 1 ? InterpolationMode.NearestNeighbor : InterpolationMode.Bilinear;
                g.PixelOffsetMode = PixelOffsetMode.Half;
                var topLeft = PictureToView(PointF.Empty);
                g.DrawImage(image, new RectangleF(topLeft.X, topLeft.Y, image.Width * zoomInfo.Zoom, image.Height * zoomInfo.Zoom));
            }
            foreach (var line in Lines.Where(l => l != null))
            {
                var pen = line.Pen ?? System.Drawing.Pens.Yellow;
                var start = PictureToView(line.StartPoint);
                var end = PictureToView(line.EndPoint);
                g.DrawLine(pen, start, end);
                if (!string.IsNullOrEmpty(line.Label))
                    using (var brush = new SolidBrush(pen.Color))
                        g.DrawString(line.Label, Font, brush, Math.Min(start.X, end.X), Math.Max(start.Y, end.Y) + 2);
            }
            foreach (var point in points.Where(p => p != null))
            {
                var at = PictureToView(point.PointF);
                if (point.Icon != null)
                    g.DrawIcon(point.Icon, new Rectangle((int)at.X - point.Icon.Width / 2, (int)at.Y - point.Icon.Height / 2, point.Icon.Width, point.Icon.Height));
                else
                {
                    g.DrawLine(System.Drawing.Pens.Red, at.X - 4, at.Y, at.X + 4, at.Y);
                    g.DrawLine(System.Drawing.Pens.Red, at.X, at.Y - 4, at.X, at.Y + 4);
                }
            }
            base.OnPaint(e);
        }
    }
}
