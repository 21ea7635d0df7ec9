namespace SharpLabelImage.Extensions
{
    using SharpLabelImage.Components;
    using Geonoesis.WinForm.Controls;
    using System.Windows.Forms;
    /// <summary>
    /// Adds specific functionality to frequently used windows form controls.
    /// </summary>
    public static class FormExtensions
    {
        /// <summary>
        /// Assigns an auto complete source to a text box control.
        /// </summary>
        /// <param name="txb">The TextBox control.</param>
        /// <param name="items">file names or labels.</param>
        public static void SetAutoComplete(this TextBox txb, string[] items)
        {
            // The new collection replaces any earlier source. Suggestions come only from the given
            // items.
            var ac = new AutoCompleteStringCollection();
            ac.AddRange(items);
            txb.AutoCompleteCustomSource = ac;
            txb.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            txb.AutoCompleteSource = AutoCompleteSource.CustomSource;
        }
    }
}
