// Replaces Geonoesis.Maps.Extensions.GdalDatasetExtensions of the maker's library (Geonoesis, also
// named Sydevex.Maps.Extensions in a few files), which no package registry serves. This is a
// replacement (stand-in) written from the callers in 001_PelroNex/src (FeatureObject.SavePicture
// in GeoRefStereoAviProject.cs): the image format of a file name and the world file beside an image.
using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Geonoesis.Maps.Extensions
{
    public static class GdalDatasetExtensions
    {
        /// <summary>The image format that a file's extension names (.jpg/.jpeg, .png, .tif/.tiff, .bmp, .gif).</summary>
        public static ImageFormat GetImageFormatByExtension(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": return ImageFormat.Jpeg;
                case ".png": return ImageFormat.Png;
                case ".tif": case ".tiff": return ImageFormat.Tiff;
                case ".bmp": return ImageFormat.Bmp;
                case ".gif": return ImageFormat.Gif;
                default: throw new NotSupportedException("No image format for the file extension of " + file);
            }
        }

        /// <summary>
        /// Writes the world file beside imageFile: the extension's first and last letters and "w"
        /// (.jpg/.jpeg -> .jgw, .png -> .pgw, .tif/.tiff -> .tfw, .bmp -> .bpw, .gif -> .gfw), one value
        /// a line in the order given: x pixel size (A), the two rotation terms (D, B), y pixel size (E),
        /// then the x and y translation (C, F); invariant culture, round-trip precision.
        /// </summary>
        public static void SaveWorldFile(string imageFile, double[] six)
        {
            if (six == null || six.Length != 6) throw new ArgumentException("A world file takes six values.", nameof(six));
            string ext = Path.GetExtension(imageFile);
            if (ext.Length < 3) throw new ArgumentException("The image file needs an extension of two or more letters.", nameof(imageFile));
            string worldFile = Path.ChangeExtension(imageFile, "." + ext[1] + ext[ext.Length - 1] + "w");
            File.WriteAllLines(worldFile, six.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
        }
    }

    /// <summary>
    /// Stand-in for the GDAL set-up of the maker's library. Debian's GDAL needs no configuration
    /// (its drivers and data files are found where the package installs them), so this does nothing.
    /// </summary>
    public static class GdalConfiguration
    {
        public static void ConfigureGdal() { }
    }
}
