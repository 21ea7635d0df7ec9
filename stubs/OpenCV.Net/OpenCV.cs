// Replaces the few members of OpenCV.Net (a .NET wrapper of OpenCV) that Extensions.foo in
// 001_PelroNex/src calls; OpenCV.Net is served by no package registry. This is a replacement
// (stand-in): an image header over 32-bit float pixels and template matching (TM_CCOEFF)
// computed in managed code.
using System;
using System.Runtime.InteropServices;

namespace OpenCV.Net
{
    /// <summary>Width and height in pixels.</summary>
    public struct Size
    {
        public int Width;
        public int Height;
        public Size(int width, int height) { Width = width; Height = height; }
    }

    /// <summary>Bits per channel of an image; the value is OpenCV's IPL_DEPTH code.</summary>
    public enum IplDepth
    {
        F32 = 32,
    }

    /// <summary>Template matching methods; the value is OpenCV's TM_* code.</summary>
    public enum TemplateMatchingMethod
    {
        CCoeff = 4,
    }

    /// <summary>
    /// An image: size, depth, channel count and a pointer to interleaved pixel rows of
    /// Width * Channels elements each. Data given to the constructor is not owned; without it the
    /// image allocates zeroed unmanaged memory and frees it on finalization.
    /// </summary>
    public class IplImage
    {
        IntPtr owned;

        public IplImage(Size size, IplDepth depth, int channels, IntPtr data)
        {
            if (size.Width <= 0 || size.Height <= 0) throw new ArgumentOutOfRangeException(nameof(size));
            if (depth != IplDepth.F32) throw new NotSupportedException("Only IplDepth.F32 images are supported.");
            if (channels < 1 || channels > 4) throw new ArgumentOutOfRangeException(nameof(channels));
            Size = size; Channels = channels;
            WidthStep = size.Width * channels * sizeof(float);
            ImageData = data;
        }

        public IplImage(Size size, IplDepth depth, int channels) : this(size, depth, channels, IntPtr.Zero)
        {
            int bytes = WidthStep * size.Height;
            owned = ImageData = Marshal.AllocHGlobal(bytes);
            Marshal.Copy(new byte[bytes], 0, owned, bytes);
        }

        public Size Size { get; }
        public int Width => Size.Width;
        public int Height => Size.Height;
        internal int Channels { get; }
        /// <summary>Bytes per row.</summary>
        internal int WidthStep { get; }
        public IntPtr ImageData { get; private set; }

        internal float[] ReadPixels()
        {
            var a = new float[Width * Height * Channels];
            Marshal.Copy(ImageData, a, 0, a.Length);
            return a;
        }

        internal void WritePixels(float[] a) => Marshal.Copy(a, 0, ImageData, a.Length);

        ~IplImage() { Free(); }

        void Free()
        {
            if (owned == IntPtr.Zero) return;
            Marshal.FreeHGlobal(owned);
            owned = ImageData = IntPtr.Zero;
        }
    }

    public static class CV
    {
        /// <summary>
        /// Slides templ over image and writes one float per position (x, y) into result, which must
        /// be (W - w + 1) x (H - h + 1) with one channel. CCoeff gives
        /// R(x, y) = sum over x', y', c of T'(x', y', c) * I'(x + x', y + y', c), where T' and I'
        /// are the template and the covered image patch less their per-channel means.
        /// </summary>
        public static void MatchTemplate(IplImage image, IplImage templ, IplImage result, TemplateMatchingMethod method)
        {
            if (method != TemplateMatchingMethod.CCoeff) throw new NotSupportedException(method.ToString());
            int ch = image.Channels, W = image.Width, w = templ.Width, h = templ.Height;
            int rw = W - w + 1, rh = image.Height - h + 1;
            if (templ.Channels != ch) throw new ArgumentException("Image and template must have the same channel count.");
            if (rw < 1 || rh < 1) throw new ArgumentException("The template must not be larger than the image.");
            if (result.Width != rw || result.Height != rh || result.Channels != 1)
                throw new ArgumentException("The result must be a one-channel image of (W - w + 1) x (H - h + 1).");

            float[] img = image.ReadPixels(), t = templ.ReadPixels();
            // T' = T less its per-channel mean. The sum of T' is zero per channel, so the patch
            // means drop out: sum T' * (I - mean I) = sum T' * I.
            var mean = new double[ch];
            for (int i = 0; i < t.Length; i++) mean[i % ch] += t[i];
            var tc = new double[t.Length];
            for (int i = 0; i < t.Length; i++) tc[i] = t[i] - mean[i % ch] / (w * h);

            var res = new float[rw * rh];
            int row = w * ch;
            for (int y = 0; y < rh; y++)
                for (int x = 0; x < rw; x++)
                {
                    double s = 0;
                    for (int ty = 0; ty < h; ty++)
                    {
                        int ii = ((y + ty) * W + x) * ch, ti = ty * row;
                        for (int k = 0; k < row; k++) s += tc[ti + k] * img[ii + k];
                    }
                    res[y * rw + x] = (float)s;
                }
            result.WritePixels(res);
        }
    }
}
