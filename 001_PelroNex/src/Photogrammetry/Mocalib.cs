/*
 * Wraps the native mocalib library for camera calibration, resection, triangulation, coordinate
 * transformation, stereo matching, template matching and object detection. Most public methods
 * flatten managed point lists into parallel double arrays and call a native entry point that fills
 * output arrays or ref values. The results are packed into result objects, and several methods
 * also write reprojected positions back onto the input points. Stereo matching keeps the last
 * frame and ring in static fields, so the native matcher is initialised again only when they
 * change, and Match checks each match by running it forward and then backward. The detection model
 * is loaded from a settings folder when the class is first used, and Detect passes each
 * detection's box centre through Match to find its right-image position.
 */
using NetTopologySuite.Geometries;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace PelroNex.Photogrammetry
{
    public static class Mocalib
    {
        #region memebers
        [StructLayout(LayoutKind.Sequential)]
        public struct PhExterior
        {
            public double omega;
            public double phi;
            public double kappa;
            public double Xo;
            public double Yo;
            public double Zo;
        }
        [StructLayout(LayoutKind.Sequential)]
        public struct Absolute
        {
            public double omega;
            public double phi;
            public double kappa;
            public double Xo;
            public double Yo;
            public double Zo;
        }
        /// <summary>
        /// Ring that was given to mocalib_MatchPointInit last; MatchInternal compares it with
        /// Equals to decide whether the native matcher needs to be initialised again.
        /// </summary>
        private static RingOpenCV lastRing;
        /// <summary>
        /// Frame whose two bitmaps the native matcher holds; MatchInternal compares it by
        /// reference. Together with lastRing it records the single matching state shared by every
        /// call to Match.
        /// </summary>
        private static GeoRefStereoFrame lastframe;
        /// <summary>
        /// The detection model is loaded once, when the class is first used. The result is kept in
        /// detectionModelLoaded.
        /// </summary>
        private static bool detectionModelLoaded = AI_Init(Properties.Settings.Default.DetectionModelFolder);

        #endregion

        #region Extern function
        /// <summary>
        /// Returns a one-byte native bool (I1); without that attribute the return value would be
        /// marshalled as a four-byte BOOL. The five double arrays are filled by the native side and
        /// must each hold patternWidth * patternHeight entries.
        /// </summary>
        [DllImport("mocalib.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool mocalib_FindChessboardCorners(ref Calibration.ChessImage chimg, byte[] imgbytes, double[] xi, double[] yi, double[] xo, double[] yo, double[] zo);

        /// <summary>
        /// Returns a double that CalibrateCamera stores as EstimatedError. The io struct is passed
        /// by ref, so it carries the starting intrinsics in and the calibrated ones out, and the
        /// xi/yi arrays are read back afterwards as reprojected positions.
        /// </summary>
        [DllImport("mocalib.dll")]
        internal static extern double mocalib_CalibrateCamera(int imgWidth, int imgHeight, int numOfImg, int[] pntPerImg, double[] xi, double[] yi, double[] xo, double[] yo, double[] zo, ref InteriorOpenCV io);

        /// <summary>
        /// Stereo calibration used for RelativeCalibrationMethodEnum.FixedInterior; lio, rio and ro
        /// are all passed by ref and ro receives the relative orientation.
        /// </summary>
        [DllImport("mocalib.dll")]
        internal static extern double mocalib_CalibrateStereoRing(int imgWidth, int imgHeight, int numOfImg, int[] pntPerImg, double[] lxi, double[] lyi, double[] rxi, double[] ryi, double[] xo, double[] yo, double[] zo, ref InteriorOpenCV lio, ref InteriorOpenCV rio, ref RelativeOpenCV ro);

        /// <summary>
        /// Same signature as mocalib_CalibrateStereoRing; CalibrateStereoRig calls it for every
        /// method value other than FixedInterior.
        /// </summary>
        [DllImport("mocalib.dll")]
        internal static extern double mocalib_CalibrateStereoRing2(int imgWidth, int imgHeight, int numOfImg, int[] pntPerImg, double[] lxi, double[] lyi, double[] rxi, double[] ryi, double[] xo, double[] yo, double[] zo, ref InteriorOpenCV lio, ref InteriorOpenCV rio, ref RelativeOpenCV ro);

        /// <summary>
        /// This overload takes ExteriorOpenCV; the public one below takes Exterior, and overload
        /// resolution picks between them by the type of the eo argument. Both bind to the same
        /// native export, so both managed structs are handed to one native signature.
        /// </summary>
        [DllImport("mocalib.dll")]
        internal static extern double mocalib_CameraExterior(int numOfPoints, double[] xi, double[] yi, double[] xo, double[] yo, double[] zo, ref InteriorOpenCV io, ref ExteriorOpenCV eo, double[] rx, double[] ry);

        /// <summary>
        /// Batch triangulation: each index i of xl, yl, xr and yr is one point pair, and the native
        /// side writes index i of xo, yo, zo and rpjerr.
        /// </summary>
        [DllImport("mocalib.dll")]
        internal static extern void mocalib_Triangulate(ref InteriorOpenCV lio, ref ExteriorOpenCV leo, ref InteriorOpenCV rio, ref ExteriorOpenCV reo, int numOfPoints, double[] xl, double[] yl, double[] xr, double[] yr, double[] xo, double[] yo, double[] zo, double[] rpjerr);

        /// <summary>
        /// Single-pair triangulation whose double return TriangulateOpenCV stores as
        /// EstimatedError.
        /// </summary>
        [DllImport("mocalib.dll")]
        internal static extern double mocalib_TriangulateSP(ref InteriorOpenCV lio, ref ExteriorOpenCV leo, ref InteriorOpenCV rio, ref ExteriorOpenCV reo, double xl, double yl, double xr, double yr, ref double xo, ref double yo, ref double zo);

        /// <summary>
        /// Projects object points into the image and fills the x and y arrays, which must be as
        /// long as numOfPoints.
        /// </summary>
        [DllImport("mocalib.dll")]
        internal static extern void mocalib_Reproject(ref InteriorOpenCV io, ref ExteriorOpenCV eo, int numOfPoints, double[] xo, double[] yo, double[] zo, double[] x, double[] y);

        [DllImport("mocalib.dll")]
        internal static extern void mocalib_AbsoluteSP(ref Exterior abs, double xm, double ym, double zm, ref double xo, ref double yo, ref double zo);

        [DllImport("mocalib.dll")]
        internal static extern void mocalib_Absolute(ref Exterior abs, int numOfPoints, double[] xm, double[] ym, double[] zm, double[] xo, double[] yo, double[] zo);

        [DllImport("mocalib.dll")]
        internal static extern void mocalib_StereoRingPlaneTest(ref InteriorOpenCV lio, ref InteriorOpenCV rio, ref RelativeOpenCV ro, int numOfPoints, double[] lx, double[] ly, double[] rx, double[] ry, double[] xo, double[] yo, double[] zo, double[] sigma, double[] dz);

        /// <summary>
        /// Multi-photo intersection: io and ex hold one entry per photo, and xi/yi hold that
        /// photo's image point. xo/yo/zo carry a start value in and the solution out, and
        /// so/sx/sy/sz receive the error terms.
        /// </summary>
        [DllImport("mocalib.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool mocalib_PhotogrammetricTriangulation(InteriorOpenCV[] io, Exterior[] ex, int numOfPhotos, double[] xi, double[] yi, ref double xo, ref double yo, ref double zo, ref double so, ref double sx, ref double sy, ref double sz);

        /// <summary>
        /// Iterative resection that refines ex in place, fills the per-point residual arrays rx/ry,
        /// and reports success as a one-byte bool.
        /// </summary>
        [DllImport("mocalib.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool mocalib_PhotogrammetricResection(ref InteriorOpenCV io, ref Exterior ex, int numOfPoints, double[] xi, double[] yi, double[] xo, double[] yo, double[] zo, double[] rx, double[] ry, ref double so, ref Exterior err);

        /// <summary>
        /// Hands both images and the stereo calibration to the native matcher, which keeps them for
        /// later mocalib_MatchPoint_LR and mocalib_MatchPoint_RL calls. Nothing on the managed side
        /// holds them apart from lastframe and lastRing.
        /// </summary>
        [DllImport("mocalib.dll")]
        internal static extern void mocalib_MatchPointInit(ref InteriorOpenCV lio, ref InteriorOpenCV rio, ref RelativeOpenCV ro, byte[] limgBytes, byte[] rimgBytes, int imgWidth, int imgHeight);

        /// <summary>
        /// Looks up the right-image point for a left-image point using the state set by
        /// mocalib_MatchPointInit; it returns false when no match is found.
        /// </summary>
        [DllImport("mocalib.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool mocalib_MatchPoint_LR(double xl, double yl, ref double xr, ref double yr);

        /// <summary>
        /// Reverse direction of mocalib_MatchPoint_LR: takes a right-image point and returns the
        /// left-image point through the ref values.
        /// </summary>
        [DllImport("mocalib.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool mocalib_MatchPoint_RL(double xr, double yr, ref double xl, ref double yl);

        [DllImport("mocalib.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool mocalib_TemplateMatch(byte[] limgBytes, byte[] rimgBytes, int imgWidth, int imgHeight, int xl, int yl, int sw, int sh, ref int xr, ref int yr);

        [DllImport("mocalib.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool mocalib_TemplateMatch2(byte[] tmplBytes, byte[] rimgBytes, int imgWidth, int imgHeight, int xl, int yl, int sw, int sh, ref int xr, ref int yr);

        [DllImport("mocalib.dll")]
        public static extern double mocalib_CameraExterior(int numOfPoints, double[] xi, double[] yi, double[] xo, double[] yo, double[] zo, ref InteriorOpenCV io, ref Exterior eo, double[] rx, double[] ry);

        [DllImport("mocalib.dll")]
        public static extern void mocalib_Triangulate(ref InteriorOpenCV lio, ref Exterior leo, ref InteriorOpenCV rio, ref Exterior reo, int numOfPoints, double[] xl, double[] yl, double[] xr, double[] yr, double[] xo, double[] yo, double[] zo, double[] rpjerr);

        [DllImport("mocalib.dll")]
        public static extern double mocalib_TriangulateSP(ref InteriorOpenCV lio, ref Exterior leo, ref InteriorOpenCV rio, ref Exterior reo, double xl, double yl, double xr, double yr, ref double xo, ref double yo, ref double zo);

        [DllImport("mocalib.dll")]
        public static extern void mocalib_Reproject(ref InteriorOpenCV io, ref Exterior eo, int numOfPoints, double[] xo, double[] yo, double[] zo, double[] x, double[] y);

        [DllImport("mocalib.dll")]
        public static extern void mocalib_AbsoluteSP(ref Absolute abs, double xm, double ym, double zm, ref double xo, ref double yo, ref double zo);

        [DllImport("mocalib.dll")]
        public static extern void mocalib_Absolute(ref Absolute abs, int numOfPoints, double[] xm, double[] ym, double[] zm, double[] xo, double[] yo, double[] zo);

        [DllImport("mocalib.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool mocalib_PhotogrammetricTriangulation(InteriorOpenCV[] io, PhExterior[] ex, int numOfPhotos, double[] xi, double[] yi, ref double xo, ref double yo, ref double zo, ref double so, ref double sx, ref double sy, ref double sz);

        [DllImport("mocalib.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool mocalib_PhotogrammetricResection(ref InteriorOpenCV io, ref PhExterior ex, int numOfPoints, double[] xi, double[] yi, double[] xo, double[] yo, double[] zo, double[] rx, double[] ry, ref double so, ref PhExterior err);

        [DllImport("mocalib.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool mocalib_TemplateMatch2(byte[] tmplBytes, int tmplWidth, int tmplHeight, byte[] imgBytes, int imgWidth, int imgHeight, int sw, int sh, ref int x, ref int y);

        [DllImport("mocalib.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool AI_Init([MarshalAs(UnmanagedType.LPStr)] string ModelPath);
        
        /// <summary>
        /// The caller allocates every output: classid and score with num_detections entries, and
        /// locations with four ints per detection.
        /// </summary>
        [DllImport("mocalib.dll")]
        public static extern void AI_Detect(byte[] imgBytes, int imgWidth, int imgHeight, int[] classid, float[] score, int[] locations, int num_detections);
        #endregion

        #region Public API

        /// <summary>
        /// Finds the corners of a chessboard with patternWidth by patternHeight inner corners and
        /// returns them as control points. It returns an empty list when the native search fails,
        /// so callers must check Count rather than null.
        /// </summary>
        public static List<WorldImagePoint> FindChessboardCorners(Calibration.ChessImage ChessImage, System.Drawing.Bitmap bitmap)
        {
            // The bitmap is converted to 32 bits per pixel first, so the native side always
            // receives the same pixel layout whatever the source format is.
            var imgbytes = FlirAvi.ConvertTo32bpp(bitmap).GetBitmapBytes();
            var n = ChessImage.patternWidth * ChessImage.patternHeight;
            var xi = new double[n];
            var yi = new double[n];
            var xo = new double[n];
            var yo = new double[n];
            var zo = new double[n];
            var retval = mocalib_FindChessboardCorners(ref ChessImage, imgbytes, xi, yi, xo, yo, zo);
            var results = new List<WorldImagePoint>();
            if (retval)
            {
                for (int i = 0; i < n; i++)
                    results.Add(new WorldImagePoint((float)xi[i], (float)yi[i], xo[i], yo[i], zo[i], PointTypeEnum.Control) { Name = i.ToString() });
            }
            return results;
        }


        /// <summary>
        /// Calibrates the interior orientation from the points of several chessboard images, taking
        /// the image size from the first image. The points are flattened image by image, so
        /// pntPerImg tells the native side where each image's run begins. Example: two images with
        /// 3 and 4 points give pntPerImg [3, 4] and arrays of length 7.
        /// </summary>
        public static InteriorCalibrationResult CalibrateCamera(List<Calibration.ChessImageClass> chessImages, InteriorOpenCV init)
        {
            var imgWidth = chessImages.First().Bitmap.Width;
            var imgHeight = chessImages.First().Bitmap.Height;
            var numOfImg = chessImages.Count;
            var pntPerImg = chessImages.Select(x => x.Points.Count).ToArray();
            var xi = chessImages.SelectMany(x => x.Points.Select(t => (double)t.X)).ToArray();
            var yi = chessImages.SelectMany(x => x.Points.Select(t => (double)t.Y)).ToArray();
            var xo = chessImages.SelectMany(x => x.Points.Select(t => t.WorldX)).ToArray();
            var yo = chessImages.SelectMany(x => x.Points.Select(t => t.WorldY)).ToArray();
            var zo = chessImages.SelectMany(x => x.Points.Select(t => t.WorldZ)).ToArray();

            // When any world point is off the Z = 0 plane and init holds no focal length or
            // principal point, the method returns NoConvergence without calling the native
            // library. A planar board, or a non-zero start value in init, goes ahead.
            if (zo.Any(x => x != 0) && init.cx == 0 && init.cy == 0 && init.fx == 0 && init.fy == 0)
            {
                return new InteriorCalibrationResult()
                {
                    Status = ActionStatusEnum.NoConvergence
                };
            }
            else
            {
                var retVal = mocalib_CalibrateCamera(imgWidth, imgHeight, numOfImg, pntPerImg, xi, yi, xo, yo, zo, ref init);
                // j walks the points in the same image-then-point order that SelectMany used to
                // build xi and yi. This keeps each point matched with its own reprojected value,
                // which the native call leaves in xi/yi.
                int j = 0;
                foreach (var cim in chessImages)
                {
                    foreach (var point in cim.Points)
                    {
                        point.ProjectedX = (float)xi[j];
                        point.ProjectedY = (float)yi[j];
                        j++;
                    }
                }

                return new InteriorCalibrationResult()
                {
                    Interior = init,
                    Status = ActionStatusEnum.OK,
                    EstimatedError = retVal
                };
            }
        }

        /// <summary>
        /// Calibrates the relative orientation of a stereo pair from paired chessboard images; lio
        /// and rio are passed through by ref, so the caller sees any changes the native call makes.
        /// The image size comes from the first left bitmap.
        /// </summary>
        public static RelativeCalibrationResult CalibrateStereoRig(List<Calibration.ChessImageTuple> chessImageTuples, ref InteriorOpenCV lio, ref InteriorOpenCV rio, RelativeCalibrationMethodEnum methodEnum)
        {
            var imgWidth = chessImageTuples.First().Left.Bitmap.Width;
            var imgHeight = chessImageTuples.First().Left.Bitmap.Height;
            var numOfImg = chessImageTuples.Count;
            foreach (var cim in chessImageTuples)
            {
                // Keeps only the corners whose Name appears in both images, sorted by Name, so
                // index k in the left list and index k in the right list are the same corner. The
                // left list is filtered first and the right list is then filtered against it.
                // Example: left {0,1,2} and right {1,2,3} both become {1,2}.
                cim.Left.Points = cim.Left.Points.Where(x => cim.Right.Points.Any(y => y.Name == x.Name)).OrderBy(x => x.Name).ToList();
                cim.Right.Points = cim.Right.Points.Where(x => cim.Left.Points.Any(y => y.Name == x.Name)).OrderBy(x => x.Name).ToList();
            }
            var pntPerImg = chessImageTuples.Select(x => x.Left.Points.Count()).ToArray();
            var xi = chessImageTuples.SelectMany(x => x.Left.Points.Select(t => (double)t.X)).ToArray();
            var yi = chessImageTuples.SelectMany(x => x.Left.Points.Select(t => (double)t.Y)).ToArray();
            var xj = chessImageTuples.SelectMany(x => x.Right.Points.Select(t => (double)t.X)).ToArray();
            var yj = chessImageTuples.SelectMany(x => x.Right.Points.Select(t => (double)t.Y)).ToArray();
            // World coordinates come only from the left points, which is enough because the two
            // lists now hold the same corners in the same order.
            var xo = chessImageTuples.SelectMany(x => x.Left.Points.Select(t => t.WorldX)).ToArray();
            var yo = chessImageTuples.SelectMany(x => x.Left.Points.Select(t => t.WorldY)).ToArray();
            var zo = chessImageTuples.SelectMany(x => x.Left.Points.Select(t => t.WorldZ)).ToArray();
            RelativeOpenCV ro = new RelativeOpenCV();
            var retVal = 0.0;
            if (methodEnum == RelativeCalibrationMethodEnum.FixedInterior)
                retVal = mocalib_CalibrateStereoRing(imgWidth, imgHeight, numOfImg, pntPerImg, xi, yi, xj, yj, xo, yo, zo, ref lio, ref rio, ref ro);
            else
                retVal = mocalib_CalibrateStereoRing2(imgWidth, imgHeight, numOfImg, pntPerImg, xi, yi, xj, yj, xo, yo, zo, ref lio, ref rio, ref ro);

            var result = new RelativeCalibrationResult()
            {
                Relative = ro,
                EstimatedError = retVal
            };

            int i = 0;
            foreach (var cim in chessImageTuples)
            {
                foreach (WorldImagePoint leftPoint in cim.Left.Points)
                {
                    // The right point is found at the left point's index, which relies on the name
                    // filtering and sorting above. i moves through xi/xj in the same flattened
                    // order the arrays were built in.
                    WorldImagePoint rightPoint = cim.Right.Points[cim.Left.Points.IndexOf(leftPoint)];
                    leftPoint.ProjectedX = (float)xi[i];
                    leftPoint.ProjectedY = (float)yi[i];
                    rightPoint.ProjectedX = (float)xj[i];
                    rightPoint.ProjectedY = (float)yj[i];
                    i++;
                }
            }
            return result;
        }

        /// <summary>
        /// Computes the exterior orientation from known world and image points with the interior
        /// held fixed. The native call fills rx/ry with residuals, and each point's
        /// ProjectedX/ProjectedY becomes its measured position plus that residual.
        /// </summary>
        public static ResectionOpenCVResult ResectionOpenCV(List<WorldImagePoint> points, InteriorOpenCV io)
        {
            var xi = points.Select(x => (double)x.X).ToArray();
            var yi = points.Select(x => (double)x.Y).ToArray();
            var xo = points.Select(x => x.WorldX).ToArray();
            var yo = points.Select(x => x.WorldY).ToArray();
            var zo = points.Select(x => x.WorldZ).ToArray();
            var rx = new double[xi.Length];
            var ry = new double[xi.Length];
            ExteriorOpenCV eo = new ExteriorOpenCV();
            var retVal = mocalib_CameraExterior(zo.Length, xi, yi, xo, yo, zo, ref io, ref eo, rx, ry);
            for (int i = 0; i < points.Count; i++)
            {
                points[i].ProjectedX = (float)(points[i].X + rx[i]);
                points[i].ProjectedY = (float)(points[i].Y + ry[i]);
            }
            return new ResectionOpenCVResult()
            {
                Exterior = eo,
                EstimatedError = retVal
            };
        }
        /// <summary>
        /// Refines initExterior iteratively by resection. On success the refined initExterior is
        /// returned with the standard error, the per-parameter errors and the residual-adjusted
        /// projections written onto the points. On failure the points are left unchanged and only
        /// NoConvergence is reported.
        /// </summary>
        public static ResectionResult Resection(List<WorldImagePoint> points, InteriorOpenCV io, Exterior initExterior)
        {
            var xi = points.Select(x => (double)x.X).ToArray();
            var yi = points.Select(x => (double)x.Y).ToArray();
            var xo = points.Select(x => x.WorldX).ToArray();
            var yo = points.Select(x => x.WorldY).ToArray();
            var zo = points.Select(x => x.WorldZ).ToArray();
            var rx = new double[xi.Length];
            var ry = new double[xi.Length];
            double retVal = 0;
            Exterior err = new Exterior();
            var result = mocalib_PhotogrammetricResection(ref io, ref initExterior, zo.Length, xi, yi, xo, yo, zo, rx, ry, ref retVal, ref err);
            if (result)
            {
                for (int i = 0; i < points.Count; i++)
                {
                    points[i].ProjectedX = (float)(points[i].X + rx[i]);
                    points[i].ProjectedY = (float)(points[i].Y + ry[i]);
                }

                return new ResectionResult()
                {
                    Exterior = initExterior,
                    EstimatedError = retVal,
                    ExteriorErrors = err,
                    Status = ActionStatusEnum.OK
                };
            }
            else
                return new ResectionResult()
                {
                    Status = ActionStatusEnum.NoConvergence
                };
        }

        /// <summary>
        /// Triangulates many point pairs in one native call. Item1 of each tuple is the left image
        /// point and Item2 the right, and the output list keeps the input order, each entry
        /// carrying its own reprojection error.
        /// </summary>
        public static List<TriangulationOpenCVResult> TriangulateOpenCV(CameraOpenCV leftCamera, CameraOpenCV rightCamera, List<Tuple<PointF, PointF>> Points)
        {
            var leftX = Points.Select(x => (double)x.Item1.X).ToArray();
            var leftY = Points.Select(x => (double)x.Item1.Y).ToArray();
            var rightX = Points.Select(x => (double)x.Item2.X).ToArray();
            var rightY = Points.Select(x => (double)x.Item2.Y).ToArray();
            var x0 = new double[Points.Count];
            var y0 = new double[Points.Count];
            var z0 = new double[Points.Count];
            var rpje = new double[Points.Count];

            mocalib_Triangulate(
                    ref leftCamera.Interior,
                    ref leftCamera.Exterior,
                    ref rightCamera.Interior,
                    ref rightCamera.Exterior,
                    Points.Count,
                    leftX,
                    leftY,
                    rightX,
                    rightY,
                    x0,
                    y0,
                    z0,
                    rpje);

            List<TriangulationOpenCVResult> results = new List<TriangulationOpenCVResult>();

            for (int i = 0; i < leftX.Length; i++)
            {
                results.Add(new TriangulationOpenCVResult()
                {
                    Coordinate = new CoordinateZ(x0[i], y0[i], z0[i]),
                    EstimatedError = rpje[i]
                });
            }
            return results;
        }

        /// <summary>
        /// Convenience overload that takes both cameras from the ring.
        /// </summary>
        public static TriangulationOpenCVResult TriangulateOpenCV(RingOpenCV ring, PointF leftPoint, PointF rightPoint)
        {
            return TriangulateOpenCV(ring.LeftCamera, ring.RightCamera, leftPoint, rightPoint);
        }

        /// <summary>
        /// Triangulates one point pair, then reprojects the result into both cameras so callers can
        /// compare the reprojected positions with the input points. EstimatedError is the native
        /// return value, not a distance computed here.
        /// </summary>
        public static TriangulationOpenCVResult TriangulateOpenCV(CameraOpenCV leftCamera, CameraOpenCV rightCamera, PointF leftPoint, PointF rightPoint)
        {
            var x0 = 0.0;
            var y0 = 0.0;
            var z0 = 0.0;

            var retval = mocalib_TriangulateSP(
                    ref leftCamera.Interior,
                    ref leftCamera.Exterior,
                    ref rightCamera.Interior,
                    ref rightCamera.Exterior,
                    leftPoint.X,
                    leftPoint.Y,
                    rightPoint.X,
                    rightPoint.Y,
                    ref x0,
                    ref y0,
                    ref z0);
            var objectPoint = new CoordinateZ(x0, y0, z0);
            var leftProjected = Reproject(leftCamera, new List<Coordinate>() { objectPoint }).First();
            var rightProjected = Reproject(rightCamera, new List<Coordinate>() { objectPoint }).First();

            return new TriangulationOpenCVResult()
            {
                Coordinate = new CoordinateZ(x0, y0, z0),
                EstimatedError = retval,
                LeftReprojectedPointF = leftProjected,
                RightReprojectedPointF = rightProjected
            };
        }

        /// <summary>
        /// Intersects rays from any number of photos, starting from init. cameras[i] must belong to
        /// Points[i], and a count mismatch throws before any native call.
        /// </summary>
        public static TriangulationResult Triangulate(Camera[] cameras, PointF[] Points, Coordinate init)
        {
            if (cameras.Count() != Points.Count())
            {
                throw new Exception("list counts must be identical");
            }
            else
            {
                // Parallel arrays: index i of io, ex, xi and yi all describe photo i.
                var io = cameras.Select(x => x.Interior).ToArray();
                var ex = cameras.Select(x => x.Exterior).ToArray();
                var xi = Points.Select(x => (double)x.X).ToArray();
                var yi = Points.Select(x => (double)x.Y).ToArray();
                double xo = init.X;
                double yo = init.Y;
                double zo = init.Z;
                double so = 0;
                double sx = 0;
                double sy = 0;
                double sz = 0;

                var result = mocalib_PhotogrammetricTriangulation(io, ex, io.Length, xi, yi, ref xo, ref yo, ref zo, ref so, ref sx, ref sy, ref sz);
                if (result)
                {
                    List<PointF> residuals = new List<PointF>();
                    var coordinate = new CoordinateZ(xo, yo, zo);
                    // Image residuals are computed here by reprojecting the solved point through
                    // each camera after converting its exterior to the OpenCV form. Each residual
                    // is reprojected minus measured; for example, reprojected (101, 50) and
                    // measured (100, 50.5) give (1, -0.5).
                    for (int i = 0; i < cameras.Count(); i++)
                    {
                        var cam = cameras[i];
                        var proj_Op = new CameraOpenCV(cam.Interior, cam.Exterior.ToExteriorOpenCV());
                        var reprojected = Reproject(proj_Op, new List<Coordinate>() { coordinate }).First();
                        residuals.Add(new PointF(reprojected.X - Points[i].X, reprojected.Y - Points[i].Y));
                    }
                    return new TriangulationResult()
                    {
                        Coordinate = new CoordinateZ(xo, yo, zo),
                        ImageResiduals = residuals,
                        WorldResiduals = new CoordinateZ(sx, sy, sz),
                        EstimatedError = so,
                        Status = ActionStatusEnum.OK
                    };
                }
                else
                {
                    return new TriangulationResult()
                    {
                        Status = ActionStatusEnum.NoConvergence
                    };
                }
            }
        }

        /// <summary>
        /// Projects world coordinates into one camera and returns image points in input order, one
        /// per coordinate; an empty list gives an empty result.
        /// </summary>
        public static List<PointF> Reproject(CameraOpenCV camera, List<Coordinate> coordinates)
        {
            var xo = coordinates.Select(x => x.X).ToArray();
            var yo = coordinates.Select(x => x.Y).ToArray();
            var zo = coordinates.Select(x => x.Z).ToArray();
            var xi = new double[coordinates.Count];
            var yi = new double[coordinates.Count];
            mocalib_Reproject(ref camera.Interior, ref camera.Exterior, coordinates.Count, xo, yo, zo, xi, yi);
            List<PointF> results = new List<PointF>();
            for (int i = 0; i < coordinates.Count; i++)
            {
                results.Add(new PointF((float)xi[i], (float)yi[i]));
            }
            return results;
        }

        /// <summary>
        /// Transforms a single coordinate with the exterior parameters through the single-point
        /// native call.
        /// </summary>
        public static Coordinate Relative2Absolute(Exterior exterior, Coordinate coordinate)
        {
            var xo = 0.0;
            var yo = 0.0;
            var zo = 0.0;
            mocalib_AbsoluteSP(ref exterior, coordinate.X, coordinate.Y, coordinate.Z, ref xo, ref yo, ref zo);
            return new CoordinateZ(xo, yo, zo);
        }

        /// <summary>
        /// Batch version of the transform above: one native call for the whole list, with results
        /// in input order.
        /// </summary>
        public static List<Coordinate> Relative2Absolute(Exterior exterior, List<Coordinate> coordinates)
        {
            var xo = new double[coordinates.Count];
            var yo = new double[coordinates.Count];
            var zo = new double[coordinates.Count];
            var xm = coordinates.Select(x => x.X).ToArray();
            var ym = coordinates.Select(x => x.Y).ToArray();
            var zm = coordinates.Select(x => x.Z).ToArray();
            mocalib_Absolute(ref exterior, coordinates.Count, xm, ym, zm, xo, yo, zo);
            List<Coordinate> result = new List<Coordinate>();
            for (int i = 0; i < coordinates.Count; i++)
            {
                result.Add(new CoordinateZ(xo[i], yo[i], zo[i]));
            }
            return result;
        }

        /// <summary>
        /// Matches a point into the other image and accepts it only if matching back in the
        /// opposite direction lands within 5 pixels of the start. It returns null rather than a
        /// result object when the frame or either of its bitmaps is missing.
        /// </summary>
        public static MatchingResult Match(GeoRefStereoFrame frame, MatchMethodEnum matchMethod, PointF point)
        {

            if (frame == null || frame.LeftBitmap == null || frame.RightBitmap == null) return null;

            var result = MatchInternal(frame, matchMethod, point);

            MatchMethodEnum cross_method = matchMethod == MatchMethodEnum.LeftToRight ? MatchMethodEnum.RightToLeft : MatchMethodEnum.LeftToRight;


            if (result.Status == ActionStatusEnum.OK)
            {
                var cross_result = MatchInternal(frame, cross_method, result.PointF);
                if (cross_result.Status == ActionStatusEnum.OK)
                {
                    // Example: start (100, 200), forward match (80, 200), back match (102, 201);
                    // the round trip distance is about 2.24, which is below 5, so (80, 200) is
                    // returned with EstimatedError 2.24.
                    if (cross_result.PointF.Distance(point) < 5)
                        return new MatchingResult() { EstimatedError = cross_result.PointF.Distance(point), PointF = result.PointF, Status = ActionStatusEnum.OK };
                }
            }
            return new MatchingResult() { Status = ActionStatusEnum.NoConvergence };
        }


        /// <summary>
        /// Runs one directional match against the native matcher, first loading the frame into it
        /// if the frame or ring has changed. Because only one frame is held, switching between
        /// frames repeats the init and the byte copies on every switch.
        /// </summary>
        private static MatchingResult MatchInternal(GeoRefStereoFrame frame, MatchMethodEnum matchMethod, PointF point)
        {
            if (frame != lastframe || !frame.Ring.Equals(lastRing))
            {
                var limgBytes = frame.LeftBitmap.GetBitmapBytes();
                var rimgBytes = frame.RightBitmap.GetBitmapBytes();
                mocalib_MatchPointInit(ref frame.Ring.LeftInterior, ref frame.Ring.RightInterior, ref frame.Ring.Relative, limgBytes, rimgBytes, frame.LeftBitmap.Width, frame.LeftBitmap.Height);
                // The cached frame and ring are updated only after the native init call, so the
                // next call compares against the pair the native side actually holds.
                lastframe = frame;
                lastRing = frame.Ring;
            }

            // For RightToLeft these variables receive left-image coordinates even though they are
            // named for the right image.
            var xr = 0.0;
            var yr = 0.0;
            var result = false;
            if (matchMethod == MatchMethodEnum.LeftToRight)
                result = mocalib_MatchPoint_LR(point.X, point.Y, ref xr, ref yr);
            else if (matchMethod == MatchMethodEnum.RightToLeft)
                result = mocalib_MatchPoint_RL(point.X, point.Y, ref xr, ref yr);
            else
                throw new NotImplementedException();

            if (result) return new MatchingResult() { PointF = new PointF((float)xr, (float)yr), Status = ActionStatusEnum.OK };
            else return new MatchingResult() { Status = ActionStatusEnum.NoConvergence };
        }

        /// <summary>
        /// Cuts a 15 by 15 template around templatePoint from templateImage at templateScale and
        /// searches searchImage inside searchArea around initPoint. The start point is rounded to
        /// whole pixels, for example (10.5, 3.4) becomes (10, 3) because Math.Round rounds halves
        /// to even. On success the native result replaces x and y.
        /// </summary>
        public static TemplateMatchingResult MatchTemplate(Bitmap templateImage, PointF templatePoint, float templateScale, Bitmap searchImage, Size searchArea, PointF initPoint)
        {
            var x = (int)Math.Round(initPoint.X, 0);
            var y = (int)Math.Round(initPoint.Y, 0);
            var width = 15;
            var tmplBytes = templateImage.GetTemplate(templatePoint, new Size(width, width), templateScale);
            var rimgBytes = searchImage.GetBitmapBytes();
            // The two 15 values are passed in the parameters named xl and yl.
            var result = mocalib_TemplateMatch2(tmplBytes, rimgBytes, searchImage.Width, searchImage.Height, width, width, searchArea.Width, searchArea.Height, ref x, ref y);
            if (result) return new TemplateMatchingResult() { Point = new PointF(x, y), Status = ActionStatusEnum.OK };
            else return new TemplateMatchingResult() { Status = ActionStatusEnum.NoConvergence };
        }


        /// <summary>
        /// Runs the detection model on the left bitmap only, then stereo-matches each box centre
        /// into the right image. Detections whose score is not above threshold, or whose match
        /// fails, are dropped, so the result can be shorter than numDetections. It throws if the
        /// model did not load.
        /// </summary>
        internal static List<WorldStereoImagePoint> Detect(GeoRefStereoFrame frame, double threshold, int numDetections = 100)
        {
            if (!detectionModelLoaded) throw new Exception("detection model not loaded");
            var leftBitmap = frame.LeftBitmap;
            var bytes = GetBitmapBytes(leftBitmap);
            int[] classid = new int[numDetections];
            float[] score = new float[numDetections];
            int[] locations = new int[4 * numDetections];
            AI_Detect(bytes, leftBitmap.Width, leftBitmap.Height, classid, score, locations, numDetections);
            List<WorldStereoImagePoint> result = new List<WorldStereoImagePoint>();
            for (int i = 0; i < numDetections; i += 1)
            {
                if (score[i] <= threshold)
                    continue;
                // Each detection takes four consecutive ints in locations: xmin, ymin, width and
                // height.
                var xmin = locations[4 * i + 0];
                var ymin = locations[4 * i + 1];
                var width = locations[4 * i + 2];
                var height = locations[4 * i + 3];
                // Integer division is applied before the centre is converted to float; for example
                // xmin 40 and width 15 give 40 + 7 = 47.
                var point = new PointF(xmin + (width / 2), ymin + (height / 2));
                var match = Match(frame, MatchMethodEnum.LeftToRight, point);
                if (match.Status != ActionStatusEnum.OK) continue;
                var id = classid[i];
                // World coordinates are set to zero and the point is named after its class.
                var imagePOI = new WorldStereoImagePoint(point.X, point.Y, match.PointF.X, match.PointF.Y, 0, 0, 0, PointTypeEnum.Control)
                {
                    Name = GetClassName(id)
                };
                imagePOI.SetLeftBoundingBox(new Rectangle(xmin, ymin, width, height), true);
                result.Add(imagePOI);
            }
            return result;
        }

        /// <summary>
        /// Copies Stride * Height bytes, including any row padding, in the bitmap's own pixel
        /// format without converting it. UnlockBits runs after the copy, so the returned array no
        /// longer depends on the locked memory.
        /// </summary>
        private static byte[] GetBitmapBytes(Bitmap bmp)
        {
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height);
            System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, bmp.PixelFormat);

            // Get the address of the first line.
            IntPtr ptr = bmpData.Scan0;

            // Declare an array to hold the bytes of the bitmap.
            int bytes = bmpData.Stride * bmpData.Height;

            byte[] rgbValues = new byte[bytes];
            Marshal.Copy(ptr, rgbValues, 0, bytes);
            bmp.UnlockBits(bmpData);
            return rgbValues;
        }

        /// <summary>
        /// Maps model class IDs 1 to 25 to display names; any other ID gives an empty string, which
        /// then becomes the detection's Name.
        /// </summary>
        private static string GetClassName(int classId)
        {
            Dictionary<int, string> classIdMapToName = new Dictionary<int, string>()
            {{1, "Bus stop"},
            {2, "Danger animals"},
            {3, "Danger due to frequent movement of children"},
            {4, "Danger of pedestrian crossing"},
            {5, "Dangerous right turn"},
            {6, "Dangerous two opposite or consecutive (continuous) turns, the first right"},
            {7, "Deadlock"},
            {8, "It is forbidden to overtake motor vehicles, except for two-wheeled motorcycles without a basket"},
            {9, "mandatory course bottom right"},
            {10, "Mandatory course bottom right or left"},
            {11, "mandatory course lower left"},
            {12, "Mandatory course on the left"},
            {13, "Parking"},
            {14, "Prioritization"},
            {15, "Reversal is prohibited"},
            {16, "Right turn is prohibited"},
            {17, "Road curves"},
            {18, "Road narrows on both sides"},
            {19, "Speed control"},
            {20, "peed limit 30"},
            {21,"speed limit 50"},
            {22,"speed limit 65"},
            {23,"speed limit 80"},
            {24,"Traffic lights"},
            {25, "Traffic lights in front"}
            };

            return classIdMapToName.TryGetValue(classId, out var retVal) ? retVal : string.Empty;
        }

        #endregion

        #region Enums

        /// <summary>
        /// Direction of a stereo match, selecting mocalib_MatchPoint_LR or mocalib_MatchPoint_RL.
        /// Match uses the opposite value for its back check.
        /// </summary>
        public enum MatchMethodEnum
        {
            LeftToRight,
            RightToLeft,
        }
        /// <summary>
        /// FixedInterior selects mocalib_CalibrateStereoRing; every other value goes to
        /// mocalib_CalibrateStereoRing2.
        /// </summary>
        public enum RelativeCalibrationMethodEnum
        {
            FixedInterior,
            NonFixedInterior
        }
        #endregion
    }
}
