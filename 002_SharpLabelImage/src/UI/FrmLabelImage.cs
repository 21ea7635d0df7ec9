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
    public class FrmLabelImage : Form
    {
        private readonly Bitmap _thumbnail;
        private readonly PictureBox pcbThumbnail = new PictureBox { Dock = DockStyle.Top, Height = 150, SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle };
        private readonly TextBox txtLabel = new TextBox { Dock = DockStyle.Top };
        private readonly ListBox lstLabels = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly Button btnOk = new Button { Text = "OK", Dock = DockStyle.Right, Width = 90 };
        private readonly Button btnCancel = new Button { Text = "Cancel", Dock = DockStyle.Right, Width = 90, DialogResult = DialogResult.Cancel };

        /// <summary>
        /// Gets the label chosen, trimmed; empty when none was typed.
        /// </summary>
        public string SelectedLabel { get; private set; } = string.Empty;

        public FrmLabelImage(Bitmap thumbnail, string label)
        {
            _thumbnail = thumbnail;
            Text = "Label";
            ClientSize = new Size(320, 420);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 32 };
            buttons.Controls.Add(btnOk);
            buttons.Controls.Add(btnCancel);
            Controls.Add(lstLabels);
            Controls.Add(txtLabel);
            Controls.Add(pcbThumbnail);
            Controls.Add(buttons);
            AcceptButton = btnOk;
            CancelButton = btnCancel;

            pcbThumbnail.Image = thumbnail;
            pcbThumbnail.Visible = thumbnail != null;
            var labels = Storage.GetLabelNames();
            lstLabels.Items.AddRange(labels);
            txtLabel.SetAutoComplete(labels);
            txtLabel.Text = label ?? string.Empty;
            txtLabel.KeyPress += TxtLabel_KeyPress;
            lstLabels.SelectedIndexChanged += (s, e) => txtLabel.Text = lstLabels.SelectedItem?.ToString() ?? txtLabel.Text;
            lstLabels.DoubleClick += (s, e) => btnOk.PerformClick();
            btnOk.Click += BtnOk_Click;
            Shown += (s, e) => txtLabel.Focus();
        }

        /// <summary>
        /// Labels become folder and file names, so characters a file name cannot hold are not typed.
        /// </summary>
        private void TxtLabel_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = !Storage.IsValidFileCharacter(e.KeyChar);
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
