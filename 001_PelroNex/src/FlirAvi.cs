/*
 * Wraps a native video reader. The constructor opens the file, reads its frame count, rate and
 * size, and then opens a second reader on the same file for background work. GetFrame shifts the
 * caller's index by BaseFrame, reads the frame through GetFrameInternal and starts a thread in
 * which the second reader prefetches nearby frames. Both readers store decoded frames in one
 * static queue keyed by file name and frame number, so frames the second reader prefetches are
 * found by the first. Dispose stops the prefetcher under a lock before it releases the native
 * handles.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using PelroNex.Photogrammetry;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;

namespace PelroNex
{
    public class FlirAvi : IDisposable
    {
        /// <summary>
        /// Native reader handle from fliravi_CreateObject; it is passed to every native call and
        /// released in Dispose or when the open fails.
        /// </summary>
        IntPtr mv;
        /// <summary>
        /// Byte count of one raw frame as the library reports it; it sets the size of each copy
        /// into a bitmap.
        /// </summary>
        int frameNumOfBytes;

        private FlirAvi(string fname, bool createBackgroundProcess)
        {
            fliravi_RegisterAll();
            mv = fliravi_CreateObject();

            try
            {
                // Files under 1,000,000 bytes are rejected; like every error in this block, the
                // message is replaced by the generic one in the catch.
                if (new FileInfo(fname).Length < 1000000) throw new Exception("Unable to load video from file " + fname);

                if (fliravi_Open(mv, fname))
                {
                    Duration = fliravi_Duration(mv);
                    NumOfFrames = fliravi_NumberOfFrames(mv);
                    FrameRate = fliravi_FrameRate(mv);
                    // Whole milliseconds per frame, truncated: at 30 frames per second, 1000 / 30
                    // = 33.3 gives 33 ms.
                    TimeSpanBetweenFrames = new TimeSpan(0, 0, 0, 0, (int)(1000.0 / FrameRate));

                    Int32 width = 0;
                    Int32 height = 0;
                    Int32 nbytes = 0;
                    fliravi_FrameSize(mv, ref width, ref height, ref nbytes);
                    FrameWidth = width;
                    FrameHeight = height;
                    frameNumOfBytes = nbytes;

                    // Creates one empty point list per frame, keyed 0 to NumOfFrames - 1, so
                    // GetPoints finds a list for every valid index.
                    for(int i = 0; i < NumOfFrames; i++)
                    {
                        Points.Add(i, new List<WorldImagePoint>());
                    }

                    FileName = fname;
                }
                else
                {
                    throw new Exception(fliravi_LastError(mv));
                }
            }
            catch
            {
                // Releases the handle created above before rethrowing, because the caller gets no
                // object it could dispose.
                fliravi_Close(mv);
                fliravi_DestroyObject(mv);
                throw new Exception("Unable to load video from file " + fname);
            }

            // The second reader is built with createBackgroundProcess false, so it gets no reader
            // of its own; its separate native handle keeps prefetch reads off this instance's
            // handle.
            if(createBackgroundProcess)
                BackGroundFlirAvi = new FlirAvi(fname, false);
        }

        public FlirAvi(string fname) : this(fname, true)
        {
        }

        /// <summary>
        /// Offset subtracted from caller frame numbers in GetFrame and GetPoints.
        /// </summary>
        internal int BaseFrame { get; set; }

        public Int64 Duration { get; private set; }

        public Int32 NumOfFrames { get; private set; }

        public double FrameRate { get; private set; }

        public Int32 FrameWidth { get; private set; }

        public Int32 FrameHeight { get; private set; }

        public TimeSpan TimeSpanBetweenFrames { get; private set; }

        /// <summary>
        /// Static memory budget for cached frames, shared by all instances; QueueSize divides it by
        /// the size of one 32-bit frame.
        /// </summary>
        public static int AvailableMemoryBytes { get; set; } = 2000000000;

        /// <summary>
        /// Example: a 640 x 512 frame takes 1,310,720 bytes, so 2,000,000,000 / 1,310,720 gives a
        /// queue of 1525 frames.
        /// </summary>
        public int QueueSize { get => AvailableMemoryBytes / (FrameWidth * FrameHeight * 4); }

        public string FileName { get; internal set; }

        /// <summary>
        /// Per-frame point lists indexed relative to BaseFrame; GetPoints hands them out by
        /// reference, so edits made through it stay here.
        /// </summary>
        SortedList<int, List<WorldImagePoint>> Points = new SortedList<int, List<WorldImagePoint>>();

        /// <summary>
        /// Static cache of decoded frames for all open videos, keyed by file name and frame number;
        /// every access holds a lock on it because prefetch threads write to it.
        /// </summary>
        private static Queue<Tuple<string, int, Bitmap>> Bitmaps = new Queue<Tuple<string, int, Bitmap>>();

        /// <summary>
        /// Global switch: when true, each GetFrame call starts a prefetch thread.
        /// </summary>
        public static bool UseBuffer = true;

        /// <summary>
        /// Set while LoadCloseImages runs, so a call that overlaps a running prefetch returns at
        /// once.
        /// </summary>
        private bool IsBackgroundLoading = false;
        private bool disposed;

        public Bitmap GetFrame(int n)
        {
            // The native number is the caller's index less BaseFrame, plus one: with BaseFrame
            // 100, GetFrame(105) reads native frame 6, while GetPoints(105) uses list 5.
            n = n - BaseFrame;
            n++;
            var ret = GetFrameInternal(n, true);

            if (UseBuffer)
            {
                // A new thread starts on every call; if a prefetch is already running, that thread
                // returns at once.
                ParameterizedThreadStart threadStart = new ParameterizedThreadStart(LoadCloseImages);
                Thread thread = new Thread(threadStart);
                thread.Start(n);
            }

            return ret;
        }

        private FlirAvi BackGroundFlirAvi;

        /// <summary>
        /// write only controls the console trace on a cache miss; foreground calls pass true and
        /// prefetch calls pass false.
        /// </summary>
        private Bitmap GetFrameInternal(int n, bool write = false)
        {
            lock (Bitmaps)
            {
                // A cache hit returns the stored Bitmap object itself, so every caller of this
                // frame shares it with the cache.
                if (Bitmaps.Any(x => x.Item1 == FileName && x.Item2 == n))
                {
                    return Bitmaps.First(x => x.Item1 == FileName && x.Item2 == n).Item3;
                }
            }

            if (write) Console.WriteLine("Load");

            byte[] imageBytes = new byte[frameNumOfBytes];

            //Make a rectangle
            Rectangle rect = new Rectangle(new Point(0, 0), new Size(FrameWidth, FrameHeight));

            // The native buffer is allocated on each call and freed on both the success path and
            // the failure path.
            IntPtr mem = fliravi_AllocateFrame(mv);
            double time = 0.0;
            if (fliravi_GetFrame(mv, n, mem, ref time))
            {
                // The bytes are later written straight to Scan0, so the native frame must be laid
                // out as 24-bit rows with the bitmap's stride.
                Marshal.Copy(mem, imageBytes, 0, frameNumOfBytes);

                //Create a bmp
                Bitmap bitmap = new Bitmap(FrameWidth, FrameHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                //Lock a region into the memory
                System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                //Copy the bytes in the memory to the bitmap
                Marshal.Copy(imageBytes, 0, bitmapData.Scan0, frameNumOfBytes);
                //Unlock the region
                bitmap.UnlockBits(bitmapData);

                fliravi_FreeAllocatedFrame(mv, mem);

                // The 24-bit bitmap only stages the raw bytes; the 32-bit copy is what gets cached
                // and returned.
                var bitmap32bpp = ConvertTo32bpp(bitmap);
                bitmap.Dispose();

                lock (Bitmaps)
                {
                    Bitmaps.Enqueue(new Tuple<string, int, Bitmap>(FileName, n, bitmap32bpp));

                    // Each insert that pushes the count past QueueSize drops the single oldest
                    // entry, and GC.Collect then reclaims that frame's memory.
                    if (Bitmaps.Count > QueueSize)
                    {
                        Bitmaps.Dequeue();
                        GC.Collect();
                    }
                }

                //Return the bitmap
                return bitmap32bpp;
            }
            else
            {
                fliravi_FreeAllocatedFrame(mv, mem);
                // The exception text is the library's last error message.
                throw new Exception(fliravi_LastError(mv));
            }
        }

        /// <summary>
        /// Reads whichever frame the native reader's cursor is on, bypassing both BaseFrame and the
        /// cache; the frame number the library returns is discarded.
        /// </summary>
        public Bitmap GetNextFrame()
        {
            byte[] imageBytes = new byte[frameNumOfBytes];

            //Make a rectangle
            Rectangle rect = new Rectangle(new Point(0, 0), new Size(FrameWidth, FrameHeight));

            IntPtr mem = fliravi_AllocateFrame(mv);
            double time = 0.0;
            int frameNumber = 0;
            if (fliravi_GetNextFrame(mv, mem, ref time, ref frameNumber))
            {
                Marshal.Copy(mem, imageBytes, 0, frameNumOfBytes);

                //Create a bmp
                Bitmap bitmap = new Bitmap(FrameWidth, FrameHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                //Lock a region into the memory
                System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                //Copy the bytes in the memory to the bitmap
                Marshal.Copy(imageBytes, 0, bitmapData.Scan0, frameNumOfBytes);
                //Unlock the region
                bitmap.UnlockBits(bitmapData);

                fliravi_FreeAllocatedFrame(mv, mem);

                //Return the bitmap
                using (bitmap) return ConvertTo32bpp(bitmap);
            }
            else
            {
                fliravi_FreeAllocatedFrame(mv, mem);
                throw new Exception(fliravi_LastError(mv));
            }
        }

        public void Dispose()
        {
            // The background loader reads under this lock, so it is not in a native call while the
            // handle goes, and it stops once disposed is set.
            if (BackGroundFlirAvi != null) lock (BackGroundFlirAvi) { disposed = true; BackGroundFlirAvi.Dispose(); }
            fliravi_Close(mv);
            fliravi_DestroyObject(mv);
            // ClearQueue empties the static cache for every file, not just this one.
            ClearQueue();
        }

        public List<WorldImagePoint> GetPoints(int n)
        {
            // Throws KeyNotFoundException when n - BaseFrame falls outside 0 to NumOfFrames - 1.
            return Points[n - BaseFrame];
        }

        public void ClearQueue()
        {
            lock (Bitmaps) Bitmaps.Clear();
        }

        /* prototypes of functions defined in the DLL library */
        [DllImport("fliravi.dll")]
        public static extern void fliravi_RegisterAll();

        [DllImport("fliravi.dll")]
        public static extern IntPtr fliravi_CreateObject();

        [DllImport("fliravi.dll", CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool fliravi_Open(IntPtr mv, string fname);

        [DllImport("fliravi.dll")]
        public static extern void fliravi_Close(IntPtr mv);

        [DllImport("fliravi.dll")]
        public static extern void fliravi_DestroyObject(IntPtr mv);

        [DllImport("fliravi.dll", CharSet = CharSet.Ansi)]
        public static extern string fliravi_LastError(IntPtr mv);

        [DllImport("fliravi.dll")]
        public static extern void fliravi_FrameSize(IntPtr mv, ref Int32 width, ref Int32 height, ref Int32 nbytes);

        [DllImport("fliravi.dll")]
        public static extern IntPtr fliravi_AllocateFrame(IntPtr mv);

        [DllImport("fliravi.dll")]
        public static extern void fliravi_FreeAllocatedFrame(IntPtr mv, IntPtr fmem);

        [DllImport("fliravi.dll")]
        public static extern Int32 fliravi_NumberOfFrames(IntPtr mv);

        [DllImport("fliravi.dll")]
        public static extern double fliravi_FrameRate(IntPtr mv);

        [DllImport("fliravi.dll")]
        public static extern Int64 fliravi_Duration(IntPtr mv);

        [DllImport("fliravi.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool fliravi_GetNextFrame(IntPtr mv, IntPtr fmem, ref double time, ref Int32 frameNumber);

        [DllImport("fliravi.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool fliravi_GetFrame(IntPtr mv, Int32 frameNumber, IntPtr fmem, ref double time);

        /// <summary>
        /// Draws the source into a new 32-bit RGB bitmap; the source is left untouched and the
        /// caller owns the result.
        /// </summary>
        internal static Bitmap ConvertTo32bpp(System.Drawing.Bitmap bitmap)
        {

            var clone = new System.Drawing.Bitmap(bitmap.Width, bitmap.Height,
            System.Drawing.Imaging.PixelFormat.Format32bppRgb);

            using (var gr = System.Drawing.Graphics.FromImage(clone))
            {
                gr.DrawImage(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            }
            return clone;
        }

        /// <summary>
        /// Runs on a prefetch thread and fills the shared cache through the background reader,
        /// first forward from n and then backward, with a 5000 ms budget for each direction.
        /// </summary>
        private void LoadCloseImages(object nObj)
        {
            if (IsBackgroundLoading) return;
            int n = (int)nObj;
            DateTime start = DateTime.Now;
            IsBackgroundLoading = true;

            var frames = 20;
            int maxms = 10000;

            // With n at 50 and 1000 frames, this loop reads 50 to 59 and the backward loop reads
            // 50 down to 41; frame 50 was just loaded by GetFrame, so it is normally a cache hit.
            for (int i = n; i < Math.Min(n + frames/2, NumOfFrames); i++)
            {
                // The lock is taken once per frame so that Dispose can get in between frames;
                // disposed is checked inside the lock before the next native read.
                lock (BackGroundFlirAvi)
                {
                    if (disposed) return;
                    // Going over half of maxms ends only the forward pass; the backward pass still
                    // runs, with a fresh clock.
                    if ((DateTime.Now - start).TotalMilliseconds > maxms / 2)
                    {
                        IsBackgroundLoading = false;
                        break;
                    }

                    BackGroundFlirAvi.GetFrameInternal(i);
                }
            }

            start = DateTime.Now;

            // The bound keeps i above 1 at the low end.
            for (int i = n; i > Math.Max(1, n - frames/2); i--)
            {
                lock (BackGroundFlirAvi)
                {
                    if (disposed) return;
                    // Here the time limit ends the whole prefetch.
                    if ((DateTime.Now - start).TotalMilliseconds > maxms / 2)
                    {
                        IsBackgroundLoading = false;
                        return;
                    }

                    BackGroundFlirAvi.GetFrameInternal(i);
                }
            }

            IsBackgroundLoading = false;
        }
    }
}
