namespace SharpLabelImage.Components
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Linq;
    /// <summary>
    /// Tag class. Could be frame, square or rectangle.
    /// </summary>
    public class Tag : IDisposable
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Tag"/> is visible or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        public bool Visible { get; set; } = true;

        /// <summary>
        /// Gets or sets the name of the tag [label].
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Gets the line pen.
        /// </summary>
        /// <value>
        /// The line pen.
        /// </value>
        private Pen LinePen { get => new Pen(Color.Red); }
        /// <summary>
        /// Gets or sets the upper left point.
        /// </summary>
        /// <value>
        /// The upper left.
        /// </value>
        private PointF UpperLeft { get; set; } = new PointF(0f, 0f);
        /// <summary>
        /// Gets the upper right point.
        /// </summary>
        /// <value>
        /// The upper right.
        /// </value>
        private PointF UpperRight { get => new PointF(BottomRight.X, UpperLeft.Y); }
        /// <summary>
        /// Gets or sets the bottom right point.
        /// </summary>
        /// <value>
        /// The bottom right.
        /// </value>
        private PointF BottomRight { get; set; } = new PointF(0f, 0f);
        /// <summary>
        /// Gets the bottom left point.
        /// </summary>
        /// <value>
        /// The bottom left.
        /// </value>
        private PointF BottomLeft { get => new PointF(UpperLeft.X, BottomRight.Y); }

        /// <summary>
        /// Gets the border rectangle.
        /// </summary>
        /// <value>
        /// The border rectangle.
        /// </value>
        public RectangleF BorderRectangle
        {
            get
            {
                // The corners are normalized, so width and height are never negative. UpperLeft
                // (50,40) with BottomRight (10,20) gives the rectangle (10,20,40,20).
                var (right, bottom, left, top) = TrueCorners;
                var rectWidth = Math.Abs(right - left);
                var rectHeight = Math.Abs(bottom - top);
                return new RectangleF(left, top, rectWidth, rectHeight);
            }
        }
        /// <summary>
        /// Gets the true corners.
        /// </summary>
        /// <value>
        /// The true corners.
        /// </value>
        public(float right, float bottom, float left, float top) TrueCorners
        {
            get
            {
                // The two derived corners add no new extremes. The result is the min and max of
                // the two stored points.
                var corners = new List<PointF>() { UpperLeft, UpperRight, BottomRight, BottomLeft };
                return (corners.Max(p => p.X), corners.Max(p => p.Y), (corners.Min(p => p.X)), (corners.Min(p => p.Y)));
            }
        }
        /// <summary>
        /// Gets the thumb nail.
        /// </summary>
        /// <value>
        /// The thumb nail.
        /// </value>
        public Bitmap ThumbNail { get; private set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="Tag" /> class.
        /// </summary>
        /// <param name="upperLeft">The upper left.</param>
        /// <param name="bottomRight">The bottom right.</param>
        /// <param name="name">The name.</param>
        public Tag(PointF upperLeft, PointF bottomRight, string name)
        {
            // The points are stored as given and may be inverted. Readers use TrueCorners to order
            // them.
            UpperLeft = upperLeft;
            BottomRight = bottomRight;
            Name = name;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Tag"/> class.
        /// </summary>
        /// <param name="upperLeft">The upper left.</param>
        public Tag(PointF upperLeft)
        {
            // BottomRight stays at (0,0) until ResizeBasedOn(p) sets it while the new tag is
            // dragged.
            UpperLeft = upperLeft;
        }
        /// <summary>
        /// Determines whether a point is on left surface of the rectangle.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <param name="rec">The rec.</param>
        /// <returns>
        ///   <c>true</c> if [is on left] [the specified p]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsOnLeft(PointF p, RectangleF rec) =>
            Math.Abs(rec.Left - (int)p.X) < 5 && p.Y < rec.Bottom && p.Y > rec.Top;
        /// <summary>
        /// Determines whether a point is on right surface of the rectangle.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <param name="rec">The rec.</param>
        /// <returns>
        ///   <c>true</c> if [is on right] [the specified p]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsOnRight(PointF p, RectangleF rec) =>
            (Math.Abs(rec.Right - (int)p.X) < 5) && p.Y < rec.Bottom && p.Y > rec.Top;
        /// <summary>
        /// Determineswhether a point is on the top of the rectangle.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <param name="rec">The rec.</param>
        /// <returns>
        ///   <c>true</c> if [is on top] [the specified p]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsOnTop(PointF p, RectangleF rec) =>
            (Math.Abs(rec.Top - (int)p.Y) < 5) && p.X < rec.Right && p.X > rec.Left;

        /// <summary>
        /// Determines whether a point is on bottom of the rectangle.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <param name="rec">The rec.</param>
        /// <returns>
        ///   <c>true</c> if [is on bottom] [the specified p]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsOnBottom(PointF p, RectangleF rec) =>
            (Math.Abs(rec.Bottom - (int)p.Y) < 5) && p.X < rec.Right && p.X > rec.Left;

        /// <summary>
        /// Crops the specified rectangle on the bitmap.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        /// <param name="rec">The rec.</param>
        private Bitmap Crop(Bitmap bitmap, RectangleF rec)
        {
            // A negative width or height is flipped to start from the far edge. X=100 with
            // Width=-30 becomes X=70 with Width=30.
            var cropArea = new RectangleF(rec.X, rec.Y, rec.Width, rec.Height);
            if (cropArea.Width < 0)
            {
                //snag from canvas position
                cropArea.X += cropArea.Width;
                cropArea.Width = Math.Abs(cropArea.Width);
            }
            if (cropArea.Height < 0)
            {
                //snag from canvas position
                cropArea.Y += cropArea.Height;
                cropArea.Height = Math.Abs(cropArea.Height);
            }
            // The area is clipped to the bitmap. X=-10, Width=50 on a 30-pixel-wide image gives
            // x=0 and width=min(40,30)-0=30.
            var x = Math.Max(cropArea.X, 0);
            var y = Math.Max(cropArea.Y, 0);
            var width = Math.Min(cropArea.Right, bitmap.Width) - Math.Max(cropArea.X, 0);
            var height = Math.Min(cropArea.Bottom, bitmap.Height) - Math.Max(cropArea.Y, 0);
            cropArea = new RectangleF(x, y, width, height);
            // An area that lies wholly outside the image gives a width or height of zero or less,
            // and Clone then throws. SetThumbnail catches that.
            return bitmap.Clone(cropArea, bitmap.PixelFormat);
        }
        /// <summary>
        /// Gets 4 line borders of the tag.
        /// </summary>
        /// <returns></returns>
        public List<TagBorder> GetBorderLines()
        {
            // Each border gets its own new Pen. Only the bottom edge carries the name, so the
            // label is drawn once.
            TagBorder ConstructLine(PointF start, PointF end, string label) =>
                new TagBorder(this) { StartPoint = start, EndPoint = end, Label = label, Pen = LinePen };
            return new List<TagBorder>() {
                ConstructLine(UpperLeft, UpperRight, ""),
                ConstructLine(UpperRight, BottomRight, ""),
                ConstructLine(BottomRight, BottomLeft, Name),
                ConstructLine(BottomLeft, UpperLeft, "")
            };
        }

        /// <summary>
        /// Determines the cursor position during the cursor movement on the tagged area.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <param name="cursor">The cursor.</param>
        /// <returns></returns>
        internal CursorPosition GetCursorPosition(PointF p, out Cursor cursor)
        {
            var rectangle = BorderRectangle;
            CursorPosition position;
            // Edges are tested in the order left, right, top, bottom. The first match wins, so
            // near a corner a side edge beats top or bottom. On a tag under 10 pixels wide, left
            // beats right.
            if (!Visible) // invisible tags are rendered non-sensitive to mouse movements, not highliting at all.
            {
                cursor = Cursors.Default;
                position = CursorPosition.IsAway;
            }
            else if (IsOnLeft(p, rectangle))
            {
                cursor = Cursors.SizeWE;
                position = CursorPosition.IsOnLeft;
            }
            else if (IsOnRight(p, rectangle))
            {
                cursor = Cursors.SizeWE;
                position = CursorPosition.IsOnRight;
            }
            else if (IsOnTop(p, rectangle))
            {
                cursor = Cursors.SizeNS;
                position = CursorPosition.IsOnTop;
            }
            else if (IsOnBottom(p, rectangle))
            {
                cursor = Cursors.SizeNS;
                position = CursorPosition.IsOnBottom;
            }
            else
            {
                cursor = Cursors.Default;
                position = CursorPosition.IsAway;
            }
            // A resize begun on this edge moves UpperLeft for the top or left edge and BottomRight for
            // the bottom or right edge, so a tag drawn toward the upper left gets its corners in that order.
            if (position != CursorPosition.IsAway)
            {
                var (right, bottom, left, top) = TrueCorners;
                UpperLeft = new PointF(left, top);
                BottomRight = new PointF(right, bottom);
            }

            return position;
        }
        /// <summary>
        /// Resize the border rectangle based on the given position.
        /// </summary>
        /// <param name="p">The update location.</param>
        /// <param name="position">The position.</param>
        internal void ResizeBasedOn(PointF p, CursorPosition position)
        {
            // The moved edge may cross the opposite one, for example when the top is dragged below
            // the bottom. TrueCorners absorbs the inversion on the next read.
            var (right, bottom, left, top) = TrueCorners;
            switch (position)
            {
                default:
                    break;
                case CursorPosition.IsOnTop:
                    UpperLeft = new PointF(left, p.Y);
                    break;
                case CursorPosition.IsOnBottom:
                    BottomRight = new PointF(right, p.Y);
                    break;
                case CursorPosition.IsOnLeft:
                    UpperLeft = new PointF(p.X, top);
                    break;
                case CursorPosition.IsOnRight:
                    BottomRight = new PointF(p.X, bottom);
                    break;
                case CursorPosition.IsAway:
                    break;
            }
        }
        /// <summary>
        /// Identofies whether the given point falls within the true corners of the rectangle.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <returns></returns>
        internal bool IsPointWithinBounds(PointF p)
        {
            // The bounds are inclusive and use ordered corners, so inverted tags are hit-tested
            // correctly.
            var (right, bottom, left, top) = TrueCorners;
            return p.X >= left && p.X <= right && p.Y >= top && p.Y <= bottom;
        }

        /// <summary>
        /// Resizes the border rectangle based on a given point.
        /// </summary>
        /// <param name="p">The p.</param>
        internal void ResizeBasedOn(PointF p)
        {
            // Used while a new tag is drawn. The point may lie on any side of UpperLeft.
            BottomRight = p;
        }

        /// <summary>
        /// Crop the area covered by tag borders on a given image to a hand nail.
        /// </summary>
        /// <param name="image">The image.</param>
        internal void SetThumbnail(Bitmap image)
        {
            try
            {
                // A null image leaves the current thumbnail in place.
                if (image != null)
                {
                    // The old thumbnail is released before it is replaced, so repeated calls do
                    // not leak bitmaps.
                    ThumbNail?.Dispose();
                    ThumbNail = Crop(image, BorderRectangle);
                }
            }
            catch
            {
                // A failed crop leaves no thumbnail, and saving it then writes nothing.
                ThumbNail = null;
            }
        }
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            ThumbNail?.Dispose();
            ThumbNail = null;
        }
    }
}
