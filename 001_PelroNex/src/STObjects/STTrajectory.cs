/*
 * A time-ordered list of spatio-temporal points. Each consecutive pair becomes a segment, indexed
 * in two quadtrees: one by spatial envelope and one by time span. Add keeps timestamps strictly
 * increasing and is the only path that fills both trees. Lookups by time, by nearest position and
 * by heading from a fitted arc all query those segments. The speed-filtering overload drops points
 * that move too fast from the last kept point, and FromFile applies it when loading.
 */
using PelroNex.GeometryObjects;
using NetTopologySuite.Geometries;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PelroNex.STObjects
{
    public class STTrajectory : List<STPoint>
    {
        public double Meters2PointUnits { get; set; } = 1.0 / 270000;

        /// <summary>
        /// The last point accepted by Add; it serves both for the ordering check and as the start
        /// of the next segment.
        /// </summary>
        private STPoint lastpoint = null;

        private const Double tolerance = 0.00001;
        public const double MaxSpeedInDegreesPerSecond = 0.0005;
        /// <summary>
        /// Time index: each envelope spans the segment's start-to-end ticks on X with Y fixed at 0,
        /// so time queries use a zero-height envelope at the same Y.
        /// </summary>
        NetTopologySuite.Index.Quadtree.Quadtree<STSegment> temporalTree = new NetTopologySuite.Index.Quadtree.Quadtree<STSegment>();
        NetTopologySuite.Index.Quadtree.Quadtree<STSegment> quadtree = new NetTopologySuite.Index.Quadtree.Quadtree<STSegment>();

        public STTrajectory(IList<STPoint> points)
        {
            // Sorting first lets unordered input pass Add's ordering check, but two points with
            // equal times still throw.
            points.OrderBy(x => x.DateTime).ToList().ForEach(x => Add(x));
        }
        public STTrajectory(IList<STPoint> points, double maxSpeed)
        {
            points.OrderBy(x => x.DateTime).ToList().ForEach(x => Add(x, maxSpeed));
        }
        public STTrajectory()
        {
        }

        public DateTime MinDate => this.First().DateTime;
        public DateTime MaxDate => this.Last().DateTime;

        /// <summary>
        /// Hides List.Add, so adding through a List&lt;STPoint&gt; or IList reference skips the
        /// ordering check and the indexes.
        /// </summary>
        public new void Add(STPoint point)
        {
            // Equal ticks are rejected as well as earlier ones, so no segment has zero duration.
            if ((lastpoint != null) && (!(point.DateTime.Ticks > lastpoint.DateTime.Ticks))) //STPoint duplicates
                throw new Exception("Max time greater than added time");

            base.Add(point);
            if (lastpoint != null)
            {
                STSegment seg = new STSegment(lastpoint, point);
                quadtree.Insert(new NetTopologySuite.Geometries.Envelope(seg.P0, seg.P1), seg);
                temporalTree.Insert(new NetTopologySuite.Geometries.Envelope(seg.P0.DateTime.Ticks, seg.P1.DateTime.Ticks, 0, 0), seg);
            }
            lastpoint = point;

        }

        /// <summary>
        /// The half-open filter P0 ≤ t &lt; P1 picks one candidate segment. A time equal to the
        /// last point's time therefore matches none and returns null rather than throwing. The yaw
        /// of a found point is replaced by the negated arc azimuth in degrees.
        /// </summary>
        public STPoint GetSTPoint(DateTime dateTime, bool calculateYaw = true)
        {
            IList<STSegment> res = temporalTree.Query(new NetTopologySuite.Geometries.Envelope(dateTime.Ticks, dateTime.Ticks, 0, 0));

            if (res.Any())
            {
                var seg = res.FirstOrDefault(x => x.P0.DateTime <= dateTime && x.P1.DateTime > dateTime);
                var point = seg?.GetSTPoint(dateTime);
                // With fewer than three points there is no arc, and the interpolated yaw is kept.
                if (point != null && calculateYaw)
                    point.Yaw = -GetAzimuth(point, Meters2PointUnits * 3).Item1?.GetValue(AngleUnits.Degrees).Value ?? point.Yaw;
                return point;
            }
            else
            { throw new Exception("Datetime not on trajectory"); }
        }
        /// <summary>
        /// Keeps the candidate segment nearest the coordinate and interpolates at the fraction of
        /// its length where the nearest point lies. Example: a nearest point 3 units from P0 on a
        /// 12-unit segment gives ratio 0.25. It returns null if the tree yields no segment.
        /// </summary>
        public STPoint GetClosestSTPoint(NetTopologySuite.Geometries.Coordinate coordinate)
        {
            var segments = quadtree.Query(new NetTopologySuite.Geometries.Envelope(coordinate, coordinate));
            var p = new GeometryFactory().CreatePoint(coordinate);
            double mindist = Double.MaxValue;
            STPoint closestpoint = null;
            foreach (var seg in segments)
            {
                var dist = new NetTopologySuite.Operation.Distance.DistanceOp(seg.ToLineString(), p);
                var cdist = seg.Distance(coordinate);

                if (cdist < mindist)
                {
                    var np = dist.NearestPoints().First();
                    mindist = cdist;
                    double ratio = np.Distance(seg.P0) / seg.Length;
                    closestpoint = seg.PointAlong(ratio);
                }
            }
            return closestpoint;
        }
        /// <summary>
        /// Returns the tangent heading at the coordinate, taken from a circular arc fitted to
        /// nearby points, and the RMS distance of those points from the arc's circle. Fewer than
        /// three points give (null, 0).
        /// </summary>
        public (Angle, double) GetAzimuth(NetTopologySuite.Geometries.Coordinate coordinate, double arcMinimumLength = 0)
        {
            if (this.Count < 3) return (null, 0);

            var segments = quadtree.Query(new NetTopologySuite.Geometries.Envelope(coordinate, coordinate));
            var p = new GeometryFactory().CreatePoint(coordinate);
            double mindist = Double.MaxValue;
            STPoint closestpoint = null;
            foreach (var seg in segments)
            {
                var dist = new NetTopologySuite.Operation.Distance.DistanceOp(seg.ToLineString(), p);
                var cdist = seg.Distance(coordinate);

                if (cdist < mindist)
                {
                    var np = dist.NearestPoints()?.FirstOrDefault();
                    if (np != null)
                    {
                        mindist = cdist;
                        double ratio = np.Distance(seg.P0) / seg.Length;
                        // Snaps to the nearer vertex of the closest segment, so the arc window can
                        // grow from a list index.
                        if (ratio < 0.5) closestpoint = seg.P0; else closestpoint = seg.P1;
                    }
                }
            }

            var closestind = this.IndexOf(closestpoint);
            var arcFirstStart = closestind;
            var arcFirstEnd = closestind;
            STPoint[] points = new STPoint[this.Count];
            this.CopyTo(points);

            //arc start
            Arc arc = null;

            // Grows the window backwards until it spans at least three points. With a nonzero
            // minimum length, the arc must also exceed it, and p1 and p2 must be more than half of
            // it apart. Growth stops at the list start. Example: index 5 with no minimum ends at
            // points 3–5.
            do
            {
                if (arcFirstStart > 0) arcFirstStart--;
                if (arcFirstEnd - arcFirstStart >= 2)
                    arc = new Arc(points.Skip(arcFirstStart).Take(arcFirstEnd - arcFirstStart + 1));

            } while (
            (arcFirstStart > 0) &&
            ((arcFirstEnd - arcFirstStart < 2) || ((arcMinimumLength != 0) && (!(arc.Length > arcMinimumLength) || !(arc.p1.Distance(arc.p2) > arcMinimumLength / 2)))) &&
            (arcFirstStart != 0 || arcFirstEnd != this.Count - 1));

            // Widens both ends by one per pass, checking p2 to p3 instead, and runs at least once.
            // In the example above the window becomes points 2–6 if point 6 exists.
            do
            {
                if (arcFirstStart > 0) arcFirstStart--;
                if (arcFirstEnd < this.Count - 1) arcFirstEnd++;
                if (arcFirstEnd - arcFirstStart >= 2)
                    arc = new Arc(points.Skip(arcFirstStart).Take(arcFirstEnd - arcFirstStart + 1));
            } while (
                (arcFirstEnd < this.Count - 1) &&
                ((arcFirstEnd - arcFirstStart < 2) || ((arcMinimumLength != 0) && (!(arc.Length > arcMinimumLength) || !(arc.p2.Distance(arc.p3) > arcMinimumLength / 2))))
                && (arcFirstStart != 0 || arcFirstEnd != this.Count - 1));

            // Adding a quarter turn to the center-to-point angle gives the tangent; the arc's
            // orientation picks the sign.
            int ccw = arc.CCW ? -1 : 1;

            // Squared radial misfit of each point in the final window; the square root of the mean
            // is the second return value.
            List<double> averages = new List<double>();
            for (int i = arcFirstStart; i <= arcFirstEnd; i++)
                averages.Add(Math.Pow(this[i].Distance(arc.Center) - arc.Radius, 2));


            var azimuth = new Angle(arc.Center, coordinate) + ccw * Math.PI / 2;
            return (azimuth, Math.Sqrt(averages.Average()));
        }
        /// <summary>
        /// Writes one point per line in its string form, overwriting the file; FromFile reads that
        /// form back.
        /// </summary>
        public void Save(string filename)
        {
            using (StreamWriter sw = new StreamWriter(filename, false))
            {
                foreach (var v in this)
                {
                    sw.WriteLine(v.ToString());
                }
                sw.Close();
            }

        }
        public void SaveLinestring(string filename)
        {
            using (StreamWriter sw = new StreamWriter(filename, false))
            {
                sw.WriteLine(this.ToLineString().AsText());
                sw.Close();
            }
        }
        /// <summary>
        /// Lines for which STPoint.FromString returns null are skipped. The speed-filtering
        /// constructor then drops points faster than MaxSpeedInDegreesPerSecond from the last kept
        /// point.
        /// </summary>
        public static STTrajectory FromFile(string fileName)
        {
            StreamReader sr = new StreamReader(fileName);
            List<STPoint> points = new List<STPoint>();
            do
            {
                var v = STPoint.FromString(sr.ReadLine());
                if (v != null)
                    points.Add(v);
            } while (!sr.EndOfStream);
            sr.Close();
            return new STTrajectory(points, MaxSpeedInDegreesPerSecond);
        }

        public LineString ToLineString()
        {
            return new LineString(this.Select(x => x as NetTopologySuite.Geometries.Coordinate).ToArray());
        }

        public IEnumerable<LineString> ToLineStrings(int partition)
        {
            return this.Select(x => x as NetTopologySuite.Geometries.Coordinate).ToList().PartitionWithOverlap(partition, 1).Select(x => new LineString(x.ToArray()));
        }
        /// <summary>
        /// The first point is always kept. Later points are kept only if the segment from the last
        /// kept point has Speed ≤ maxSpeed. A rejected point is not remembered, so the next one is
        /// measured from the same point. Returns whether the point was kept.
        /// </summary>
        public bool Add(STPoint point, double maxSpeed)
        {
            if (this.Count == 0)
            {
                Add(point);
                return true;
            }
            STSegment seg = new STSegment(lastpoint, point);
            if (seg.Speed <= maxSpeed)
            { Add(point); return true; }
            return false;
        }
    }
}
