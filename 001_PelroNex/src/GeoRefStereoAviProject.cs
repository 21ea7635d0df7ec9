using GeonoesisGps.NMEA;
using ProjNet.CoordinateSystems.Transformations;
using NetTopologySuite.Geometries;
using Geonoesis.Maps.Extensions;
using PelroNex.GeometryObjects;
using PelroNex.Photogrammetry;
using PelroNex.STObjects;
using PelroNex.UserDefined;
using SharpMap.Data;
using SharpMap.Layers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Point = PelroNex.GeometryObjects.Point;

namespace PelroNex
{
    /// <summary>
    /// Acts as one IGeoRefStereoAvi over all loaded videos: the interface members near the end
    /// aggregate them, and the frame methods route a global index, time or coordinate to the video
    /// that holds it.
    /// </summary>
    public class GeoRefStereoAviProject : IGeoRefStereoAvi,IDisposable
    {
        #region Background layer
        /// <summary>
        /// Keyed by type name and replaced as a whole by FromFolder and RebuildFeatureClasses, so a
        /// reference held from earlier no longer reflects the project after a rebuild.
        /// </summary>
        public SortedDictionary<string, FeatureClass> FeatureClasses
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Base background folders with layername
        /// </summary>
        public List<BackgroundLayerFolder> BackgroundFolders { get; set; }
        /// <summary>
        /// Packs all folders for background layers into SharpMap layers.
        /// Internal vrt virtual file
        /// </summary>
        /// <returns></returns>
        public LayerCollection GetBackgroundLayers()
        {
            // Each call rebuilds every layer from scratch: ConstructLayer runs the external VRT
            // builder again for its folder, so repeated calls repeat that work.
            LayerCollection lc = new LayerCollection();
            foreach (BackgroundLayerFolder bfolder in BackgroundFolders)
            {
                // ConstructLayer returns null when the vrt cannot be built or GDAL fails. Such a
                // folder gives no layer.
                GdalRasterLayer layer = bfolder.ConstructLayer();
                if (layer == null)
                    continue;
                // Every layer is handed the source coordinate system of the predefined
                // GoogleMercator2Wgs transform, whatever the project's own CoordinateSystem is.
                layer.AssignTransformationToMapCS(null, Geonoesis.Maps.Transforms.Predefined.GoogleMercator2Wgs.SourceCS);
                lc.Add(layer);
            }
            return lc;
        }
        #endregion

        /// <summary>
        /// All stereo videos of the project
        /// </summary>
        List<GeoRefStereoAvi> geoRefStereoAvis = new List<GeoRefStereoAvi>();
        /// <summary>
        /// FromFolder replaces this with the setup read from disk and throws if none can be built,
        /// so a loaded project has lever arm and YawFix values from its folder.
        /// </summary>
        public ProjectSetupInfo ProjectSetup { get; set; } = new ProjectSetupInfo();
        /// <summary>
        /// Surveyed reference points read from checkpoints.pnt; GetMeanError and GetRMSMulti pair
        /// measures with them by Name, so names must match exactly.
        /// </summary>
        public List<Point> CheckPoints { get; } = new List<Point>();
        /// <summary>
        /// Measured points per global frame index. A point's position within its list matters:
        /// feature types store it as PointIndex, so reordering or removing entries changes which
        /// point a saved feature class refers to.
        /// </summary>
        public SortedDictionary<int, List<WorldStereoImagePoint>> Points { get; private set; } = new SortedDictionary<int, List<WorldStereoImagePoint>>();
        /// <summary>
        /// Measured lines per global frame index, saved to lines.pnt in the same key;text layout as
        /// the points.
        /// </summary>
        public SortedDictionary<int, List<WorldStereoImageLine>> Lines { get; private set; } = new SortedDictionary<int, List<WorldStereoImageLine>>();

        /// <summary>
        /// INSBased selects GetExterior2 and FixYaw2 (INS roll and pitch plus YawFix); the other
        /// value selects the obsolete GetExterior1 and FixYaw1 built on ProjectSetup.Exterior.
        /// </summary>
        public OrientationCalculationMethodEnum OrientationCalculationMethod { get; set; } = OrientationCalculationMethodEnum.INSBased;
        /// <summary>
        /// Private, so projects come from FromFolder; the user attributes are bound to the project
        /// folder and written back by SavePoints.
        /// </summary>
        GeoRefStereoAviProject(string folder)
        {
            CustomAttributes = new UserAttributes(folder);
        }
        /// <summary>
        /// Reads the whole project in a fixed order and throws on a missing or invalid .prj,
        /// calibration or setup; measures, lines, check points, feature types and background
        /// settings are optional.
        /// </summary>
        public static GeoRefStereoAviProject FromFolder(string folder)
        {
            GeoRefStereoAviProject gvr = new GeoRefStereoAviProject(folder);
            // Bare file names of the top level only; every later match is done with EndsWith or
            // Contains on these names and combined back with folder.
            List<string> files = Directory.GetFiles(folder).Select(x => Path.GetFileName(x)).ToList();

            string transformationfilename;
            // The first .prj must hold, on its first line, a name of
            // CoordinateSystems.PredefinedSystems; Enum.TryParse here is case-sensitive and also
            // accepts a numeric value. It is read before any trajectory because TransformFromWgs
            // depends on it.
            if (files.Any(x => x.EndsWith(".prj")))
            {
                transformationfilename = Path.Combine(folder, files.FirstOrDefault(x => x.EndsWith(".prj")));
                using (StreamReader sr = new StreamReader(transformationfilename))
                {
                    string name = sr.ReadLine();
                    CoordinateSystems.PredefinedSystems cs;
                    if (Enum.TryParse<CoordinateSystems.PredefinedSystems>(name, out cs))
                        gvr.CoordinateSystem = cs;
                    else
                        throw new Exception("Project Tranformation info (prj file) not valid");
                }
            }
            else
                throw new Exception("Project Tranformation info (prj file) missing");
            //Avi videos
            IEnumerable<IGrouping<string, string>> videoframes =
               files.Where(x => x.Length > 18).GroupBy(x => x.Substring(0, 18));
            // Files sharing their first 18 characters form one recording, and names of 18
            // characters or fewer are ignored. For example, a -L- avi, a -R- avi, one txt and one
            // -gps.trj under the same prefix make one stereo video.
            foreach (IGrouping<string, string> g in videoframes)
            {
                // A group is taken only with at least one left and one right avi, exactly one txt
                // and exactly one -gps.trj; any other group is skipped without error, so a
                // misnamed recording simply does not appear. The avi test has no dot, so any name
                // ending in avi counts.
                if (g.Count(x => x.EndsWith("avi") && x.Contains("-L-")) >= 1
                    && g.Count(x => x.EndsWith("avi") && x.Contains("-R-")) >= 1
                    && g.Count(x => x.EndsWith("txt")) == 1
                    && g.Count(x => x.EndsWith("-gps.trj")) == 1)
                {
                    // With several left or right avi files in a group, the first in listing order
                    // is used.
                    string avifileleft = Path.Combine(folder, g.First(x => x.EndsWith("avi") && x.Contains("-L-")));
                    string avifileright = Path.Combine(folder, g.First(x => x.EndsWith("avi") && x.Contains("-R-")));
                    string gpstrajfile = Path.Combine(folder, g.First(x => x.EndsWith("-gps.trj")));
                    // The ppk file is optional; an empty path is then written into the QGIS
                    // project.
                    string gpsppkfile = "";
                    if (g.Any(x => x.EndsWith("-gps.ppk")))
                   gpsppkfile =  Path.Combine(folder, g.First(x => x.EndsWith("-gps.ppk")));
                    string instrajfile = "";
                    if (g.Any(x => x.EndsWith("-ins.trj")))
                        instrajfile=Path.Combine(folder, g.First(x => x.EndsWith("-ins.trj")));
                    STTrajectory trajCombined;

                    // With an -ins.trj file the GPS and INS trajectories are merged; otherwise the
                    // GPS trajectory alone is used.
                    if (!string.IsNullOrEmpty(instrajfile))
                        trajCombined = new STTrajectoryCombiner(gpstrajfile, instrajfile).GetCombined();
                    else
                        trajCombined = STTrajectory.FromFile(gpstrajfile);
                    // A QGIS project is written next to the trajectory on every load, overwriting
                    // any earlier one, with the GPS and ppk paths filled into the template.
                    gvr.SaveQGIS(Path.Combine(folder, Path.GetFileNameWithoutExtension(gpstrajfile)) + ".qgs", gpstrajfile, gpsppkfile);
                    // Trajectories are moved from WGS into the system read from the .prj;
                    // GetFrame(Coordinate) and the exterior calculations work in that system.
                    trajCombined = gvr.TransformFromWgs.MathTransform.Transform(trajCombined);
                    trajCombined.Meters2PointUnits = 1;
                    GeoRefStereoAvi geoRefAVI = new GeoRefStereoAvi(avifileleft, avifileright, trajCombined);
                    gvr.geoRefStereoAvis.Add(geoRefAVI);
                }
            }
            int baseFrameIndex = 0;
            // Videos are sorted by start time and given consecutive base indexes, so global frame
            // numbers run through the recordings in time order. For example, videos of 100 and 250
            // frames get bases 0 and 100, and global frame 120 falls in the second, whose range is
            // 100 to 349.
            gvr.geoRefStereoAvis = gvr.geoRefStereoAvis.OrderBy(x => x.StartDateTime).ToList();
            foreach (GeoRefStereoAvi stereo in gvr.geoRefStereoAvis)
            {
                stereo.BaseFrameIndex = baseFrameIndex;
                baseFrameIndex += stereo.NumOfFrames;
            }

            // Project calibration
            gvr.ProjectCalibration = ProjectCalibrationInfo.FromFolder(folder);
            // Null when the .ring, calibbasephoto.ext, calibbaseins.txt or calibGPSPositions.txt
            // file is missing. It has to be set before the setup is read, because the setup
            // constructor rotates the base point using the calibration GPS positions.
            if (gvr.ProjectCalibration == null)
                throw new Exception("Project Callibration info missing");
            // Project setup
            gvr.ProjectSetup = ProjectSetupInfo.FromFolder(folder, gvr);
            // Null when any of the three cmdGet position files is missing.
            if (gvr.ProjectSetup == null)
                throw new Exception("Project Setup info missing");

            // Measured points
            if (files.Any(x => x.EndsWith("measures.pnt")))
            {
                using (StreamReader sr = new StreamReader(Path.Combine(folder, files.FirstOrDefault(x => x.EndsWith("measures.pnt")))))
                {
                    // Each line is 'frame;point data'. The leading number becomes the Points key;
                    // GetPoints creates the list on first use and lines are appended in file
                    // order, which keeps the PointIndex values in featuretypes.feat pointing at
                    // the right points. A non-numeric first field throws and aborts the load.
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        string linenumber = line.Split(new char[] { ';' })[0];
                        int number = Convert.ToInt32(linenumber);
                        List<WorldStereoImagePoint> worldPoints = gvr.GetPoints(number);
                        worldPoints.Add(WorldStereoImagePoint.FromString(line.Substring(linenumber.Length + 1)));
                    }
                    sr.Close();
                }
            }
            // Measured lines
            if (files.Any(x => x.EndsWith("lines.pnt")))
            {
                using (StreamReader sr = new StreamReader(Path.Combine(folder, files.FirstOrDefault(x => x.EndsWith("lines.pnt")))))
                {
                    // Same layout as measures.pnt: the number before the first ';' is the global
                    // frame index and the rest goes to WorldStereoImageLine.FromString.
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        string linenumber = line.Split(new char[] { ';' })[0];
                        int number = Convert.ToInt32(linenumber);
                        List<WorldStereoImageLine> worldLines = gvr.GetLines(number);
                        worldLines.Add(WorldStereoImageLine.FromString(line.Substring(linenumber.Length + 1)));
                    }
                    sr.Close();
                }
            }
            // Control points
            if (files.Any(x => x.EndsWith("checkpoints.pnt")))
            {
                using (StreamReader sr = new StreamReader(Path.Combine(folder, files.FirstOrDefault(x => x.EndsWith("checkpoints.pnt")))))
                {
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        // Fields are name, X, Y, Z separated by ';', ',' or tab. Numbers use the
                        // invariant culture, so decimals take a point, as ',' is already a
                        // separator; a line with fewer than four fields throws.
                        string[] split = line.Split(new char[] { ';', ',', '\t' });
                        string name = split[0];
                        double x = Convert.ToDouble(split[1], CultureInfo.InvariantCulture);
                        double y = Convert.ToDouble(split[2], CultureInfo.InvariantCulture);
                        double z = Convert.ToDouble(split[3], CultureInfo.InvariantCulture);
                        gvr.CheckPoints.Add(new Point(name, x, y, z));
                    }
                    sr.Close();
                }
            }
            // FeatureTypes
            gvr.FeatureClasses = new SortedDictionary<string, FeatureClass>();
            if (files.Any(x => x.EndsWith("featuretypes.feat")))
            {
                using (StreamReader sr = new StreamReader(Path.Combine(folder, files.FirstOrDefault(x => x.EndsWith("featuretypes.feat")))))
                {
                    while (!sr.EndOfStream)
                    {
                        // Each line is type;frame index;point index;left flag as written by
                        // SaveFeatureTypes; Convert.ToBoolean reads True or False. A type listed
                        // twice makes SortedDictionary.Add throw.
                        string line = sr.ReadLine();
                        string[] split = line.Split(new char[] { ';', ',' });
                        string type = split[0];
                        int frameindex = Convert.ToInt32(split[1]);
                        int pointindex = Convert.ToInt32(split[2]);
                        bool isLeft = Convert.ToBoolean(split[3]);
                        FlirAvi.UseBuffer = false;//To not load all the frames in memory
                        // The FeatureClass constructor reads the representative crop at once,
                        // which loads that frame through GetFrame; buffering is off only around
                        // that call.
                        gvr.FeatureClasses.Add(type, new FeatureClass(gvr, type, frameindex, pointindex, isLeft));
                        FlirAvi.UseBuffer = true;

                    }
                    sr.Close();
                }
            }
            else
            {
                // Without featuretypes.feat, each distinct non-empty Type gets a class whose
                // representative is its first point with the left crop.
                List<string> types = gvr.Points.SelectMany(x => x.Value.Where(xx => !string.IsNullOrEmpty(xx.Type)).Select(xx => xx.Type)).Distinct().ToList();
                foreach (string type in types)
                {
                    FeatureClass fclass = new FeatureClass(gvr, type);
                    gvr.FeatureClasses.Add(type, fclass);
                }
            }
            //Background layers
            gvr.BackgroundFolders = BackgroundLayerFolder.FromSaveFolder(folder);
            return gvr;
        }
        /// <summary>
        /// Gets the frame in the given range, that is; the frame you would see on the 
        /// given dateTime. Interpolates time beteen frames
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public GeoRefStereoFrame GetFrame(DateTime dateTime)
        {
            // Videos are checked in start-time order with inclusive bounds, so a time where two
            // videos touch goes to the earlier one; a time in a gap or outside the project gives
            // null.
            foreach (GeoRefStereoAvi gvr in geoRefStereoAvis)
            {
                if (gvr.StartDateTime <= dateTime && gvr.EndDateTime >= dateTime)
                {
                    GeoRefStereoFrame gf = gvr.GetFrame(dateTime);
                    SetFramePointsEtc(gf);
                    return gf;
                }
            }
            return null;
        }
        /// <summary>
        /// Gets the closest frame in the given range, 
        /// that is; the closes STPoint to the given coordinate
        /// </summary>
        /// <param name="coordinate"></param>
        /// <returns></returns>
        public GeoRefStereoFrame GetFrame(Coordinate coordinate)
        {
            //Get closest point in each
            List<Tuple<GeoRefStereoFrameLite, GeoRefStereoAvi>> frames = new List<Tuple<GeoRefStereoFrameLite, GeoRefStereoAvi>>();
            // Two passes: the lite frame from each video finds that video's nearest trajectory
            // point, then only the video whose candidate lies closest to the coordinate builds the
            // full frame.
            foreach (GeoRefStereoAvi gvr in geoRefStereoAvis)
            {
                var frame = gvr.GetFrameLite(coordinate);
                if (frame != null)
                {
                    frames.Add(new Tuple<GeoRefStereoFrameLite, GeoRefStereoAvi>(frame, gvr));
                }
            }
            // OrderBy is stable, so on equal distances the earlier video wins; with no candidate
            // at all the result is null.
            var closestpoint = frames.OrderBy(x => x.Item1.STPoint.Distance(coordinate)).FirstOrDefault();
            if (closestpoint == null)
                return null;
            var gf = closestpoint.Item2.GetFrame(coordinate);
            SetFramePointsEtc(gf);
            return gf;
        }
        /// <summary>
        /// Get frame with given index
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public GeoRefStereoFrame GetFrame(int n)
        {

            // The video whose half-open range [BaseFrameIndex, BaseFrameIndex + NumOfFrames) holds
            // n serves it, and n is passed on as a global index. A negative or too large n gives
            // null.
            GeoRefStereoAvi gvr = geoRefStereoAvis.FirstOrDefault(x => x.BaseFrameIndex <= n && x.BaseFrameIndex + x.NumOfFrames > n);
            GeoRefStereoFrame gf = gvr?.GetFrame(n);
            if (gf != null)
            {
                SetFramePointsEtc(gf);
                return gf;
            }
            return null;
        }
        /// <summary>
        /// Get frame with given index
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public GeoRefStereoFrameLite GetFrameLite(int n)
        {
            // Same range lookup as GetFrame(int); the lite frame gets the same ring, exterior,
            // points and lines attached.
            GeoRefStereoAvi gvr = geoRefStereoAvis.FirstOrDefault(x => x.BaseFrameIndex <= n && x.BaseFrameIndex + x.NumOfFrames > n);
            GeoRefStereoFrameLite gf = gvr?.GetFrameLite(n);
            if (gf != null)
            {
                SetFramePointsEtc(gf);
                return gf;
            }
            return null;
        }
        /// <summary>
        /// Trajectory point of a global frame, or null when no video holds n; CalcAllPoints and
        /// FixYaw use it without building a frame.
        /// </summary>
        public STPoint GetSTPoint(int n)
        {
            GeoRefStereoAvi gvr = geoRefStereoAvis.FirstOrDefault(x => x.BaseFrameIndex <= n && x.BaseFrameIndex + x.NumOfFrames > n);
            return gvr?.GetSTPoint(n);
        }
        /// <summary>
        /// Mean error of frames inlcuded by the limit and limit errors
        /// </summary>
        /// <param name="limitBaseline"></param>
        /// <param name="limitErrors"></param>
        /// <returns></returns>
        public (double x, double z, int count) GetMeanError(double limitBaseline = double.MaxValue, double limitErrors = 1, bool onlyFixed = false)
        {
            // Each measured point is joined by Name with every check point of that name, giving
            // its WorldPoint.Distance to the check point, absolute height difference, baseline,
            // frame and fix quality. A name with two check points yields two pairs.
            List<(string name, double distx, double distz, double baseline, int index, FixQualityEnum fixQuality)> Misses =
               (from a in Points.SelectMany(x => x.Value.Select(xx => new { x.Key, wp = xx }))
                join b in CheckPoints on a.wp.Name equals b.Name
                select (name: a.wp.Name, distx: a.wp.WorldPoint.Distance(b),
                distz: Math.Abs(a.wp.WorldPoint.Z - b.Z), baseline: a.wp.BaselineDistance, index: a.Key, fixQuality: GetFrameLite(a.Key).STPoint.FixQuality)
                ).ToList();
            // Pairs whose baseline is at or above limitBaseline are dropped first.
            Misses = Misses.Where(x => x.baseline < limitBaseline).ToList();
            // Keeps the share limitErrors of the pairs with the smallest distance, truncating the
            // count. For example, 10 pairs with limitErrors 0.8 keep the 8 closest; the default 1
            // keeps all.
            Misses = Misses.OrderBy(x => x.distx).Take((int)(Misses.Count * limitErrors)).ToList();
            Misses = Misses.OrderByDescending(x => x.distx).ToList();
            // The RTK-fixed filter runs after trimming, so limitErrors is a share of all
            // baseline-filtered pairs, not of the fixed ones. The descending sort above does not
            // change the averages.
            if (onlyFixed)
                Misses = Misses.Where(x => x.fixQuality == FixQualityEnum.RTKFixed).ToList();
            // Mean distance, mean height difference and pair count, or zeros when nothing remains.
            return Misses.Any() ? (Misses.Average(x => x.distx), Misses.Average(x => x.distz), Misses.Count()) : (0, 0, 0);
        }
        /// <summary>
        /// Standard deviation of repeatable measures
        /// </summary>
        /// <param name="limitBaseline"></param>
        /// <param name="onlyFixed"></param>
        /// <returns></returns>
        public (double distx, double distz, int count, int pts) GetRepeatabilityError(double limitBaseline = double.MaxValue, bool onlyFixed = false)
        {
            // Only names measured more than once count, and "yaw" is excluded. With onlyFixed,
            // whole frames whose point is not RTKFixed are skipped.
            var groupedPoints = Points.Where(x => !onlyFixed || GetFrameLite(x.Key).STPoint.FixQuality == FixQualityEnum.RTKFixed).SelectMany(x => x.Value).GroupBy(x => x.Name).Where(x => x.Key != "yaw" && x.Count() > 1);
            List<double> stdevHx = new List<double>();
            List<double> stdevHz = new List<double>();
            // Per name, the spread of its repeated world positions is measured horizontally and
            // vertically, and the two deviations are averaged over all names.
            foreach (var g in groupedPoints)
            {
                var stpoints = g.Select(x => new STPoint(x.WorldPoint, new DateTime()));
                stdevHx.Add(stpoints.StDevHorizontalPosition());
                stdevHz.Add(stpoints.StDevVerticalPosition());
            }
            // Returns the mean deviations, the number of names and the number of measures in them.
            // For example, name A measured 3 times and B twice give count 2 and pts 5.
            return stdevHx.Any() ?
                (stdevHx.Average(), stdevHz.Average(),
                groupedPoints.Count(), groupedPoints.SelectMany(x => x).Count())
                :
                (0, 0, 0, 0);
        }
        public double GetRMSMulti()
        {
            // Compares multi-view triangulation with single measures: each name other than Point,
            // yaw and plane that is measured more than once is triangulated from all its image
            // observations together.
            var measures = Points.SelectMany(x => x.Value.Select(xx => new { x.Key, xx.Name, xx.LeftX, xx.LeftY, xx.RightX, xx.RightY, xx.WorldPoint }));
            List<Point> multiPoints = new List<Point>();
            foreach (var g in measures.Where(x => x.Name != "Point" && x.Name != "yaw" && x.Name != "plane").GroupBy(x => x.Name).Where(x => x.Count() > 1))
            {
                List<Camera> cameras = new List<Camera>();
                List<PointF> imagePoints = new List<PointF>();
                foreach (var m in g)
                {
                    GeoRefStereoFrameLite frame = GetFrameLite(m.Key);
                    // An image coordinate of (0,0) counts as not measured on that side, so a point
                    // seen only in the left image adds just the left camera.
                    if (m.LeftX != 0 || m.LeftY != 0)
                    {
                        cameras.Add(frame.LeftCamera);
                        imagePoints.Add(new PointF(m.LeftX, m.LeftY));
                    }
                    if (m.RightX != 0 || m.RightY != 0)
                    {
                        cameras.Add(frame.RightCamera);
                        imagePoints.Add(new PointF(m.RightX, m.RightY));
                    }
                }
                // The first measure's world point goes in with the cameras and observations; names
                // whose triangulation status is not OK are dropped.
                var result = Mocalib.Triangulate(cameras.ToArray(), imagePoints.ToArray(), g.First().WorldPoint);
                if (result.Status == ActionStatusEnum.OK)
                    multiPoints.Add(new Point(g.Key, result.Coordinate.X, result.Coordinate.Y, result.Coordinate.Z));
            }
            // Each multi point is paired with its check point and with every single measure of the
            // same name, giving both distances for each combination.
            var dists = from a in multiPoints
                        join b in CheckPoints on a.Name equals b.Name
                        join c in measures on a.Name equals c.Name
                        select new { name = a.Name, dist = a.Distance(b), distsingle = c.WorldPoint.Distance(b) };
            List<double> distMulti = new List<double>();
            List<double> distSingle = new List<double>();
            foreach (var g in dists.GroupBy(x => x.name))
            {
                Console.WriteLine(g.Key + "  " + g.Min(x => x.dist).ToString() + "   " + g.Min(x => x.distsingle).ToString());
                // Per name the smallest multi and single distances are taken; names whose multi
                // distance is 1 or more are left out of both averages.
                double min = g.Min(x => x.dist);
                if (min < 1)
                {
                    distMulti.Add(min);
                    distSingle.Add(g.Min(x => x.distsingle));
                }
            }
            // Both averages are printed; with no name kept, Average of the empty list throws
            // InvalidOperationException.
            Console.WriteLine(distMulti.Average().ToString() + "  " + distSingle.Average().ToString());
            return distMulti.Average();
        }
        [Obsolete]
        public void FixRoll(GeoRefStereoFrame f, Angle range, double toler)
        {

            // Searches omega: ten candidates from omega - range in steps of range/5, each
            // recomputing the frame's points and keeping their world Z; the candidate with the
            // smallest Z deviation wins.
            SortedDictionary<double, List<WorldStereoImagePoint>> rolls = new SortedDictionary<double, List<WorldStereoImagePoint>>();
            Angle roll = ProjectSetup.Exterior.omega - range;
            // Exterior is a value type (GetExterior2 returns Exterior? and GetExterior reads
            // .Value), so ext is a copy and ProjectSetup.Exterior changes only when the winner is
            // stored.
            Exterior ext = ProjectSetup.Exterior;
            for (int i = 0; i < 10; i++)
            {
                List<WorldStereoImagePoint> pts = new List<WorldStereoImagePoint>();
                Angle newroll = roll + (range * i / 5);
                ext.omega = newroll.GetValue(AngleUnits.Degrees).Value;
                f.LeftExterior = GetExterior1(f.STPoint, ext);
                foreach (WorldStereoImagePoint wimp in f.Points)
                {
                    wimp.CalculateWorldCoords(f.Ring, f.LeftExterior);
                    // Only Z is copied out, because wimp is recomputed for the next candidate and
                    // would overwrite it.
                    pts.Add(new WorldStereoImagePoint() { WorldZ = wimp.WorldZ });
                }
                rolls.Add(newroll.Value, pts);
            }
            List<KeyValuePair<double, List<WorldStereoImagePoint>>> stdevs = rolls.OrderBy(x => x.Value.Select(xx => xx.WorldZ).StDev()).ToList();
            // Recursion with a five times narrower range continues while the best omega moved more
            // than toler or range still exceeds toler, each level starting from the stored winner.
            if (Math.Abs(ProjectSetup.Exterior.omega - stdevs.First().Key) > toler || range.Value > toler)
            {
                ProjectSetup.Exterior.omega = stdevs.First().Key;
                f.LeftExterior = GetExterior1(f.STPoint, ProjectSetup.Exterior);
                FixRoll(f, (range / 5), toler);
            }
        }
        [Obsolete]
        public void FixPitch(GeoRefStereoFrame f, Angle range, double toler)
        {
            // Same search as FixRoll, applied to kappa.
            SortedDictionary<double, List<WorldStereoImagePoint>> pitch = new SortedDictionary<double, List<WorldStereoImagePoint>>();
            Angle pitchStart = ProjectSetup.Exterior.kappa - range;
            Exterior ext = ProjectSetup.Exterior;
            for (int i = 0; i < 10; i++)
            {
                List<WorldStereoImagePoint> pts = new List<WorldStereoImagePoint>();
                Angle newPitch = pitchStart + (range * i / 5);
                ext.kappa = newPitch.GetValue(AngleUnits.Degrees).Value;
                f.LeftExterior = GetExterior1(f.STPoint, ext);
                foreach (WorldStereoImagePoint wimp in f.Points)
                {
                    wimp.CalculateWorldCoords(f.Ring, f.LeftExterior);
                    pts.Add(new WorldStereoImagePoint() { WorldZ = wimp.WorldZ });
                }
                pitch.Add(newPitch.Value, pts);
            }
            List<KeyValuePair<double, List<WorldStereoImagePoint>>> stdevs = pitch.OrderBy(x => x.Value.Select(xx => xx.WorldZ).StDev()).ToList();
            if (Math.Abs(ProjectSetup.Exterior.kappa - stdevs.First().Key) > toler || range.Value > toler)
            {
                ProjectSetup.Exterior.kappa = stdevs.First().Key;
                f.LeftExterior = GetExterior1(f.STPoint, ProjectSetup.Exterior);
                FixPitch(f, (range / 5), toler);
            }
        }
        [Obsolete]
        public void FixRollAndPitchBruteforce(GeoRefStereoFrame f)
        {
            SortedDictionary<Tuple<double, double>, List<WorldStereoImagePoint>> rollandpitch = new SortedDictionary<Tuple<double, double>, List<WorldStereoImagePoint>>();
            // Full grid search: 2*20/0.05 = 800 steps per axis, or 640000 combinations, each
            // recomputing every point of the frame.
            int range = 20;//how mant degrees before and after actual value
            double res = 0.05; //degress granularity
            // Both angles start range degrees below the current setup values and advance in fixed
            // steps of res degrees.
            Angle roll = new Angle(ProjectSetup.Exterior.omega - range, AngleUnits.Degrees);
            for (int i = 0; i < 2 * range / res; i++)
            {
                Angle newroll = roll + (i * res);
                // A fresh copy of the setup exterior per roll step; its kappa is overwritten for
                // each pitch step.
                Exterior ext = ProjectSetup.Exterior;
                ext.omega = newroll.GetValue(AngleUnits.Degrees).Value;
                Angle pitch = new Angle(ProjectSetup.Exterior.kappa - range, AngleUnits.Degrees);
                for (int j = 0; j < 2 * range / res; j++)
                {
                    List<WorldStereoImagePoint> pts = new List<WorldStereoImagePoint>();
                    Angle newPitch = pitch + (j * res);
                    ext.kappa = newPitch.GetValue(AngleUnits.Degrees).Value;
                    f.LeftExterior = GetExterior1(f.STPoint, ext);
                    foreach (WorldStereoImagePoint wimp in f.Points)
                    {
                        wimp.CalculateWorldCoords(f.Ring, f.LeftExterior);
                        pts.Add(new WorldStereoImagePoint() { WorldZ = wimp.WorldZ });
                    }
                    rollandpitch.Add(new Tuple<double, double>(newroll.Value, newPitch.Value), pts);
                }
            }
            // The pair giving the lowest world Z deviation over the frame's points is stored, and
            // all measures are recomputed with it.
            List<KeyValuePair<Tuple<double, double>, List<WorldStereoImagePoint>>> stdevs = rollandpitch.OrderBy(x => x.Value.Select(xx => xx.WorldZ).StDev()).ToList();
            ProjectSetup.Exterior.omega = stdevs.First().Key.Item1;
            ProjectSetup.Exterior.kappa = stdevs.First().Key.Item2;
            CalcAllPoints();
            Console.WriteLine(ProjectSetup.Exterior.ToString());
        }

        #region convert
        /// <summary>
        /// Only Control points are exported, with Length and Height columns beside their world
        /// geometry.
        /// </summary>
        public FeatureDataTable PointsToDatatable()
        {
            FeatureDataTable fdt = new FeatureDataTable();
            fdt.Columns.Add("Length", typeof(double));
            fdt.Columns.Add("Height", typeof(double));
            foreach (WorldStereoImagePoint wimp in Points.SelectMany(x => x.Value).Where(x => x.PointType == PointTypeEnum.Control))
            {
                FeatureDataRow fdr = fdt.NewRow();
                fdr.Geometry = wimp.WorldGeometry;
                fdr["Length"] = wimp.Length;
                fdr["Height"] = wimp.Height;
                fdt.AddRow(fdr);
            }
            return fdt;
        }
        /// <summary>
        /// One row per line of every frame, geometry only.
        /// </summary>
        public FeatureDataTable LinesToDatatable()
        {
            FeatureDataTable fdt = new FeatureDataTable();
            foreach (WorldStereoImageLine wsil in Lines.SelectMany(x => x.Value))
            {
                FeatureDataRow fdr = fdt.NewRow();
                fdr.Geometry = wsil.LineString;
                fdt.AddRow(fdr);
            }
            return fdt;
        }
        #endregion
        #region save files
        /// <summary>
        /// Writes YawFix.txt and backgrounds.txt; measures are written by SaveShapes.
        /// </summary>
        public void SaveProjectSetup(string projectfolder)
        {
            ProjectSetup.Save(projectfolder);
            SaveBackgroundLayers(projectfolder);
        }
        /// <summary>
        /// World coordinates are recomputed with the current calibration and orientation before
        /// measures, lines and feature types are written; all three files are overwritten.
        /// </summary>
        public void SaveShapes(string projectfolder)
        {
            CalcAllPoints();
            SavePoints(projectfolder);
            SaveLines(projectfolder);
            SaveFeatureTypes(projectfolder);
        }
        public void SaveBackgroundLayers(string projectFolder)
        {
            BackgroundLayerFolder.WriteUserSettings(BackgroundFolders, projectFolder);
        }
        /// <summary>
        /// One exterior per frame, from its trajectory point, serves all points of that frame, and
        /// every point of every line is recomputed the same way. Frames with empty lists are
        /// skipped.
        /// </summary>
        public void CalcAllPoints()
        {
            foreach (KeyValuePair<int, List<WorldStereoImagePoint>> ix in Points.Where(x => x.Value.Any()))
            {
                Exterior ext = GetExterior(GetSTPoint(ix.Key));
                foreach (WorldStereoImagePoint wimp in ix.Value)
                {
                    wimp.CalculateWorldCoords(ProjectCalibration.Ring, ext);
                }
            }
            foreach (KeyValuePair<int, List<WorldStereoImageLine>> ix in Lines.Where(x => x.Value.Any()))
            {
                Exterior ext = GetExterior(GetSTPoint(ix.Key));
                foreach (WorldStereoImagePoint wimp in ix.Value.SelectMany(x => x))
                {
                    wimp.CalculateWorldCoords(ProjectCalibration.Ring, ext);
                }
            }
        }
        /// <summary>
        /// Each template line goes through string.Format with {0} the GPS trajectory path and {1}
        /// the ppk path, so literal braces in the template must be doubled or Format throws
        /// FormatException.
        /// </summary>
        void SaveQGIS(string filename, string ublox, string ppk)
        {
            using (StreamWriter sw = new StreamWriter(filename, false, Encoding.UTF8))
            {
                using (StringReader sr = new StringReader(Properties.Resources.qgstemplate))
                {
                    while (true)
                    {
                        string line = sr.ReadLine();
                        if (line == null)
                            break;
                        sw.WriteLine(string.Format(line, ublox, ppk));
                    }
                }
                sw.Close();
            }
        }
        #endregion

        /// <summary>
        /// Collects, for each frame holding FixYaw points, its trajectory point and those points,
        /// then searches ±40 degrees with tolerance 0.01. Returns the line-fit deviation and the
        /// fitted line length.
        /// </summary>
        public (double, double) FixYaw()
        {
            (double, double) ret = FixYaw((from x in Points.Where(x => x.Value.Any(xx => xx.PointType == PointTypeEnum.FixYaw))
                                           select new Tuple<STPoint, List<WorldStereoImagePoint>>
                                               (GetSTPoint(x.Key), GetPoints(x.Key).Where(xx => xx.PointType == PointTypeEnum.FixYaw).ToList()
                                           )).ToList(), new Angle(40, AngleUnits.Degrees), .01);

            // The search leaves the points' world coordinates from the last candidate it tried;
            // recomputing all measures applies the chosen orientation everywhere.
            CalcAllPoints();
            return ret;
        }
        /// <summary>
        /// Gets max point number of points with given namePrefix and their number
        /// </summary>
        /// <param name="namePrefix"></param>
        /// <returns></returns>
        public int GetMaxPointName(string namePrefix)
        {
            // Names are the prefix plus an integer and the largest integer wins. For example, P3,
            // P12 and Pa with prefix P give 12; with no parsable name the result is 0.
            int max = 0;
            foreach (WorldStereoImagePoint wsip in Points.Values.SelectMany(x => x.Where(xx => xx.Name.StartsWith(namePrefix))))
            {
                if (int.TryParse(wsip.Name.Substring(namePrefix.Length), out int num))
                    max = Math.Max(num, max);
            }
            return max;
        }
        public void Dispose()
        {
            foreach (GeoRefStereoAvi g in geoRefStereoAvis)
                g.Dispose();
        }
        public void RebuildFeatureClasses()
        {
            // Rebuilds classes from the Type values now in Points. Types that vanished are
            // dropped, new types take their first point and left crop, and existing types keep
            // their representative when its LeftPoint still exists.
            List<string> types = Points.SelectMany(x => x.Value.Where(xx => !string.IsNullOrEmpty(xx.Type)).Select(xx => xx.Type)).Distinct().ToList();
            var newfeatureclasses = new SortedDictionary<string, FeatureClass>();
            foreach (string type in types)
            {
                FeatureClass fc = null;
                if (FeatureClasses.Keys.Contains(type))
                {
                    var feats = FeatureClasses[type].GetFeatureObjects(int.MaxValue);
                    fc = new FeatureClass(this, type, FeatureClasses[type].RepresentativeObject, FeatureClasses[type].RepresentativeBitmapIsLeft);
                    var newfeats = fc.GetFeatureObjects(int.MaxValue);
                    foreach (FeatureObject obj in newfeats)
                    {
                        // New objects whose LeftPoint equals an old object's take its cached
                        // crops, so frames need not be loaded again.
                        var oldObject = feats.FirstOrDefault(xx => xx.LeftPoint == obj.LeftPoint);
                        if (oldObject != null)
                        {
                            obj.SetBitmaps(oldObject);
                        }
                    }
                }
                else
                    fc = new FeatureClass(this, type);
                newfeatureclasses.Add(type, fc);
            }
            FeatureClasses = newfeatureclasses;
        }
        #region private methods
        /// <summary>
        /// Writes 'frame;point' lines in key and list order, the layout FromFolder reads, so
        /// PointIndex values keep their meaning; frames with empty lists write nothing. User
        /// attributes are written alongside.
        /// </summary>
        void SavePoints(string projectfolder)
        {
            using (StreamWriter sw = new StreamWriter(Path.Combine(projectfolder, "measures.pnt")))
            {
                foreach (var point in Points)
                {
                    foreach (var wimp in point.Value)
                    {
                        sw.WriteLine(point.Key + ";" + wimp.ToString());
                    }
                }
                sw.Close();
            }
            CustomAttributes.WriteRootToFile(projectfolder);
        }
        /// <summary>
        /// Same layout as measures.pnt, written to lines.pnt.
        /// </summary>
        void SaveLines(string projectfolder)
        {
            using (StreamWriter sw = new StreamWriter(Path.Combine(projectfolder, "lines.pnt")))
            {
                foreach (var line in Lines)
                {
                    foreach (var wsimgline in line.Value)
                    {
                        sw.WriteLine(line.Key + ";" + wsimgline.ToString());
                    }
                }
                sw.Close();
            }
        }
        void SaveFeatureTypes(string projectfolder)
        {
            using (StreamWriter sw = new StreamWriter(Path.Combine(projectfolder, "featuretypes.feat")))
            {
                // Classes are rebuilt first so only types still present in Points are written.
                RebuildFeatureClasses();
                foreach (var featureclass in FeatureClasses)
                {
                    FeatureObject rep = featureclass.Value.RepresentativeObject;
                    // The last field is True when the representative bitmap is the same object as
                    // the left crop, read back by Convert.ToBoolean at load. PointIndex is a
                    // position in the frame's list in measures.pnt, so both files belong together,
                    // as SaveShapes writes them.
                    sw.WriteLine(string.Join(";", featureclass.Value.Type, rep.FrameIndex, rep.PointIndex, featureclass.Value.RepresentativeBitmap == rep.LeftBitmap));
                }
                sw.Close();
            }
        }
        /// <summary>
        /// Averages a file of GPS fixes into one point: lines that do not parse, or have |X| or |Y|
        /// above 180, are skipped, and the mean is moved from WGS into the project system, so the
        /// .prj must already be read.
        /// </summary>
        static STPoint ReadGpsMeasures(string filename, GeoRefStereoAviProject gvr)
        {
            STPoint mean;
            using (StreamReader sr = new StreamReader(filename))
            {
                List<STPoint> points = new List<STPoint>();
                while (!sr.EndOfStream)
                {
                    STPoint p = STPoint.FromString(sr.ReadLine());
                    if (p != null && Math.Abs(p.X) <= 180 && Math.Abs(p.Y) <= 180)
                    {
                        points.Add(p);
                    }
                }
                mean = points.Average();
                mean = gvr.TransformFromWgs.MathTransform.TransformSTPoint(mean);
            }
            return mean;
        }
        /// <summary>
        /// Attaches the calibration ring, the exterior from the frame's trajectory point and the
        /// project's own point and line lists; the frame holds the same list objects, so points
        /// added through it land in Points and are saved.
        /// </summary>
        void SetFramePointsEtc(GeoRefStereoFrameLite f)
        {
            f.Ring = ProjectCalibration.Ring;
            // Under INSBased a null trajectory point makes GetExterior2 return null and .Value
            // throw; the frame then keeps whatever LeftExterior it had but still gets its points
            // and lines.
            try
            {
                f.LeftExterior = GetExterior(f.STPoint);
            }
            catch (Exception)
            {

            }
            f.Points = GetPoints(f.Index);
            f.Lines = GetLines(f.Index);
        }
        /// <summary>
        /// Get-or-create: asking for any frame adds an empty list, which is why frame lookups grow
        /// Points with empty entries that SavePoints writes nothing for.
        /// </summary>
        List<WorldStereoImagePoint> GetPoints(int index)
        {
            if (!Points.Keys.Contains(index))
                Points.Add(index, new List<WorldStereoImagePoint>());
            return Points[index];
        }
        /// <summary>
        /// Get-or-create for Lines, as in GetPoints.
        /// </summary>
        List<WorldStereoImageLine> GetLines(int index)
        {
            if (!Lines.Keys.Contains(index))
                Lines.Add(index, new List<WorldStereoImageLine>());
            return Lines[index];
        }
        (double, double) FixYaw(List<Tuple<STPoint, List<WorldStereoImagePoint>>> tuples, Angle range, double toler)
        {
            // FixYaw2 adjusts ProjectSetup.YawFix; the obsolete FixYaw1 adjusts
            // ProjectSetup.Exterior.phi.
            if (OrientationCalculationMethod == OrientationCalculationMethodEnum.INSBased)
                return FixYaw2(tuples, range, toler);
            else
                return FixYaw1(tuples, range, toler);
        }
        [Obsolete]
        (double stdev, double linelen) FixYaw1(List<Tuple<STPoint, List<WorldStereoImagePoint>>> tuples, Angle range, double toler)
        {
            // Eleven yaw candidates from phi - range to phi + range in steps of range/5; for each,
            // all FixYaw points are recomputed and the set that fits a line best wins.
            Angle yaw = ProjectSetup.Exterior.phi - range;
            (double stdev, double linelen) ret = (double.MaxValue, double.MaxValue);
            Exterior fixedext = ProjectSetup.Exterior;
            for (int i = 0; i <= 10; i++)
            {
                List<Coordinate> pts = new List<Coordinate>();
                Angle nyaw = yaw + (range * i / 5);
                Exterior ext = ProjectSetup.Exterior;
                foreach (var pt in tuples)
                {
                    STPoint p = pt.Item1;
                    ext.phi = nyaw.GetValue(AngleUnits.Degrees).Value;
                    Exterior exterior = GetExterior1(p, ext);
                    foreach (WorldStereoImagePoint wimp in pt.Item2)
                    {
                        wimp.CalculateWorldCoords(ProjectCalibration.Ring, exterior);
                        pts.Add(new Point("", wimp.WorldPoint.X, wimp.WorldY, wimp.WorldZ));
                    }
                }
                var le = LineErr(pts);
                if (ret.stdev > le.stdev)
                {
                    // fixedext copies ext, whose phi holds this candidate; ret.stdev starts at
                    // MaxValue so the first finite deviation is taken.
                    fixedext = ext;
                    ret = le;
                }
            }
            // Recurses with a five times narrower range around the stored phi while the angle
            // moved more than toler or the next range exceeds toler.
            if (Math.Abs(ProjectSetup.Exterior.phi - fixedext.phi) > toler || (range / 5).Value > toler)
            {
                ProjectSetup.Exterior = fixedext;
                ret = FixYaw1(tuples, (range / 5), toler);
            }
            return ret;
        }
        (double stdev, double linelen) FixYaw2(List<Tuple<STPoint, List<WorldStereoImagePoint>>> tuples, Angle range, double toler)
        {
            // Eleven candidates YawFix - range, YawFix - 0.8·range, up to YawFix + range, each
            // applied to every FixYaw point through GetExterior2; the candidate whose points give
            // the lowest line-fit deviation wins, ties going to the lower angle.
            Angle yaw = ProjectSetup.YawFix - range;
            (double stdev, double linelen) ret = (double.MaxValue, double.MaxValue);
            double fixedAngle = 0;
            for (int i = 0; i <= 10; i++)
            {
                List<Coordinate> pts = new List<Coordinate>();
                Angle nyaw = yaw + (range * i / 5);
                foreach (var pt in tuples)
                {
                    STPoint p = pt.Item1;
                    Exterior? exterior = GetExterior2(p, nyaw.GetValue(AngleUnits.Degrees).Value);
                    foreach (WorldStereoImagePoint wimp in pt.Item2)
                    {
                        wimp.CalculateWorldCoords(ProjectCalibration.Ring, exterior);
                        pts.Add(new Point("", wimp.WorldPoint.X, wimp.WorldY, wimp.WorldZ));
                    }
                }
                var le = LineErr(pts);
                if (ret.stdev > le.stdev)
                {
                    fixedAngle = nyaw.GetValue(AngleUnits.Degrees).Value;
                    ret = le;
                }
            }
            // The narrower search updates YawFix and returns the fit values of the deepest level.
            if (Math.Abs(ProjectSetup.YawFix - fixedAngle) > toler || (range / 5).Value > toler)
            {
                // If the range's Value is 40 and toler is 0.01, widths run 40, 8, 1.6, 0.32,
                // 0.064, 0.0128; at 0.0128 the next width 0.00256 is under toler, so the search
                // stops unless the best angle moved more than toler, and YawFix then keeps the
                // previous level's winner.
                ProjectSetup.YawFix = fixedAngle;
                ret = FixYaw2(tuples, (range / 5), toler);
            }
            return ret;
        }
        (double stdev, double linelen) LineErr(List<Coordinate> lst)
        {
            // Fits a Deming regression line through the points and returns the root mean residual
            // and the distance between the fitted points with smallest and largest X. For example,
            // a residual sum of 0.08 over 8 points gives 0.1. The fitted list must not be empty,
            // as First throws on it.
            double residuals = 0;
            List<Coordinate> ret = Algorithm.DemingRegresion(lst, ref residuals);
            Coordinate first = ret.OrderBy(x => x.X).First();
            Coordinate last = ret.OrderBy(x => x.X).Last();
            return (Math.Sqrt(residuals / ret.Count), first.Distance(last));
        }
        /// <summary>
        /// Uses the stored setup exterior as base.
        /// </summary>
        [Obsolete]
        Exterior GetExterior1(STPoint point)
        {
            return GetExterior1(point, ProjectSetup.Exterior);
        }
        [Obsolete]
        Exterior GetExterior1(STPoint point, Exterior baseext)
        {
            // A missing trajectory point gives a default Exterior, not null.
            if (point == null)
                return new Exterior();
            // Lever arm azimuth from the trajectory point: base phi minus the point's yaw plus the
            // setup azimuth, in degrees.
            Angle yaw2east = new Angle(baseext.phi - point.Yaw + ProjectSetup.BasePointLeftCameraAzimuth.GetValue(AngleUnits.Degrees).Value, AngleUnits.Degrees);
            // Sin for X and cos for Y measure the azimuth clockwise from +Y: at 90 degrees the
            // whole horizontal offset goes to +X, at 0 to +Y. Height is added separately.
            Coordinate coordinate = new CoordinateZ(
                point.X + Math.Sin(yaw2east.RadValue) * ProjectSetup.BasePointLeftCameraDistXY,
                point.Y + Math.Cos(yaw2east.RadValue) * ProjectSetup.BasePointLeftCameraDistXY,
                point.Z + ProjectSetup.BasePointLeftCameraDistZ);
            // Omega and kappa are the base values unchanged; phi is the trajectory yaw minus the
            // base phi.
            return new Exterior()
            {
                Xo = coordinate.X,
                Yo = coordinate.Y,
                Zo = coordinate.Z,
                omega = baseext.omega,
                phi = -baseext.phi + point.Yaw,
                kappa = baseext.kappa
            };
        }
        /// <summary>
        /// Under INSBased a null trajectory point makes .Value throw InvalidOperationException;
        /// SetFramePointsEtc catches it, other callers receive it.
        /// </summary>
        Exterior GetExterior(STPoint point)
        {
            if (OrientationCalculationMethod == OrientationCalculationMethodEnum.FixedPitchRoll)
                return GetExterior1(point);
            else
                return GetExterior2(point).Value;
        }
        /// <summary>
        /// Uses the stored YawFix.
        /// </summary>
        Exterior? GetExterior2(STPoint point)
        {
            return GetExterior2(point, ProjectSetup.YawFix);
        }
        Exterior? GetExterior2(STPoint point, double YawFix)
        {
            if (point == null)
                return null;
            Angle vx = new Angle(-point.Yaw, AngleUnits.Degrees) + YawFix;// this is correct since we measure increasing from north and not from east so we need to sum the angle between the difference north and angle east.
            // The lever arm direction is the corrected heading plus the setup azimuth, placed with
            // the same sin and cos convention as GetExterior1.
            Angle yaw2east = vx + ProjectSetup.BasePointLeftCameraAzimuth;

            if (yaw2east != null)
            {
                Coordinate coordinate = new CoordinateZ(
                    point.X + Math.Sin(yaw2east.RadValue) * ProjectSetup.BasePointLeftCameraDistXY,
                    point.Y + Math.Cos(yaw2east.RadValue) * ProjectSetup.BasePointLeftCameraDistXY,
                    point.Z + ProjectSetup.BasePointLeftCameraDistZ);
                // Roll and pitch come straight from the trajectory point; kappa is the negated
                // corrected heading.
                double omega = point.Roll;
                double phi = point.Pitch;
                double kappa = -vx.Value;
                Exterior gvrext = new Exterior() { omega = omega, phi = phi, kappa = kappa, Xo = coordinate.X, Yo = coordinate.Y, Zo = coordinate.Z };
                //This part corrects the exterior orientation for the differences between INS-system and ephemeric frames
                Exterior insExt = new Exterior()
                {
                    Xo = ProjectCalibration.BaseIns.X,
                    Yo = ProjectCalibration.BaseIns.Y,
                    Zo = ProjectCalibration.BaseIns.Z,
                    omega = ProjectCalibration.BaseIns.Roll,
                    phi = ProjectCalibration.BaseIns.Pitch,
                    kappa = ProjectCalibration.BaseIns.Yaw
                };
                Exterior ephExt = ProjectCalibration.BaseExt;
                // Built anew on every call from ProjectCalibration, so the calibration must be
                // loaded before any exterior is asked for.
                var exteriorDiff = ephExt - insExt;
                return gvrext + exteriorDiff;
            }
            return null;
        }
        #endregion
        #region private members
        /// <summary>
        /// User attributes of the project folder, written by SavePoints.
        /// </summary>
        internal UserAttributes CustomAttributes { get; }
        /// <summary>
        /// Set only by FromFolder, which throws if it cannot be read; SetFramePointsEtc,
        /// CalcAllPoints and every exterior calculation read it.
        /// </summary>
        public ProjectCalibrationInfo ProjectCalibration { get; private set; }
        #endregion

        #region IGeoRefStereoAvi

        /// <summary>
        /// Aggregates over the videos. The members built on First or Last throw
        /// InvalidOperationException when no video group qualified; frame size and timing are those
        /// of the earliest video.
        /// </summary>
        public int NumOfFrames { get => geoRefStereoAvis.Sum(x => x.NumOfFrames); }
        public long Duration { get => geoRefStereoAvis.Sum(x => x.Duration); }
        public int FrameWidth { get => geoRefStereoAvis.First().FrameWidth; }
        public int FrameHeight { get => geoRefStereoAvis.First().FrameHeight; }
        public TimeSpan TimeSpanBetweenFrames { get => geoRefStereoAvis.First().TimeSpanBetweenFrames; }
        public DateTime StartDateTime { get => geoRefStereoAvis.First().StartDateTime; }
        /// <summary>
        /// Videos are sorted by start, so StartDateTime is the earliest start and EndDateTime is
        /// the end of the video that starts last.
        /// </summary>
        public DateTime EndDateTime { get => geoRefStereoAvis.Last().EndDateTime; }
        public List<STTrajectory> Trajectories { get { return geoRefStereoAvis.Select(x => x.Trajectory).ToList(); } }
        public CoordinateSystems.PredefinedSystems CoordinateSystem { get; private set; }
        /// <summary>
        /// Built from CoordinateSystem on every get, so they follow the value read from the .prj.
        /// </summary>
        public ICoordinateTransformation TransformFromWgs { get { return CoordinateSystems.GetTransformFromWgs(CoordinateSystem); } }
        public ICoordinateTransformation TransformToGoogleMercator { get { return CoordinateSystems.GetTransformToGoogleMercator(CoordinateSystem); } }
        public ICoordinateTransformation TransformFromGoogleMercator { get { return CoordinateSystems.GetTransformFromGoogleMercator(CoordinateSystem); } }
        #endregion

        public enum OrientationCalculationMethodEnum : int
        {
            INSBased = 0,
            FixedPitchRoll = 1
        }
        /// <summary>
        /// Distinct non-empty Type values across all measured points, computed fresh on each get;
        /// the same set RebuildFeatureClasses turns into classes.
        /// </summary>
        public List<string> Types { get => Points.SelectMany(x => x.Value.Where(xx => !string.IsNullOrEmpty(xx.Type)).Select(xx => xx.Type)).Distinct().ToList(); }

        /// <summary>
        /// Represents one layer on the background, internally it will use 
        /// all avaible rasters in the given directory
        /// </summary>
        public class BackgroundLayerFolder
        {
            /// <summary>
            /// Separates name and folder in backgrounds.txt; BackgroundName rejects it so written
            /// lines split back into exactly two fields.
            /// </summary>
            public const char SETTINGS_DELIMITATION = ';';
            string _backgroundName;
            /// <summary>
            /// Folder with rasters to be used in background layer
            /// </summary>
            public string BackgroundFolder { get; set; }
            /// <summary>
            /// Name of resulting layer
            /// </summary>
            public string BackgroundName
            {
                get
                {
                    return _backgroundName;
                }
                set
                {
                    // The constructor goes through this setter, so an empty name or one containing
                    // ';' fails construction; FromSaveFolder catches that and skips the entry.
                    if (string.IsNullOrEmpty(value) || value.Contains(SETTINGS_DELIMITATION))
                        throw new ArgumentException(string.Format("Backgroundname cannot contain {{{0}}} or be empty", SETTINGS_DELIMITATION));
                    _backgroundName = value;
                }
            }
            /// <summary>
            /// Writes the .ecw, .tif and .jpg files at the folder's top level to files.txt in the
            /// temp folder and runs the program set as GdalBuildVrt to make index.vrt in the raster
            /// folder. Extension matching is case-sensitive, so .TIF is not listed. Returns the vrt
            /// path, or empty when starting the process throws.
            /// </summary>
            public string CreateIndexVrt(string folder)
            {
                string[] supportedExtensions = { ".ecw", ".tif", ".jpg" };
                List<string> files = Directory.GetFiles(folder, "*.*", SearchOption.TopDirectoryOnly).
                    Where(f => supportedExtensions.Contains(Path.GetExtension(f))).ToList();
                string filevrt = Path.Combine(folder, "index.vrt");
                string tempfile = Path.Combine(Path.GetTempPath(), "files.txt");
                File.WriteAllLines(tempfile, files);
                try
                {
                    using (Process p = new Process())
                    {

                        string gdalDriverPathVariable = "GDAL_DRIVER_PATH";
                        string gdalPluginsFolder = Properties.Settings.Default.GdalPluginsFolder;
                        ProcessStartInfo pi = new ProcessStartInfo()
                        {
                            WindowStyle = ProcessWindowStyle.Hidden,
                            UseShellExecute = false,
                            FileName = Properties.Settings.Default.GdalBuildVrt,
                            Arguments = string.Format("-o \"{1}\" -input_file_list \"{0}\"", tempfile, filevrt)
                        };
                        // GDAL plugins are looked up in the folder the settings name. An inherited
                        // value is overwritten.
                        if (!pi.EnvironmentVariables.ContainsKey(gdalDriverPathVariable))
                            pi.EnvironmentVariables.Add(gdalDriverPathVariable, gdalPluginsFolder);
                        else
                            pi.EnvironmentVariables[gdalDriverPathVariable] = gdalPluginsFolder;
                        p.StartInfo = pi;
                        p.Start();
                        // WaitForExit blocks until the tool ends, so it has finished before the
                        // layer opens the vrt.
                        p.WaitForExit();
                    }
                }
                catch (Exception)
                {
                    filevrt = string.Empty;
                }
                return filevrt;
            }
            /// <summary>
            /// Configures GDAL on each call, then opens the built vrt as a non-queryable raster
            /// layer named BackgroundName; any failure yields null, which GetBackgroundLayers
            /// skips.
            /// </summary>
            public SharpMap.Layers.GdalRasterLayer ConstructLayer()
            {
                SharpMap.Layers.GdalRasterLayer layer = null;
                try
                {
                    GdalConfiguration.ConfigureGdal();

                    string vrtfile = CreateIndexVrt(BackgroundFolder);
                    if (!string.IsNullOrEmpty(vrtfile))
                        layer = new SharpMap.Layers.GdalRasterLayer(BackgroundName, vrtfile) { IsQueryEnabled = false };
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
                return layer;
            }
            public BackgroundLayerFolder(string folder, string backgroundName)
            {
                BackgroundFolder = folder;
                BackgroundName = backgroundName;
            }
            /// <summary>
            /// Writes settings to file
            /// </summary>
            /// <param name="folders"></param>
            /// <param name="folder"></param>
            public static void WriteUserSettings(List<BackgroundLayerFolder> folders, string folder)
            {
                if (Directory.Exists(folder))
                {
                    StringBuilder sb = new StringBuilder();
                    // One 'name;folder' line per entry, trimmed, replacing the whole file; nothing
                    // is written when the target folder does not exist.
                    folders.ForEach(x => sb.AppendLine(x.BackgroundName.Trim() + SETTINGS_DELIMITATION + x.BackgroundFolder.Trim()));
                    File.WriteAllText(Path.Combine(folder, "backgrounds.txt"), sb.ToString());
                }
            }

            /// <summary>
            /// A missing file gives an empty list. Lines that do not split into exactly two fields,
            /// such as a folder path containing ';', and names the setter rejects are skipped.
            /// </summary>
            internal static List<BackgroundLayerFolder> FromSaveFolder(string folder)
            {
                List<BackgroundLayerFolder> ret = new List<BackgroundLayerFolder>();
                string settingsfile = Path.Combine(folder, "backgrounds.txt");
                if (File.Exists(settingsfile))
                {
                    string[] lines = File.ReadAllLines(settingsfile);
                    foreach (string line in lines)
                    {
                        string[] sp = line.Split(SETTINGS_DELIMITATION);
                        if (sp?.Length == 2)
                        {
                            try
                            {
                                string bname = sp[0].Trim();
                                string bfolder = sp[1].Trim();
                                BackgroundLayerFolder bf = new BackgroundLayerFolder(bfolder, bname);
                                ret.Add(bf);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                return ret;
            }
            public static BackgroundLayerFolder FromFolder(string folder)
            {
                // New entries get the fixed name new_background until renamed.
                return new BackgroundLayerFolder(folder, "new_background");
            }
        }

        public class FeatureClass
        {
            /// <summary>
            /// Points and frames are read through this project.
            /// </summary>
            private readonly GeoRefStereoAviProject project;
            /// <summary>
            /// Filled on the first GetFeatureObjects call and not refreshed afterwards, so later
            /// changes to Points are not seen; RebuildFeatureClasses builds new classes instead.
            /// </summary>
            private List<FeatureObject> featureObjects;
            internal FeatureClass(GeoRefStereoAviProject project, string type, int representativeFrameIndex, int representativePointIndex, bool isLeft)
            {
                Type = type;
                this.project = project;
                // The saved frame and point index address a list in Points; reading the chosen
                // crop loads that frame.
                SetRepresentativePoint(new FeatureObject(project, representativeFrameIndex, representativePointIndex), isLeft);
            }
            internal FeatureClass(GeoRefStereoAviProject project, string type)
            {
                Type = type;
                this.project = project;
                // Needs at least one point of this type, otherwise First throws; both callers take
                // types from Points, so one exists.
                var rt = GetFeatureObjects().First();
                SetRepresentativePoint(rt, true);
            }
            /// <summary>
            /// The first Feature in the list, and also the representative
            /// feature for FeatureClass, contains the knobs to draw also another features basedo
            /// on this frame
            /// </summary>
            /// <param name="project"></param>
            /// <param name="type"></param>
            /// <param name="representativeObject"></param>
            /// <param name="isLeft"></param>
            internal FeatureClass(GeoRefStereoAviProject project, string type, FeatureObject representativeObject, bool isLeft)
            {
                Type = type;
                this.project = project;
                // The old representative is looked up by LeftPoint among this class's objects; if
                // it is gone, the first object and the crop chosen by isLeft become
                // representative.
                var ro = GetFeatureObjects().FirstOrDefault(x => x.LeftPoint == representativeObject.LeftPoint);
                if (ro == null)
                {
                    ro = GetFeatureObjects().First();
                    SetRepresentativePoint(ro, isLeft);
                }
                else
                {
                    RepresentativeObject = ro;
                    // The bitmap is the old object's crop, so no frame is loaded here.
                    RepresentativeBitmap = isLeft ? representativeObject.LeftBitmap : representativeObject.RightBitmap;
                    // ro shares those crops, so RepresentativeBitmapIsLeft finds the same bitmap.
                    ro.SetBitmaps(representativeObject);
                }
            }
            /// <summary>
            /// Gets the name of the type of the FeatureClass, 
            /// example types: manhole,facility...
            /// </summary>
            public string Type { get; private set; }
            /// <summary>
            /// Gets the representative feature
            /// </summary>
            public FeatureObject RepresentativeObject { get; private set; }
            /// <summary>
            /// Size reference (default right) bitmap will always come from this point and also other bitmap is set.
            /// </summary>
            public Bitmap RepresentativeBitmap { get; private set; }
            /// <summary>
            /// Indicates whether the representative bitmap is from the left
            /// or right lens.
            /// </summary>
            public bool RepresentativeBitmapIsLeft { get => RepresentativeBitmap == RepresentativeObject.LeftBitmap; }
            /// <summary>
            /// Reading LeftBitmap or RightBitmap crops on first access, loading the whole frame
            /// through the project.
            /// </summary>
            public void SetRepresentativePoint(FeatureObject obj, bool isLeft)
            {
                RepresentativeObject = obj;
                if (isLeft)
                    RepresentativeBitmap = obj.LeftBitmap;
                else
                    RepresentativeBitmap = obj.RightBitmap;
            }
            public List<FeatureObject> GetFeatureObjects(int limit = int.MaxValue)
            {
                // Later calls return the cached list object itself, so callers share it.
                if (featureObjects != null)
                    return featureObjects;
                List<FeatureObject> ret = new List<FeatureObject>();
                foreach (var ptin in project.Points)
                {
                    for (int i = 0; i < ptin.Value.Count; i++)
                    {
                        // Objects are created in frame key order, then list order, with i as
                        // PointIndex.
                        if (ptin.Value[i].Type == Type)
                        {
                            ret.Add(new FeatureObject(project, ptin.Key, i));
                        }
                    }
                }
                featureObjects = ret;
                return ret;
            }

            public override string ToString()
            {
                return Type;
            }
        }
        public class FeatureObject
        {
            /// <summary>
            /// Crop caches, filled lazily by the bitmap properties or shared through SetBitmaps.
            /// </summary>
            Bitmap leftbitmap;
            Bitmap rightbitmap;

            /// <summary>
            /// FrameIndex and PointIndex address Points; an index past the frame's list throws
            /// ArgumentOutOfRangeException, and a frame without a list first gets an empty one,
            /// which then throws the same way.
            /// </summary>
            public FeatureObject(GeoRefStereoAviProject project, int frameindex, int pointindex)
            {
                Project = project;
                FrameIndex = frameindex;
                PointIndex = pointindex;
                LeftPoint = Project.GetPoints(FrameIndex)[PointIndex].LeftPoint;
                RightPoint = Project.GetPoints(FrameIndex)[PointIndex].RightPoint;
            }
            public GeoRefStereoAviProject Project { get; private set; }
            public int FrameIndex { get; private set; }
            public int PointIndex { get; private set; }
            public WorldImagePoint LeftPoint { get; private set; }
            public WorldImagePoint RightPoint { get; private set; }
            public Bitmap LeftBitmap
            {
                get
                {
                    // Crops the frame's left image to the point's box on first read; an empty box
                    // makes Crop return null, so the frame is loaded again on each later read.
                    leftbitmap = leftbitmap ?? Crop(Project.GetFrame(FrameIndex).LeftBitmap, LeftPoint.BndBox);
                    return leftbitmap;
                }
            }
            public Bitmap RightBitmap
            {
                get
                {
                    rightbitmap = rightbitmap ?? Crop(Project.GetFrame(FrameIndex).RightBitmap, RightPoint.BndBox);
                    return rightbitmap;
                }
            }
            /// <summary>
            /// Reuses already cropped bitmaps instead of reloading frames. The references are
            /// shared, not copied. A left crop the other object lacks keeps this one's, which
            /// RepresentativeBitmapIsLeft compares with.
            /// </summary>
            public void SetBitmaps(FeatureObject otherObject)
            {
                this.leftbitmap = otherObject.leftbitmap ?? this.leftbitmap;
                // Unlike the left crop, the right one is taken even when the other object has
                // none.
                this.rightbitmap = otherObject.rightbitmap;
            }

            public void SaveLeftPicture(string filename, double pixelSizeX, double pixelSizeY)
            {
                SavePicture(LeftBitmap, filename, pixelSizeX, pixelSizeY);
            }
            public void SaveRightPicture(string filename, double pixelSizeX, double pixelSizeY)
            {
                SavePicture(RightBitmap, filename, pixelSizeX, pixelSizeY);
            }
            public void SaveLeftPicture(string filename, double maxWorldRectangleSize)
            {
                SavePicture(LeftBitmap, filename, maxWorldRectangleSize);
            }
            public void SaveRightPicture(string filename, double maxWorldRectangleSize)
            {
                SavePicture(RightBitmap, filename, maxWorldRectangleSize);
            }
            void SavePicture(Bitmap bitmap, string filename, double pixelSizeX, double pixelSizeY)
            {
                // Saves the image in the format chosen from the file extension and a world file
                // beside it, centred on the left point's world position for both the left and the
                // right picture.
                bitmap.Save(filename, GdalDatasetExtensions.GetImageFormatByExtension(filename));
                // A zero Y size becomes the negated X size, the north-up value.
                if (pixelSizeY == 0)
                    pixelSizeY = -pixelSizeX;
                // The translation puts the image centre on the point: for a 200 × 100 image with X
                // size 0.05 and Y size -0.05, translateX is X - 5 and translateY is Y + 2.5.
                double translateX = LeftPoint.WorldPoint.X - (pixelSizeX * bitmap.Width / 2);
                double translateY = LeftPoint.WorldPoint.Y - (pixelSizeY * bitmap.Height / 2);
                // World file order: X size, two rotation terms, Y size, then X and Y of the upper
                // left.
                double[] worldFileParameters = new double[]
                {
                    pixelSizeX, 0, 0,
                    pixelSizeY, translateX, translateY
                };
                GdalDatasetExtensions.SaveWorldFile(filename, worldFileParameters);
            }
            void SavePicture(Bitmap bitmap, string filename, double maxWorldRectangleSize)
            {
                // The longer image side spans maxWorldRectangleSize world units; for example, a
                // 400 × 200 crop with size 10 gives 0.025 per pixel.
                double maxPixels = Math.Max(bitmap.Width, bitmap.Height);
                double pixelSizeX = maxWorldRectangleSize / maxPixels;
                SavePicture(bitmap, filename, pixelSizeX, -pixelSizeX);
            }
            /// <summary>
            /// Normalises boxes drawn in any direction and clips them to the bitmap. For example,
            /// (X -10, Y 5, W 50, H -20) flips to Y -15, H 20, then clips to (0, 0, 40, 5).
            /// </summary>
            Bitmap Crop(Bitmap bitmap, System.Drawing.Rectangle rec)
            {
                System.Drawing.Rectangle newrec = new System.Drawing.Rectangle(rec.X, rec.Y, rec.Width, rec.Height);
                // An all-zero box means no crop and gives null.
                if (newrec.Equals(new System.Drawing.Rectangle()))
                    return null;
                if (newrec.Width < 0)
                {
                    newrec.X = newrec.X + newrec.Width;
                    newrec.Width = Math.Abs(newrec.Width);
                }
                if (newrec.Height < 0)
                {
                    newrec.Y = newrec.Y + newrec.Height;
                    newrec.Height = Math.Abs(newrec.Height);
                }
                int X = Math.Max(newrec.X, 0);
                int Y = Math.Max(newrec.Y, 0);
                // A box wholly outside the bitmap leaves a width or height of zero or less, which
                // Clone rejects with an exception.
                int Width = Math.Min(newrec.Right, bitmap.Width) - Math.Max(newrec.X, 0);
                int Height = Math.Min(newrec.Bottom, bitmap.Height) - Math.Max(newrec.Y, 0);
                newrec = new System.Drawing.Rectangle(X, Y, Width, Height);
                return bitmap.Clone(newrec, bitmap.PixelFormat);
            }
        }

        public class ProjectCalibrationInfo
        {
            /// <summary>
            /// Calibration ring handed to every frame and to every world coordinate calculation.
            /// </summary>
            public RingOpenCV Ring;
            public ProjectCalibrationInfo(RingOpenCV calibRing, STPoint calibBaseIns, Exterior calibBaseExt, Coordinate gpsPosition1, Coordinate gpsPosition2)
            {
                Ring = calibRing;
                BaseIns = calibBaseIns;
                BaseExt = calibBaseExt;
                GPSPosition1 = gpsPosition1;
                GPSPosition2 = gpsPosition2;
            }
            public STPoint BaseIns { get; private set; }
            public Exterior BaseExt { get; private set; }
            public Coordinate GPSPosition1 { get; private set; }
            public Coordinate GPSPosition2 { get; private set; }
            /// <summary>
            /// All four files are required; null on any missing one, which the project's FromFolder
            /// turns into an exception.
            /// </summary>
            public static ProjectCalibrationInfo FromFolder(string folder)
            {
                List<string> files = Directory.GetFiles(folder).Select(x => Path.GetFileName(x)).ToList();
                RingOpenCV ring = default(RingOpenCV);
                if (files.Any(x => x.EndsWith(".ring")))
                {
                    var filename = Path.Combine(folder, files.First(x => x.EndsWith(".ring")));
                    ring = RingOpenCV.FromFile(filename);
                }
                else
                {
                    return null;
                }

                Exterior externalParameters = new Exterior();
                if (files.Any(x => x.EndsWith("calibbasephoto.ext")))
                {
                    externalParameters = Exterior.FromFile(Path.Combine(folder, files.FirstOrDefault(x => x.EndsWith("calibbasephoto.ext"))));
                }
                else
                {
                    return null;
                }
                STPoint calibBaseIns = null;
                if (files.Any(x => x.EndsWith("calibbaseins.txt")))
                {
                    using (StreamReader sr = new StreamReader(Path.Combine(folder, files.FirstOrDefault(x => x.EndsWith("calibbaseins.txt")))))
                    {
                        calibBaseIns = STPoint.FromString(sr.ReadLine());
                        sr.Close();
                    }
                    // The INS calibration record takes the calibration exterior's Xo, Yo and Zo as
                    // its coordinate, and as BaseIns is subtracted from BaseExt in GetExterior2.
                    calibBaseIns.CoordinateValue = new CoordinateZ(externalParameters.Xo, externalParameters.Yo, externalParameters.Zo);
                }
                else
                {
                    return null;
                }
                Coordinate gpsPosition1, gpsPosition2;
                gpsPosition1 = gpsPosition2 = null;
                if (files.Any(x => x.EndsWith("calibGPSPositions.txt")))
                {
                    using (StreamReader sr = new StreamReader(Path.Combine(folder, files.FirstOrDefault(x => x.EndsWith("calibGPSPositions.txt")))))
                    {
                        // Two lines 'x;y;z' in the invariant culture; with fewer lines ReadLine
                        // returns null and Split throws.
                        var pos1 = sr.ReadLine().Split(new char[] { ';' });
                        gpsPosition1 = new CoordinateZ(Convert.ToDouble(pos1[0], CultureInfo.InvariantCulture), Convert.ToDouble(pos1[1], CultureInfo.InvariantCulture), Convert.ToDouble(pos1[2], CultureInfo.InvariantCulture));
                        var pos2 = sr.ReadLine().Split(new char[] { ';' });
                        gpsPosition2 = new CoordinateZ(Convert.ToDouble(pos2[0], CultureInfo.InvariantCulture), Convert.ToDouble(pos2[1], CultureInfo.InvariantCulture), Convert.ToDouble(pos2[2], CultureInfo.InvariantCulture));
                    }
                }
                else
                {
                    return null;
                }
                return new ProjectCalibrationInfo(ring, calibBaseIns, externalParameters, gpsPosition1, gpsPosition2);
            }
        }
        public class ProjectSetupInfo
        {
            /// <summary>
            /// Used by the obsolete FixedPitchRoll path and the Fix methods; replaced from
            /// projectbaseext.ext when that file exists.
            /// </summary>
            [Obsolete]
            public Exterior Exterior = Exterior.ImuToEph;
            public ProjectSetupInfo()
            {

            }
            /// <summary>
            /// Shifts the base point by the offset between the calibration and project GPS
            /// midpoints, rotates it about the calibration midpoint by the difference of the
            /// project and calibration GPS pair angles, and keeps its horizontal distance and
            /// azimuth from the origin plus the height of the project GPS midpoint over the base
            /// point.
            /// </summary>
            private ProjectSetupInfo(Coordinate basePoint, Coordinate gpsPoint1, Coordinate gpsPoint2, ProjectCalibrationInfo projectCalibration)
            {
                BasePoint = basePoint;
                Angle calibAngle = new Angle(projectCalibration.GPSPosition1, projectCalibration.GPSPosition2);
                Angle projectAngle = new Angle(gpsPoint1, gpsPoint2);
                // Zero when the project GPS pair points the same way as during calibration,
                // leaving only the shift.
                Angle angle = projectAngle - calibAngle;
                //translate base point to coordinates of projects GPS point 1
                Coordinate projectGpsMidPoint = Algorithm.MidPoint(gpsPoint1, gpsPoint2);
                Coordinate calibGpsMidPoint = Algorithm.MidPoint(projectCalibration.GPSPosition1, projectCalibration.GPSPosition2);
                Coordinate gpsMidPointOffset = new CoordinateZ(calibGpsMidPoint.X - projectGpsMidPoint.X, calibGpsMidPoint.Y - projectGpsMidPoint.Y, calibGpsMidPoint.Z - projectGpsMidPoint.Z);
                Coordinate newbasePoint = new CoordinateZ(basePoint.X + gpsMidPointOffset.X, basePoint.Y + gpsMidPointOffset.Y, basePoint.Z + gpsMidPointOffset.Z);
                //get left camera base point traslated and rotated
                newbasePoint = Algorithm.RotatePoint(newbasePoint, angle, calibGpsMidPoint);
                BasePointLeftCameraDistXY = newbasePoint.Distance(new Coordinate());
                BasePointLeftCameraAzimuth = new Angle(newbasePoint, new Coordinate());
                BasePointLeftCameraDistZ = projectGpsMidPoint.Z - BasePoint.Z;
            }
            public Coordinate BasePoint { get; private set; }
            public Coordinate GpsPoint1 { get; private set; }
            public Coordinate GpsPoint2 { get; private set; }
            public Angle BasePointLeftCameraAzimuth { get; private set; } //effectively left camera is to the right of the AVI (looking to the yaw direction)
            public double YawFix { get; internal set; }
            public double BasePointLeftCameraDistXY { get; private set; } //effectively left camera is to the right of the AVI (looking to the yaw direction)=
            public double BasePointLeftCameraDistZ { get; private set; } //effectively left camera is above the AVI

            public void Save(string projectfolder)
            {
                using (StreamWriter sw = new StreamWriter(Path.Combine(projectfolder, "YawFix.txt")))
                {
                    sw.WriteLine(YawFix.ToString());
                    sw.Close();
                }
            }
            /// <summary>
            /// Needs all three GPS measure files, taking the last matching name if several; each is
            /// averaged and moved into the project system, so CoordinateSystem and
            /// ProjectCalibration must already be set.
            /// </summary>
            public static ProjectSetupInfo FromFolder(string folder, GeoRefStereoAviProject gvr)
            {
                List<string> files = Directory.GetFiles(folder).Select(x => Path.GetFileName(x)).ToList();
                Coordinate gpsPoint1, gpsPoint2, detachedPoint;
                if (files.Any(x => x.EndsWith("cmdGetPosition1.txt")))
                    gpsPoint1 = ReadGpsMeasures(Path.Combine(folder, files.LastOrDefault(x => x.EndsWith("cmdGetPosition1.txt"))), gvr);
                else
                    return null;
                if (files.Any(x => x.EndsWith("cmdGetPosition2.txt")))
                    gpsPoint2 = ReadGpsMeasures(Path.Combine(folder, files.LastOrDefault(x => x.EndsWith("cmdGetPosition2.txt"))), gvr);
                else
                    return null;
                if (files.Any(x => x.EndsWith("cmdGetDetachedPosition.txt")))
                    detachedPoint = ReadGpsMeasures(Path.Combine(folder, files.LastOrDefault(x => x.EndsWith("cmdGetDetachedPosition.txt"))), gvr);
                else
                    return null;
                // YawFix.txt and projectbaseext.ext are optional; without YawFix.txt the offset
                // stays 0.
                ProjectSetupInfo info = new ProjectSetupInfo(detachedPoint, gpsPoint1, gpsPoint2, gvr.ProjectCalibration);
                if (files.Any(x => x.EndsWith("YawFix.txt")))
                {
                    using (StreamReader sr = new StreamReader(Path.Combine(folder, files.FirstOrDefault(x => x.EndsWith("YawFix.txt")))))
                    {
                        info.YawFix = Convert.ToDouble(sr.ReadLine());
                        sr.Close();
                    }
                }
                if (files.Any(x => x.EndsWith("projectbaseext.ext")))
                {
                    info.Exterior = Exterior.FromFile(Path.Combine(folder, "projectbaseext.ext"));
                }
                return info;
            }
        }
    }
}
