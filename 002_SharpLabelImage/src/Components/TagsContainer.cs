/*
 * Holds one image capture together with its tags, and builds such holders from a screen region, a
 * JPG file, a Pascal XML annotation file, or the previous or next stored capture. JPG paths go
 * through LoadFromJpgFile, which also loads tags from an XML file beside the image when one
 * exists. The container owns the capture and its tags and disposes both.
 */
#region using

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SharpLabelImage.Helpers;
using SharpLabelImage.UI;
using Storage = SharpLabelImage.ApplicationStorage.Storage;

#endregion

namespace SharpLabelImage.Components {
    class TagsContainer : IDisposable {
        #region Properties

        readonly Capture _capture;
        public Capture Capture => _capture;
        internal List<Tag> Tags { get; } = new List<Tag>();

        #endregion

        #region ctor

        TagsContainer(string imageFile)
            => _capture = new Capture(imageFile);

        TagsContainer(Image image)
            => _capture = new Capture(image);

        #endregion

        #region Dispose impl

        /// <summary>
        /// The capture and every tag in the list are released here.
        /// </summary>
        public void Dispose(){
            _capture.Dispose();
            Tags.ForEach(t => t.Dispose());
        }

        #endregion

        internal void Save() => PascalXml.SaveXml(this);

        internal static void RenameLabel(string label, string replacement)
        {
            // Annotation objects are renamed only when Storage reports that the folder rename
            // succeeded, so a failed rename leaves the XML files untouched.
            if(Storage.RenameSampleLabelFolder(label, replacement))
                PascalXml.RenameObjects(label, replacement);
        }

        internal static void DeleteLabel(string label)
        {
            if(Storage.DeleteSampleLabelFolder(label))
                PascalXml.DeleteObjects(label);
        }

        /// <summary>
        /// Copies the screen pixels under the selection form into a bitmap of the same size, drawn
        /// at its origin, and saves the capture at once; the new container starts with no tags.
        /// </summary>
        internal static TagsContainer FromScreenShot(FrmSelectArea selectArea){
            var rect = new Rectangle(selectArea.Location, selectArea.Size);
            var capture = new Bitmap(rect.Width, rect.Height);

            using(Graphics g = Graphics.FromImage(capture)){
                g.CopyFromScreen(rect.Left, rect.Top, 0, 0, rect.Size, CopyPixelOperation.SourceCopy);
            }

            var container = new TagsContainer(capture);
            container.Capture.Save();

            return container;
        }

        internal static TagsContainer FromJpg() => LoadFromJpgFile(Storage.AskForCaptureJpgFile());

        internal static TagsContainer FromJpg(string file) => LoadFromJpgFile(file);

        /// <summary>
        /// Returns null when the XML file is missing, or when the image it names is missing; in
        /// that case a message box shows the path and the null-conditional skips adding tags.
        /// </summary>
        internal static TagsContainer FromXml(string xml){
            TagsContainer container = null;
            if(File.Exists(xml)){
                var (tags, imageFile) = PascalXml.GetFromXml(xml);

                if(File.Exists(imageFile)) container = new TagsContainer(imageFile);
                else MessageBox.Show("Image not found:" + imageFile);

                container?.Tags.AddRange(tags);
            }

            return container;
        }

        internal static TagsContainer FromPreviousJpg(string currentImage) => Navigate(currentImage, MoveBack);

        internal static TagsContainer FromNextJpg(string currentImage) => Navigate(currentImage, MoveForward);

        /// <summary>
        /// The annotation path swaps only the extension, so dir/a.jpg pairs with dir/a plus
        /// XML_EXT; without that file the container starts with no tags.
        /// </summary>
        static TagsContainer LoadFromJpgFile(string jpgFile){
            if(!File.Exists(jpgFile)) return null;

            var xmlFile = Path.ChangeExtension(jpgFile, Storage.XML_EXT);

            var container = new TagsContainer(jpgFile);

            if(File.Exists(xmlFile))
                container.Tags.AddRange(PascalXml.GetFromXml(xmlFile).Item1);

            return container;
        }

        /// <summary>
        /// Both wrap around: with five images (lastIndex 4), moving back from 0 gives 4 and moving
        /// forward from 4 gives 0.
        /// </summary>
        static readonly Func<int, int, int> MoveBack = (currentIndex, lastIndex) => currentIndex - 1 < 0 ? lastIndex : currentIndex - 1;
        static readonly Func<int, int, int> MoveForward = (currentIndex, lastIndex) => currentIndex + 1 > lastIndex ? 0 : currentIndex + 1;

        /// <summary>
        /// Looks up currentImage by exact name in the stored capture list, fetched with the
        /// natural-order comparer; an unknown name gives null. With a single image, either
        /// direction lands on index 0 and reloads the same file.
        /// </summary>
        static TagsContainer Navigate(string currentImage, Func<int, int, int> navigationMode){
            var capturedImageNames = Storage.GetCapturedImageNames(new AlphanumComparator());

            if(capturedImageNames.Contains(currentImage)){
                var currentIndex = capturedImageNames.FindIndex(f => f.Equals(currentImage));
                var newIndex = navigationMode(currentIndex, capturedImageNames.Count - 1);

                var file = Storage.GetCaptureImageFullPath(capturedImageNames.ElementAt(newIndex));

                return LoadFromJpgFile(file);
            }

            return null;
        }
    }
}
