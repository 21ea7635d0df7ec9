/*
 * Pairs video frames with a trajectory: the base video class supplies the images and point lists,
 * and each frame gets the trajectory point for its time. A frame can be requested by index, by
 * time, or by coordinate; a coordinate is resolved to the nearest trajectory point and then to
 * that point's time.
 */
using PelroNex.STObjects;
using System;

namespace PelroNex
{
    public class GeoRefAvi : TimeRefAvi, IDisposable
    {
        public GeoRefAvi(string videoFileName, STTrajectory trajectory) : base(videoFileName) 
        {
            Trajectory = trajectory;
        }

        public STTrajectory Trajectory { get; private set; }

        public GeoRefFrame GetFrame(DateTime dateTime)
        {
            // Snaps the time with the frame interval; the base lookup fills n with the frame index
            // used for the point list.
            var dt = dateTime.Floor(TimeSpanBetweenFrames);
            var stp = Trajectory.GetSTPoint(dt, true);
            int n = 0;
            return new GeoRefFrame(GetFrame(dt, ref n), stp, n, GetPoints(n));
        }

        public STPoint GetSTPoint(int n)
        {
            var time = GetDateTime(n);

            STPoint stp = null;
            try
            {
                // Lookup errors are swallowed, so a frame the trajectory cannot place gets a null
                // STPoint.
                stp = Trajectory.GetSTPoint(time, true);
            }
            catch(Exception)
            {
            }

            return stp;
        }

        public STPoint GetSTPoint(DateTime dateTime)
        {
            dateTime = dateTime.Floor(TimeSpanBetweenFrames);
            return Trajectory.GetSTPoint(dateTime, true);
        }

        public STPoint GetSTPoint(NetTopologySuite.Geometries.Coordinate coordinate)
        {
            // The closest point's time is looked up again, so the result lines up with a frame
            // time.
            var stp = Trajectory.GetClosestSTPoint(coordinate);
            if (!(stp is null))
                return GetSTPoint(stp.DateTime);

            return null;
        }

        public GeoRefFrame GetFrame(int n)
        {
            var stp = GetSTPoint(n);
            return new GeoRefFrame(base.GetFrame(n), stp, n, GetPoints(n));
        }

        public GeoRefFrame GetFrame(NetTopologySuite.Geometries.Coordinate coordinate)
        {
            var stp = Trajectory.GetClosestSTPoint(coordinate);
            if (!(stp is null))
                return GetFrame(stp.DateTime);

            return null;
        }
    }
}
