/*
 * Checks the PPK converters from receiver and post-processing exports to the project's trajectory
 * format, and the errors reported when the RTKLIB tools or their inputs fail. xUnit makes a new
 * instance for each fact, so each test gets its own GUID-named temporary folder and the invariant
 * culture, and Dispose removes the folder and restores the culture. Each conversion writes a
 * trajectory that is read back with STTrajectory.FromFile and checked for UTC time, fix quality
 * and coordinate order. The decimal-comma cases convert a second time under de-DE and require
 * byte-identical output lines.
 */
using Geonoesis.Maps.Transforms;
using GeonoesisGps.NMEA;
using PelroNex.STObjects;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace PelroNex.Tests
{
    public class PpkTests : IDisposable
    {
        // The tests run in the invariant culture; the decimal-comma cases set theirs and restore it.
        readonly CultureInfo culture = CultureInfo.CurrentCulture;
        /// <summary>
        /// A GUID in the name keeps parallel or leftover runs from sharing files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "PpkTests-" + Guid.NewGuid().ToString("N"));
        readonly PPK ppk = new PPK();

        public PpkTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = culture;
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Writes the lines into the test folder and returns the full path, so inputs need no
        /// cleanup of their own.
        /// </summary>
        string Write(string name, params string[] lines)
        {
            var file = Path.Combine(dir, name);
            File.WriteAllLines(file, lines);
            return file;
        }

        [Fact]
        public void GrafNavExportBecomesUtcTrajectoryWithMappedFix()
        {
            // Seconds of the GPS week, method, latitude, longitude, height, ..., three deviations.
            var input = Write("grafnav.txt",
                "122400.00,0,1,37.9878,23.73050,160.00,0,0,0,0.01,0.02,0.03",
                "122401.00,0,2,37.9878,23.73052,160.01,0,0,0,0.01,0.02,0.03",
                "122402.00,0,4,37.9878,23.73054,160.02,0,0,0,0.01,0.02,0.03",
                "122403.00,0,6,37.9878,23.73056,160.03,0,0,0,0.01,0.02,0.03");
            var output = Path.Combine(dir, "grafnav.traj");
            // 122400 s is one day and 10:00:00 into the week counted from the given date; the
            // expected UTC time is 18 s earlier, the GPS−UTC offset.
            ppk.ConvertGrafNav(input, output, new DateTime(2025, 6, 1));

            var t = STTrajectory.FromFile(output);
            Assert.Equal(new DateTime(2025, 6, 2, 9, 59, 42), t[0].DateTime);
            // The method column values 1, 2, 4 and 6 are expected to map to RTKFixed, RTKFloat,
            // DGPS and GPS.
            Assert.Equal(new[] { FixQualityEnum.RTKFixed, FixQualityEnum.RTKFloat, FixQualityEnum.DGPS, FixQualityEnum.GPS }, t.Select(p => p.FixQuality).ToArray());
            // The trajectory stores longitude as X and latitude as Y, the reverse of the column
            // order in the export.
            Assert.Equal(new[] { 23.73054, 37.9878, 160.02 }, new[] { t[2].X, t[2].Y, t[2].Z });
            // Under a decimal-comma culture the export is read and the trajectory written the same.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                ppk.ConvertGrafNav(input, output + "2", new DateTime(2025, 6, 1));
            }
            finally
            {
                // The culture is put back to invariant rather than to the saved one, because
                // Dispose restores the saved culture.
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            }
            Assert.Equal(File.ReadAllLines(output), File.ReadAllLines(output + "2"));
        }

        [Fact]
        public void LgoExportIsTransformedToWgs84()
        {
            // The export holds projected grid coordinates, so they are made from a known longitude
            // and latitude and must convert back to them.
            var (e, n) = Predefined.Wgs2CGRS93Atlas.MathTransform.Transform(23.7305, 37.9878);
            var input = Write("lgo.txt",
                $"E07RC3979D,02/6/2025 12:00:00.000,,,,,,,{e:F3},{n:F3},150.000,0.010,0.020,0.030",
                $"E07RC3979D,02/6/2025 12:00:01.000,,,,,,,{e + 1:F3},{n:F3},150.000,0.010,0.020,0.030");
            var output = Path.Combine(dir, "lgo.traj");
            ppk.ConvertLgo(input, output);

            var t = STTrajectory.FromFile(output);
            Assert.Equal(new DateTime(2025, 6, 2, 9, 59, 58), t[0].DateTime);
            // This format carries no fix quality, and every point comes out as RTKFixed.
            Assert.All(t, p => Assert.Equal(FixQualityEnum.RTKFixed, p.FixQuality));
            Assert.Equal(23.7305, t[0].X, 6);
            Assert.Equal(37.9878, t[0].Y, 6);
            // Under a decimal-comma culture the export is read and the trajectory written the same.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                ppk.ConvertLgo(input, output + "2");
            }
            finally
            {
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            }
            Assert.Equal(File.ReadAllLines(output), File.ReadAllLines(output + "2"));
        }

        [Fact]
        public void RtkLibSolutionIsShiftedToUtc()
        {
            // rnx2rtkp output with zed_f9p.conf: GPS time; latitude; longitude; height; Q; ns; sdn; sde; sdu; ...
            var input = Write("rover.pos",
                "% program   : RTKLIB ver.2.4.3",
                "%  GPST                  ; latitude(deg);longitude(deg); height(m);  Q; ns;  sdn(m);  sde(m);  sdu(m); sdne(m); sdeu(m); sdun(m);age(s); ratio",
                "2025/06/02 10:00:00.000;  37.987800000;  23.730500000;  160.0000;  1;  7;  0.0100;  0.0200;  0.0300;  0.0000;  0.0000;  0.0000;  0.00;  23.1",
                "2025/06/02 10:00:01.000;  37.987800000;  23.730520000;  160.0100;  2;  7;  0.0100;  0.0200;  0.0300;  0.0000;  0.0000;  0.0000;  0.00;   1.2",
                "2025/06/02 10:00:02.000;  37.987800000;  23.730540000;  160.0200;  5;  7;  0.0100;  0.0200;  0.0300;  0.0000;  0.0000;  0.0000;  0.00;   0.0");
            var output = Path.Combine(dir, "rover.ppk");
            // RTKLIB times are in GPS time, so 10:00:00 becomes 09:59:42 UTC after the 18 s shift.
            ppk.ConvertRTKLibObs(input, output);

            var t = STTrajectory.FromFile(output);
            Assert.Equal(new DateTime(2025, 6, 2, 9, 59, 42), t[0].DateTime);
            // Q values 1, 2 and 5 are expected as RTKFixed, RTKFloat and GPS.
            Assert.Equal(new[] { FixQualityEnum.RTKFixed, FixQualityEnum.RTKFloat, FixQualityEnum.GPS }, t.Select(p => p.FixQuality).ToArray());
            // Pz takes the vertical deviation, the sdu column of 0.03.
            Assert.Equal(new[] { 23.73052, 37.9878, 160.01, 0.03 }, new[] { t[1].X, t[1].Y, t[1].Z, t[1].Pz });
        }

        [Fact]
        public void RtkLibToolsRunFromRtklibFolderAndTheirFailureIsReported()
        {
            // The tools are looked up in an rtklib folder next to the PPK assembly; CodeBase is a
            // URI, hence the conversion to a local path.
            var rtklib = Path.Combine(Path.GetDirectoryName(new Uri(typeof(PPK).Assembly.CodeBase).LocalPath), "rtklib");
            Assert.True(File.Exists(Path.Combine(rtklib, "rnx2rtkp.exe")));
            Assert.True(File.Exists(Path.Combine(rtklib, "zed_f9p.conf")));
            var bad = Write("bad.ubx", "not a receiver log");

            // A tool that produces nothing is reported as a plain Exception with a fixed message,
            // not as the tool's own output.
            Assert.Equal("could not produce observation and / or navigation file", Assert.Throws<Exception>(() => ppk.ConvertUbx(bad)).Message);
            Assert.Equal("could not produce solution", Assert.Throws<Exception>(() => ppk.ProcessRinex(bad, bad, new[] { bad })).Message);
            // convbin tells the format by the extension; one it cannot tell leaves both outputs
            // empty, which is reported the same way and keeps the existing targets.
            var obs = Write("rover.obs", "kept");
            // The test expects a failed conversion of rover.UBX to leave the existing rover.obs
            // untouched.
            Assert.Equal("could not produce observation and / or navigation file", Assert.Throws<Exception>(() => ppk.ConvertUbx(Write("rover.UBX", "not a receiver log"))).Message);
            Assert.Equal("kept", File.ReadAllText(obs).Trim());
        }

        [Fact]
        public void MissingInputFilesAreReported()
        {
            // The rover file exists, though empty, so only the missing base and navigation files
            // are listed.
            var rover = Write("rover.obs");
            string ubx = Path.Combine(dir, "rover.ubx"), baseObs = Path.Combine(dir, "base.obs"), nav = Path.Combine(dir, "base.nav");

            Assert.Equal($"File '{ubx}' not found", Assert.Throws<IOException>(() => ppk.ConvertUbx(ubx)).Message);
            // One missing file is named in quotes; several are joined with commas and no quotes.
            Assert.Equal($"File(s) {baseObs}, {nav} not found", Assert.Throws<IOException>(() => ppk.ProcessRinex(rover, baseObs, new[] { nav })).Message);
        }
    }
}
