using PelroNex.Photogrammetry;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace PelroNex.Tests
{
    /// <summary>
    /// Pictures and videos the tests make: textured frames, chessboards seen by a pinhole camera,
    /// and uncompressed AVI files.
    /// </summary>
    internal static class TestData
    {
        public static readonly InteriorOpenCV Interior = new InteriorOpenCV { fx = 500, fy = 500, cx = 320, cy = 240 };

        /// <summary>
        /// A ring of two parallel cameras, the right one 0.5 units along the left camera's x axis
        /// with its principal point 4 pixels further right, so that the two interiors differ.
        /// </summary>
        public static RingOpenCV RingOf(InteriorOpenCV left)
        {
            var right = left;
            right.cx += 4;
            return new RingOpenCV { LeftInterior = left, RightInterior = right, Relative = new RelativeOpenCV { tx = -0.5 } };
        }

        public static RingOpenCV Ring => RingOf(Interior);

        /// <summary>Random blobs, so that every window has texture for matching.</summary>
        public static Bitmap Texture(int width, int height, int seed)
        {
            var random = new Random(seed);
            var bmp = new Bitmap(width, height, PixelFormat.Format32bppRgb);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.FromArgb(60, 60, 60));
                for (int i = 0; i < width * height / 60; i++)
                {
                    var v = random.Next(256);
                    using (var brush = new SolidBrush(Color.FromArgb(v, v, v)))
                        g.FillEllipse(brush, random.Next(-5, width), random.Next(-5, height), random.Next(3, 12), random.Next(3, 12));
                }
            }
            return bmp;
        }

        /// <summary>The same picture moved dx pixels to the left, as the right camera of the ring sees a far scene.</summary>
        public static Bitmap Shifted(Bitmap source, int dx)
        {
            var bmp = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppRgb);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.FromArgb(60, 60, 60));
                g.DrawImageUnscaled(source, -dx, 0);
            }
            return bmp;
        }

        /// <summary>
        /// A chessboard of (inner corners + 1) squares of the given size on the plane Z = 0, seen by a
        /// camera with the Interior and pose x_cam = R·X + t.
        /// </summary>
        public static Bitmap Chessboard(int cornersX, int cornersY, double square, ExteriorOpenCV pose)
        {
            var r = pose.RMatrix.Array;
            PointF Project(double x, double y)
            {
                var xc = r[0][0] * x + r[0][1] * y + pose.tx;
                var yc = r[1][0] * x + r[1][1] * y + pose.ty;
                var zc = r[2][0] * x + r[2][1] * y + pose.tz;
                return new PointF((float)(Interior.fx * xc / zc + Interior.cx), (float)(Interior.fy * yc / zc + Interior.cy));
            }
            PointF[] Quad(double x0, double y0, double x1, double y1) => new[] { Project(x0, y0), Project(x1, y0), Project(x1, y1), Project(x0, y1) };
            var bmp = new Bitmap(640, 480, PixelFormat.Format32bppRgb);
            using (var g = Graphics.FromImage(bmp))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.Clear(Color.Gray);
                g.FillPolygon(Brushes.White, Quad(-2 * square, -2 * square, (cornersX + 2) * square, (cornersY + 2) * square));
                for (int i = 0; i <= cornersX; i++)
                    for (int j = 0; j <= cornersY; j++)
                        if ((i + j) % 2 == 0)
                            g.FillPolygon(Brushes.Black, Quad((i - 1) * square, (j - 1) * square, i * square, j * square));
            }
            return bmp;
        }

        /// <summary>Writes the frames as an uncompressed 24 bpp AVI (bottom-up rows padded to 4 bytes).</summary>
        public static void WriteAvi(string file, Bitmap[] frames, int fps)
        {
            int w = frames[0].Width, h = frames[0].Height, stride = (w * 3 + 3) / 4 * 4, size = stride * h;
            using (var bw = new BinaryWriter(File.Create(file)))
            {
                void Tag(string s) => bw.Write(Encoding.ASCII.GetBytes(s));
                void Ints(params int[] values) { foreach (var v in values) bw.Write(v); }
                int moviSize = 4 + frames.Length * (8 + size);
                int hdrlSize = 4 + (8 + 56) + 8 + 4 + (8 + 56) + (8 + 40);
                Tag("RIFF"); Ints(4 + 8 + hdrlSize + 8 + moviSize + 8 + 16 * frames.Length); Tag("AVI ");
                Tag("LIST"); Ints(hdrlSize); Tag("hdrl");
                Tag("avih"); Ints(56, 1000000 / fps, size * fps, 0, 0x10, frames.Length, 0, 1, size, w, h, 0, 0, 0, 0);
                Tag("LIST"); Ints(4 + (8 + 56) + (8 + 40)); Tag("strl");
                Tag("strh"); Ints(56); Tag("vids"); Ints(0, 0, 0, 0, 1, fps, 0, frames.Length, size, -1, 0); bw.Write((short)0); bw.Write((short)0); bw.Write((short)w); bw.Write((short)h);
                Tag("strf"); Ints(40, 40, w, h); bw.Write((short)1); bw.Write((short)24); Ints(0, size, 0, 0, 0, 0);
                Tag("LIST"); Ints(moviSize); Tag("movi");
                foreach (var frame in frames)
                {
                    Tag("00db"); Ints(size);
                    var data = frame.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
                    var pixels = new byte[data.Stride * h];
                    System.Runtime.InteropServices.Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                    frame.UnlockBits(data);
                    var row = new byte[stride];
                    for (int y = h - 1; y >= 0; y--)
                    {
                        for (int x = 0; x < w; x++)
                            Array.Copy(pixels, y * data.Stride + 4 * x, row, 3 * x, 3);
                        bw.Write(row);
                    }
                }
                Tag("idx1"); Ints(16 * frames.Length);
                for (int i = 0; i < frames.Length; i++)
                {
                    Tag("00db"); Ints(0x10, 4 + i * (8 + size), size);
                }
            }
        }
    }
}
