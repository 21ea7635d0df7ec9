using System.Windows.Forms;

namespace PelroNex.Controls
{
	partial class frmType
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.cmbType = new System.Windows.Forms.ComboBox();
			this.picRepresentative = new System.Windows.Forms.PictureBox();
			this.pnlButtons = new System.Windows.Forms.Panel();
			this.cmdOk = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.picRepresentative)).BeginInit();
			this.pnlButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// cmbType
			// 
			this.cmbType.Dock = System.Windows.Forms.DockStyle.Top;
			this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
			this.cmbType.Location = new System.Drawing.Point(0, 0);
			this.cmbType.Name = "cmbType";
			this.cmbType.Size = new System.Drawing.Size(260, 21);
			this.cmbType.TabIndex = 0;
			this.cmbType.SelectedIndexChanged += new System.EventHandler(this.cmbType_SelectedIndexChanged);
			// 
			// picRepresentative
			// 
			this.picRepresentative.Dock = System.Windows.Forms.DockStyle.Fill;
			this.picRepresentative.Location = new System.Drawing.Point(0, 21);
			this.picRepresentative.Name = "picRepresentative";
			this.picRepresentative.Size = new System.Drawing.Size(260, 171);
			this.picRepresentative.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.picRepresentative.TabIndex = 1;
			// 
			// pnlButtons
			// 
			this.pnlButtons.Controls.Add(this.cmdOk);
			this.pnlButtons.Controls.Add(this.cmdCancel);
			this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlButtons.Location = new System.Drawing.Point(0, 192);
			this.pnlButtons.Name = "pnlButtons";
			this.pnlButtons.Size = new System.Drawing.Size(260, 28);
			this.pnlButtons.TabIndex = 2;
			// 
			// cmdOk
			// 
			this.cmdOk.Dock = System.Windows.Forms.DockStyle.Right;
			this.cmdOk.Location = new System.Drawing.Point(110, 0);
			this.cmdOk.Name = "cmdOk";
			this.cmdOk.Size = new System.Drawing.Size(75, 28);
			this.cmdOk.TabIndex = 0;
			this.cmdOk.Text = "OK";
			this.cmdOk.Click += new System.EventHandler(this.cmdOk_Click);
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Dock = System.Windows.Forms.DockStyle.Right;
			this.cmdCancel.Location = new System.Drawing.Point(185, 0);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(75, 28);
			this.cmdCancel.TabIndex = 1;
			this.cmdCancel.Text = "Cancel";
			// 
			// frmType
			// 
			this.AcceptButton = this.cmdOk;
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(260, 220);
			this.Controls.Add(this.picRepresentative);
			this.Controls.Add(this.cmbType);
			this.Controls.Add(this.pnlButtons);
			this.Name = "frmType";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Feature type";
			((System.ComponentModel.ISupportInitialize)(this.picRepresentative)).EndInit();
			this.pnlButtons.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private ComboBox cmbType;
		private PictureBox picRepresentative;
		private Panel pnlButtons;
		private Button cmdOk;
		private Button cmdCancel;
	}
}
