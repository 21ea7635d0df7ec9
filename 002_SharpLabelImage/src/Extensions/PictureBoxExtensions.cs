namespace SharpLabelImage.Extensions
{
    using SharpLabelImage.Components;
    using Geonoesis.WinForm.Controls;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Extensions methods for the picture box.
    /// </summary>
    internal static class PictureBoxExtensions
    {
        /// <summary>
        /// it wll clear all tag borders.
        /// </summary>
        /// <param name="pcb">The picture box.</param>
        public static void ClearAllBorders(this ZoomablePictureBox pcb)
        {
            pcb.Lines.Clear();
            pcb.Invalidate();
        }

        /// <summary>
        /// it will free all resources from the picture box [control] image.
        /// </summary>
        /// <param name="pcb">The picture box.</param>
        public static void FreeImageResources(this PictureBox pcb)
        {
            pcb.Image?.Dispose();
            pcb.Image = null;
        }
        /// <summary>
        /// Sets the picture box's image source from a given file.
        /// </summary>
        /// <param name="pcb">The picture box.</param>
        /// <param name="file"> a file.</param>
        public static void SetImageFromFile(this PictureBox pcb, string file)
        {
            Image image = null;
            if (File.Exists(file))
            {
                Bitmap bitmap = null;
                try
                {
                    using (bitmap = new Bitmap(file))
                    {
                        image = new Bitmap(bitmap);
                    }
                }
                catch
                {
                    bitmap?.Dispose();
                }
            }
            pcb.Image = image;
        }

        /// <summary>
        /// Determines whether the given line is a border of the tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="line">The line.</param>
        /// <returns>
        ///   <c>true</c> if the line is a border belonging to the specified tag; otherwise, <c>false</c>.
        /// </returns>
        private static bool IdentifyBorderLine(this Tag tag, Geonoesis.WinForm.Drawing.Line line)
        {
            return line is TagBorder border && border.BelongingTag == tag;
        }
    }
}
