/*
 * Holds one image together with its trajectory point, frame index and image points. The points can
 * be saved to, and loaded from, a text file next to the image, one point per line in
 * WorldImagePoint's string form.
 */
using PelroNex.Photogrammetry;
using PelroNex.STObjects;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace PelroNex
{
    public class GeoRefFrame : IGeoRefFrame, IDisposable
    {
        public int Index;

        public GeoRefFrame(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public GeoRefFrame(string filename) : this(new Bitmap(filename))
        {
            FileName = filename;
            // Points are loaded only when that text file exists; otherwise the list stays empty.
            if (File.Exists(PointFileName))
            {
                using (StreamReader sr = new StreamReader(PointFileName))
                {
                    while (!sr.EndOfStream)
                    {
                        var line = sr.ReadLine();
                        var imgpnt = WorldImagePoint.FromString(line);
                        Points.Add(imgpnt);
                    }
                }
            }
        }

        internal GeoRefFrame(Bitmap bitmap, STPoint point, int index, List<WorldImagePoint> points) : this(bitmap)
        {
            STPoint = point;
            Index = index;
            // Keeps the caller's list reference, so for video frames, edits to Points change the
            // list the video stores.
            Points = points;
        }

        public List<WorldImagePoint> Points { get; set; } = new List<WorldImagePoint>();

        public Bitmap Bitmap { get; private set; }

        public STPoint STPoint { get; private set; }

        public string FileName { get; set; }
        /// <summary>
        /// Same folder and base name with a .txt extension: f001.png gives f001.txt beside it.
        /// </summary>
        public string PointFileName => Path.Combine(Path.GetDirectoryName(FileName), Path.GetFileNameWithoutExtension(FileName) + ".txt");

        public void SavePoints()
        {
            if (string.IsNullOrEmpty(FileName))
                throw new Exception("FileName must be already set");

            // Overwrites any existing point file.
            using (StreamWriter sw = new StreamWriter(PointFileName, false))
            {
                foreach (var pnt in Points)
                {
                    sw.WriteLine(pnt.ToString());
                }

                sw.Close();
            }
        }

        public void LoadPoints(string filename = "")
        {
            if (string.IsNullOrEmpty(filename) && string.IsNullOrEmpty(FileName))
                throw new Exception("FileName must be already set");

            // An explicit filename takes precedence over PointFileName; Points is cleared only
            // after the file has opened.
            using (var sr = new StreamReader(string.IsNullOrEmpty(filename) ? PointFileName : filename))
            {
                Points.Clear();
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    var imgpnt = WorldImagePoint.FromString(line);
                    Points.Add(imgpnt);
                }

                sr.Close();
            }
        }

        public void Dispose()
        {
            Bitmap.Dispose();
        }
    }
}
