using System.Collections.Generic;

namespace PelroNex.STObjects
{
    internal class STTrajectoryCombiner
    {
        public STTrajectory Ublox { get; private set; }
        public STTrajectory Ins { get; private set; }
        public STTrajectory PPK { get; private set; }

        /// <summary>
        /// Both files are read with the speed filter, so points with implausible jumps are gone
        /// before combining.
        /// </summary>
        public STTrajectoryCombiner(string gpsFile, string insFile)
        {
            Ublox = STTrajectory.FromFile(gpsFile);
            Ins = STTrajectory.FromFile(insFile);
        }

        public STTrajectory GetCombined()
        {
            List<STPoint> points = new List<STPoint>();
            foreach (var gpspoint in Ublox)
            {
                // The attitude goes onto a clone, so the satellite trajectory stays as read.
                var point = gpspoint.Clone();
                // Only satellite points inside the inertial time span get attitude (its last
                // instant ends no INS segment); the others keep their own values.
                if (gpspoint.DateTime < Ins.MaxDate && gpspoint.DateTime >= Ins.MinDate)
                {
                    var insPoint = Ins.GetSTPoint(gpspoint.DateTime, false);
                    point.Roll = insPoint.Roll;
                    point.Pitch = insPoint.Pitch;
                    point.Yaw = insPoint.Yaw;
                }
                points.Add(point);
            }
            return new STTrajectory(points, STTrajectory.MaxSpeedInDegreesPerSecond);
        }
    }
}
