namespace SharpLabelImage.Components
{
    using SharpLabelImage.ApplicationStorage;
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    /// <summary>
    /// A capture type that binds an image with its file path.
    /// </summary>
    internal class Capture : IDisposable
    {
        /// <summary>
        /// The image path.
        /// This way an image is only added if needs be.
        /// </summary>
        private string _imageFullPath;
        /// <summary>
        /// Gets the captured image.
        /// </summary>
        /// <value>
        /// The captured image.
        /// </value>
        public Image CapturedImage { get; private set; }
        /// <summary>
        /// Gets the name of the image folder.
        /// This is a subset of the full path excluding file name.
        /// e.g. c:\machinelearing\project\images, if full path
        /// is c:\machinelearing\project\images\captures\1.jpg the result will be "captures"
        /// </summary>
        /// <value>
        /// The name of the image folder.
        /// </value>
        internal string ImageFolderName => Path.GetFileName(Path.GetDirectoryName(ImageFullPath));
        /// <summary>
        /// Gets the serial number of the image.
        /// This is the file name without the extension.
        /// </summary>
        /// <value>
        /// The serial number of the image.
        /// </value>
        public int ImageSerialName { get { return int.Parse(Path.GetFileNameWithoutExtension(ImageFileName)); } }
        /// <summary>
        /// Gets the XML file.
        /// XML file has the same name as the image file only with a different extension.
        /// </summary>
        /// <value>
        /// The XML file.
        /// </value>
        internal string XmlFile => Path.ChangeExtension(ImageFullPath, Storage.XML_EXT);
        /// <summary>
        /// Gets the name of the image file.
        /// No path but file name with extension.
        /// e.g. 1.jpg from c:\machinelearing\project\images\captures\1.jpg
        /// </summary>
        /// <value>
        /// The name of the image file.
        /// </value>
        internal string ImageFileName => Path.GetFileName(ImageFullPath);
        /// <summary>
        /// Gets the size of the image.
        /// </summary>
        /// <value>
        /// The size of the image.
        /// </value>
        internal Size ImageSize => CapturedImage?.Size ?? new Size(0, 0);
        /// <summary>
        /// Gets the full pathname of the image file.
        /// Image path is assigned as required.
        /// </summary>
        /// <value>
        /// The full pathname of the image file.
        /// </value>
        internal string ImageFullPath { get => string.IsNullOrEmpty(_imageFullPath) ? _imageFullPath = Storage.AssignCaptureImageNewSerialName() : _imageFullPath; private set => _imageFullPath = value; }
        /// <summary>
        /// Initializes a new instance of the <see cref="Capture"/> class.
        /// </summary>
        /// <param name="imageFile">The image file.</param>
        public Capture(string imageFile)
        {
            // The path is kept, so saving writes back to the file this image came from.
            _imageFullPath = imageFile;
            // A Bitmap built from a file keeps that file locked until the bitmap is disposed.
            CapturedImage = new Bitmap(imageFile);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Capture"/> class.
        /// </summary>
        /// <param name="image">The image.</param>
        public Capture(Image image)
        {
            // No path is set here. The first read of ImageFullPath assigns the next free serial
            // name, which may prompt for the capture folder.
            CapturedImage = image;
        }
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // The Capture owns its image, including one passed to the image constructor. The image
            // is unusable after this.
            CapturedImage?.Dispose();
            CapturedImage = null;
        }
        /// <summary>
        /// Saves this instance to a file.
        /// </summary>
        public void Save()
        {
            try
            {
                // For an image-built capture, this is where the serial file name is first chosen
                // if nothing read the path earlier.
                Storage.SaveImage(ImageFullPath, CapturedImage);
            }
            catch (Exception ex)
            {
                // Errors are shown and not rethrown, so callers cannot tell that the save failed.
                MessageBox.Show(string.Concat("Could not save image ", ImageFullPath, "\n\n", ex.Message), "Label Image", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
