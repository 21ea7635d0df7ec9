/*
 * Creates per-process temporary image and sample folders and points the application settings at
 * them, so tests work on real files without touching the user's folders. Reset empties both
 * folders and rewrites the two settings, and Jpg writes a plain one-colour JPEG into a folder and
 * returns its path. Parallel tests are turned off because all of them share these folders and the
 * static settings.
 */
using SharpLabelImage.Properties;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SharpLabelImage.Tests
{
    /// <summary>
    /// Storage reads its folders from the settings once, so every test shares one image folder
    /// and one samples folder, emptied before each test.
    /// </summary>
    internal static class Folders
    {
        /// <summary>
        /// The process id keeps two test runs in separate processes from sharing or deleting each
        /// other's folders.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "sli-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);
        public static readonly string Images = Path.Combine(Root, "images");
        public static readonly string Samples = Path.Combine(Root, "samples");

        public static void Reset()
        {
            foreach (var dir in new[] { Images, Samples })
            {
                // The recursive delete followed by a create leaves each folder existing and empty,
                // whether or not an earlier test filled it.
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
                Directory.CreateDirectory(dir);
            }
            Settings.Default.ImageSaveFolder = Images;
            Settings.Default.SampleSaveFolder = Samples;
        }

        public static string Jpg(string folder, string name, int width = 200, int height = 100)
        {
            var file = Path.Combine(folder, name);
            using (var bmp = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(Color.SteelBlue);
                bmp.Save(file, ImageFormat.Jpeg);
            }
            return file;
        }
    }
}
