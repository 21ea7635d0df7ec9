namespace SharpLabelImage.Extensions
{
    using SharpLabelImage.Components;
    using Geonoesis.WinForm.Controls;
    using System.Collections.Generic;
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
            // Every line is removed, not only tag borders.
            pcb.Lines.Clear();
            pcb.Invalidate();
        }

        /// <summary>
        /// it will free all resources from the picture box [control] image.
        /// </summary>
        /// <param name="pcb">The picture box.</param>
        public static void FreeImageResources(this PictureBox pcb)
        {
            // The picture box does not dispose an image when it is replaced, so it is disposed
            // here.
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
                    // Drawing into a second Bitmap lets the file-backed one release its lock when
                    // the using block ends. The file can then be replaced while it is shown.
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
            // A missing or unreadable file sets null and clears the box. The previous image is not
            // disposed here; FreeImageResources does that.
            pcb.Image = image;
        }

        /// <summary>
        /// Draws the tag's borders, replacing the ones drawn before, so a drag does not pile up lines.
        /// </summary>
        /// <param name="pcb">The picture box.</param>
        /// <param name="tag">The tag.</param>
        public static void AddTagBorderLines(this ZoomablePictureBox pcb, Tag tag)
        {
            // Borders are matched by owning tag, not by position, so stale lines from earlier drag
            // steps are removed.
            pcb.Lines.RemoveAll(line => tag.IdentifyBorderLine(line));
            pcb.Lines.AddRange(tag.GetBorderLines());
            pcb.Invalidate();
        }

        /// <summary>
        /// Draws the borders of every given tag.
        /// </summary>
        /// <param name="pcb">The picture box.</param>
        /// <param name="tags">The tags.</param>
        public static void AddTagBorderLines(this ZoomablePictureBox pcb, IEnumerable<Tag> tags)
        {
            foreach (var tag in tags)
            {
                pcb.AddTagBorderLines(tag);
            }
        }

        /// <summary>
        /// Removes the borders of the tag.
        /// </summary>
        /// <param name="pcb">The picture box.</param>
        /// <param name="tag">The tag.</param>
        public static void RemoveTagBorders(this ZoomablePictureBox pcb, Tag tag)
        {
            pcb.Lines.RemoveAll(line => tag.IdentifyBorderLine(line));
            pcb.Invalidate();
        }

        /// <summary>
        /// Removes the borders of every given tag.
        /// </summary>
        /// <param name="pcb">The picture box.</param>
        /// <param name="tags">The tags.</param>
        public static void RemoveTagBorders(this ZoomablePictureBox pcb, IEnumerable<Tag> tags)
        {
            foreach (var tag in tags)
            {
                pcb.RemoveTagBorders(tag);
            }
        }

        /// <summary>
        /// Renames the tag and redraws its borders, so the drawn label follows.
        /// </summary>
        /// <param name="pcb">The picture box.</param>
        /// <param name="newName">The new name.</param>
        /// <param name="tag">The tag.</param>
        public static void RenameTags(this ZoomablePictureBox pcb, string newName, Tag tag)
        {
            // The name is set first because the bottom border takes its label from it when it is
            // rebuilt.
            tag.Name = newName;
            pcb.AddTagBorderLines(tag);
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
            // Reference equality, so a border matches only the exact tag instance that created it.
            return line is TagBorder border && border.BelongingTag == tag;
        }
    }
}
