/*
 * End-to-end checks of the native calibration, triangulation, resection and matching calls of
 * Mocalib through the C# API. Synthetic chessboards, textures and cameras from TestData give
 * pictures whose true geometry is known. The same calls then have to recover that geometry: the
 * focal length, the stereo baseline, a point's depth and a station's orientation. Results that can
 * be saved are written to temporary files and read back to check that the text formats are
 * complete.
 */
using NetTopologySuite.Geometries;
using PelroNex.Photogrammetry;
using PelroNex.Photogrammetry.Calibration;
using PelroNex.STObjects;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace PelroNex.Tests
{
    /// <summary>The photogrammetry and video reading that the native stand-ins compute, through the C# API.</summary>
    public class NativeTests
    {
        /// <summary>
        /// The shared station that the triangulation and resection tests move around and then
        /// expect to recover.
        /// </summary>
        static readonly Exterior Station = new Exterior { omega = 90, phi = 10, kappa = 180, Xo = 1000, Yo = 2000, Zo = 50 };

        [Fact]
        public void ChessboardsCalibrateTheCameraAndTheStereoRig()
        {
            var tuples = new List<ChessImageTuple>();
            // Six tilts of the board, as (rx, ry) rotation pairs, give the calibration varied
            // views; a single flat view would not determine the interior.
            var views = new[] { (0.3, 0.0), (-0.3, 0.0), (0.0, 0.3), (0.0, -0.3), (0.2, 0.2), (-0.2, 0.15) };
            foreach (var (rx, ry) in views)
            {
                var left = new ExteriorOpenCV { rx = rx, ry = ry, tx = -0.16, ty = -0.1, tz = 0.8 };
                // The right camera is the left one moved -0.1 along x, the baseline that the rig
                // calibration must find below.
                var right = left;
                right.tx -= 0.1;
                var l = new ChessImageClass(TestData.Chessboard(9, 6, 0.04, left), 6, 9, 0.04);
                var r = new ChessImageClass(TestData.Chessboard(9, 6, 0.04, right), 6, 9, 0.04);
                Assert.True(l.MeasurePoints() && r.MeasurePoints());
                tuples.Add(new ChessImageTuple(tuples.Count.ToString(), l, r));
            }
            Assert.Equal(0, tuples[0].Left.Points[0].WorldX);
            // Nine corners per row are eight squares of 0.04 apart, so the world X runs from 0 to
            // 0.32.
            Assert.Equal(0.04 * 8, tuples[0].Left.Points.Max(p => p.WorldX), 9);
            // A JPG loads as 24 bits per pixel; its corners are found as in the 32-bit picture.
            var jpg = Path.GetTempFileName() + ".jpg";
            tuples[0].LeftImage.Save(jpg, System.Drawing.Imaging.ImageFormat.Jpeg);
            var fromFile = new ChessImageClass(jpg, 6, 9, 0.04);
            Assert.True(fromFile.MeasurePoints());
            // JPEG compression shifts corners slightly, so the two detections are compared only to
            // the whole pixel.
            Assert.Equal(tuples[0].Left.Points[10].X, fromFile.Points[10].X, 0);

            var camera = Mocalib.CalibrateCamera(tuples.Select(t => t.Left).ToList(), new InteriorOpenCV());
            Assert.Equal(ActionStatusEnum.OK, camera.Status);
            Assert.True(Math.Abs(camera.Interior.fx - 500) < 5, camera.Interior.ToString());
            // Calibration fills in the per-image reprojection errors of the tuples it was given;
            // the first view must average under 0.5 px and stay under 1.5 px at worst.
            Assert.True(tuples[0].Left.AverageErrorXY < 0.5 && tuples[0].Left.MaxErrorXY < 1.5);

            foreach (var method in new[] { Mocalib.RelativeCalibrationMethodEnum.FixedInterior, Mocalib.RelativeCalibrationMethodEnum.NonFixedInterior })
            {
                // Both interiors are passed by ref and may be refined by the rig calibration, so
                // each method starts again from the single-camera result.
                var lio = camera.Interior;
                var rio = camera.Interior;
                var rig = Mocalib.CalibrateStereoRig(tuples, ref lio, ref rio, method);
                Assert.Equal(-0.1, rig.Relative.tx, 2);
                Assert.Equal(0, rig.Relative.ty, 2);
                var ring = new RingOpenCV { LeftInterior = lio, RightInterior = rio, Relative = rig.Relative };
                var file = Path.GetTempFileName();
                ring.Save(file);
                // A saved ring is one line of 24 semicolon-separated fields.
                Assert.Equal(24, File.ReadAllText(file).Split(';').Length);
                Assert.Equal(ring.ToString(), RingOpenCV.FromFile(file).ToString());
            }
        }

        [Fact]
        public void StereoPointIsTriangulatedPlacedInTheWorldAndProjectedBack()
        {
            var ring = TestData.Ring;
            // A point 12 units in front of the rig, given in the rig's own frame, is projected
            // into both cameras to get a noise-free stereo pair.
            var model = new CoordinateZ(1, -0.5, 12);
            var left = Mocalib.Reproject(ring.LeftCamera, new List<Coordinate> { model })[0];
            var right = Mocalib.Reproject(ring.RightCamera, new List<Coordinate> { model })[0];

            var triangulated = Mocalib.TriangulateOpenCV(ring, left, right);
            Assert.Equal(12, triangulated.Coordinate.Z, 3);
            Assert.True(triangulated.EstimatedError < 0.01);
            // The list form gives each pair its point and error, as the single pair does; the
            // second right point is a pixel off.
            var off = new PointF(right.X, right.Y + 1);
            var listed = Mocalib.TriangulateOpenCV(ring.LeftCamera, ring.RightCamera, new List<Tuple<PointF, PointF>> { Tuple.Create(left, right), Tuple.Create(left, off) });
            Assert.Equal(12, listed[0].Coordinate.Z, 3);
            // The one-pixel vertical offset breaks the epipolar constraint, so the pair has a
            // non-zero error, which the list form must report exactly as the single-pair call
            // does.
            Assert.Equal(Mocalib.TriangulateOpenCV(ring, left, off).EstimatedError, listed[1].EstimatedError, 6);

            // The rig-frame coordinate is moved into world coordinates by the station's exterior;
            // the list overload must give the same X.
            var world = Mocalib.Relative2Absolute(Station, triangulated.Coordinate);
            Assert.Equal(world.X, Mocalib.Relative2Absolute(Station, new List<Coordinate> { triangulated.Coordinate })[0].X);
            var point = new WorldStereoImagePoint(0, 0, 0, 0, world.X, world.Y, world.Z, PointTypeEnum.Control);
            // Projecting the world point back through the ring and station must land on the
            // original pixels within 0.01 px, and the reverse call must give its height back.
            point.CalculateImageCoords(ring, Station);
            Assert.Equal(left.X, point.LeftX, 2);
            Assert.Equal(left.Y, point.LeftY, 2);
            Assert.Equal(right.X, point.RightX, 2);
            point.CalculateWorldCoords(ring, Station);
            Assert.Equal(world.Z, point.WorldZ, 3);
        }

        [Fact]
        public void RaysIntersectAndResectionRecoversTheStation()
        {
            var target = new CoordinateZ(1003, 2015, 51);
            // Three cameras 2 units apart along X look at one target, so the rays meet at a clear
            // angle.
            var cameras = new[] { -2.0, 0, 2 }.Select(dx =>
            {
                var ext = Station;
                ext.Xo += dx;
                return new Camera(TestData.Interior, ext);
            }).ToArray();
            var pixels = cameras.Select(c => Mocalib.Reproject(c.ToCameraOpenCV(), new List<Coordinate> { target })[0]).ToArray();
            // The intersection is iterated from a start about 5 units off the target and must
            // reach it with residuals under 0.01 px.
            var result = Mocalib.Triangulate(cameras, pixels, new CoordinateZ(1000, 2010, 50));
            Assert.Equal(ActionStatusEnum.OK, result.Status);
            Assert.Equal(target.Y, result.Coordinate.Y, 3);
            Assert.All(result.ImageResiduals, r => Assert.True(Math.Abs(r.X) < 0.01));
            // A point of the three rays, one 4 pixels off, and an excluded fourth: its RMS error is
            // over the rays it uses.
            var multi = new PelroNex.Photogrammetry.Observations.WorldMultiImagePoint();
            for (int i = 0; i < 3; i++)
                multi.Add(new PointF(pixels[i].X + (i == 2 ? 4 : 0), pixels[i].Y), PointTypeEnum.Control).Camera = cameras[i];
            multi.Add(new PointF(10, 10), PointTypeEnum.Excluded).Camera = cameras[0];
            multi.CalculateWorldCoords(new PelroNex.GeometryObjects.Point(string.Empty, 1000, 2010, 50));
            // The reported error is the root mean square of ErrorXY over the used observations
            // only, so the excluded fourth ray does not count.
            Assert.Equal(Math.Sqrt(multi.UsedWorldImagePoints.Average(p => p.ErrorXY * p.ErrorXY)), multi.ReprojectionErrorXY, 6);

            // A fixed seed keeps the eight control points, spread through a 10 × 10 × 5 box, the
            // same on every run.
            var random = new Random(3);
            var points = Enumerable.Range(0, 8).Select(i =>
            {
                var world = new CoordinateZ(995 + random.NextDouble() * 10, 2010 + random.NextDouble() * 10, 48 + random.NextDouble() * 5);
                var pixel = Mocalib.Reproject(cameras[1].ToCameraOpenCV(), new List<Coordinate> { world })[0];
                return new WorldImagePoint(pixel.X, pixel.Y, world.X, world.Y, world.Z, PointTypeEnum.Control);
            }).ToList();
            // The start is off by 3 in phi and 1 in Xo; resection must converge back to the true
            // station.
            var start = Station;
            start.phi += 3;
            start.Xo += 1;
            var resection = Mocalib.Resection(points, TestData.Interior, start);
            Assert.Equal(ActionStatusEnum.OK, resection.Status);
            Assert.Equal(Station.phi, resection.Exterior.phi, 2);
            Assert.Equal(Station.Xo, resection.Exterior.Xo, 2);
            var ext = Path.GetTempFileName();
            resection.Exterior.Save(ext);
            Assert.Equal(resection.Exterior.Zo, Exterior.FromFile(ext).Zo, 6);
            // The OpenCV resection takes no starting exterior and must still find Xo to two
            // decimals.
            var opencv = Mocalib.ResectionOpenCV(points, TestData.Interior);
            Assert.Equal(Station.Xo, opencv.Exterior.ToExteriorPhi().Xo, 2);
        }

        [Fact]
        public void MatchFindsTheShiftedPatchInTheOtherImage()
        {
            var left = TestData.Texture(640, 480, 1);
            // The right picture is the left one shifted by 25 pixels, so content at x = 300
            // appears at x = 275 on the same row.
            var frame = new GeoRefStereoFrame(left, TestData.Shifted(left, 25), null, 0) { Ring = TestData.Ring };
            var match = Mocalib.Match(frame, Mocalib.MatchMethodEnum.LeftToRight, new PointF(300, 200));
            Assert.Equal(ActionStatusEnum.OK, match.Status);
            Assert.Equal(275, match.PointF.X, 0);
            Assert.Equal(200, match.PointF.Y, 0);
            // The template search looks in an 80 × 20 window around the guess (280, 200) and is
            // allowed one pixel of error.
            var template = Mocalib.MatchTemplate(left, new PointF(300, 200), 1, frame.RightBitmap, new Size(80, 20), new PointF(280, 200));
            Assert.Equal(ActionStatusEnum.OK, template.Status);
            Assert.True(Math.Abs(template.Point.X - 275) <= 1);
            // Matched again after its ring is changed to a rig with a vertical base, the same frame
            // is matched with the new ring, which finds no partner for the point.
            frame.Ring = new RingOpenCV { LeftInterior = TestData.Interior, RightInterior = TestData.Interior, Relative = new RelativeOpenCV { ty = -0.5 } };
            Assert.Equal(ActionStatusEnum.NoConvergence, Mocalib.Match(frame, Mocalib.MatchMethodEnum.LeftToRight, new PointF(300, 200)).Status);
        }
    }
}
