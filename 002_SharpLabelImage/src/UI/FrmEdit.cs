using SharpLabelImage.ApplicationStorage;
using SharpLabelImage.Components;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SharpLabelImage.UI
{
    /// <summary>
    /// Carries the full path of the JPG chosen in the Edit Labels window.
    /// </summary>
    public class ReportImageChangedEventArgs : EventArgs
    {
        public ReportImageChangedEventArgs(string reportImageFile) => ReportImageFile = reportImageFile;

        public string ReportImageFile { get; }
    }

    /// <summary>
    /// The Edit Labels window: lists the labels, renames or deletes one across all XML files and
    /// sample folders, and lists the captured images whose XML holds the selected label.
    /// </summary>
    public partial class FrmEdit : Form
    {
        /// <summary>
        /// Raised with the full path of the image chosen in the list.
        /// </summary>
        public event EventHandler<ReportImageChangedEventArgs> ReportImageChanged;
        /// <summary>
        /// Raised before a label is renamed or deleted in the files.
        /// </summary>
        public event EventHandler LabelChanging;
        /// <summary>
        /// Raised after a label was renamed or deleted in the files.
        /// </summary>
        public event EventHandler LabelChanged;

        public FrmEdit()
        {
            InitializeComponent();
            LoadLabels();
        }

        private string SelectedLabel => lstLabels.SelectedItem?.ToString();

        private void LoadLabels()
        {
            lstLabels.Items.Clear();
            lstImages.Items.Clear();
            lstLabels.Items.AddRange(Storage.GetLabelNames());
        }

        private void FrmEdit_Load(object sender, EventArgs e)
        {
            splitContainer.SplitterDistance = splitContainer.Width / 3;
        }

        private void TxtNewName_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = !Storage.IsValidFileCharacter(e.KeyChar);
        }

        /// <summary>
        /// Lists the images beside the XML files that hold the label, compared without case as
        /// the XML rename and delete do.
        /// </summary>
        private void LstLabels_SelectedIndexChanged(object sender, EventArgs e)
        {
            lstImages.Items.Clear();
            var label = SelectedLabel;
            if (label == null)
            {
                return;
            }
            txtNewName.Text = label;
            foreach (var xml in Storage.GetAllCaptureXmlFiles())
            {
                var (tags, _) = PascalXml.GetFromXml(xml);
                if (tags.Any(t => string.Equals(t.Name, label, StringComparison.OrdinalIgnoreCase)))
                {
                    lstImages.Items.Add(Path.ChangeExtension(xml, Storage.JPG_EXT));
                }
            }
        }

        private void LstImages_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstImages.SelectedItem is string file)
            {
                ReportImageChanged?.Invoke(this, new ReportImageChangedEventArgs(file));
            }
        }

        private void BtnRename_Click(object sender, EventArgs e)
        {
            var label = SelectedLabel;
            var replacement = txtNewName.Text.Trim();
            if (label != null && !string.IsNullOrEmpty(replacement) && replacement != label)
            {
                LabelChanging?.Invoke(this, EventArgs.Empty);
                TagsContainer.RenameLabel(label, replacement);
                LabelChanged?.Invoke(this, EventArgs.Empty);
                LoadLabels();
            }
        }

        private void BtnDelete_Click(object sender, EventArgs e)
        {
            var label = SelectedLabel;
            if (label != null && MessageBox.Show($"The label {label}, its samples and its tags in all images will be deleted. Are you sure?",
                    "Label Image", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            {
                LabelChanging?.Invoke(this, EventArgs.Empty);
                TagsContainer.DeleteLabel(label);
                LabelChanged?.Invoke(this, EventArgs.Empty);
                LoadLabels();
            }
        }
    }
}
