/*
 * Exercises a whole project opened with GeoRefStereoAviProject.FromFolder from a folder that
 * ProjectFolder.Create writes, covering frame lookup, measuring, saving, accuracy and setup. Each
 * fact makes its own folder, so saved files from one test never reach another. Measured builds a
 * stereo point from a left pixel and a disparity, and Seen builds one by projecting a known world
 * coordinate into a frame. Many tests measure in one project instance, save with SaveShapes or
 * SaveProjectSetup, and open the folder again to check what was persisted. Frame indexes follow
 * the folder's numbering: 0–4 are the first video and 5–14 the second, whose frame 12 lies 700 ms
 * after SecondStart.
 */
using Geonoesis.Maps.Extensions;
using NetTopologySuite.Geometries;
using PelroNex.Photogrammetry;
using PelroNex.STObjects;
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;
using static PelroNex.Tests.ProjectFolder;
using Point = PelroNex.GeometryObjects.Point;

namespace PelroNex.Tests
{
    /// <summary>The jobs of a project opened from a folder that ProjectFolder makes.</summary>
    public class ProjectTests
    {
        /// <summary>
        /// The same circle centre that ProjectFolder drives around, repeated here because its
        /// constants are private.
        /// </summary>
        static readonly (double e, double n) Origin = (234800, 395000);

        /// <summary>
        /// The right point is the left one moved left by the disparity on the same row, matching
        /// how ProjectFolder shifts the right picture; the world coordinates stay zero until
        /// calculated.
        /// </summary>
        static WorldStereoImagePoint Measured(string name, float x, float y, float disparity = Disparity) =>
            new WorldStereoImagePoint(x, y, x - disparity, y, 0, 0, 0, PointTypeEnum.Control) { Name = name };

        /// <summary>The point seen in a frame where a world coordinate projects.</summary>
        static WorldStereoImagePoint Seen(string name, Coordinate world, GeoRefStereoFrameLite frame, PointTypeEnum type = PointTypeEnum.Control)
        {
            var p = new WorldStereoImagePoint(0, 0, 0, 0, world.X, world.Y, world.Z, type) { Name = name };
            // Projecting with the frame's own ring and left exterior gives pixels consistent with
            // how the project will measure that frame.
            p.CalculateImageCoords(frame.Ring, frame.LeftExterior);
            return p;
        }

        [Fact]
        public void OpeningReadsTheFolderAndJoinsTheVideosInTimeOrder()
        {
            var folder = Create();
            // An empty PPK file beside the GPS trajectory is enough for the project to add it as a
            // layer.
            File.WriteAllText(Path.Combine(folder, "2024-5-12_15-27-49-gps.ppk"), "");
            using (var project = GeoRefStereoAviProject.FromFolder(folder))
            {
                // One segment of 5 frames plus two segments of 5 give 15 frames, and the last is
                // 900 ms after the second video starts.
                Assert.Equal(15, project.NumOfFrames);
                Assert.Equal(Start, project.StartDateTime);
                Assert.Equal(SecondStart.AddMilliseconds(900), project.EndDateTime);
                // The trajectories begin 20 samples of 100 ms before the video, so sample 25 is
                // 0.5 s after Start.
                var point = project.Trajectories[0][25];
                var (e, n) = Position(point.DateTime);
                Assert.True(Math.Abs(point.X - e) < 0.05 && Math.Abs(point.Y - n) < 0.05);
                // Only the first video has an INS file, so only its trajectory carries the roll of
                // 1.5.
                Assert.Equal(1.5, point.Roll);
                Assert.Equal(0, project.Trajectories[1][25].Roll);
                var qgs = File.ReadAllText(Path.Combine(folder, "2024-5-12_15-27-49-gps.qgs"));
                Assert.Contains($"file://{folder}/2024-5-12_15-27-49-gps.trj?", qgs);
                // A .ppk line holds longitude, then latitude, as a .trj line does.
                Assert.Contains($"file://{folder}/2024-5-12_15-27-49-gps.ppk?type=csv&amp;delimiter=%3B&amp;useHeader=no&amp;xField=field_2&amp;yField=field_3", qgs);
            }
            File.Delete(Path.Combine(folder, "cmdGetPosition1.txt"));
            // Deleting files one at a time shows the order of the checks: the prj file is tested
            // before the ring, and the ring before the setup files.
            Assert.Equal("Project Setup info missing", Assert.Throws<Exception>(() => GeoRefStereoAviProject.FromFolder(folder)).Message);
            File.Delete(Path.Combine(folder, "rig.ring"));
            Assert.Equal("Project Callibration info missing", Assert.Throws<Exception>(() => GeoRefStereoAviProject.FromFolder(folder)).Message);
            File.Delete(Path.Combine(folder, "site.prj"));
            Assert.Equal("Project Tranformation info (prj file) missing", Assert.Throws<Exception>(() => GeoRefStereoAviProject.FromFolder(folder)).Message);
        }

        [Fact]
        public void FramesAreFoundByIndexTimeAndPositionInBothVideos()
        {
            using (var project = GeoRefStereoAviProject.FromFolder(Create()))
            {
                var second = project.GetFrame(2);
                // Mark reads the red value of the corner patch divided by 10, which is the frame's
                // own index in both pictures.
                Assert.Equal(2, Mark(second.LeftBitmap));
                Assert.Equal(2, Mark(second.RightBitmap));
                var frame = project.GetFrame(12);
                Assert.Equal(new[] { 12, 12 }, new[] { Mark(frame.LeftBitmap), Mark(frame.RightBitmap) });
                Assert.True(frame.LeftExterior.HasValue);
                // The frame holds the project's own list for index 12, so points added to it are
                // seen by the project.
                Assert.Same(project.Points[12], frame.Points);
                // 350 ms after SecondStart lies halfway between frames 8 and 9, at 300 and 400 ms,
                // and frame 8 is expected.
                Assert.Equal(8, Mark(project.GetFrame(SecondStart.AddMilliseconds(350)).LeftBitmap));
                // A frame's own time gives that frame, however large its ticks.
                Assert.All(Enumerable.Range(0, 10), k => Assert.Equal(5 + k, Mark(project.GetFrame(SecondStart.AddMilliseconds(100 * k)).LeftBitmap)));
                var (e, n) = Position(SecondStart.AddMilliseconds(750));
                // The position 750 ms into the second video lies between frames 12 and 13 and is
                // expected to give 12.
                Assert.Equal(12, Mark(project.GetFrame(new Coordinate(e, n)).LeftBitmap));
                // Far from every trajectory there is no frame.
                Assert.Null(project.GetFrame(new Coordinate(0, 0)));
                Assert.Equal(SecondStart.AddMilliseconds(700), project.GetSTPoint(12).DateTime);
                (e, n) = Position(SecondStart.AddMilliseconds(700));
                Assert.Equal(e, project.GetFrameLite(12).STPoint.X, 2);
                // Indexes run from 0 to 14, so 15 gives no frame rather than an exception.
                Assert.Null(project.GetFrame(15));
            }
        }

        [Fact]
        public void MeasuresAreComputedSavedAndReadBackUnchanged()
        {
            var folder = Create();
            Coordinate expected;
            using (var project = GeoRefStereoAviProject.FromFolder(folder))
            {
                var frame = project.GetFrame(12);
                // The point is at (150, 100) on the left and (130, 100) on the right.
                var a = Measured("A", 150, 100);
                a.Type = "manhole";
                a.SetLeftBoundingBox(new Rectangle(140, 90, 20, 20), true);
                frame.Points.Add(a);
                frame.Lines.Add(new WorldStereoImageLine { Measured("L1", 100, 150), Measured("L2", 200, 150) });
                // By the time SaveShapes returns, the measured points have world coordinates,
                // which the asserts below rely on.
                project.SaveShapes(folder);

                var (e, n) = Position(SecondStart.AddMilliseconds(700));
                // The measured point must lie 5–10 m from the vehicle's position at the frame's
                // time.
                Assert.InRange(a.WorldPoint.Distance(new Coordinate(e, n)), 5, 10);
                var back = Seen("check", a.WorldPoint, frame);
                Assert.Equal(150, back.LeftX, 1);
                // Projected back, the world point must land on the pixels it was measured from,
                // within 0.1.
                Assert.Equal(130, back.RightX, 1);
                // Both line points share a row and a disparity, so their heights must agree.
                Assert.Equal(0, frame.Lines[0][0].WorldZ - frame.Lines[0][1].WorldZ, 1);
                // The computed point is copied so that the later recalculation cannot change the
                // value that the reopened project is compared with.
                expected = a.WorldPoint.Copy();

                project.OrientationCalculationMethod = GeoRefStereoAviProject.OrientationCalculationMethodEnum.FixedPitchRoll;
                project.CalcAllPoints();
                Assert.InRange(a.WorldPoint.Distance(new Coordinate(e, n)), 5, 10);
                // The fixed pitch and roll method gives a different orientation, so the point
                // moves but stays near the vehicle.
                Assert.NotEqual(expected.X, a.WorldX);
            }
            foreach (var file in new[] { "measures.pnt", "lines.pnt", "featuretypes.feat", "user_attributes.json" })
                Assert.True(File.Exists(Path.Combine(folder, file)), file);
            using (var project = GeoRefStereoAviProject.FromFolder(folder))
            {
                // The reopened project shows the values saved before the recalculation, because
                // the project was disposed without saving again.
                var a = project.Points[12].Single();
                Assert.Equal(expected.X, a.WorldX, 6);
                Assert.Equal(expected.Z, a.WorldZ, 6);
                Assert.Equal(("A", "manhole", new Rectangle(140, 90, 20, 20)), (a.Name, a.Type, a.LeftPoint.BndBox));
                Assert.Equal(new[] { "L1", "L2" }, project.Lines[12].Single().Select(p => p.Name));
                Assert.Equal(new[] { "manhole" }, project.FeatureClasses.Keys);
                Assert.Single(project.PointsToDatatable().Rows);
                Assert.IsType<LineString>(((SharpMap.Data.FeatureDataRow)project.LinesToDatatable().Rows[0]).Geometry);
                // Saved again, the class keeps the left picture as its representative.
                project.SaveShapes(folder);
                // The saved class line holds the name, the frame index and two further fields, as
                // written the second time.
                Assert.Equal("manhole;12;0;True", File.ReadAllText(Path.Combine(folder, "featuretypes.feat")).Trim());
            }
        }

        [Fact]
        public void AccuracyIsMeasuredAgainstCheckPoints()
        {
            var folder = Create();
            using (var project = GeoRefStereoAviProject.FromFolder(folder))
            {
                var first = project.GetFrameLite(12);
                var a = Measured("A", 150, 100);
                first.Points.Add(a);
                project.CalcAllPoints();
                // A second observation of A is made by projecting A's computed world point into
                // frame 13, so the two agree almost exactly.
                project.GetFrameLite(13).Points.Add(Seen("A", a.WorldPoint, project.GetFrameLite(13)));
                project.SaveShapes(folder);
                // The check point is 0.3, 0.4 and 0.2 off, giving a horizontal error of √(0.09 +
                // 0.16) = 0.5 and a vertical error of 0.2; Invariant keeps a decimal point in the
                // file.
                File.WriteAllText(Path.Combine(folder, "checkpoints.pnt"), FormattableString.Invariant($"A;{a.WorldX + 0.3};{a.WorldY + 0.4};{a.WorldZ + 0.2}\n"));
            }
            using (var project = GeoRefStereoAviProject.FromFolder(folder))
            {
                var (x, z, count) = project.GetMeanError();
                // Both observations of A are compared with the one check point, hence a count of
                // 2.
                Assert.Equal((0.5, 0.2, 2), (Math.Round(x, 3), Math.Round(z, 3), count));
                var repeat = project.GetRepeatabilityError();
                // One point name seen in two frames; its spread is near zero because the second
                // observation was derived from the first.
                Assert.Equal((1, 2), (repeat.count, repeat.pts));
                Assert.True(repeat.distx < 0.01);
                Assert.Equal(0.5, project.GetRMSMulti(), 2);
            }
            // The check points and calibration positions are read with a decimal point under a
            // decimal-comma culture too.
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                using (var project = GeoRefStereoAviProject.FromFolder(folder))
                {
                    var (x, z, count) = project.GetMeanError();
                    Assert.Equal((0.5, 0.2, 2), (Math.Round(x, 3), Math.Round(z, 3), count));
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void YawFixStraightensTheFixYawPointsAndIsSaved()
        {
            var folder = Create();
            using (var project = GeoRefStereoAviProject.FromFolder(folder))
            {
                // The points below are projected with a yaw fix of 3, which FixYaw must then
                // recover from zero.
                project.ProjectSetup.YawFix = 3;
                foreach (var i in new[] { 0, 2, 12, 14 })
                {
                    var frame = project.GetFrameLite(i);
                    for (int k = 0; k < 5; k++)
                    {
                        // Five world points on one straight line, each step moving -1.5 east and
                        // +4 north at height 101.
                        var world = new CoordinateZ(Origin.e + 95 - 1.5 * k, Origin.n + 32 + 4 * k, 101);
                        var p = Seen($"Y{k}", world, frame, PointTypeEnum.FixYaw);
                        // Only points that fall inside the 320 × 240 left picture, with a positive
                        // right x, are kept.
                        if (p.LeftX > 0 && p.LeftX < 320 && p.RightX > 0 && p.LeftY > 0 && p.LeftY < 240)
                            frame.Points.Add(p);
                    }
                }
                // At least ten points, over four frames, are needed to make the recovered yaw
                // meaningful.
                Assert.True(project.Points.Sum(x => x.Value.Count) >= 10);
                project.ProjectSetup.YawFix = 0;
                project.FixYaw();
                Assert.Equal(3, project.ProjectSetup.YawFix, 1);
                project.BackgroundFolders.Add(new GeoRefStereoAviProject.BackgroundLayerFolder(folder, "orthophoto"));
                // SaveProjectSetup persists the yaw fix and the background folders, which the
                // reopened project reads back.
                project.SaveProjectSetup(folder);
            }
            using (var project = GeoRefStereoAviProject.FromFolder(folder))
            {
                Assert.Equal(3, project.ProjectSetup.YawFix, 1);
                Assert.Equal(("orthophoto", folder), (project.BackgroundFolders.Single().BackgroundName, project.BackgroundFolders.Single().BackgroundFolder));
            }
        }
    
        [Fact]
        public void FeatureClassesFollowThePointTypesAndSaveTheirPictures()
        {
            var folder = Create();
            using (var project = GeoRefStereoAviProject.FromFolder(folder))
            {
                var a = Measured("A", 150, 100);
                a.Type = "sign";
                a.SetLeftBoundingBox(new Rectangle(140, 90, 20, 10), true);
                project.GetFrameLite(12).Points.Add(a);
                project.CalcAllPoints();
                project.RebuildFeatureClasses();
                var sign = project.FeatureClasses["sign"];
                // The representative bitmap is cut to the 20 × 10 bounding box.
                Assert.Equal(new Size(20, 10), sign.RepresentativeBitmap.Size);
                var picture = Path.Combine(folder, "sign.jpg");
                sign.RepresentativeObject.SaveLeftPicture(picture, 2.0);
                var world = File.ReadAllLines(Path.Combine(folder, "sign.jgw")).Select(l => double.Parse(l, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                // The world file gives pixels of 0.1 (20 px × 0.1 = 2.0), with Y negative as rows
                // run downwards.
                Assert.Equal(new[] { 0.1, 0, 0, -0.1 }, world.Take(4));
                // The left edge is 1 unit west of the point, half of the 2.0 across the picture.
                Assert.Equal(a.WorldX - 1, world[4], 6);
                Assert.Equal(new Size(20, 10), Image.FromFile(picture).Size);
            }
        }

        [Fact]
        public void BackgroundLayerIsBuiltWithGdalbuildvrt()
        {
            var folder = Create();
            var rasters = Path.Combine(folder, "rasters");
            Directory.CreateDirectory(rasters);
            using (var bmp = TestData.Texture(40, 30, 1))
                bmp.Save(Path.Combine(rasters, "tile.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
            // A world file with 0.5 pixels placed at the circle centre lets the raster be indexed.
            GdalDatasetExtensions.SaveWorldFile(Path.Combine(rasters, "tile.jpg"), new double[] { 0.5, 0, 0, -0.5, Origin.e, Origin.n });
            // Google Mercator is the map's own system: there is no transformation to it.
            File.WriteAllText(Path.Combine(folder, "site.prj"), "GoogleMercator\n");
            using (var project = GeoRefStereoAviProject.FromFolder(folder))
            {
                // The test host's own .config is what Mono reads settings from, so the test points
                // them at Debian's GDAL here, as the example's PelroNex.Example.exe.config does.
                PelroNex.Properties.Settings.Default["GdalBuildVrt"] = "/usr/bin/gdalbuildvrt";
                // Settings.Default is shared by the process, so these paths stay set for later
                // tests as well.
                PelroNex.Properties.Settings.Default["GdalPluginsFolder"] = "/usr/lib/x86_64-linux-gnu/gdalplugins";
                project.BackgroundFolders.Add(new GeoRefStereoAviProject.BackgroundLayerFolder(rasters, "tiles"));
                // A folder whose layer cannot be built (here one moved away) gives no layer.
                project.BackgroundFolders.Add(new GeoRefStereoAviProject.BackgroundLayerFolder(Path.Combine(folder, "moved"), "moved"));
                // Single fails if the missing folder produces a layer, so this checks that it is
                // skipped.
                var layer = project.GetBackgroundLayers().Single();
                Assert.Equal(("tiles", Path.Combine(rasters, "index.vrt")), (layer.LayerName, layer.Filename));
                Assert.Contains("tile.jpg", File.ReadAllText(layer.Filename));
                // A layer name containing ';' is rejected with ArgumentException.
                Assert.Throws<ArgumentException>(() => new GeoRefStereoAviProject.BackgroundLayerFolder(rasters, "a;b"));
            }
        }

        [Fact]
        public void StillFrameIsSavedAndReadBackWithItsDetections()
        {
            // A dark picture with a white 24 × 16 ellipse at (140, 100) has its centre at (152,
            // 108).
            var left = new Bitmap(320, 240, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            using (var g = Graphics.FromImage(left))
            {
                g.Clear(Color.FromArgb(30, 30, 30));
                g.FillEllipse(Brushes.White, 140, 100, 24, 16);
            }
            var frame = new GeoRefStereoFrame(left, TestData.Shifted(left, Disparity), new STPoint(Origin.e, Origin.n, 100, Start), 4)
            {
                Ring = Ring,
                LeftExterior = new Exterior { omega = 90, kappa = 180, Xo = Origin.e, Yo = Origin.n, Zo = 101 }
            };
            var detections = frame.DetectObjects();
            var hot = detections.Single();
            Assert.Equal(152, hot.LeftX, 0);
            // The right detection is 20 pixels left of the left one, the disparity of the shifted
            // picture.
            Assert.Equal(132, hot.RightX, 0);
            hot.Type = "lamp";
            frame.Points.AddRange(detections);

            var folder = Create();
            // Saving writes the picture, an XML of detections and an info file named by the frame
            // index, here 4-L.jpg, 4-L.xml and 4-info.txt.
            frame.Save(folder);
            var read = GeoRefStereoFrame.FromFile(Path.Combine(folder, "4-L.jpg"));
            Assert.Equal(Start, read.STPoint.DateTime);
            Assert.Equal(Origin.e, read.STPoint.X, 3);
            Assert.Equal(frame.LeftExterior.Value.Xo, read.LeftExterior.Value.Xo, 6);
            Assert.Equal(Ring.ToString(), read.Ring.ToString());
            Assert.Equal(new[] { "lamp" }, read.Points.Select(p => p.Type));
            Assert.Contains("<name>lamp</name>", File.ReadAllText(Path.Combine(folder, "4-L.xml")));
            // Formatted as an object, the frame shows its index and position.
            Assert.Equal("4;" + frame.STPoint, $"{frame}");
            // A frame read back saves into the folder it was read from.
            read.Save(folder);
            // Read without its info file, a frame has no position; it saves too, also under a
            // culture with a decimal comma, and reads back its ring (with its -0.5) and points.
            File.Delete(Path.Combine(folder, "4-info.txt"));
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                GeoRefStereoFrame.FromFile(Path.Combine(folder, "4-L.jpg")).Save(folder);
                read = GeoRefStereoFrame.FromFile(Path.Combine(folder, "4-L.jpg"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal(Ring.ToString(), read.Ring.ToString());
            Assert.Equal(new[] { "lamp" }, read.Points.Select(p => p.Type));
        }

        [Fact]
        public void VideoGivesFramesAndTheirPointsInTheCallersNumbering()
        {
            // BaseFrameIndex 5 makes the video use the project's numbering, so its first frame is
            // index 5.
            using (var video = new TimeRefAvi(Path.Combine(Create(), "2024-5-12_15-27-52-L-0000.avi")) { BaseFrameIndex = 5 })
            {
                Assert.Equal(8, Mark(video.GetFrame(8)));
                // Frames 5 to 14 each have a point list of their own.
                Assert.Equal(10, Enumerable.Range(5, 10).Select(video.GetPoints).Where(p => p != null).Distinct().Count());
            }
        }

        [Fact]
        public void TrajectoriesInterpolateFindCloseAndRoundTrip()
        {
            var folder = Create();
            var file = Path.Combine(folder, "2024-5-12_15-27-49-gps.trj");
            var wgs = STTrajectory.FromFile(file);
            var copy = Path.Combine(folder, "copy.trj");
            wgs.Save(copy);
            // Saving must reproduce the file line for line, so no precision or order is lost.
            Assert.Equal(File.ReadAllLines(file), File.ReadAllLines(copy));

            var combined = new STTrajectoryCombiner(file, Path.Combine(folder, "2024-5-12_15-27-49-ins.trj")).GetCombined();
            // The combined trajectory takes pitch from the INS file, which holds -0.5.
            Assert.Equal(-0.5, combined[10].Pitch);
            var metres = GeometryObjects.CoordinateSystems.GetTransformFromWgs(GeometryObjects.CoordinateSystems.PredefinedSystems.CGRS93).MathTransform.Transform(combined);
            metres.Meters2PointUnits = 1;
            var time = Start.AddMilliseconds(250);
            // 250 ms falls between the samples at 200 and 300 ms, so the point is interpolated and
            // must lie on the circle within 0.05.
            var between = metres.GetSTPoint(time);
            var (e, n) = Position(time);
            Assert.True(Math.Abs(e - between.X) < 0.05 && Math.Abs(n - between.Y) < 0.05);
            // Yaw comes from the track: the heading turns left from north by the angle driven.
            Assert.Equal(0.25 * 5 / 100 * 180 / Math.PI, (between.Yaw + 360) % 360, 1);
            // Two points give no arc for the yaw: the point keeps the yaw interpolated from its ends.
            var two = new STTrajectory(combined.Take(2).ToList());
            Assert.Equal(two.GetSTPoint(two[0].DateTime, false).Yaw, two.GetSTPoint(two[0].DateTime).Yaw);
            var (ce, cn) = Position(Start.AddMilliseconds(1050));
            var closest = metres.GetClosestSTPoint(new Coordinate(ce, cn));
            // The closest point is within 5 ms of 1050 ms, although samples lie 50 ms away, so it
            // is an interpolated point rather than the nearest sample.
            Assert.InRange((closest.DateTime - Start.AddMilliseconds(1050)).TotalMilliseconds, -5, 5);
            Assert.Equal(metres.Count, metres.ToLineString().NumPoints);
            // 45 points in groups of 10 sharing one point: the trailing short group is dropped.
            var parts = metres.ToLineStrings(10).ToList();
            // 45 samples split as 0–9, 9–18, 18–27, 27–36, with 36–44 short of 10 and dropped,
            // leave four parts.
            Assert.Equal(4, parts.Count);
            Assert.Equal(parts[0].EndPoint.Coordinate, parts[1].StartPoint.Coordinate);
        }

        [Fact]
        public void PointSeenInSeveralFramesIsTriangulatedAndItsOutlierExcluded()
        {
            using (var project = GeoRefStereoAviProject.FromFolder(Create()))
            {
                var first = project.GetFrameLite(11);
                var a = Measured("A", 150, 100);
                a.CalculateWorldCoords(first.Ring, first.LeftExterior);
                var truth = a.WorldPoint.Copy();
                // The multi point starts from the stereo measurement in frame 11 with that frame's
                // exterior and ring.
                var multi = new Photogrammetry.Observations.WorldMultiImagePoint(a, first.LeftExterior.Value, first.Ring);
                foreach (var (index, shift) in new[] { (13, 0), (14, 60) })
                {
                    var frame = project.GetFrameLite(index);
                    var seen = Seen("A", truth, frame);
                    seen.LeftY += shift; // an outlier, off its epipolar line
                    multi.Add(seen, frame.LeftExterior.Value, frame.Ring);
                }
                // The adjustment starts from a point about 1.4 off the truth.
                multi.CalculateWorldCoords(new Point("", truth.X + 1, truth.Y - 1, truth.Z));
                // Each stereo point adds a left and a right observation, so index 4 is the left
                // picture of frame 14, the one moved 60 pixels; the other five are used.
                Assert.Equal(PointTypeEnum.Excluded, multi.WorldImagePoints[4].PointType);
                Assert.Equal(5, multi.UsedWorldImagePoints.Count);
                Assert.True(multi.WorldPoint.Distance(truth) < 0.01);
                Assert.True(multi.ReprojectionErrorXY < 1);
            }
        }
    }
}
