using PelroNex.STObjects;
using System;
using System.Collections.Generic;

namespace PelroNex
{
    /// <summary>
    /// A frame positioned by the device's point.
    /// </summary>
    public interface IGeoRefFrame
    {
        STPoint STPoint { get; }
    }

    /// <summary>
    /// Stereo video timed by its frames and positioned by its trajectories.
    /// </summary>
    public interface IGeoRefStereoAvi
    {
        int NumOfFrames { get; }
        long Duration { get; }
        int FrameWidth { get; }
        int FrameHeight { get; }
        TimeSpan TimeSpanBetweenFrames { get; }
        DateTime StartDateTime { get; }
        DateTime EndDateTime { get; }
        List<STTrajectory> Trajectories { get; }
    }
}
