// Stand-in for the drawing types of the maker's Geonoesis WinForms library, which cannot be had.
// A replacement written from the callers: only the members they use.
using System.Drawing;

namespace Geonoesis.WinForm.Drawing
{
    /// <summary>A marker in picture coordinates, drawn with its icon or a plain cross.</summary>
    public class Point
    {
        public Point(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public PointF PointF => new PointF(X, Y);
        public string Name { get; set; }
        public Icon Icon { get; set; }
        /// <summary>A locked point cannot be dragged.</summary>
        public bool IsLocked { get; set; }
    }

    /// <summary>A segment in picture coordinates, drawn with its pen and its label beside it.</summary>
    public class Line
    {
        public PointF StartPoint { get; set; }
        public PointF EndPoint { get; set; }
        public string Label { get; set; }
        public Pen Pen { get; set; }
    }
}
