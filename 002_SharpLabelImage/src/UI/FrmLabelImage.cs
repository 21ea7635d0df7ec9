using SharpLabelImage.ApplicationStorage;
using SharpLabelImage.Extensions;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SharpLabelImage.UI
{
    /// <summary>
    /// Names a tag: shows its thumbnail (none for tags read from XML) and offers the existing
    /// labels. A label chosen here becomes a sample class: its folder is created and, when there
    /// is a thumbnail, the thumbnail is saved as its sample image.
    /// </summary>
    public partial class FrmLabelImage : Form
    {
        private readonly Bitmap _thumbnail;

        /// <summary>
        /// Gets the label chosen, trimmed; empty when none was typed.
        /// </summary>
        public string SelectedLabel { get; private set; } = string.Empty;

        public FrmLabelImage(Bitmap thumbnail, string label)
        {
            InitializeComponent();
            _thumbnail = thumbnail;
            pcbThumbnail.Image = thumbnail;
            pcbThumbnail.Visible = thumbnail != null;
            var labels = Storage.GetLabelNames();
            lstLabels.Items.AddRange(labels);
            txtLabel.SetAutoComplete(labels);
            txtLabel.Text = label ?? string.Empty;
        }

        private void FrmLabelImage_Shown(object sender, EventArgs e)
        {
            txtLabel.Focus();
        }

        /// <summary>
        /// Labels become folder and file names, so characters a file name cannot hold are not typed.
        /// </summary>
        private void TxtLabel_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = !Storage.IsValidFileCharacter(e.KeyChar);
        }

        private void LstLabels_SelectedIndexChanged(object sender, EventArgs e)
        {
            txtLabel.Text = lstLabels.SelectedItem?.ToString() ?? txtLabel.Text;
        }

        private void LstLabels_DoubleClick(object sender, EventArgs e)
        {
            btnOk.PerformClick();
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            SelectedLabel = txtLabel.Text.Trim();
            if (!string.IsNullOrEmpty(SelectedLabel))
            {
                var sampleFile = Storage.GetSampleImageFile(SelectedLabel, true);
                if (_thumbnail != null)
                {
                    Storage.SaveImage(sampleFile, _thumbnail);
                }
            }
            DialogResult = DialogResult.OK;
        }
    }
}
