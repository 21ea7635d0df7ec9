namespace SharpLabelImage.Components
{
    using Geonoesis.WinForm.Drawing;
    /// <summary>
    /// Tag border, a subset of a line that must belong to a tag.
    /// </summary>
    /// <seealso cref="Line" />
    public class TagBorder : Line
    {
        /// <summary>
        /// Gets or sets the belonging tag.
        /// </summary>
        /// <value>
        /// The belonging tag.
        /// </value>
        public Tag BelongingTag { get; private set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="TagBorder"/> class.
        /// </summary>
        /// <param name="tag">The tag.</param>
        internal TagBorder(Tag tag)
        {
            // PictureBoxExtensions finds this tag's lines by comparing this reference, so it must
            // be the tag drawn.
            BelongingTag = tag;
        }
    }
}
