/*
 * An ordered polyline whose points each hold a world coordinate plus matching left and right image
 * points. Consecutive pairs form segments, which are drawn on either image of a stereo pair and
 * summed for the 3D length. The line converts to a LineString and round-trips through a
 * pipe-separated string.
 */
using Geonoesis.WinForm.Drawing;
using PelroNex.GeometryObjects;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PelroNex.Photogrammetry
{
    public class WorldStereoImageLine : List<WorldStereoImagePoint>
    {
        /// <summary>
        /// Appends the first point again only when the last world point differs from it in 3D. A
        /// second call therefore adds nothing, and an empty line stays unchanged.
        /// </summary>
        public void Close()
        {
            if (this.Count == 0)
                return;

            if (!this.Last().WorldPoint.Equals3D(this.First().WorldPoint))
            {
                this.Add(this.First());
            }
        }
        /// <summary>
        /// Produces Count−1 segments between consecutive left-image points, so fewer than two
        /// points yield an empty list; ToRightLines does the same on the right image.
        /// </summary>
        public List<Line> ToLeftLines(Pen pen)
        {
            var lines = new List<Line>();
            for (int i = 0; i < (this.Count - 1); i++)
            {
                lines.Add( new Line { StartPoint = this[i].LeftPoint.PointF, EndPoint = this[i + 1].LeftPoint.PointF, Pen=pen } );
            }
            return lines;
        }
        public List<Line> ToRightLines(Pen pen)
        {
            var lines = new List<Line>();
            for (int i = 0; i < (this.Count - 1); i++)
            {
                lines.Add(new Line { StartPoint = this[i].RightPoint.PointF, EndPoint = this[i + 1].RightPoint.PointF, Pen = pen });
            }
            return lines;
        }
        public LineString LineString
        {
            get
            {
                // A LineString needs at least two coordinates, so shorter lines return null.
                if (this.Count > 1)
                {
                    var linestr = this.Select(x => x.WorldPoint).ToArray();
                    return new LineString(linestr);
                }
                else
                    return null;
            }
        }
        /// <summary>
        /// Sums the 3D distances between consecutive world points; the result is zero for fewer
        /// than two points.
        /// </summary>
        public double Length3D
        {
            get
            {
                double length = 0;
                for (int i = 0; i < (this.Count - 1); i++)
                {
                    length += this[i].WorldPoint.Distance3D(this[i + 1].WorldPoint);
                }
                return length;
            }
        }

        public override string ToString() => string.Join("|", this.Select(x => x.ToString()));
        /// <summary>
        /// Empty entries are dropped, so doubled or trailing pipes add no points; the round trip
        /// holds only while a point's own text contains no pipe.
        /// </summary>
        public static WorldStereoImageLine FromString(string s)
        {
            string[] parts = s.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            WorldStereoImageLine line=new WorldStereoImageLine();
            foreach (var part in parts)
            {
                line.Add(WorldStereoImagePoint.FromString(part));
            }
            return line;
        }
    }
}
