using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PelroNex.Controls
{
	/// <summary>
	/// Picks the feature type of a point: an existing feature class, shown with its
	/// representative picture, or a new type typed in.
	/// </summary>
	internal partial class frmType : Form
	{
		public string Type { get; private set; }

		public frmType(List<GeoRefStereoAviProject.FeatureClass> featureClasses)
		{
			InitializeComponent();
			cmbType.Items.AddRange(featureClasses.ToArray());
		}

		private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
		{
			picRepresentative.Image = (cmbType.SelectedItem as GeoRefStereoAviProject.FeatureClass)?.RepresentativeBitmap;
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
