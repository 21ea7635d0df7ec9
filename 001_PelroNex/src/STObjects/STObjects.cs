/*
 * Converts GNSS receiver logs and exported solutions into one semicolon-separated text format of
 * timed points, and compares two such trajectories. PPK runs the rtklib executables from an
 * "rtklib" folder beside the assembly. It writes their output to temp files and copies it over the
 * targets only when the output holds data. ProcessRinex then rewrites its solution in place
 * through ConvertRTKLibObs, shifting each time by GPSLeapSeconds. STPoint is the shared record,
 * written by ToString and read back by FromString, which also reads RTKLIB position lines;
 * STSegment interpolates an STPoint between two others by time.
 */
using NetTopologySuite.Geometries;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using Geonoesis.Maps;
using Geonoesis.Maps.Transforms;
using GeonoesisGps.NMEA;

namespace PelroNex.STObjects
{
	/// <summary>
	/// The public methods do not depend on each other's calls; the only shared state is rtklibPath,
	/// fixed in the constructor. Failures surface as exceptions and console lines, not as return
	/// codes.
	/// </summary>
	public class PPK
	{
		private string rtklibPath;

		public PPK()
		{
			// The rtklib tools and configuration are expected in an "rtklib" folder next to the
			// executing assembly. CodeBase is where the assembly was loaded from, also when a test
			// runner executes a shadow copy of it (Location is then the copy's folder).
			this.rtklibPath = Path.Combine(Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath), "rtklib");

		}
		/// <summary>
		/// Runs convbin on a ubx log to get an observation file and a navigation file. Empty output
		/// names default to the input's folder and base name, so day1.ubx gives day1.obs and
		/// day1.nav beside it. Throws IOException if the input is missing or a target cannot be
		/// overwritten, and a plain Exception when either output is empty.
		/// </summary>
		public void ConvertUbx(string ubxFileName, string OutObsFile = "", string OutNavFile = "")
		{
			var p = GetProcess("convbin.exe");
			if (File.Exists(ubxFileName))
			{
				var folder = Path.GetDirectoryName(ubxFileName);
				var fe = Path.GetFileNameWithoutExtension(ubxFileName);
				if (string.IsNullOrEmpty(OutObsFile))
					OutObsFile = Path.Combine(folder, fe + ".obs");
				if (string.IsNullOrEmpty(OutNavFile))
					OutNavFile = Path.Combine(folder, fe + ".nav");
				// Output goes to temp files first, so the targets are only overwritten once both
				// files hold data.
				var tempObs = Path.GetTempFileName();
				var tempNav = Path.GetTempFileName();
				// Every path is quoted so that names with spaces reach convbin as single
				// arguments.
				p.StartInfo.Arguments = $"-o \"{tempObs}\" -n \"{tempNav}\" \"{ubxFileName}\"";
				p.Start();
				p.WaitForExit();
				p.Dispose();

				// The exit code is not checked. A missing or empty output file is the only failure
				// signal; the temp files exist from the start, so an empty one means no output.
				if (File.Exists(tempNav) && File.Exists(tempObs) && new FileInfo(tempNav).Length > 0 && new FileInfo(tempObs).Length > 0)
				{
					try
					{
						// If the second copy fails, the observation target has already been
						// replaced; the catch swaps the IOException for one naming both targets,
						// and the finally removes both temp files on every path.
						File.Copy(tempObs, OutObsFile, true);
						File.Copy(tempNav, OutNavFile, true);
					}
					catch (IOException)
					{
						throw new IOException($"could not overwrite files '{OutObsFile}' and '{OutNavFile}'");
					}
					finally
					{
						File.Delete(tempObs);
						File.Delete(tempNav);
					}
				}
				else
				{
					// Both temp files are removed before throwing, so a failed run leaves nothing
					// in the temp folder.
					File.Delete(tempObs);
					File.Delete(tempNav);
					throw new Exception($"could not produce observation and / or navigation file");
				}
			}
			else
				throw new IOException($"File '{ubxFileName}' not found");
		}

		/// <summary>
		/// Runs rnx2rtkp with zed_f9p.conf from the rtklib folder on a rover file, a base
		/// observation file and any number of navigation files. It then converts the result in
		/// place and returns its path. OutFile defaults to the rover file's folder and base name
		/// with ".ppk".
		/// </summary>
		public string ProcessRinex(string roverObsevations, string baseObservations, string[] navigationFiles, string OutFile = "")
		{
			Process p = GetProcess("rnx2rtkp.exe");
			List<string> files = new List<string>() { roverObsevations, baseObservations };
			// navigationFiles must not be null, since AddRange throws on a null collection.
			files.AddRange(navigationFiles);
			// Each missing input is printed on its own line before the IOException below names
			// them all together.
			foreach (var file in files.Where(x => !File.Exists(x)))
				Console.WriteLine(file);
			if (!files.Any(x => !File.Exists(x)))
			{
				var folder = Path.GetDirectoryName(roverObsevations);
				var fe = Path.GetFileNameWithoutExtension(roverObsevations);
				if (string.IsNullOrEmpty(OutFile))
					OutFile = Path.Combine(folder, fe + ".ppk");
				var temp = Path.GetTempFileName();
				// The argument order is config, output, rover, base, then the navigation files,
				// each one quoted.
				p.StartInfo.Arguments = $"-k \"{Path.Combine(rtklibPath, "zed_f9p.conf")}\"" + $" -o \"{temp}\" \"{roverObsevations}\" \"{baseObservations}\" " + String.Join(" ", navigationFiles.Select(x => $"\"{x}\""));
				p.Start();
				p.WaitForExit();
				p.Dispose();
				// A solution file holding no readable points counts as a failure, the same as a
				// missing or empty file (rnx2rtkp leaves the temp file empty when it fails).
				if (File.Exists(temp) && new FileInfo(temp).Length > 0 && STTrajectory.FromFile(temp).Count > 0)
				{
					try
					{
						// Only the raw rnx2rtkp output is copied here; the time shift is applied
						// afterwards to the copied file, never to the temp file.
						File.Copy(temp, OutFile, true);
					}
					catch (IOException)
					{
						throw new IOException($"could not overwrite files '{OutFile}'");
					}
					finally
					{
						File.Delete(temp);
					}
				}
				else
				{
					File.Delete(temp);
					throw new Exception($"could not produce solution");
				}
			}
			else
				throw new IOException($"File(s) {String.Join(", ", files.Where(x => !File.Exists(x)))} not found");
			// Rewrites OutFile over itself: every time moves by GPSLeapSeconds, so 12:00:18
			// becomes 12:00:00, and the text is written again by STPoint.ToString. Running the
			// conversion a second time on the same file shifts it once more.
			ConvertRTKLibObs(OutFile, OutFile);
			return OutFile;
		}

		/// <summary>
		/// The members are declared in the order of RTKLIB's Q codes, from Invalid = 0 and Fix = 1
		/// up to GPS = 5. Enum.TryParse in STPoint.FromString therefore turns a numeric Q field
		/// into the matching member.
		/// </summary>
		internal enum RtkLibFixStatus
		{
			Invalid,
			Fix,
			Float,
			SBAS,
			DGPS,
			GPS
		}

		/// <summary>
		/// Prints fix-quality counts and position differences between the ublox and rtklib
		/// trajectories. Both go through the same transform first, and each rtklib point is then
		/// paired with the point that ublox.GetSTPoint returns for its time. In every pair, Item1
		/// is the ublox point and Item2 the rtklib point.
		/// </summary>
		public void CompareSolutions(STTrajectory ublox, STTrajectory rtklib)
		{
			ublox = Extensions.Transform(Predefined.Wgs2CGRS93Atlas.MathTransform, ublox);
			rtklib = Extensions.Transform(Predefined.Wgs2CGRS93Atlas.MathTransform, rtklib);
			List<Tuple<STPoint, STPoint>> pairs = new List<Tuple<STPoint, STPoint>>();
				foreach (var p in rtklib)
				{
					// When GetSTPoint throws or returns null, that rtklib point stays unpaired, so
					// pairs can be shorter than rtklib.
					try
					{
						var p2 = ublox.GetSTPoint(p.DateTime, false);
						if (p2 != null)
						{
							pairs.Add(new Tuple<STPoint, STPoint>(p2, p));
						}
					}
					catch (Exception) { };
				}
			var fix1 = ublox.Count(x => x.FixQuality == FixQualityEnum.RTKFixed);
			var float1 = ublox.Count(x => x.FixQuality == FixQualityEnum.RTKFloat);
			var other1 = ublox.Count(x => x.FixQuality == FixQualityEnum.DGPS || x.FixQuality == FixQualityEnum.GPS);
			// This counts every point that is not RTK fixed, RTK float, DGPS or GPS.
			var none1 = ublox.Count() - (fix1 + float1 + other1);
			var fix2 = rtklib.Count(x => x.FixQuality == FixQualityEnum.RTKFixed);
			var float2 = rtklib.Count(x => x.FixQuality == FixQualityEnum.RTKFloat);
			var other2 = rtklib.Count(x => x.FixQuality == FixQualityEnum.DGPS || x.FixQuality == FixQualityEnum.GPS);
			var none2 = ublox.Count() - (fix2 + float2 + other2);
			var fixbothCount = pairs.Where(x => x.Item1.FixQuality == FixQualityEnum.RTKFixed && x.Item2.FixQuality == FixQualityEnum.RTKFixed).Count();
			var fixBoth2Count = pairs.Where(x => x.Item2.FixQuality == FixQualityEnum.RTKFixed && x.Item1.FixQuality != FixQualityEnum.RTKFixed).Count();

			// Every percentage in this report divides by the ublox point count, the RTKLib rows
			// included.
			Console.WriteLine($"F9P Fix                   : {fix1.ToString()} {((double)fix1 / (double)ublox.Count * 100.0).ToString("N2")}%");
			Console.WriteLine($"F9P Float                 : {float1.ToString()} {((double)float1 / (double)ublox.Count * 100.0).ToString("N2")}%");
			Console.WriteLine($"F9P Other                 : {other1.ToString()} {((double)other1 / (double)ublox.Count * 100.0).ToString("N2")}%");
			Console.WriteLine($"F9P No Solution           : {none1.ToString()} {((double)none1 / (double)ublox.Count * 100.0).ToString("N2")}%");
			Console.WriteLine($"RTKLib Fix                : {fix2.ToString()} {((double)fix2 / (double)ublox.Count * 100.0).ToString("N2")}%");
			Console.WriteLine($"RTKLib Float              : {float2.ToString()} {((double)float2 / (double)ublox.Count * 100.0).ToString("N2")}%");
			Console.WriteLine($"RTKLib Other              : {other2.ToString()} {((double)other2 / (double)ublox.Count * 100.0).ToString("N2")}%");
			Console.WriteLine($"RTKLib No Solution        : {none2.ToString()} {((double)none2 / (double)ublox.Count * 100.0).ToString("N2")}%");
			Console.WriteLine($"Both Fix                  : {fixbothCount.ToString()} {((double)fixbothCount / (double)ublox.Count * 100.0).ToString("N2")}%");
			Console.WriteLine($"RTKLib Fix, F9p non-Fix   : {fixBoth2Count.ToString()} {((double)fixBoth2Count / (double)ublox.Count * 100.0).ToString("N2")}%");
			// Average throws InvalidOperationException on an empty selection. So when no pair
			// exists, or none passes a line's filter, the report ends at that line with an
			// exception.
			Console.WriteLine($"Mean Diff XY               : {pairs.Select(x => x.Item1.Distance(x.Item2)).Average().ToString("N2")}");
			Console.WriteLine($"Mean Diff Z                : {pairs.Select(x => Math.Abs(x.Item1.Z - x.Item2.Z)).Average().ToString("N2")}");
			Console.WriteLine($"Mean Diff XY (fixed F9P)   : {pairs.Where(x => x.Item1.FixQuality == FixQualityEnum.RTKFixed).Select(x => x.Item1.Distance(x.Item2)).Average().ToString("N2")}");
			Console.WriteLine($"Mean Diff Z: (fixed F9P)   : {pairs.Where(x => x.Item1.FixQuality == FixQualityEnum.RTKFixed).Select(x => Math.Abs(x.Item1.Z - x.Item2.Z)).Average().ToString("N2")}");
			// The extra Px < 1 condition keeps only pairs whose rtklib point has a Px below 1.
			Console.WriteLine($"Mean Diff XY (fixed RTKLib): {pairs.Where(x => x.Item2.FixQuality == FixQualityEnum.RTKFixed && x.Item2.Px < 1).Select(x => x.Item1.Distance(x.Item2)).Average().ToString("N2")}");
			Console.WriteLine($"Mean Diff Z: (fixed RTKLib): {pairs.Where(x => x.Item2.FixQuality == FixQualityEnum.RTKFixed && x.Item2.Px < 1).Select(x => Math.Abs(x.Item1.Z - x.Item2.Z)).Average().ToString("N2")}");
			Console.WriteLine($"Mean Diff XY (both fixed)  : {pairs.Where(x => x.Item1.FixQuality == FixQualityEnum.RTKFixed && x.Item2.FixQuality == FixQualityEnum.RTKFixed && x.Item2.Px < 1).Select(x => x.Item1.Distance(x.Item2)).Average().ToString("N2")}");
			Console.WriteLine($"Mean Diff Z: (both fixed)  : {pairs.Where(x => x.Item1.FixQuality == FixQualityEnum.RTKFixed && x.Item2.FixQuality == FixQualityEnum.RTKFixed && x.Item2.Px < 1).Select(x => Math.Abs(x.Item1.Z - x.Item2.Z)).Average().ToString("N2")}");
			// StDev returns a nullable value, and a null result prints as 0.00 through
			// GetValueOrDefault.
			Console.WriteLine($"Mean STDev XY (both fixed)  : {pairs.Where(x => x.Item1.FixQuality == FixQualityEnum.RTKFixed && x.Item2.FixQuality == FixQualityEnum.RTKFixed && x.Item2.Px < 1).Select(x => x.Item1.Distance(x.Item2)).StDev().GetValueOrDefault().ToString("N2")}");
			Console.WriteLine($"Mean STDev Z: (both fixed)  : {pairs.Where(x => x.Item1.FixQuality == FixQualityEnum.RTKFixed && x.Item2.FixQuality == FixQualityEnum.RTKFixed && x.Item2.Px < 1).Select(x => Math.Abs(x.Item1.Z - x.Item2.Z)).StDev().GetValueOrDefault().ToString("N2")}");

		}
		/// <summary>
		/// Returns an unstarted process for an executable in the rtklib folder; callers set
		/// Arguments, start it, wait for it to exit and dispose it.
		/// </summary>
		private Process GetProcess(string exe)
		{
			Process p = new Process();
			p.StartInfo.FileName = Path.Combine(rtklibPath, exe);
			return p;
		}

		/// <summary>
		/// Reads a comma-separated GrafNav export and saves it as an STTrajectory. Every line must
		/// be a data row, because a header line or a method code outside 1 to 6 throws. Column 0
		/// counts seconds from firstDayOfObservationWeek: 86400.5 gives one day and half a second
		/// later, then 18 s earlier after the leap-second shift.
		/// </summary>
		public void ConvertGrafNav(string fileIn, string fileout, DateTime firstDayOfObservationWeek)
		{
			List<STPoint> points = new List<STPoint>();
			using (StreamReader sr = new StreamReader(fileIn))
			{
				//1	FIXED
				//2	FLOAT
				//3	WIDE_LANE_INT
				//4	DGPS
				//5	SPP
				//6	GPS_SBAS
				SortedList<int, FixQualityEnum> fixQualityByMethod = new SortedList<int, FixQualityEnum>()
				{
					{ 1, FixQualityEnum.RTKFixed },
					{ 2, FixQualityEnum.RTKFloat },
					{ 3, FixQualityEnum.RTKFloat },
					{ 4, FixQualityEnum.DGPS },
					{ 5, FixQualityEnum.DGPS },
					{ 6, FixQualityEnum.GPS }
				};

				while (!sr.EndOfStream)
				{
					string sline = sr.ReadLine();
					// Columns are read by position, and only columns 0, 2, 3, 4, 5, 9, 10 and 11
					// are used.
					string[] parts = sline.Split(new char[] { ',' });
					//	T[0] Time[GPS]  SOW
					double sec = Convert.ToDouble(parts[0], CultureInfo.InvariantCulture);
					//	T[2] Method 
					FixQualityEnum fix = fixQualityByMethod[Convert.ToInt32(parts[2])];
					//	T[3] LAT[deg] 
					double lat = Convert.ToDouble(parts[3], CultureInfo.InvariantCulture);
					//	T[4] LON[deg] 
					double lon = Convert.ToDouble(parts[4], CultureInfo.InvariantCulture);
					//	T[5] Height[m] 
					double elev = Convert.ToDouble(parts[5], CultureInfo.InvariantCulture);
					//	T[9] STD(Sigma)[m]
					double sxy = Convert.ToDouble(parts[9], CultureInfo.InvariantCulture);
					//	T[10] STD(Sigma)[m]
					double sz = Convert.ToDouble(parts[10], CultureInfo.InvariantCulture);
					//	T[11]
					double sxz = Convert.ToDouble(parts[11], CultureInfo.InvariantCulture);

					//	Τ[0] : Δευτερόλεπτα από την Κυριακή της εβδομάδας παρατήρασης
					//	STPoint.GPSLeapSeconds : διορθώνει από GPS σε UTC
					DateTime dt = firstDayOfObservationWeek.AddSeconds(sec + STPoint.GPSLeapSeconds);
					// Columns 9, 10 and 11 go into Px, Py and Pz in that order.
					points.Add(new STPoint(lon, lat, elev, dt, fix, sz, sxy, sxz));
				}
				sr.Close();
			}
			// Unlike ConvertLgo, this call passes STTrajectory.MaxSpeedInDegreesPerSecond; the
			// coordinates here are longitude and latitude in degrees.
			var solution = new STTrajectory(points, STTrajectory.MaxSpeedInDegreesPerSecond);
			solution.Save(fileout);
		}

		/// <summary>
		/// Reads a comma-separated LGO export of grid coordinates, marks every point RTKFixed,
		/// converts the trajectory with CGRS93Atlas2Wgs and saves it. Each line must be a data row
		/// with at least 14 columns.
		/// </summary>
		public void ConvertLgo(string fileIn, string fileout)
		{
			List<STPoint> points = new List<STPoint>();
			using (StreamReader sr = new StreamReader(fileIn))
			{
				while (!sr.EndOfStream)
				{
					string sline = sr.ReadLine();
					string[] parts = sline.Split(new char[] { ',' });
					//	 ΕΡΓΑΣΙΑ  ΔΙΑΔΡΟΜΗ  ΒΑΡΗΚΟΟΣ  ΜΕΘ ΕΠΟΧΕΣ_ΜΕΤΡΗΣΗΣ   ΑΔΙΟΛΩΤΑ_ΜΗΚΗ      ΑΡ_ΜΕΤ    ΘΕΣΗ  PDOP(M/O)   HDOP      VDOP
					//  E07RC3979D E07RC3979D 1.42     0.00 0.00 1.42 5.50 4021.00 19511 125       708       2.11
					DateTime dateUTC = DateCalc.StringToDate(parts[1]);
					// The time is moved back 2 s, and the next line moves it back 2 h, so a stamp
					// of 12:00:02 becomes 10:00:00.
					dateUTC = dateUTC.AddSeconds(-2.0);
					DateTime dateGreece = dateUTC.AddHours(-2);
					FixQualityEnum fix = FixQualityEnum.RTKFixed;
					//	Coordinate System CGRS93 [m] EPSG:2100
					double sX = Convert.ToDouble(parts[8], CultureInfo.InvariantCulture);
					double sY = Convert.ToDouble(parts[9], CultureInfo.InvariantCulture);
					double sZ = Convert.ToDouble(parts[10], CultureInfo.InvariantCulture);
					double sXY = Convert.ToDouble(parts[11], CultureInfo.InvariantCulture);
					double sXZ = Convert.ToDouble(parts[12], CultureInfo.InvariantCulture);
					double sYZ = Convert.ToDouble(parts[13], CultureInfo.InvariantCulture);

					// Columns 8 to 10 become X, Y and Z, and columns 11 to 13 become Px, Py and
					// Pz.
					points.Add(new STPoint(sX, sY, sZ, dateGreece, fix, sXY, sXZ, sYZ));
				}
				sr.Close();
			}
			// The trajectory is built with the one-argument constructor, and the transform to WGS
			// is applied to the whole trajectory before saving.
			var solution = new STTrajectory(points);
			solution = Extensions.Transform(Predefined.CGRS93Atlas2Wgs.MathTransform, solution);
			solution.Save(fileout);
		}
		/// <summary>
		/// Loads a trajectory, moves every point's time by GPSLeapSeconds and saves it in STPoint
		/// text form. ProcessRinex passes the same path as infile and outfile.
		/// </summary>
		public void ConvertRTKLibObs(string infile, string outfile)
		{
			var tObs = STTrajectory.FromFile(infile);
			foreach (var p in tObs)
			{
				// AddSeconds changes the point in place, so the points that tObs saves are the
				// shifted ones.
				p.AddSeconds(STPoint.GPSLeapSeconds);
			}
			tObs.Save(outfile);
		}
	}

	/// <summary>
	/// A coordinate with a timestamp, a fix quality, three precision values Px, Py and Pz, and an
	/// optional roll, pitch and yaw. The constructors pass longitude as X and latitude as Y to
	/// CoordinateZ. HasOrientation decides whether ToString writes 8 fields or 11.
	/// </summary>
	public class STPoint : CoordinateZ
	{
		/// <summary>
		/// Date format written by ToString; text times keep four decimals of a second.
		/// </summary>
		const string DF = "dd/M/yyyy HH:mm:ss.ffff";
		/// <summary>
		/// Added to a GPS time to get UTC: 12:00:18 GPS plus -18 s gives 12:00:00.
		/// </summary>
		public const int GPSLeapSeconds = -18;
		/// <summary>
		/// Reads numbers with '.' as the decimal separator whatever the current culture, matching
		/// the en-US output of ToString.
		/// </summary>
		private static readonly NumberFormatInfo nfi = new NumberFormatInfo() { NumberDecimalSeparator = "." };

		/// <summary>
		/// This constructor sets the fix quality to GPS and leaves the precision and orientation
		/// values at 0.
		/// </summary>
		public STPoint(double lon, double lat, double elev, DateTime dateTime) : base(lon, lat, elev)
		{
			DateTime = dateTime;
			HasOrientation = false;
			FixQuality = FixQualityEnum.GPS;
		}
		public STPoint(double lon, double lat, double elev, DateTime dateTime, FixQualityEnum fixQualityEnum) : this(lon, lat, elev, dateTime)
		{
			FixQuality = fixQualityEnum;
		}
		public STPoint(double lon, double lat, double elev, DateTime dateTime, FixQualityEnum fixQualityEnum, double px, double py, double pz, double roll, double pitch, double yaw) : this(lon, lat, elev, dateTime)
		{
			FixQuality = fixQualityEnum;
			Px = px;
			Py = py;
			Pz = pz;
			Roll = roll;
			Pitch = pitch;
			Yaw = yaw;
			HasOrientation = true;
		}
		public STPoint(double lon, double lat, double elev, DateTime dateTime, double roll, double pitch, double yaw) : this(lon, lat, elev, dateTime)
		{
			FixQuality = FixQualityEnum.GPS;
			Roll = roll;
			Pitch = pitch;
			Yaw = yaw;
			HasOrientation = true;
		}

		public STPoint(double lon, double lat, double elev, DateTime dateTime, FixQualityEnum fix, double px, double py, double pz) : this(lon, lat, elev, dateTime)
		{
			FixQuality = fix;
			Px = px;
			Py = py;
			Pz = pz;
			HasOrientation = false;
		}

		public STPoint(Coordinate coordinate, DateTime dateTime) : base(coordinate.X, coordinate.Y, coordinate.Z)
		{
			DateTime = dateTime;
			HasOrientation = false;
			FixQuality = FixQualityEnum.GPS;
		}
		public DateTime DateTime { get; private set; }

		public FixQualityEnum FixQuality { get; private set; }

		public double Px { get; private set; }
		public double Py { get; private set; }
		public double Pz { get; private set; }
		public double Roll { get; internal set; }
		public double Pitch { get; internal set; }
		public double Yaw { get; internal set; }
		public bool HasOrientation { get; private set; }
		/// <summary>
		/// Writes ';'-separated fields: the date, X and Y with 8 decimals, Z with 3, and the fix
		/// quality name. Then come Px, Py and Pz, plus roll, pitch and yaw when orientation is
		/// present, each with 3 decimals. FromString reads this back.
		/// </summary>
		public override string ToString()
		{
			if (HasOrientation)
			{
				return string.Format(CultureInfo.GetCultureInfo("en-US"), "{0};{1, 1:F8}" +
					   ";{2, 1:F8};{3, 1:F3};{4}" +
					   ";{5, 1:F3};{6, 1:F3};{7, 1:F3};{8, 1:F3};{9, 1:F3};{10, 1:F3}", DateTime.ToString(DF, CultureInfo.InvariantCulture), X, Y, Z, FixQuality.ToString(), Px, Py, Pz, Roll, Pitch, Yaw);
			}
			else
			{
				return string.Format(CultureInfo.GetCultureInfo("en-US"), "{0};{1, 1:F8}" +
									   ";{2, 1:F8};{3, 1:F3}" +
									   ";{4}" +
									   ";{5, 1:F3};{6, 1:F3};{7, 1:F3}", DateTime.ToString(DF, CultureInfo.InvariantCulture), X, Y, Z, FixQuality.ToString(), Px, Py, Pz);
			}
		}

		/// <summary>
		/// Uses the orientation constructor, so a clone always has HasOrientation set and writes 11
		/// fields; points built without orientation give clones with roll, pitch and yaw at 0.
		/// </summary>
		public STPoint Clone()
		{
			return new STPoint(this.X, this.Y, this.Z, this.DateTime, this.FixQuality, this.Px, this.Py, this.Pz, this.Roll, this.Pitch, this.Yaw);
		}
		/// <summary>
		/// Changes this point itself; DateTime has no other setter after construction.
		/// </summary>
		public void AddSeconds(double seconds)
		{
			this.DateTime = this.DateTime.AddSeconds(seconds);
		}
		/// <summary>
		/// Parses one ';'-split line, either in the ToString format or as an RTKLIB position line.
		/// Returns null for a line starting with '%' or one with fewer than 8 fields, and throws
		/// when field 4 matches neither enum.
		/// </summary>
		public static STPoint FromString(string sPoint)
		{
			if (sPoint.Trim().StartsWith("%"))
				return null;
			string[] parts = sPoint.Split(new char[] { ';' });
			if (parts != null && parts.Length >= 8)
			{
				DateTime dt = DateCalc.StringToDate(parts[0]);
				FixQualityEnum fix;
				// Enum.TryParse also accepts numbers, so the int check keeps numeric fix codes out
				// of this branch and leaves them to RtkLibFixStatus. Field 1 is passed as the
				// first constructor argument, so the X that ToString wrote comes back as X.
				if (!int.TryParse(parts[4], out int test) && Enum.TryParse<FixQualityEnum>(parts[4], true, out fix))
				{
					var lat = double.Parse(parts[1], nfi);
					var lon = double.Parse(parts[2], nfi);
					var elev = double.Parse(parts[3], nfi);
					var px = double.Parse(parts[5], nfi);
					var py = double.Parse(parts[6], nfi);
					var pz = double.Parse(parts[7], nfi);
					// Exactly 11 fields restore orientation; any other count of 8 or more gives a
					// point without it.
					if (parts.Length == 11)
					{
						var roll = double.Parse(parts[8], nfi);
						var pitch = double.Parse(parts[9], nfi);
						var yaw = double.Parse(parts[10], nfi);
						return new STPoint(lat, lon, elev, dt, fix, px, py, pz, roll, pitch, yaw);
					}
					return new STPoint(lat, lon, elev, dt, fix, px, py, pz);
				}
				PPK.RtkLibFixStatus rtkFix;
				// A numeric Q such as "1" parses here to Fix. Field 0 goes whole to
				// DateCalc.StringToDate, field 5 (satellite count) is skipped, and fields 6 to 8
				// carry the north, east and up standard deviations.
				if (System.Enum.TryParse<PPK.RtkLibFixStatus>(parts[4], true, out rtkFix))
				{
					//RTKLIB position file format
					//Field   Format   Symbol               Unit        Description
					//1       Date     -                    -           yyyy/mm/dd
					//2       Tab    
					//3       Time     -                    -           hh:mm:ss.sss
					//4       Tab    
					//5       Latitude             [deg]       [-90 S, +90 N]
					//6       Tab    
					//7       Longitude            [deg]       [-180W, +180E]
					//8       Height               [m]         Ellipsoidal height
					//9       Tab    
					//10      Q                                0 Invalid(Manual input)
					//                                         1 Fix
					//                                         2 Float
					//                                         3 SBAS                 
					//                                         4 RTCM DGPS
					//                                         5 Single(Uncorrected)
					//11      Tab    
					//12      ns                   -           Number of satellites
					//13      Tab    
					//14      sdn                  [m]         Standard deviation of north position
					//15      Tab    
					//16      sde                  [m]         Standard deviation of east position
					//17      Tab    
					//18      sdu                  [m]         Standard deviation of up position
					//19      Tab    
					//20      sdne                 [m]         Covariance of north-east position
					//21      Tab    
					//22      sdeu                 [m]         Covariance of east-up position
					//23      Tab    
					//24      sdun                 [m]         Covariance of up-north position
					//25      Tab    
					//26      age                  [s]         Age of solution by DGPS
					//27      Tab    
					//28      ratio                -           Ratio factor for ambiguity validation

					var north = double.Parse(parts[1], nfi);
					var east = double.Parse(parts[2], nfi);
					var height = double.Parse(parts[3], nfi);
					var f = System.Enum.Parse(typeof(PPK.RtkLibFixStatus), parts[4]);
					// The status carries over by name: its ToString is parsed as a FixQualityEnum,
					// and Enum.Parse throws ArgumentException when no member has that name.
					FixQualityEnum fixQuality = (FixQualityEnum)Enum.Parse(typeof(FixQualityEnum), f.ToString());
					var stdNorth = double.Parse(parts[6], nfi);
					var stdEast = double.Parse(parts[7], nfi);
					var stdHeight = double.Parse(parts[8], nfi);
					// East goes to X and north to Y, and the three standard deviations become Px,
					// Py and Pz.
					return new STPoint(east, north, height, dt, fixQuality, stdNorth, stdEast, stdHeight);
				}
				throw new Exception("string not recogined");
			}
			else
				return null;
		}
	}
	/// <summary>
	/// A segment between two timed points: LineSegment supplies the planar geometry, and time and
	/// the other attributes are interpolated here.
	/// </summary>
	public class STSegment : LineSegment
	{
		private STPoint p0;
		private STPoint p1;

		public STSegment(STPoint point0, STPoint point1) : base(point0, point1)
		{
			p0 = point0;
			p1 = point1;
		}

		/// <summary>
		/// Negative when P1 is earlier than P0.
		/// </summary>
		public TimeSpan TimeSpan
		{
			get
			{
				return p1.DateTime.Subtract(p0.DateTime);
			}
		}

		public STPoint P0
		{
			get
			{
				return p0;
			}
		}
		public STPoint P1
		{
			get
			{
				return p1;
			}
		}
		/// <summary>
		/// Planar Length divided by elapsed seconds, in coordinate units per second; when both ends
		/// share a time, the double division gives infinity or NaN.
		/// </summary>
		public double Speed
		{
			get
			{
				return Length / TimeSpan.TotalSeconds;
			}
		}

		/// <summary>
		/// Interpolates every attribute linearly: factor 0 gives P0's values and 1 gives P1's, and
		/// the time moves by the same fraction, so 0.3 on a 10 s segment is 3 s after P0. Factors
		/// outside 0 to 1 extrapolate.
		/// </summary>
		public STPoint PointAlong(double factor)
		{
			Coordinate planarPoint = base.PointAlong(factor);
			double elev = p0.Z + (p1.Z - p0.Z) * factor;
			double px = p0.Px + (p1.Px - p0.Px) * factor;
			double py = p0.Py + (p1.Py - p0.Py) * factor;
			double pz = p0.Pz + (p1.Pz - p0.Pz) * factor;
			double roll = p0.Roll + (p1.Roll - p0.Roll) * factor;
			double pitch = p0.Pitch + (p1.Pitch - p0.Pitch) * factor;
			double yaw = p0.Yaw + (p1.Yaw - p0.Yaw) * factor;
			// Fix quality comes from the Average extension applied to the two endpoints' values.
			FixQualityEnum fixQualityEnum = new List<FixQualityEnum>() { p0.FixQuality, p1.FixQuality }.Average();
			// Built with the orientation constructor, so the result always has HasOrientation set.
			return new STPoint(planarPoint.X, planarPoint.Y, elev, p0.DateTime.AddTicks((long)(factor * TimeSpan.Ticks)), fixQualityEnum, px, py, pz, roll, pitch, yaw);
		}

		/// <summary>
		/// Both ends are inclusive: a time 1 s into a segment spanning 4 s gives a factor of 0.25,
		/// and times outside the segment throw.
		/// </summary>
		public STPoint GetSTPoint(DateTime dateTime)
		{
			if (dateTime >= p0.DateTime && dateTime <= p1.DateTime)
			{
				// When both endpoints share one time, the span is zero and factor becomes NaN.
				double factor = (double)dateTime.Subtract(P0.DateTime).Ticks / (double)TimeSpan.Ticks;
				return PointAlong(factor);
			}
			else
				throw new Exception("Datetime not on Segment");
		}

		/// <summary>
		/// STPoint is a Coordinate, so the endpoints go into the LineString directly.
		/// </summary>
		public LineString ToLineString()
		{
			return new LineString(new Coordinate[] { this.P0, this.P1 });
		}
	}

}
