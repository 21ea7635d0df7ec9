/*
 * A dialog that lists the given points sorted by name and hands back the chosen one in Retpoint
 * with DialogResult OK. The OK button and a double-click on the list both go through
 * SelectAndClose. Cancel closes with no point chosen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PelroNex.Photogrammetry;

namespace PelroNex.Controls
{
	internal partial class frmPlaceItem : Form
	{
		public WorldImagePoint Retpoint;
		private readonly List<WorldImagePoint> Points;

		public frmPlaceItem(List<WorldImagePoint> points)
		{
			InitializeComponent();
			Points = points.OrderBy(x => x.Name).ToList();

			foreach (var p in Points)
				listBox1.Items.Add(p.Name);

			if (Points.Any())
				listBox1.SelectedIndex = 0;
		}

		public void SetCurrent(string name)
		{
			var ind = listBox1.Items.IndexOf(name);

			if (ind >= 0) listBox1.SelectedIndex = ind;
		}

		private void cmdCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void SelectAndClose(object sender, System.EventArgs e)
		{
			if (listBox1.SelectedIndex >= 0)
			{
				// The list position can index Points directly because both were filled in the same
				// sorted order.
				Retpoint = Points[listBox1.SelectedIndex];
				DialogResult = DialogResult.OK;
				this.Close();
			}
		}
	}
}
