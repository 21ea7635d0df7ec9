using SharpLabelImage.ApplicationStorage;
using SharpLabelImage.Components;
using System;
using System.Drawing;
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
    public class FrmEdit : Form
    {
        private readonly ListBox lstLabels = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly ListBox lstImages = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly TextBox txtNewName = new TextBox { Dock = DockStyle.Fill };
        private readonly Button btnRename = new Button { Text = "Rename", Dock = DockStyle.Right, Width = 90 };
        private readonly Button btnDelete = new Button { Text = "Delete", Dock = DockStyle.Right, Width = 90 };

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
            Text = "Edit Labels";
            ClientSize = new Size(520, 420);
            var split = new SplitContainer { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(lstLabels);
            split.Panel1.Controls.Add(new Label { Text = "Labels", Dock = DockStyle.Top });
            split.Panel2.Controls.Add(lstImages);
            split.Panel2.Controls.Add(new Label { Text = "Images with the label", Dock = DockStyle.Top });
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            bottom.Controls.Add(txtNewName);
            bottom.Controls.Add(btnRename);
            bottom.Controls.Add(btnDelete);
            Controls.Add(split);
            Controls.Add(bottom);
            Load += (s, e) => split.SplitterDistance = split.Width / 3;

            txtNewName.KeyPress += (s, e) => e.Handled = !Storage.IsValidFileCharacter(e.KeyChar);
            lstLabels.SelectedIndexChanged += LstLabels_SelectedIndexChanged;
            lstImages.SelectedIndexChanged += LstImages_SelectedIndexChanged;
            btnRename.Click += BtnRename_Click;
            btnDelete.Click += BtnDelete_Click;
            LoadLabels();
        }

        private string SelectedLabel => lstLabels.SelectedItem?.ToString();

        private void LoadLabels()
        {
            lstLabels.Items.Clear();
            lstImages.Items.Clear();
            lstLabels.Items.AddRange(Storage.GetLabelNames());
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
