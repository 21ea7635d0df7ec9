namespace SharpLabelImage.UI
{
    partial class FrmLabelImage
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
            this.lstLabels = new System.Windows.Forms.ListBox();
            this.txtLabel = new System.Windows.Forms.TextBox();
            this.pcbThumbnail = new System.Windows.Forms.PictureBox();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pcbThumbnail)).BeginInit();
            this.panelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // lstLabels
            // 
            this.lstLabels.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstLabels.IntegralHeight = false;
            this.lstLabels.Location = new System.Drawing.Point(0, 170);
            this.lstLabels.Name = "lstLabels";
            this.lstLabels.Size = new System.Drawing.Size(320, 218);
            this.lstLabels.TabIndex = 0;
            this.lstLabels.SelectedIndexChanged += new System.EventHandler(this.LstLabels_SelectedIndexChanged);
            this.lstLabels.DoubleClick += new System.EventHandler(this.LstLabels_DoubleClick);
            // 
            // txtLabel
            // 
            this.txtLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.txtLabel.Location = new System.Drawing.Point(0, 150);
            this.txtLabel.Name = "txtLabel";
            this.txtLabel.Size = new System.Drawing.Size(320, 20);
            this.txtLabel.TabIndex = 1;
            this.txtLabel.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TxtLabel_KeyPress);
            // 
            // pcbThumbnail
            // 
            this.pcbThumbnail.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pcbThumbnail.Dock = System.Windows.Forms.DockStyle.Top;
            this.pcbThumbnail.Location = new System.Drawing.Point(0, 0);
            this.pcbThumbnail.Name = "pcbThumbnail";
            this.pcbThumbnail.Size = new System.Drawing.Size(320, 150);
            this.pcbThumbnail.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pcbThumbnail.TabIndex = 2;
            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.btnOk);
            this.panelButtons.Controls.Add(this.btnCancel);
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelButtons.Location = new System.Drawing.Point(0, 388);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(320, 32);
            this.panelButtons.TabIndex = 3;
            // 
            // btnOk
            // 
            this.btnOk.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnOk.Location = new System.Drawing.Point(140, 0);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(90, 32);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.BtnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnCancel.Location = new System.Drawing.Point(230, 0);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 32);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            // 
            // FrmLabelImage
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(320, 420);
            this.Controls.Add(this.lstLabels);
            this.Controls.Add(this.txtLabel);
            this.Controls.Add(this.pcbThumbnail);
            this.Controls.Add(this.panelButtons);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmLabelImage";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Label";
            this.Shown += new System.EventHandler(this.FrmLabelImage_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pcbThumbnail)).EndInit();
            this.panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListBox lstLabels;
        private System.Windows.Forms.TextBox txtLabel;
        private System.Windows.Forms.PictureBox pcbThumbnail;
        private System.Windows.Forms.Panel panelButtons;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
    }
}
