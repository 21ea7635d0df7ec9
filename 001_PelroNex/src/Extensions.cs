/*
 * Helper extensions for time rounding, list chunking, spatio-temporal point transforms and
 * averages, spread statistics and bitmap pixel access. The STPoint methods map and average whole
 * samples. The StDev methods reduce coordinates to a single spread figure. GetTemplate and
 * GetBitmapBytes produce raw 32-bit pixel buffers, which foo feeds to OpenCV template matching; it
 * writes the match map out as a grey image.
 */
using PelroNex.STObjects;
using System.Timers;
using PelroNex.Helper;
using GeonoesisGps.NMEA;
using NetTopologySuite.Geometries;
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OpenCV.Net;
using Size = System.Drawing.Size;

namespace PelroNex
{
    public static class Extensions
    {
        public static DateTime Round(this DateTime dt, TimeSpan d)
        {

            // Adding half an interval before integer division rounds to the nearest multiple, with
            // halves going up. With 15 minutes, 10:07:30 becomes 10:15. The result has an
            // unspecified Kind.
            var delta = (dt.Ticks + d.Ticks / 2) / d.Ticks;
            return new DateTime(delta * d.Ticks);
        }

        public static DateTime Floor(this DateTime dt, TimeSpan d)
        {
            // Integer division truncates, so 10:14:59 floored to 15 minutes gives 10:00.
            var delta = dt.Ticks / d.Ticks;
            return new DateTime(delta * d.Ticks);
        }


        public static IEnumerable<IEnumerable<T>> Partition<T>(this IEnumerable<T> sequence, int size)
        {
            // Chunks are built eagerly into lists. Seven items with size 3 give chunks of 3, 3 and
            // 1, and an empty sequence gives no chunks.
            List<List<T>> seqs = new List<List<T>>();
            var a = new List<T>(size);
            foreach (T item in sequence)
            {
                a.Add(item);
                if (a.Count == size)
                {
                    seqs.Add(a);
                    a = new List<T>(size);
                }
            }
            // The last chunk may be shorter than size.
            if (a.Count > 0)
                seqs.Add(a);
            return seqs;
        }

        public static IEnumerable<IEnumerable<T>> PartitionWithOverlap<T>(this List<T> sequence, int size, int overlap)
        {
            List<List<T>> seqs = new List<List<T>>();
            var a = new List<T>(size);
            int i = 0;
            do
            {
                T item = sequence[i];
                a.Add(item);
                if (a.Count == size)
                {
                    seqs.Add(a);
                    a = new List<T>(size);
                    // Stepping back by overlap makes each new chunk start with the last overlap
                    // items of the previous one. Ten items with size 4 and overlap 1 give items
                    // 0-3, 3-6 and 6-9. The leftover item 9 is left in an unfinished chunk and is
                    // not returned.
                    i -= overlap;
                }
                i++;
            } while (i < sequence.Count);

            return seqs;
        }

        public static STPoint TransformSTPoint(this ProjNet.CoordinateSystems.Transformations.MathTransform mathTransform, STPoint point)
        {
            // Only X and Y go through the transform; Z and the other members come from the clone.
            var (x, y) = mathTransform.Transform(point.X, point.Y);
            point = point.Clone();
            point.X = x;
            point.Y = y;
            return point;
        }

        public static STTrajectory Transform(this ProjNet.CoordinateSystems.Transformations.MathTransform mathTransform, IEnumerable<STPoint> points)
        {
            // ToList evaluates every point at once, before the trajectory is built.
            return new STTrajectory(points.Select(x => mathTransform.TransformSTPoint(x)).ToList());
        }

        public static STPoint Average(this IEnumerable<STPoint> samples)
        {
            // Each member is averaged by a separate pass over samples, so a lazily generated
            // sequence is evaluated once per member.
            double x = samples.Average(p => p.X);
            double y = samples.Average(p => p.Y);
            double z = samples.Average(p => p.Z);

            double px = samples.Average(p => p.Px);
            double py = samples.Average(p => p.Py);
            double pz = samples.Average(p => p.Pz);
            double yaw = samples.Average(p => p.Yaw);
            double pitch = samples.Average(p => p.Pitch);
            double roll = samples.Average(p => p.Roll);

            // The time is the mean of the tick counts, so the average of 10:00 and 10:02 is 10:01.
            DateTime dateTime = new DateTime((long)(samples.Sum(p => (double)p.DateTime.Ticks) / samples.Count()));

            return new STPoint(x, y, z, dateTime, samples.Select(p => p.FixQuality).Average(), px, py, pz, roll, pitch, yaw);
        }

        public static FixQualityEnum Average(this IEnumerable<FixQualityEnum> fixQualityEnums)
        {
            FixQualityEnum fixQualityEnum;
            // This is not an arithmetic mean. All RTKFixed gives RTKFixed, and a mix of only RTK
            // kinds gives RTKFloat. Anything else gives the lowest enum value. An empty sequence
            // passes the first All check and yields RTKFixed.
            if (fixQualityEnums.All(x => x == FixQualityEnum.RTKFixed))
                fixQualityEnum = FixQualityEnum.RTKFixed;
            else if (fixQualityEnums.All(x => x == FixQualityEnum.RTKFixed || x == FixQualityEnum.RTKFloat))
                fixQualityEnum = FixQualityEnum.RTKFloat;
            else
                fixQualityEnum = fixQualityEnums.Min(x => x);

            return fixQualityEnum;
        }
        public static double StDevPosition(this IEnumerable<Coordinate> samples)
        {
            var x = samples.Select(c => c.X).StDev().GetValueOrDefault();
            var y = samples.Select(c => c.Y).StDev().GetValueOrDefault();
            var z = samples.Select(c => c.Z).StDev().GetValueOrDefault();

            // The per-axis spreads combine as a root sum of squares, so 3, 4 and 0 give 5. Empty
            // input counts as 0 on each axis.
            return Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2) + Math.Pow(z, 2));
        }

        public static double StDevVerticalPosition(this IEnumerable<Coordinate> samples)
        {
            return samples.Select(x => x.Z).StDev().GetValueOrDefault();
        }

        public static double StDevHorizontalPosition(this IEnumerable<Coordinate> samples)
        {
            var x = samples.Select(c => c.X).StDev().GetValueOrDefault();
            var y = samples.Select(c => c.Y).StDev().GetValueOrDefault();

            return Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));
        }
        public static double? StDev(this IEnumerable<double> samples)
        {
            if (samples.Any())
            {
                double avg = samples.Average(x => x);
                // Divides by the count, not the count minus one. For 1 and 3 the mean is 2,
                // squared deviations sum to 2, and 2 / 2 gives 1.
                return Math.Sqrt(samples.Select(x => Math.Pow((x - avg), 2)).Sum() / samples.Count());
            }
            else
                return null;
        }

        public static byte[] GetBitmapBytes(this Bitmap bmp)
        {
            //Copy image to temp buffer.
            var rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            var bmpData = bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, bmp.PixelFormat);
            // The buffer holds whole rows including stride padding, in the bitmap's own pixel
            // format.
            var bufsize = bmpData.Stride * bmpData.Height;
            var buffer = new byte[bufsize];
            System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, buffer, 0, bufsize);
            bmp.UnlockBits(bmpData);
            return buffer;
        }

        public static byte[] GetTemplate(this Bitmap bmp, PointF point, Size size, float scale)
        {
            var newImage = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            // The source area is size divided by scale and centred on point. A 64x64 template at
            // scale 2 takes a 32x32 area and magnifies it twofold.
            SizeF sourceSize = new SizeF(size.Width / scale, size.Height / scale);
            using (Graphics gr = Graphics.FromImage(newImage))
            {
                gr.DrawImage(bmp,
                             new RectangleF(0, 0, size.Width, size.Height),
                             new RectangleF(point.X - sourceSize.Width / 2, point.Y - sourceSize.Height / 2, sourceSize.Width, sourceSize.Height),
                             GraphicsUnit.Pixel);
                // Dispose done by using.
            }
            // The output is 32bpp, so the bytes are four per pixel.
            var bytes = GetBitmapBytes(newImage);
            newImage.Dispose();
            return bytes;
        }

        public static double Distance(this PointF PointF, PointF otherpoint)
           => Math.Sqrt((PointF.X - otherpoint.X) * (PointF.X - otherpoint.X)
                       + (PointF.Y - otherpoint.Y) * (PointF.Y - otherpoint.Y));


        public static void foo()
        {
            string testFile = @"S:\GeonoesisVideo\landalin_test_data\20200512-out\2020-5-12_15-27-49-L.png";
            var cameraFile = new Bitmap(testFile);
            var cameraImage = ConvertTo32bpp(cameraFile);
            cameraFile.Dispose();
            // The 32 bpp pixels are four bytes per pixel; they are given to OpenCV as four float
            // channels.
            var bytes = cameraImage.GetBitmapBytes().Select(b => (float)b).ToArray();
            // The array is pinned so its address stays fixed while the IplImage reads through
            // imgptr1.
            System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(bytes, System.Runtime.InteropServices.GCHandleType.Pinned);
            IntPtr imgptr1 = handle.AddrOfPinnedObject();
            var cameraIplImage = new IplImage(new OpenCV.Net.Size(cameraImage.Width, cameraImage.Height), IplDepth.F32, 4, imgptr1);

            string templateFile = @"S:\GeonoesisVideo\landalin_test_data\20200512-out\template.PNG";
            var templateFileImage = new Bitmap(templateFile);
            var templateImage = ConvertTo32bpp(templateFileImage);
            templateFileImage.Dispose();
            var templatebytes = templateImage.GetBitmapBytes().Select(b => (float)b).ToArray();
            System.Runtime.InteropServices.GCHandle templatehandle = System.Runtime.InteropServices.GCHandle.Alloc(templatebytes, System.Runtime.InteropServices.GCHandleType.Pinned);
            IntPtr templateptr = templatehandle.AddrOfPinnedObject();
            var templateIplImage = new IplImage(new OpenCV.Net.Size(templateImage.Width, templateImage.Height), IplDepth.F32, 4, templateptr);
            // A match map has one value per template position: (W - w + 1) by (H - h + 1).
            var mapImage = new IplImage(new OpenCV.Net.Size(cameraIplImage.Width - templateIplImage.Width + 1, cameraIplImage.Height - templateIplImage.Height + 1), IplDepth.F32, 1);

            CV.MatchTemplate(cameraIplImage, templateIplImage, mapImage, TemplateMatchingMethod.CCoeff);
            // The handles are freed only after MatchTemplate, because until then both images read
            // from the pinned arrays.
            handle.Free();
            templatehandle.Free();

            // The map is 32-bit float: it is copied as floats and scaled to a grey level per map pixel.
            var floatArray = new float[mapImage.Size.Height * mapImage.Size.Width];
            System.Runtime.InteropServices.Marshal.Copy(mapImage.ImageData, floatArray, 0, floatArray.Length);
            float min = floatArray.Min(), max = floatArray.Max();
            var bitmap = new Bitmap(mapImage.Size.Width, mapImage.Height);
            // Each map value is scaled linearly into 0-255: with min -10 and max 30, a value of 10
            // gives 127. Index i maps row by row to x = i % width and y = i / width.
            for (int i = 0; i < floatArray.Length; i++) { var v = (int)(255 * (floatArray[i] - min) / (max - min)); bitmap.SetPixel(i % mapImage.Size.Width, i / mapImage.Size.Width, Color.FromArgb(v, v, v)); }
            bitmap.Save(@"S:\GeonoesisVideo\landalin_test_data\20200512-out\map.PNG");


        }
        /// <summary>
        /// This method converts bitmap to 32 bits per pixel format.
        /// </summary>
        /// <param name="bitmap">Bitmap image</param>
        /// <returns>The bitmap with 32 bits per pixel format.</returns>
        private static Bitmap ConvertTo32bpp(Bitmap bitmap)
        {
            // Format32bppRgb keeps four bytes per pixel with the fourth byte unused, matching the
            // layout GetTemplate produces.
            var result = new Bitmap(bitmap.Width, bitmap.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            using (Graphics gfx = Graphics.FromImage(result))
            {
                gfx.DrawImage(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            };
            return result;
        }
        /// <summary>
        /// As an extension method it can be called on a null reference, and then it returns true.
        /// </summary>
        public static bool IsNullOrWhiteSpace(this string value)
            => string.IsNullOrWhiteSpace(value);

        public static bool IsNotNullOrWhiteSpace(this string value)
            => !value.IsNullOrWhiteSpace();
    }
}
