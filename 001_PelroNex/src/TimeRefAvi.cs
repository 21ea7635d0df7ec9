/*
 * Joins a numbered run of AVI files into one time-indexed video. The constructor opens each file
 * of the run as a FlirAvi, giving it a BaseFrame equal to the frames before it. It then reads a
 * timestamp file into DateTimes. Time lookups map a DateTime to a position in DateTimes, and that
 * position picks the FlirAvi whose frame range holds it. Index lookups subtract BaseFrameIndex
 * first, and GetFrame(time, ref index) adds it back, so both kinds of call share one numbering.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using PelroNex.Photogrammetry;

namespace PelroNex
{
    public class TimeRefAvi : IDisposable
    {
        public System.DateTime StartDateTime => DateTimes.First();
        public System.DateTime EndDateTime => DateTimes.Last();

        /// <summary>
        /// These read the first AVI of the run; when no AVI was found, First throws
        /// InvalidOperationException.
        /// </summary>
        public double FrameRate => flirAvis.First().FrameRate;
        /// <summary>
        /// The count is capped by the number of timestamps as well as the total frames of all
        /// files.
        /// </summary>
        public int NumOfFrames => Math.Min(flirAvis.Sum(x => x.NumOfFrames), DateTimes.Count);

        public System.TimeSpan TimeSpanBetweenFrames => flirAvis.First().TimeSpanBetweenFrames;

        public int FrameWidth => flirAvis.First().FrameWidth;
        public int FrameHeight => flirAvis.First().FrameHeight;

        public long Duration => flirAvis.Sum(x => x.Duration);

        private List<DateTime> DateTimes = new List<DateTime>();
        private List<FlirAvi> flirAvis = new List<FlirAvi>();
        internal int BaseFrameIndex { get; set; } = 0;

        public TimeRefAvi(string fname)
        {
            var baseName = Path.GetFileNameWithoutExtension(fname);
            // For a base name 'flight_0000', this keeps the AVIs whose path contains 'flight' (the
            // name minus its last five characters), sorted by path.
            var listFiles = Directory.GetFiles(Path.GetDirectoryName(fname), "*.avi").Where(x => x.Contains(baseName.Substring(0, baseName.Length - 5))).OrderBy(x => x).ToList();
            int i = 0;
            foreach (var f in listFiles)
            {
                // Each kept file must be named 'flight_' plus its position as four digits
                // ('flight_0000', 'flight_0001' and so on). A gap or an extra match throws.
                if (Path.GetFileNameWithoutExtension(f) != baseName.Substring(0, baseName.Length - 4) + i.ToString("D4"))
                    throw new Exception(String.Format("avi file {0} sequence not valid", fname));
                // BaseFrame is the frame total of the files before this one: with files of 100 and
                // 80 frames, the second starts at 100.
                flirAvis.Add(new FlirAvi(f)
                {
                    BaseFrame = flirAvis.Sum(x => x.NumOfFrames)
                });

                i++;
            }

            // The timestamp file is the first .txt whose path contains the name minus its last
            // seven characters, 'flig' for 'flight_0000'. Without one, DateTimes stays empty.
            var timestampFile = Directory.GetFiles(Path.GetDirectoryName(fname), "*.txt").FirstOrDefault(x => x.Contains(baseName.Substring(0, baseName.Length - 7)));


            var numberformat = new CultureInfo("en-US", false).NumberFormat;
            // Step used to round the timestamps: 1000 ms divided by the frame rate and truncated,
            // e.g. 33 ms at 30 fps.
            var ts = new TimeSpan(0, 0, 0, 0, (int)(1000 / FrameRate));
            if (!String.IsNullOrEmpty(timestampFile))
            {
                var strRead = new StreamReader(timestampFile);
                while (!strRead.EndOfStream)
                {
                    var strLine = strRead.ReadLine();
                    // Only the text before the first '-' or ';' on each line is parsed as the
                    // time.
                    var splits = strLine.Split('-', ';');
                    var frameTime = DateCalc.StringToDate(splits[0]);
                    frameTime = frameTime.Round(ts);
                    DateTimes.Add(frameTime);
                }
                strRead.Close();
            }
        }



        public Bitmap GetFrame(System.DateTime time)
        {
            System.DateTime flooredTime = time.Floor(TimeSpanBetweenFrames);

            // if this duration cannot be found
            // we will use the prev image.
            int index = DateTimes.IndexOf(flooredTime);
            // With no exact match for the floored time, the lookup falls back to the last
            // timestamp strictly before the requested time. If none exists, LastOrDefault gives
            // default(DateTime), which is not in the list, and the call throws.
            if (index == -1)
            {
                var previousTime = DateTimes.LastOrDefault(x => x.Ticks < time.Ticks);
                index = DateTimes.IndexOf(previousTime);
                if (index == -1)
                    throw new Exception("outside of time bounds");
            }

            // This overload uses the timestamp position directly, without BaseFrameIndex, and
            // returns null when no AVI covers it.
            var avi = flirAvis.FirstOrDefault(x => x.BaseFrame <= index && x.BaseFrame + x.NumOfFrames > index);
            return avi?.GetFrame(index);
        }

        public Bitmap GetFrame(int i)
        {
            // Frame numbers are shifted by BaseFrameIndex: with BaseFrameIndex 500, frame 620
            // becomes 120, which falls in the file starting at 100.
            i -= BaseFrameIndex;
            var avi = flirAvis.FirstOrDefault(x => x.BaseFrame <= i && x.BaseFrame + x.NumOfFrames > i);
            return avi?.GetFrame(i);
        }

        /// <summary>
        /// Gets the points for the frame at hand.
        /// </summary>
        /// <param name="i">The frame index.</param>
        /// <returns>The list of frame points.</returns>
        public List<WorldImagePoint> GetPoints(int i)
        {
            i -= BaseFrameIndex;
            var avi = flirAvis.FirstOrDefault(x => x.BaseFrame <= i && x.BaseFrame + x.NumOfFrames > i);
            return avi?.GetPoints(i);
        }

        /// <summary> 
        /// Gets a frame at a specific point in time.
        /// </summary>
        /// <param name="time">
        /// The time to get a frame for.
        /// </param>
        public Bitmap GetFrame(System.DateTime time, ref int index)
        {
            System.DateTime flooredTime = time.Floor(TimeSpanBetweenFrames);

            // if this duration cannot be found
            // we will use the prev image.
            int i = DateTimes.IndexOf(flooredTime);
            if (i == -1)
            {
                // Unlike the overload above, Last throws InvalidOperationException when no
                // timestamp precedes the time.
                var previousTime = DateTimes.Last(x => x.Ticks < time.Ticks);
                i = DateTimes.IndexOf(previousTime);
            }

            // The reported index adds BaseFrameIndex back, so it can be passed to GetFrame(int),
            // GetPoints or GetDateTime.
            index = i + BaseFrameIndex;

            var avi = flirAvis.FirstOrDefault(x => x.BaseFrame <= i && x.BaseFrame + x.NumOfFrames > i);
            return avi?.GetFrame(i);
        }

        /// <summary>
        /// Gets the datetime for the frame.
        /// </summary>
        /// <param name="i">The index.</param>
        /// <returns>The datetime.</returns>
        public DateTime GetDateTime(int i)
        {
            // An index outside the timestamp range throws ArgumentOutOfRangeException from the
            // list indexer.
            return DateTimes[i - BaseFrameIndex];
        }

        public virtual void Dispose()
        {
            // Disposes every FlirAvi opened by the constructor.
            foreach (var avi in flirAvis)
                avi.Dispose();
        }
    }
}
