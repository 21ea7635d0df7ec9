/*
 * Pairs two videos that share one trajectory: this object reads the left video and a second
 * GeoRefAvi reads the right one. Each GetFrame variant finds the left frame first, fetches the
 * right frame by the same index or time, and takes the trajectory point and index from the left.
 * The GetFrameLite variants return only trajectory data and load no images. GetFrame and
 * BaseFrameIndex hide rather than override, so a call through a GeoRefAvi reference reaches only
 * the left video.
 */
using PelroNex.STObjects;
using System;
using System.Collections.Generic;

namespace PelroNex
{
    public class GeoRefStereoAvi : GeoRefAvi, IGeoRefStereoAvi, IDisposable
    {
        private GeoRefAvi RightAvi;

        public GeoRefStereoAvi(string leftAviFileName, string rightAviFileName, STTrajectory trajectory) : base(leftAviFileName, trajectory)
        {
            // If the right video fails to open, the left one, already open, is released before the
            // error propagates.
            try { RightAvi = new GeoRefAvi(rightAviFileName, trajectory); }
            catch { base.Dispose(); throw; }
        }

        public new GeoRefStereoFrame GetFrame(int n)
        {
            var frame = base.GetFrame(n);
            var rightFrame = RightAvi.GetFrame(n);
            return new GeoRefStereoFrame(frame.Bitmap, rightFrame.Bitmap, frame.STPoint, n);
        }

        internal new int BaseFrameIndex
        {
            get
            {
                return base.BaseFrameIndex;
            }
            set
            {
                base.BaseFrameIndex = value;
                // Both videos get the same offset, which keeps left and right indices aligned.
                RightAvi.BaseFrameIndex = value;
            }
        }

        public new GeoRefStereoFrame GetFrame(DateTime dateTime)
        {
            var frame = base.GetFrame(dateTime);
            var rightFrame = RightAvi.GetFrame(dateTime);
            return new GeoRefStereoFrame(frame.Bitmap, rightFrame.Bitmap, frame.STPoint, frame.Index);
        }

        public new GeoRefStereoFrame GetFrame(NetTopologySuite.Geometries.Coordinate coordinate)
        {
            var frame = base.GetFrame(coordinate);
            if (frame == null)
                return null;

            // The right frame is looked up by the left frame's time rather than by coordinate, so
            // both images come from the same moment.
            var rightFrame = RightAvi.GetFrame(frame.STPoint.DateTime);
            return new GeoRefStereoFrame(frame.Bitmap, rightFrame.Bitmap, frame.STPoint, frame.Index);
        }

        public GeoRefStereoFrameLite GetFrameLite(int n)
            => new GeoRefStereoFrameLite(GetSTPoint(n), n);

        public GeoRefStereoFrameLite GetFrameLite(NetTopologySuite.Geometries.Coordinate coordinate)
        {
            var stp = GetSTPoint(coordinate);
            if (stp is null)
                return null;

            return new GeoRefStereoFrameLite(stp);
        }

        public GeoRefStereoFrameLite GetFrameLite(DateTime dateTime)
            => new GeoRefStereoFrameLite(GetSTPoint(dateTime));

        /// <summary>
        /// Releases both videos, also when called through a GeoRefAvi or IDisposable reference.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            RightAvi.Dispose();
        }

        /// <summary>
        /// Builds a new single-element list on each call.
        /// </summary>
        public List<STTrajectory> Trajectories => new List<STTrajectory>() { Trajectory };
    }
}
