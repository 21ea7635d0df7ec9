namespace SharpLabelImage.Components
{
    using SharpLabelImage.ApplicationStorage;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Xml;
    /// <summary>
    /// Pascal Xml format
    /// </summary>
    internal static class PascalXml
    {
        #region XML TAGS
        /// <summary>
        /// The annotation tag
        /// </summary>
        private const string ANNOTATIONS = "annotation";
        /// <summary>
        /// The folder tag
        /// </summary>
        private const string FOLDER = "folder";
        /// <summary>
        /// The filename tag
        /// </summary>
        private const string FILENAME = "filename";
        /// <summary>
        /// The path tag
        /// </summary>
        private const string PATH = "path";
        /// <summary>
        /// The width tag
        /// </summary>
        private const string WIDTH = "width";
        /// <summary>
        /// The height tag
        /// </summary>
        private const string HEIGHT = "height";
        /// <summary>
        /// The object tag
        /// </summary>
        private const string OBJECT = "object";
        /// <summary>
        /// The name tag
        /// </summary>
        private const string NAME = "name";
        /// <summary>
        /// The bounding box tag.
        /// </summary>
        private const string BNDBOX = "bndbox";
        /// <summary>
        /// The top left abscissa tag.
        /// </summary>
        private const string X_MIN = "xmin";
        /// <summary>
        /// The top left ordinate tag.
        /// </summary>
        private const string Y_MIN = "ymin";
        /// <summary>
        /// The bottom right abscissa tag.
        /// </summary>
        private const string X_MAX = "xmax";
        /// <summary>
        /// The bottom right orrdinate tag.
        /// </summary>
        private const string Y_MAX = "ymax";               
        #endregion
        #region XML METHODS
        /// <summary>
        /// Saves the tags container to an xml file.
        /// </summary>
        /// <param name="container">The container.</param>
        internal static void SaveXml(TagsContainer container)
        {
            var capture = container.Capture;
            var settings = new XmlWriterSettings()
            {
                Indent = true,
                IndentChars = "    ",
                CloseOutput = true,
                OmitXmlDeclaration = true,
                Encoding = Encoding.UTF8
            };
            // Reading XmlFile goes through ImageFullPath, so a capture without a path gets its
            // serial name here. The existing .xml is overwritten.
            using (var writer = XmlWriter.Create(capture.XmlFile, settings))
            {

                writer.WriteStartElement(ANNOTATIONS);
                writer.WriteElementString(FOLDER, capture.ImageFolderName);
                writer.WriteElementString(FILENAME, capture.ImageFileName);
                writer.WriteElementString(PATH, capture.ImageFullPath);
                writer.WriteStartElement("source");
                writer.WriteElementString("database", "unknown");
                writer.WriteEndElement();
                writer.WriteStartElement("size");
                // Width and height are 0 when the capture holds no image.
                writer.WriteElementString(WIDTH, capture.ImageSize.Width.ToString());
                writer.WriteElementString(HEIGHT, capture.ImageSize.Height.ToString());
                // Depth is always written as 3, whatever the image's pixel format is.
                writer.WriteElementString("depth", "3");
                writer.WriteEndElement();
                writer.WriteElementString("segmented", "0");
                foreach (var tag in container.Tags)
                {
                    writer.WriteStartElement(OBJECT);
                    writer.WriteElementString(NAME, tag.Name ?? string.Empty);
                    writer.WriteElementString("pose", "Unspecified");
                    writer.WriteElementString("truncated", "0");
                    writer.WriteElementString("difficult", "0");
                    // TrueCorners orders the values, so the minimums come first even for a tag
                    // drawn toward the upper left.
                    var (right, bottom, left, top) = tag.TrueCorners;
                    writer.WriteStartElement(BNDBOX);
                    // The casts truncate toward zero. For example, 12.7 is written as 12.
                    writer.WriteElementString(X_MIN, ((int)left).ToString());
                    writer.WriteElementString(Y_MIN, ((int)top).ToString());
                    writer.WriteElementString(X_MAX, ((int)right).ToString());
                    writer.WriteElementString(Y_MAX, ((int)bottom).ToString());
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.Flush();
            }
        }
        /// <summary>
        /// Renames all tags for a given label in all XML files.
        /// This is used when after replacing a sample class.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <param name="replacement">The replacement.</param>
        internal static void RenameObjects(string label, string replacement)
        {
            // Only top-level files are searched. Reading CaptureSaveFolder can prompt for the
            // folder.
            foreach (var file in Directory.GetFiles(Storage.CaptureSaveFolder, "*" + Storage.XML_EXT))
            {
                // A null resolver keeps DTDs and external entities in the file from being fetched.
                var doc = new XmlDocument { XmlResolver = null };
                doc.Load(file);
                var changed = false;
                // A file whose root is not annotation, or an object without a name, throws here.
                // That stops processing of the remaining files.
                foreach (XmlNode node in doc[ANNOTATIONS].GetElementsByTagName(OBJECT))
                {
                    // The match ignores case through ToUpper, so renaming "car" also renames "Car"
                    // and "CAR".
                    if (node[NAME].InnerText.ToUpper().Equals(label.ToUpper()))
                    {
                        node[NAME].InnerText = replacement;
                        changed = true;
                    }
                }
                if (changed)
                {
                    // Only files that changed are rewritten.
                    doc.Save(file);
                }
            }
        }
        /// <summary>
        /// Deletes objects by label from all xml files.
        /// </summary>
        /// <param name="label">The label.</param>
        internal static void DeleteObjects(string label)
        {
            foreach (var file in Storage.GetAllCaptureXmlFiles())
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.Load(file);
                // GetElementsByTagName returns a live list. Nodes are collected first because
                // removing them while enumerating would skip entries.
                var objects = doc[ANNOTATIONS].GetElementsByTagName(OBJECT);
                var removals = new List<XmlNode>();
                foreach (XmlNode node in objects)
                {
                    if (node[NAME].InnerText.ToUpper().Equals(label.ToUpper()))
                    {
                        removals.Add(node);
                    }
                }
                foreach (var remove in removals)
                {
                    // RemoveChild throws unless each object is a direct child of the annotation
                    // root.
                    doc[ANNOTATIONS].RemoveChild(remove);
                }
                if (removals.Count > 0)
                {
                    doc.Save(file);
                }
            }
        }

        /// <summary>
        /// Gets the tags from a given XML file.
        /// </summary>
        /// <param name="xmlFile">The XML file.</param>
        /// <returns>all the tags present in the XML file.</returns>
        internal static(List<Tag> tags, string imagePath) GetFromXml(string xmlFile)
        {
            // On any failure, the tags read so far are returned along with the path, which may
            // still be empty.
            var tags = new List<Tag>();
            var path = string.Empty;
            try
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.Load(xmlFile);
                // The first path element anywhere in the document is used.
                path = doc.GetElementsByTagName(PATH)[0].InnerText;
                foreach (XmlNode item in doc.GetElementsByTagName(OBJECT))
                {
                    var name = item[NAME].InnerText;
                    // Invariant culture makes "12.5" parse the same on every locale. A value that
                    // fails to parse becomes 0.
                    float.TryParse(item[BNDBOX][X_MIN].InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out float left);
                    float.TryParse(item[BNDBOX][Y_MIN].InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out float top);
                    float.TryParse(item[BNDBOX][X_MAX].InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out float right);
                    float.TryParse(item[BNDBOX][Y_MAX].InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out float bottom);
                    tags.Add(new Tag(new PointF(left, top), new PointF(right, bottom), name));
                }
            }
            catch { }
            return (tags, path);
        }
        /// <summary>
        /// Replaces the image path stored in the given XML file.
        /// </summary>
        /// <param name="xmlFile">The XML file.</param>
        /// <param name="imagePath">The image path to replace the existing with.</param>
        internal static void RenameImagePath(string xmlFile, string imagePath)
        {
            try
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.Load(xmlFile);
                // A file without a path element throws here. The error is swallowed and the file
                // is left unchanged.
                doc.GetElementsByTagName(PATH)[0].InnerText = imagePath;
                doc.Save(xmlFile);
            }
            catch { }
        } 
        #endregion
    }
}
