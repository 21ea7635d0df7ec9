using GeonoesisGps.NMEA;
using PelroNex.GeometryObjects;
using PelroNex.Photogrammetry;
using PelroNex.STObjects;
using System;
using System.Drawing;
using System.IO;
using System.Linq;

namespace PelroNex.Tests
{
    /// <summary>
    /// Makes a project folder as FromFolder reads it: a CGRS93 project of two stereo videos (the
    /// second of two AVI segments) recorded by a vehicle driving 5 m/s on a circle of 100 m, with
    /// the calibration and setup files. Frame i of the project is marked by a 4×4 patch whose red
    /// value is 10·i in both pictures; the right picture is the left one moved by Disparity pixels.
    /// </summary>
    internal static class ProjectFolder
    {
        public static readonly InteriorOpenCV Interior = new InteriorOpenCV { fx = 300, fy = 300, cx = 160, cy = 120 };
        public static RingOpenCV Ring => TestData.RingOf(Interior);
        public const int Disparity = 20;
        public static readonly DateTime Start = new DateTime(2024, 5, 12, 15, 27, 49);
        public static readonly DateTime SecondStart = Start.AddSeconds(3);
        const double East = 234800, North = 395000, Radius = 100, Speed = 5;

        /// <summary>The vehicle's position (CGRS93) at a time.</summary>
        public static (double e, double n) Position(DateTime time)
        {
            var a = (time - Start).TotalSeconds * Speed / Radius;
            return (East + Radius * Math.Cos(a), North + Radius * Math.Sin(a));
        }

        static string Wgs(double e, double n, double h, DateTime time, double roll = 0, double pitch = 0)
        {
            var (lon, lat) = CoordinateSystems.GetTransformToWgs(CoordinateSystems.PredefinedSystems.CGRS93).MathTransform.Transform(e, n);
            return new STPoint(lon, lat, h, time, FixQualityEnum.RTKFixed, 0.01, 0.01, 0.02, roll, pitch, 0).ToString();
        }

        /// <summary>The folders of one test run, under a root of its own that is deleted when the run ends.</summary>
        static readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pelronex-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id)).FullName;

        static ProjectFolder()
        {
            AppDomain.CurrentDomain.DomainUnload += (s, e) => Directory.Delete(Root, true);
        }

        public static string Create()
        {
            var dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "site.prj"), "CGRS93\n");
            Video(dir, "2024-5-12_15-27-49", Start, 0, 1, true);
            Video(dir, "2024-5-12_15-27-52", SecondStart, 5, 2, false);
            Ring.Save(Path.Combine(dir, "rig.ring"));
            new Exterior { omega = 90, phi = 0, kappa = 180 }.Save(Path.Combine(dir, "calibbasephoto.ext"));
            File.WriteAllText(Path.Combine(dir, "calibbaseins.txt"), Wgs(0, 0, 0, Start.Date) + "\n");
            File.WriteAllLines(Path.Combine(dir, "calibGPSPositions.txt"), new[] { "0;-1;1.5", "1;-1;1.5" });
            File.WriteAllLines(Path.Combine(dir, "cmdGetPosition1.txt"), new[] { Wgs(East, North, 100, Start), Wgs(East, North, 100, Start.AddSeconds(1)) });
            File.WriteAllLines(Path.Combine(dir, "cmdGetPosition2.txt"), new[] { Wgs(East + 1, North, 100, Start) });
            File.WriteAllLines(Path.Combine(dir, "cmdGetDetachedPosition.txt"), new[] { Wgs(East + 0.5, North + 1, 98.5, Start) });
            return dir;
        }

        /// <summary>Five frames a segment at 10 fps; the INS trajectory gives roll and pitch.</summary>
        static void Video(string dir, string prefix, DateTime start, int firstIndex, int segments, bool ins)
        {
            int frames = 5 * segments;
            for (int s = 0; s < segments; s++)
            {
                var left = Enumerable.Range(firstIndex + 5 * s, 5).Select(i => Marked(TestData.Texture(320, 240, i), i)).ToArray();
                TestData.WriteAvi(Path.Combine(dir, $"{prefix}-L-{s:D4}.avi"), left, 10);
                TestData.WriteAvi(Path.Combine(dir, $"{prefix}-R-{s:D4}.avi"), left.Select((b, k) => Marked(TestData.Shifted(b, Disparity), firstIndex + 5 * s + k)).ToArray(), 10);
            }
            File.WriteAllLines(Path.Combine(dir, prefix + ".txt"), Enumerable.Range(0, frames).Select(k => DateCalc.DateToString(start.AddMilliseconds(100 * k))));
            var times = Enumerable.Range(-20, frames + 40).Select(k => start.AddMilliseconds(100 * k)).ToList();
            File.WriteAllLines(Path.Combine(dir, prefix + "-gps.trj"), times.Select(t => { var (e, n) = Position(t); return Wgs(e, n, 100, t); }));
            if (ins)
                File.WriteAllLines(Path.Combine(dir, prefix + "-ins.trj"), times.Select(t => { var (e, n) = Position(t); return Wgs(e, n, 100, t, 1.5, -0.5); }));
        }

        static Bitmap Marked(Bitmap bmp, int index)
        {
            using (var g = Graphics.FromImage(bmp))
            using (var brush = new SolidBrush(Color.FromArgb(10 * index, 0, 255)))
                g.FillRectangle(brush, 0, 0, 4, 4);
            return bmp;
        }

        public static int Mark(Bitmap bmp) => bmp.GetPixel(1, 1).R / 10;
    }
}
