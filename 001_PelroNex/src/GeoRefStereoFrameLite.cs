using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Geonoesis.Maps;
using PelroNex.Photogrammetry;
using SharpMap.Data;
using PelroNex.STObjects;

namespace PelroNex
{
    /// <summary>
    /// Holds the position, index, stereo points and camera geometry of a frame without the bitmaps.
    /// </summary>
    public class GeoRefStereoFrameLite
    {
        /// <summary>
        /// Gets the stpoint which is the position of the devices.
        /// </summary>
        public STPoint STPoint { get; private set; }

        /// <summary>
        /// The mixed list of points.
        /// </summary>
        public List<WorldStereoImagePoint> Points { get; internal set; } = new List<WorldStereoImagePoint>();

        /// <summary>
        /// A list of lines. Currently not used.
        /// The collection is empty.
        /// </summary>
        public List<WorldStereoImageLine> Lines { get; internal set; } = new List<WorldStereoImageLine>();

        /// <summary>
        /// Gets the left points in a typesafe manner.
        /// </summary>
        public List<WorldImagePoint> LeftPoints => Points.Select(x => x.LeftPoint).ToList();

        /// <summary>
        /// Gets the right points in a typesafe manner.
        /// </summary>
        public List<WorldImagePoint> RightPoints => Points.Select(x => x.RightPoint).ToList();

        /// <summary>
        /// Gets the exterior of the left camera.
        /// </summary>
        public Exterior? LeftExterior { get; set; }

        /// <summary>
        /// Gets the exterior of the right camera.
        /// </summary>
        public Exterior? RightExterior
        {
            // The right exterior is not stored. It is the left exterior plus Ring.Relative, so it
            // needs Ring whenever LeftExterior is set.
            get
            {
                if (LeftExterior == null)
                    return null;

                return LeftExterior + Ring.Relative;
            }
        }

        public RingOpenCV Ring;

        /// <summary>
        /// Gets a left td based camera.
        /// </summary>
        public Camera LeftCamera
        {
            get
            {
                if (LeftExterior == null)
                    return null;

                return new Camera(Ring.LeftInterior, LeftExterior.Value);
            }
        }

        /// <summary>
        /// Gets a right td based camera.
        /// </summary>
        public Camera RightCamera
        {
            get
            {
                // LeftExterior is checked here because RightExterior is null exactly when it is.
                if (LeftExterior == null)
                    return null;

                return new Camera(Ring.RightInterior, RightExterior.Value);
            }
        }

        /// <summary>
        /// Gets the index of the frame.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Gets the name for easy ref.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Initializes a new instance of the GeoRefStereoFrameLite class.
        /// </summary>
        /// <param name="point">
        /// The stpoint information. Note that this could also be null, if
        /// you just want to do undistortion or intrinsic work.
        /// </param>
        /// <param name="index">
        /// The index of the frame.
        /// </param>
        public GeoRefStereoFrameLite(STPoint point, int index) : this(point) => Index = index;

        /// <summary>
        /// Initializes a new instance of the GeoRefStereoFrameLite class.
        /// </summary>
        /// <param name="point">
        /// The stpoint information. Note that this could also be null, if
        /// you just want to do undistortion or intrinsic work.
        /// </param>
        public GeoRefStereoFrameLite(STPoint point)
        {
            STPoint = point;
        }

        /// <summary>
        /// Converts to a meaningful string such as "0;point-string".
        /// </summary>
        /// <returns>
        /// A point as string representation.
        /// </returns>
        public override string ToString()
        {
            // For example, index 3 gives "3;" followed by the point text, or just "3;" when
            // STPoint is null.
            return Index + ";" + STPoint;
        }

        /// <summary>
        /// Merges the left and right point together.
        /// This will use the world point for relation.
        /// Note that this is only working if the WorldPoint
        /// fields are set on the WorldImagePoint class.
        /// </summary>
        /// <param name="lpoints">
        /// The list of left points.
        /// </param>
        /// <param name="rpoints">
        /// The list of the right points.
        /// </param>
        /// <returns>
        /// The mixed list.
        /// </returns>
        [Obsolete]
        internal static List<WorldStereoImagePoint> MixLeftRight(List<WorldImagePoint> lpoints, List<WorldImagePoint> rpoints)
        {
            var retval = new List<WorldStereoImagePoint>();

            // Right coordinates start at 0 and are filled from the first right point with an equal
            // WorldPoint. Unmatched left points keep 0,0. Right points with no left partner are
            // dropped.
            retval.AddRange(lpoints?.Select(x => new WorldStereoImagePoint(x.X, x.Y, 0, 0, x.WorldPoint, x.PointType)) ?? Enumerable.Empty<WorldStereoImagePoint>());

            foreach (var p in retval)
            {
                var tmp = rpoints?.FirstOrDefault(x => x.WorldPoint == p.WorldPoint);
                if (tmp != null)
                {
                    p.RightX = tmp.X;
                    p.RightY = tmp.Y;
                }

            }

            return retval;
        }
    }
}
