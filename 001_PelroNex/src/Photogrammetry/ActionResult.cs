/*
 * Result objects for photogrammetry operations. A shared base carries a status and an estimated
 * error, and each subclass adds the payload of one kind of operation. The setters are internal, so
 * only this assembly fills results in, and callers check Status before reading the payload.
 */
using NetTopologySuite.Geometries;
using System.Collections.Generic;
using System.Drawing;

namespace PelroNex.Photogrammetry
{
    public enum ActionStatusEnum { RuncateTemplate, TemplateNotfound, OK, NotEnoughPoints, NoConvergence };
    /// <summary>
    /// A result that is never set otherwise reads as OK with zero error. Payload properties keep
    /// their defaults (null, or an empty PointF) until they are assigned.
    /// </summary>
    public abstract class ActionResult
    {
        public ActionStatusEnum Status { get; internal set; } = ActionStatusEnum.OK;
        public double EstimatedError { get; internal set; } = 0;

    }
    public class MatchingResult : ActionResult
    {
        public PointF PointF { get; internal set; }
    }

    public class TemplateMatchingResult : ActionResult
    {
        public PointF Point { get; internal set; }
    }

    public class InteriorCalibrationResult : ActionResult
    {
        public InteriorOpenCV Interior { get; internal set; }
    }
    public class RelativeCalibrationResult : ActionResult
    {
        public RelativeOpenCV Relative { get; internal set; }
    }
    public class TriangulationOpenCVResult : ActionResult
    {
        public Coordinate Coordinate { get; internal set; }
        public PointF LeftReprojectedPointF { get; internal set; }
        public PointF RightReprojectedPointF { get; internal set; }
    }
    public class TriangulationResult : ActionResult
    {
        public Coordinate Coordinate { get; internal set; }
        public Coordinate WorldResiduals { get; internal set; }
        public List<PointF> ImageResiduals { get; internal set; }
    }
    public class ResectionOpenCVResult : ActionResult
    {
        public ExteriorOpenCV Exterior { get; internal set; }
    }
    public class ResectionResult : ActionResult
    {
        public Exterior Exterior { get; internal set; }
        public Exterior ExteriorErrors { get; internal set; }
    }
}
