using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PelroNex.Controls
{
	/// <summary>
	/// Picks the feature type of a point: an existing feature class, shown with its
	/// representative picture, or a new type typed in.
	/// </summary>
	internal class frmType : Form
	{
		private readonly ComboBox cmbType = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDown };
		private readonly PictureBox picRepresentative = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
		private readonly Button cmdOk = new Button { Text = "OK", Dock = DockStyle.Right };
		private readonly Button cmdCancel = new Button { Text = "Cancel", Dock = DockStyle.Right, DialogResult = DialogResult.Cancel };

		public string Type { get; private set; }

		public frmType(List<GeoRefStereoAviProject.FeatureClass> featureClasses)
		{
			Text = "Feature type";
			ClientSize = new Size(260, 220);
			StartPosition = FormStartPosition.CenterParent;
			var buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
			buttons.Controls.Add(cmdOk);
			buttons.Controls.Add(cmdCancel);
			Controls.Add(picRepresentative);
			Controls.Add(cmbType);
			Controls.Add(buttons);
			AcceptButton = cmdOk;
			CancelButton = cmdCancel;

			cmbType.Items.AddRange(featureClasses.ToArray());
			cmbType.SelectedIndexChanged += (s, e) =>
				picRepresentative.Image = (cmbType.SelectedItem as GeoRefStereoAviProject.FeatureClass)?.RepresentativeBitmap;
			cmdOk.Click += cmdOk_Click;
		}

		/// <summary>
		/// An empty type keeps the dialog open.
		/// </summary>
		private void cmdOk_Click(object sender, EventArgs e)
		{
			Type = cmbType.Text.Trim();
			if (Type.Length == 0)
				return;
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
