namespace SharpLabelImage.ApplicationStorage
{
    using SharpLabelImage.Components;
    using SharpLabelImage.Properties;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    /// <summary>
    /// Handles file system operations
    /// </summary>
    internal static class Storage
    {
        /// <summary>
        /// JPG file extension
        /// </summary>
        public const string JPG_EXT = ".jpg";
        /// <summary>
        /// Xml file extension.
        /// </summary>
        public const string XML_EXT = ".xml";
        /// <summary>
        /// The save folder for captured images.
        /// e.g. c:\machinelearing\project\images.
        /// </summary>
        private static string _captureSaveFolder;
        /// <summary>
        /// the save folder for sample images
        /// </summary>
        private static string _samplesSaveFolder;
        /// <summary>
        /// Initializes static members of the <see cref="Storage"/> class.
        /// </summary>
        static Storage()
        {
            // The stored folders may not exist yet. The getters below ask for a folder on first
            // use instead of failing at startup.
            _captureSaveFolder = Settings.Default.ImageSaveFolder;
            _samplesSaveFolder = Settings.Default.SampleSaveFolder;
        }
        /// <summary>
        /// Gets the save folder for captured images.
        /// e.g. c:\machinelearing\project\images.
        /// </summary>
        public static string CaptureSaveFolder
        {
            get
            {
                // This getter can open a folder dialog, so read it only on the UI thread. If the
                // user cancels, the old value is returned and may still not exist.
                if (!CaptureFolderExists)
                {
                    AskForCaptureImageSaveFolder();
                }
                return _captureSaveFolder;
            }
            private set
            {
                _captureSaveFolder = value;
            }
        }
        /// <summary>
        /// Gets the save folder for sample images
        /// </summary>
        public static string SamplesSaveFolder
        {
            get
            {
                // Like CaptureSaveFolder, this can prompt, and it returns the unchanged value when
                // the dialog is cancelled.
                if (!SamplesFolderExists)
                {
                    AskForSamplesSaveFolder();
                }
                return _samplesSaveFolder;
            }
            private set
            {
                _samplesSaveFolder = value;
            }
        }
        /// <summary>
        /// Gets a value indicating whether [capture folder exists].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [capture folder exists]; otherwise, <c>false</c>.
        /// </value>
        public static bool CaptureFolderExists { get { return Directory.Exists(_captureSaveFolder); } }
        /// <summary>
        /// Gets a value indicating whether [samples folder exists].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [samples folder exists]; otherwise, <c>false</c>.
        /// </value>
        public static bool SamplesFolderExists { get { return Directory.Exists(_samplesSaveFolder); } }
        /// <summary>
        /// Determines whether the character is a valid file character.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        public static bool IsValidFileCharacter(char c) =>
            (new[] { '\b', '\u0016', '\u0003', '\u0018' }).Contains(c) || (!Path.GetInvalidFileNameChars().Contains(c) && !Path.GetInvalidPathChars().Contains(c));

        /// <summary>
        /// Imports the tagged images.
        /// This function reads files located in a supplied folder and put all containing images in current IMAGE folder
        /// Then it crops and adds all tagged areas to corresponding sample classes.
        /// </summary>
        /// <param name="folder">The source of tagged images</param>
        /// <param name="bar">The progress tracker</param>
        /// <returns>list of errors</returns>
        public static string ImportTaggedImages(string folder, ProgressBar bar)
        {
            // Failures for single images are gathered here instead of thrown. The result is empty
            // when nothing failed or when the source folder does not exist.
            var errors = new StringBuilder();
            if (Directory.Exists(folder))
            {
                // Only top-level .jpg files are imported. Each image's annotation is the .xml file
                // with the same name beside it.
                var jpegFiles = Directory.GetFiles(folder, "*" + JPG_EXT);
                // One step for each image, failed ones included, so the bar can reach its maximum.
                bar.Maximum = jpegFiles.Length;
                foreach (var imageFile in jpegFiles)
                {
                    // The copy keeps the source file name, so a capture of the same name already
                    // in the folder is replaced.
                    var copyImageFile = Path.Combine(CaptureSaveFolder, Path.GetFileName(imageFile));
                    var xmlFile = Path.ChangeExtension(imageFile, XML_EXT);
                    var xmlCopyFile = Path.ChangeExtension(copyImageFile, XML_EXT);
                    // Reset for each image so a path error never reports a sample from an earlier
                    // image.
                    var sampleFile = string.Empty;
                    try
                    {
                        Copy(imageFile, copyImageFile);
                        // Copy skips a missing source. An image without an .xml is still copied
                        // but yields no samples.
                        Copy(xmlFile, xmlCopyFile);
                        if (File.Exists(xmlCopyFile))
                        {
                            // The copied annotation still stores the source image path. It is
                            // rewritten before loading so that it names the copy.
                            PascalXml.RenameImagePath(xmlCopyFile, copyImageFile);
                            using (var container = TagsContainer.FromXml(xmlCopyFile))
                            {
                                using (var source = (Bitmap)container.Capture.CapturedImage)
                                {
                                    foreach (var tag in container.Tags)
                                    {
                                        // The label folder is created first. Tags sharing a label
                                        // write to the same file, so the last crop of that label
                                        // wins.
                                        sampleFile = GetSampleImageFile(tag.Name, true);
                                        tag.SetThumbnail(source);
                                        // SaveImage deletes any old sample even when the crop
                                        // failed and ThumbNail is null. In that case nothing new
                                        // is written.
                                        SaveImage(sampleFile, tag.ThumbNail);
                                    }
                                }
                            }
                        }
                    }
                    catch (PathTooLongException)
                    {
                        // PathTooLongException must be caught before the general Exception
                        // handler.
                        errors.AppendLine("The sample image " + Path.GetFileName(sampleFile) + " forms a path of over 248 characters and cannot be saved");
                    }
                    catch (Exception ex)
                    {
                        errors.AppendLine("Error for picture " + Path.GetFileName(imageFile));
                        errors.AppendLine(ex.Message);
                    }

                    // The bar steps after the try/catch so it still advances when an image fails.
                    bar.PerformStep();
                }
            }
            return errors.ToString();
        }

        /// <summary>
        /// Saves the image.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="image">The image.</param>
        public static void SaveImage(string file, Image image)
        {

            // The old file is removed first. With a null image the call only deletes and writes
            // nothing.
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            if (image != null)
            {
                // The file is always written as JPEG, whatever extension the path has.
                image.Save(file, ImageFormat.Jpeg);
            }
        }
        /// <summary>
        /// Ask user for a path containing captured images.
        /// </summary>
        /// <returns>A valid .JPG file in the capture folder</returns>
        public static string AskForCaptureJpgFile()
        {
            var jpgFile = string.Empty;
            // Reading the property can prompt for a folder. If that is cancelled, the check below
            // shows the warning instead.
            var imageFolder = CaptureSaveFolder;
            if (Directory.Exists(imageFolder))
            {
                using (OpenFileDialog dlg = new OpenFileDialog())
                {
                    dlg.InitialDirectory = imageFolder;
                    dlg.Title = "Load tagged image";
                    dlg.CheckFileExists = true;
                    dlg.Filter = "JPG Image(*.jpg)|*.jpg";
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        jpgFile = dlg.FileName;
                    }
                }
            }
            else
            {
                MessageBox.Show("No save folder has been specified.", "Label Image", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // Empty when the dialog is cancelled or no capture folder exists.
            return jpgFile;
        }
        /// <summary>
        /// Assigns the capture image new serial name.
        /// </summary>
        /// <returns>the full name of a FILE under CAPTURE folder</returns>
        public static string AssignCaptureImageNewSerialName()
        {
            // Numbering starts after the count of .jpg files and skips taken names. With files 1,
            // 2 and 5 the count is 3, so 4.jpg is returned. With 1, 2 and 4 it tries 4 and returns
            // 5.jpg.
            var lastImageName = new DirectoryInfo(CaptureSaveFolder).GetFiles("*" + JPG_EXT, SearchOption.TopDirectoryOnly).Length;
            string imageFullPath, fileName;
            do
            {
                lastImageName = lastImageName + 1;
                fileName = lastImageName + JPG_EXT;
                // The field is used here because the property was already resolved above. This
                // keeps the loop from prompting.
                imageFullPath = Path.Combine(_captureSaveFolder, fileName);
            } while (File.Exists(imageFullPath));
            // Nothing is created here, so two calls made before either image is saved return the
            // same name.
            return Path.Combine(CaptureSaveFolder, fileName);
        }

        /// <summary>
        /// Gets the image full path given the file name pf a captured image.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public static string GetCaptureImageFullPath(string fileName) => Path.Combine(CaptureSaveFolder, fileName);
        /// <summary>
        /// Ask for a new save folder.
        /// </summary>
        public static void AskForCaptureImageSaveFolder()
        {
            string initialPath = Settings.Default.ImageSaveFolder;
            string description = "Please choose save image folder.";
            using (var dlg = GetFolderBrowserDialog(initialPath, description))
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Cancelling leaves both the field and the setting unchanged.
                    CaptureSaveFolder = dlg.SelectedPath;
                    // Persisted so the next start uses the same folder.
                    Settings.Default.ImageSaveFolder = dlg.SelectedPath;
                    Settings.Default.Save();
                }
            }
        }
        /// <summary>
        /// Gets all CAPTURE xml FILES.
        /// </summary>
        /// <returns>All captures XML FILES</returns>
        public static string[] GetAllCaptureXmlFiles() => Directory.GetFiles(CaptureSaveFolder, "*" + XML_EXT, SearchOption.TopDirectoryOnly);
        /// <summary>
        /// Get list of image names.
        /// </summary>
        /// <param name="comparer">The sorter</param>
        /// <returns>List of image file names</returns>
        public static List<string> GetCapturedImageNames(System.Collections.Generic.IComparer<string> comparer) => (
            Directory.GetFiles(CaptureSaveFolder, "*" + JPG_EXT, SearchOption.TopDirectoryOnly)
            .Select(f => Path.GetFileName(f)).OrderBy(f => f, comparer)).ToList();
        /// <summary>
        /// Deletes the sample label folder.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <returns>
        ///   <c>true</c> if label found and deleted; otherwise, <c>false</c>.
        /// </returns>
        public static bool DeleteSampleLabelFolder(string label)
        {
            var result = false;
            var sample = GetLabelSampleFolder(label);
            if (Directory.Exists(sample))
            {
                // Any failure, such as a file still open, is reported and returns false. Part of
                // the folder may already be deleted by then.
                try
                {
                    Directory.Delete(sample, true);
                    result = true;
                }
                catch
                {
                    MessageBox.Show("Folder and image of " + label + " in use, unable to delete", "Label Image", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    result = false;
                }
            }
            return result;
        }
        /// <summary>
        /// Renames the sample label folder.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <param name="replacement">The replacement.</param>
        /// <returns>
        ///   <c>true</c> if success; otherwise, <c>false</c>.
        /// </returns>
        public static bool RenameSampleLabelFolder(string label, string replacement)
        {
            var from = GetLabelSampleFolder(label);
            var to = GetLabelSampleFolder(replacement);
            // The folder is not created when computing the old image path, so a missing label is
            // not brought into being.
            var @from_image = GetSampleImageFile(label, false);
            // The sample is renamed inside the old folder first. Moving the folder then leaves it
            // at the new label's folder under the new label name.
            var to_image = Path.Combine(from, replacement + JPG_EXT);
            var result = false;

            if (Directory.Exists(from))
            {
                try
                {
                    // An existing target folder stops the rename so that two labels are never
                    // merged.
                    if (!Directory.Exists(to))
                    {
                        if (File.Exists(@from_image))
                        {
                            if (File.Exists(to_image))
                            {
                                // File.Move throws when the destination exists, so that file is
                                // removed first.
                                File.Delete(to_image);
                            }
                            File.Move(@from_image, to_image);

                            // Every other file in the label folder is deleted, leaving only the
                            // renamed sample. Subfolders are kept.
                            Directory.GetFiles(from)
                                .Where(f => !f.Equals(to_image))
                                .ToList()
                                .ForEach(f => File.Delete(f));
                        }
                        // Without a sample image, the folder moves with all its files untouched.
                        Directory.Move(from, to);
                        result = true;
                    }
                    else
                    {
                        MessageBox.Show("There is already a sample with the same name", "Label Image", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        result = false;
                    }
                }
                catch (Exception ex)
                {
                    // Any other error is only shown, and the result stays false. Steps already
                    // done by then are not undone.
                    MessageBox.Show(ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Ask user for the sample save folder.
        /// </summary>
        public static void AskForSamplesSaveFolder()
        {
            string initialPath = Settings.Default.SampleSaveFolder;
            string description = "Please choose classes sample folder.";
            using (var dlg = GetFolderBrowserDialog(initialPath, description))
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Cancelling leaves both the field and the setting unchanged.
                    SamplesSaveFolder = dlg.SelectedPath;
                    // Persisted so the next start uses the same folder.
                    Settings.Default.SampleSaveFolder = dlg.SelectedPath;
                    Settings.Default.Save();
                }
            }
        }
        /// <summary>
        /// Create a folder by label name.
        /// </summary>
        /// <param name="label">The sample class or label name</param>
        public static void CreateLabelSampleFolder(string label)
        {
            var path = GetLabelSampleFolder(label);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
        /// <summary>
        /// Get all current sample classes i.e. where sample images and cropped images are kept.
        /// </summary>
        /// <returns>list of labels</returns>
        public static string[] GetLabelNames()
        {
            // Only direct subfolders count as labels. They are sorted by the default culture-aware
            // string order.
            return new DirectoryInfo(SamplesSaveFolder).GetDirectories().Select(dir => dir.Name).OrderBy(x => x).ToArray();
        }

        /// <summary>
        /// Gets the label sample folder.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <returns></returns>
        public static string GetLabelSampleFolder(string label) => Path.Combine(SamplesSaveFolder, label);
        /// <summary>
        /// Gets label [sample] image path
        /// </summary>
        /// <param name="label">The label</param>
        /// <returns>[full path like ../../samples/label/label.jpg]</returns>
        public static string GetSampleImageFile(string label, bool createFolder)
        {
            // Pass false to get the path without creating the label folder.
            if (createFolder)
            {
                CreateLabelSampleFolder(label);
            }
            var imageFile = Path.Combine(GetLabelSampleFolder(label), label + JPG_EXT);
            // Example: a 100-character samples folder and an 80-character label give
            // 100+1+80+1+80+4 = 266 characters. That is over the limit, so the shorter sample.jpg
            // is used, giving 192.
            if (imageFile.Length > 260) // this means more than max path length of 260
            {
                imageFile = Path.Combine(GetLabelSampleFolder(label), "sample" + JPG_EXT);
            }
            return imageFile;
        }
        /// <summary>
        /// Gets the folder browser dialog.
        /// </summary>
        /// <param name="initialPath">The initial path.</param>
        /// <param name="description">The description.</param>
        /// <returns>A dialog widget</returns>
        private static FolderBrowserDialog GetFolderBrowserDialog(string initialPath, string description)
         => new FolderBrowserDialog()
         {
             Description = description,
             SelectedPath = initialPath
         };
        /// <summary>
        /// Copies from one file to another.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="destination">The destination.</param>
        private static void Copy(string source, string destination)
        {
            // A missing source is skipped silently and leaves any existing destination alone.
            if (File.Exists(source))
            {
                if (File.Exists(destination))
                {
                    // File.Copy without overwrite throws when the destination exists, so it is
                    // deleted first.
                    File.Delete(destination);
                }
                File.Copy(source, destination);
            }
        }
    }
}
