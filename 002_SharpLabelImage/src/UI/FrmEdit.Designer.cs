namespace SharpLabelImage.UI
{
    partial class FrmEdit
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
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.lstLabels = new System.Windows.Forms.ListBox();
            this.lblLabels = new System.Windows.Forms.Label();
            this.lstImages = new System.Windows.Forms.ListBox();
            this.lblImages = new System.Windows.Forms.Label();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.txtNewName = new System.Windows.Forms.TextBox();
            this.btnRename = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.panelBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.lstLabels);
            this.splitContainer.Panel1.Controls.Add(this.lblLabels);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.lstImages);
            this.splitContainer.Panel2.Controls.Add(this.lblImages);
            this.splitContainer.Size = new System.Drawing.Size(520, 390);
            this.splitContainer.SplitterDistance = 173;
            this.splitContainer.TabIndex = 0;
            // 
            // lstLabels
            // 
            this.lstLabels.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstLabels.IntegralHeight = false;
            this.lstLabels.Location = new System.Drawing.Point(0, 23);
            this.lstLabels.Name = "lstLabels";
            this.lstLabels.Size = new System.Drawing.Size(173, 367);
            this.lstLabels.TabIndex = 0;
            this.lstLabels.SelectedIndexChanged += new System.EventHandler(this.LstLabels_SelectedIndexChanged);
            // 
            // lblLabels
            // 
            this.lblLabels.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblLabels.Location = new System.Drawing.Point(0, 0);
            this.lblLabels.Name = "lblLabels";
            this.lblLabels.Size = new System.Drawing.Size(173, 23);
            this.lblLabels.TabIndex = 1;
            this.lblLabels.Text = "Labels";
            // 
            // lstImages
            // 
            this.lstImages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstImages.IntegralHeight = false;
            this.lstImages.Location = new System.Drawing.Point(0, 23);
            this.lstImages.Name = "lstImages";
            this.lstImages.Size = new System.Drawing.Size(343, 367);
            this.lstImages.TabIndex = 0;
            this.lstImages.SelectedIndexChanged += new System.EventHandler(this.LstImages_SelectedIndexChanged);
            // 
            // lblImages
            // 
            this.lblImages.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblImages.Location = new System.Drawing.Point(0, 0);
            this.lblImages.Name = "lblImages";
            this.lblImages.Size = new System.Drawing.Size(343, 23);
            this.lblImages.TabIndex = 1;
            this.lblImages.Text = "Images with the label";
            // 
            // panelBottom
            // 
            this.panelBottom.Controls.Add(this.txtNewName);
            this.panelBottom.Controls.Add(this.btnRename);
            this.panelBottom.Controls.Add(this.btnDelete);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 390);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(520, 30);
            this.panelBottom.TabIndex = 1;
            // 
            // txtNewName
            // 
            this.txtNewName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtNewName.Location = new System.Drawing.Point(0, 0);
            this.txtNewName.Name = "txtNewName";
            this.txtNewName.Size = new System.Drawing.Size(340, 20);
            this.txtNewName.TabIndex = 0;
            this.txtNewName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TxtNewName_KeyPress);
            // 
            // btnRename
            // 
            this.btnRename.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnRename.Location = new System.Drawing.Point(340, 0);
            this.btnRename.Name = "btnRename";
            this.btnRename.Size = new System.Drawing.Size(90, 30);
            this.btnRename.TabIndex = 1;
            this.btnRename.Text = "Rename";
            this.btnRename.Click += new System.EventHandler(this.BtnRename_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnDelete.Location = new System.Drawing.Point(430, 0);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(90, 30);
            this.btnDelete.TabIndex = 2;
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.BtnDelete_Click);
            // 
            // FrmEdit
            // 
            this.ClientSize = new System.Drawing.Size(520, 420);
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.panelBottom);
            this.Name = "FrmEdit";
            this.Text = "Edit Labels";
            this.Load += new System.EventHandler(this.FrmEdit_Load);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.panelBottom.ResumeLayout(false);
            this.panelBottom.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer splitContainer;
        private System.Windows.Forms.ListBox lstLabels;
        private System.Windows.Forms.Label lblLabels;
        private System.Windows.Forms.ListBox lstImages;
        private System.Windows.Forms.Label lblImages;
        private System.Windows.Forms.Panel panelBottom;
        private System.Windows.Forms.TextBox txtNewName;
        private System.Windows.Forms.Button btnRename;
        private System.Windows.Forms.Button btnDelete;
    }
}
