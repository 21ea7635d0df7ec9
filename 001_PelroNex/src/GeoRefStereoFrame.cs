/*
 * Holds a georeferenced stereo pair: the left and right bitmaps, plus the position, points,
 * exterior and ring kept by GeoRefStereoFrameLite. It moves this pair to and from a set of sibling
 * files that share one base name. FromFile strips a known suffix from any one of those files,
 * loads both images, then adds whichever points, info, exterior and ring files exist beside them.
 * Save writes the set back, with JPEG images when asked. For points that carry a type, Save also
 * writes one box-annotation XML per image through SavePascalXml. DetectObjects hands the whole
 * frame to Mocalib.Detect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.IO;
using PelroNex.STObjects;
using System.IO;

using PelroNex.Photogrammetry;
using System.Drawing.Imaging;
using System.Xml;

namespace PelroNex
{
#pragma warning disable
    /// <summary>
    /// LeftFrame and RightFrame build a new GeoRefFrame on every access, each pairing one bitmap
    /// with that side's points from the shared Points list.
    /// </summary>
    public class GeoRefStereoFrame : GeoRefStereoFrameLite, IGeoRefFrame
    {
        /// <summary>
        /// Gets the left bitmap. The bitmap for the left camera.
        /// </summary>
        public Bitmap LeftBitmap { get; private set; }

        /// <summary>
        /// Gets the right bitmap. The bitmap for the right camera.
        /// </summary>
        public Bitmap RightBitmap { get; private set; }

        /// <summary>
        /// Gets a left frame.
        /// </summary>
        public GeoRefFrame LeftFrame => new GeoRefFrame(LeftBitmap, STPoint, Index, LeftPoints);

        /// <summary>
        /// Gets a right frame.
        /// </summary>
        public GeoRefFrame RightFrame => new GeoRefFrame(RightBitmap, STPoint, Index, RightPoints);

        /// <summary>
        /// Initializes a new instance of the GeoRefStereoFrame class.
        /// </summary>
        /// <param name="point">
        /// The STPoint placement to associate to the frame.
        /// </param>
        /// <param name="index">
        /// The index to associate to the frame.
        /// </param>
        /// <param name="leftbitmap">
        /// The left bitmap.
        /// </param>
        /// <param name="rightBitmap">
        /// The right bitmap.
        /// </param>
        public GeoRefStereoFrame(Bitmap leftbitmap,Bitmap rightBitmap,STPoint point, int index) : base(point,index)
        {
            // The bitmaps are stored as references, with no null check; Save and SavePascalXml
            // read them directly later.
            this.LeftBitmap = leftbitmap;
            this.RightBitmap = rightBitmap;
        }

        /// <summary>
        /// Reads a frame from a file.
        /// </summary>
        /// <param name="FileName">
        /// The filename could have multiple structures.
        /// The process will reduce the file name to a meaningful
        /// from then on.
        /// e.g. ...-L.png will lead to "...". 
        /// </param>
        /// <returns>
        /// A prefilled frame.
        /// </returns>
        public static GeoRefStereoFrame FromFile(string FileName)
        {
            string dir = "";
            string filename;


            // Reduces any member of the file set to its shared base. The image suffixes such as
            // '-L.png' are 6 characters, so 'd\f12-R.jpg' becomes 'd\f12'. A name with no known
            // suffix is used unchanged as the base.
            if (FileName.EndsWith("-L.png") || FileName.EndsWith("-R.png") ||
                FileName.EndsWith("-L.jpg") || FileName.EndsWith("-R.jpg"))

                filename = FileName.Substring(0, FileName.Length - 6);
            else if (FileName.EndsWith("-info.txt"))
            {
                filename = FileName.Substring(0, FileName.Length - 9);
            }
            else if (FileName.EndsWith("-points.txt"))
            {
                // '-points.txt' is 11 characters long, so 'f12-points.txt' also leads to 'f12',
                // just as the 9-character '-info.txt' does above.
                filename = FileName.Substring(0, FileName.Length - 11);
            }
            else filename = FileName;



            string locationrightFile = filename + "-R.png";
            string locationFile = filename + "-L.png";

            // PNG is tried first for each side. If the PNG is missing, the JPG name is taken
            // without checking it, and the existence check below decides whether both sides were
            // found.
            if (!File.Exists(locationrightFile))
                locationrightFile = filename + "-R.jpg";

            if (!File.Exists(locationFile))
                locationFile = filename + "-L.jpg";

            // These side files are all optional, and each is read only if it exists; the .ext and
            // .ecv names follow the left image.
            string infofile = filename + "-info.txt";
            string pointsfile = filename + "-points.txt";
            string extfile = filename + "-L.ext";
            string ecvfile = filename + "-L.ecv";
            string ringfile = filename + ".ring";

            // Both images must be present. If either is missing, the method returns null and reads
            // none of the side files.
            if (File.Exists(locationrightFile) && File.Exists(locationFile))
            {
                var bitLeft = new Bitmap(locationFile);
                var bitRight = new Bitmap(locationrightFile);

                // A Bitmap created from a file keeps that file locked until disposed, so the
                // loaded originals are disposed once converted and only the converted bitmaps are
                // kept.
                var leftbitmap = FlirAvi.ConvertTo32bpp(bitLeft);
                var rightbitmap = FlirAvi.ConvertTo32bpp(bitRight);
                bitLeft.Dispose();
                bitRight.Dispose();

                var points = new List<WorldStereoImagePoint>();
                if (File.Exists(pointsfile))
                {
                    // Each line of the points file becomes one WorldStereoImagePoint, in file
                    // order, through FromString, which is the counterpart of the per-point
                    // ToString lines that Save writes.
                    StreamReader ptsread = new StreamReader(pointsfile);
                    while (!ptsread.EndOfStream)
                    {
                        string ptsreadline = ptsread.ReadLine();
                        var ptsfromstring = WorldStereoImagePoint.FromString(ptsreadline);

                        points.Add(ptsfromstring);
                    }
                    ptsread.Close();
                }


                // Stays null when there is no info file, giving a frame without a position, which
                // GeoRefStereoFrameLite accepts.
                STPoint tmppos = null;
                if (File.Exists(infofile))
                {
                    var info = new StreamReader(infofile);
                    // The first line is the position, as Save writes it; an optional second line
                    // supplies the roll, pitch and yaw.
                    string gpsPosition = info.ReadLine();
                    string tplPosition = info.ReadLine();

                    STPoint gps = null;
                    STPoint tpl = null;

                    // An empty first line, as Save writes for a frame without a position, parses
                    // to nothing here, so the position stays null.
                    if (!String.IsNullOrEmpty(gpsPosition))
                        gps = STPoint.FromString(gpsPosition);
                    if (!String.IsNullOrEmpty(tplPosition))
                        tpl = STPoint.FromString(tplPosition);

                    // The angles are copied only when both lines parse. A second line without a
                    // first still leaves the position null, because only gps is kept.
                    if (gps != null && tpl != null)
                    {
                        gps.Roll = tpl.Roll;
                        gps.Pitch = tpl.Pitch;
                        gps.Yaw = tpl.Yaw;
                    }
                    info.Close();
                    tmppos = gps;
                }

                // A loaded frame always gets index 0. Its identity is the Name, which drops the
                // folder and anything after a last dot in the base name.
                var retval = new GeoRefStereoFrame(leftbitmap,rightbitmap, tmppos, 0);
                retval.Name = Path.GetFileNameWithoutExtension(filename);
                retval.Points = points;


                // If both an .ext and an .ecv file exist, the .ecv one wins because it is assigned
                // second.
                if (File.Exists(extfile))
                {
                    retval.LeftExterior = Exterior.FromFile(extfile);
                }


                if (File.Exists(ecvfile))
                {
                    retval.LeftExterior = ExteriorOpenCV.FromFile(ecvfile).ToExteriorPhi();
                }

                // Without a ring file, Ring is left unset.
                if (File.Exists(ringfile))
                {
                    retval.Ring = RingOpenCV.FromFile(ringfile);
                }

                return retval;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Saves the current frame to a folder.
        /// 
        /// The data saved is:
        /// 
        /// <list type="bullet">
        /// <item>
        /// <term>-L.jpg</term>
        /// <description>the left bitmap</description>
        /// </item>
        /// <item>
        /// <term>-R.jpg</term>
        /// <description>the right bitmap</description>
        /// </item>
        /// <item>
        /// <term>-info.txt</term>
        /// <description>the stpoint information</description>
        /// </item>
        /// <item>
        /// <term>-points.txt</term>
        /// <description>the resulting stereo image points</description>
        /// </item>
        /// <item>
        /// <term>.ring</term>
        /// <description>the ring info.</description>
        /// </item>
        /// <item>
        /// <term>-L.ext</term>
        /// <description>the left exterior.</description>
        /// </item>
        /// </list>
        /// 
        /// </summary>
        /// <param name="folder">
        /// The destination folder.
        /// </param>
        public void Save(string folder, bool saveimages = true)
        {
            // The base name is Name, or the index when Name is empty, so a frame from FromFile is
            // written back under its original base, e.g. 'f12-L.jpg'.
            var filename = string.IsNullOrEmpty(Name) ? Index.ToString() : Name;
            var locationFile = Path.Combine(folder, filename + "-L");
            var locationRightFile = Path.Combine(folder, filename + "-R");


            var infoFile = Path.Combine(folder, filename + "-info.txt");
            var pointsFile = Path.Combine(folder, filename + "-points.txt");
            var ringfile = Path.Combine(folder, filename + ".ring");

            // Images are written only as JPEG. Because FromFile looks for '-L.png' before
            // '-L.jpg', a PNG with the same base name in this folder would be read back in place
            // of these files.
            var locationFilejpg = locationFile + ".jpg";

            var locationRightFilejpg = locationRightFile + ".jpg";

            // This is very specific to a JPG still.
            if (saveimages)
            {
                LeftBitmap.Save(locationFilejpg, ImageFormat.Jpeg);
                RightBitmap.Save(locationRightFilejpg, ImageFormat.Jpeg);
            }

            Ring.Save(ringfile);

            // Only the left exterior is written; the right one is derived from it and
            // Ring.Relative. No .ecv file is written, so a reload takes the exterior from this
            // .ext file.
            LeftExterior?.Save(locationFile + ".ext");

            // These could be omitted also, but it is not smart.

            using (var info = new StreamWriter(infoFile))
            {
                // Only the position line is written. A null STPoint yields an empty line, which
                // FromFile reads back as no position.
                info.WriteLine(STPoint?.ToString());
                info.Close();
            }

            // Writes one line per point in list order, matching the line-by-line parse in
            // FromFile.
            using (var pts = new StreamWriter(pointsFile))
            {
                foreach (var tmppoint in Points)
                {
                    pts.WriteLine(tmppoint.ToString());
                }

                pts.Close();
            }

            // Only points with a non-empty Type get annotations, and the XML files are written
            // only if at least one such point exists.
            var annotatedPoints = Points.Where(p => !string.IsNullOrEmpty(p.Type)).ToList();

            if (annotatedPoints.Any())
            {
                // For each side, points whose box equals the default Rectangle are dropped, so a
                // point boxed only in the left image appears only in the left XML.
                var rightPoints = annotatedPoints.Select(p => new { RightPoint = p.RightPoint, Type = p.Type }).Where(p => p.RightPoint.BndBox != default(System.Drawing.Rectangle))
                        .Select(x => new Tuple<string, System.Drawing.Rectangle>(x.Type, x.RightPoint.BndBox)).ToList();

                // The extensionless '-R' path is passed, so the XML is written as 'f12-R.xml', and
                // its filename and path elements hold 'f12-R' without '.jpg'.
                SavePascalXml(locationRightFile, RightBitmap.Size, rightPoints);

                var leftPoints = annotatedPoints.Select(p => new { LeftPoint  = p.LeftPoint , Type = p.Type }).Where(p => p.LeftPoint .BndBox != default(System.Drawing.Rectangle))
                        .Select(x => new Tuple<string, System.Drawing.Rectangle>(x.Type, x.LeftPoint .BndBox)).ToList();

                SavePascalXml(locationFile, LeftBitmap.Size, leftPoints);
            }

        }

        /// <summary>
        /// Element names of the annotation XML written by SavePascalXml.
        /// </summary>
        const string ANNOTATIONS = "annotation";
        const string FOLDER = "folder";
        const string FILENAME = "filename";
        const string PATH = "path";
        const string WIDTH = "width";
        const string HEIGHT = "height";
        const string OBJECT = "object";
        const string NAME = "name";
        const string BNDBOX = "bndbox";
        const string X_MIN = "xmin";
        const string Y_MIN = "ymin";
        const string X_MAX = "xmax";
        const string Y_MAX = "ymax";


        /// <summary>
        /// Returns the detector's list as is; the frame's own Points are not changed here.
        /// </summary>
        public List<WorldStereoImagePoint> DetectObjects()
        {
            return Mocalib.Detect(this, 0.1, 100);
        }

        void SavePascalXml(string imageFile, Size imageSize, List<Tuple<string, Rectangle>> tuples)
        {
            // ChangeExtension replaces the text after the last dot, so a base containing a dot,
            // such as 'a.b-L', becomes 'a.xml'.
            string outFile = Path.ChangeExtension(imageFile, ".xml");

            // CloseOutput makes disposing the writer close the file, and the finally block below
            // does that even when writing fails partway.
            var x = XmlWriter.Create(outFile, new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "    ",
                CloseOutput = true,
                OmitXmlDeclaration = true,
                Encoding = Encoding.UTF8
            });

            try
            {
                x.WriteStartElement(ANNOTATIONS);
                // The folder element holds only the name of the containing directory, while path
                // holds the full string passed in.
                x.WriteElementString(FOLDER, new FileInfo(imageFile).Directory.Name);
                x.WriteElementString(FILENAME, Path.GetFileName(imageFile));
                x.WriteElementString(PATH, imageFile);
                x.WriteStartElement("source");
                x.WriteElementString("database", "unknown");
                x.WriteEndElement();
                x.WriteStartElement("size");
                x.WriteElementString(WIDTH, imageSize.Width.ToString());
                x.WriteElementString(HEIGHT, imageSize.Height.ToString());
                // Depth is always written as 3. Every object is written with an unspecified pose
                // and marked as neither truncated nor difficult.
                x.WriteElementString("depth", "3");
                x.WriteEndElement();
                x.WriteElementString("segmented", "0");
                foreach (var tuple in tuples)
                {

                    // The rectangle is turned into corner coordinates and then reordered, so a
                    // negative width or height still gives min below max. For example, X 10 with
                    // Width -5 gives xmin 5 and xmax 10.
                    var rect = tuple.Item2;
                    var x1 = rect.X;
                    var y1 = rect.Y;
                    var x2 = rect.Width + rect.X;
                    var y2 = rect.Height + rect.Y;
                    var x1_ = Math.Min(x1, x2);
                    var x2_ = Math.Max(x1, x2);
                    var y1_ = Math.Min(y1, y2);
                    var y2_ = Math.Max(y1, y2);
                    //Sanity check
                    x1_ = Math.Max(0, x1_);
                    // Corners are clamped to the image: with Y 20 and Height 30 in a 45-pixel-high
                    // image, ymax becomes 45. A box left with no area, such as one lying wholly
                    // outside the image, is skipped.
                    y1_ = Math.Max(0, y1_);
                    x2_ = Math.Min(x2_, imageSize.Width);
                    y2_ = Math.Min(y2_, imageSize.Height);
                    if (x2_ > x1_ && y2_ > y1_)
                    {
                        x.WriteStartElement(OBJECT);
                        x.WriteElementString(NAME, tuple.Item1);
                        x.WriteElementString("pose", "Unspecified");
                        x.WriteElementString("truncated", "0");
                        x.WriteElementString("difficult", "0");
                        x.WriteStartElement(BNDBOX);
                        x.WriteElementString(X_MIN, x1_.ToString());
                        x.WriteElementString(Y_MIN, y1_.ToString());
                        x.WriteElementString(X_MAX, x2_.ToString());
                        x.WriteElementString(Y_MAX, y2_.ToString());
                        x.WriteEndElement();
                        x.WriteEndElement();
                    }
                }
                // Closes the root annotation element; Flush pushes the buffered text to the file
                // before disposal.
                x.WriteEndElement();
                x.Flush();
            }
            finally
            {
                if (x != null) x.Dispose();
            }
        }
    }
}
