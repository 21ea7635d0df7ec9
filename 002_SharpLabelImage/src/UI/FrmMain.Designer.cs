namespace SharpLabelImage.UI
{
    partial class FrmMain
    {
        /// <summary>
        /// Variabile di progettazione necessaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Pulire le risorse in uso.
        /// </summary>
        /// <param name="disposing">true se le risorse gestite devono essere eliminate; false in caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released here; the designer container holds the tooltip,
            // so disposing it also frees the tooltip.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The base call must run on every path so the form's own window handle and child
            // controls are released even when components is null.
            base.Dispose(disposing);
        }

        #region Codice generato da Progettazione Windows Form

        /// <summary>
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare
        /// il contenuto di questo metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.btnCapture = new System.Windows.Forms.Button();
            this.panelPictureBox = new System.Windows.Forms.Panel();
            this.btnDrawTag = new System.Windows.Forms.Button();
            this.grbLabels = new System.Windows.Forms.GroupBox();
            this.pcbSample = new System.Windows.Forms.PictureBox();
            this.listViewLabels = new System.Windows.Forms.ListView();
            this.btnLoadPrevious = new System.Windows.Forms.Button();
            this.btnLoadNext = new System.Windows.Forms.Button();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.dropDownMenu = new System.Windows.Forms.ToolStripDropDownButton();
            this.btnChangeImageSaveFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.btnChangeSamplesSaveFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSave = new System.Windows.Forms.ToolStripMenuItem();
            this.btnLoadImage = new System.Windows.Forms.ToolStripMenuItem();
            this.btnImportImages = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnReport = new System.Windows.Forms.ToolStripMenuItem();
            this.btnDeleteAllTags = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.lblImageName = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.grbLabels.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pcbSample)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCapture
            // 
            this.btnCapture.Location = new System.Drawing.Point(18, 43);
            this.btnCapture.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnCapture.Name = "btnCapture";
            this.btnCapture.Size = new System.Drawing.Size(112, 57);
            this.btnCapture.TabIndex = 0;
            this.btnCapture.Text = "Capture Screen Shot";
            this.toolTip1.SetToolTip(this.btnCapture, "Ctrl + N");
            this.btnCapture.UseVisualStyleBackColor = true;
            this.btnCapture.Click += new System.EventHandler(this.BtnCapture_Click);
            // 
            // panelPictureBox
            // 
            this.panelPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelPictureBox.Location = new System.Drawing.Point(18, 109);
            this.panelPictureBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.panelPictureBox.Name = "panelPictureBox";
            this.panelPictureBox.Size = new System.Drawing.Size(908, 709);
            this.panelPictureBox.TabIndex = 6;
            // 
            // btnDrawTag
            // 
            this.btnDrawTag.Location = new System.Drawing.Point(140, 43);
            this.btnDrawTag.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnDrawTag.Name = "btnDrawTag";
            this.btnDrawTag.Size = new System.Drawing.Size(112, 57);
            this.btnDrawTag.TabIndex = 1;
            this.btnDrawTag.Text = "Draw Tag";
            this.toolTip1.SetToolTip(this.btnDrawTag, "Ctrl + D");
            this.btnDrawTag.UseVisualStyleBackColor = true;
            this.btnDrawTag.Click += new System.EventHandler(this.BtnDrawTag_Click);
            // 
            // grbLabels
            // 
            this.grbLabels.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.grbLabels.Controls.Add(this.pcbSample);
            this.grbLabels.Controls.Add(this.listViewLabels);
            this.grbLabels.Location = new System.Drawing.Point(938, 80);
            this.grbLabels.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.grbLabels.Name = "grbLabels";
            this.grbLabels.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.grbLabels.Size = new System.Drawing.Size(248, 740);
            this.grbLabels.TabIndex = 5;
            this.grbLabels.TabStop = false;
            this.grbLabels.Text = "Labels";
            // 
            // pcbSample
            // 
            this.pcbSample.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pcbSample.Location = new System.Drawing.Point(10, 500);
            this.pcbSample.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.pcbSample.Name = "pcbSample";
            this.pcbSample.Size = new System.Drawing.Size(223, 229);
            this.pcbSample.TabIndex = 2;
            this.pcbSample.TabStop = false;
            // 
            // listViewLabels
            // 
            this.listViewLabels.CheckBoxes = true;
            this.listViewLabels.HideSelection = false;
            this.listViewLabels.Location = new System.Drawing.Point(10, 29);
            this.listViewLabels.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.listViewLabels.MultiSelect = false;
            this.listViewLabels.Name = "listViewLabels";
            this.listViewLabels.Size = new System.Drawing.Size(223, 459);
            this.listViewLabels.TabIndex = 1;
            this.listViewLabels.UseCompatibleStateImageBehavior = false;
            this.listViewLabels.View = System.Windows.Forms.View.List;
            // 
            // btnLoadPrevious
            // 
            this.btnLoadPrevious.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnLoadPrevious.Location = new System.Drawing.Point(261, 43);
            this.btnLoadPrevious.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnLoadPrevious.Name = "btnLoadPrevious";
            this.btnLoadPrevious.Size = new System.Drawing.Size(112, 57);
            this.btnLoadPrevious.TabIndex = 2;
            this.toolTip1.SetToolTip(this.btnLoadPrevious, "Left arrow");
            this.btnLoadPrevious.UseVisualStyleBackColor = true;
            this.btnLoadPrevious.Click += new System.EventHandler(this.BtnLoadPrevious_Click);
            // 
            // btnLoadNext
            // 
            this.btnLoadNext.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnLoadNext.Location = new System.Drawing.Point(382, 43);
            this.btnLoadNext.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnLoadNext.Name = "btnLoadNext";
            this.btnLoadNext.Size = new System.Drawing.Size(112, 57);
            this.btnLoadNext.TabIndex = 3;
            this.toolTip1.SetToolTip(this.btnLoadNext, "Right arrow");
            this.btnLoadNext.UseVisualStyleBackColor = true;
            this.btnLoadNext.Click += new System.EventHandler(this.BtnLoadNext_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dropDownMenu});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Padding = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.toolStrip1.Size = new System.Drawing.Size(1203, 34);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // dropDownMenu
            // 
            this.dropDownMenu.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.dropDownMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnChangeImageSaveFolder,
            this.btnChangeSamplesSaveFolder,
            this.toolStripSeparator1,
            this.btnSave,
            this.btnLoadImage,
            this.btnImportImages,
            this.toolStripSeparator2,
            this.btnReport,
            this.btnDeleteAllTags});
            this.dropDownMenu.Image = ((System.Drawing.Image)(resources.GetObject("dropDownMenu.Image")));
            this.dropDownMenu.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.dropDownMenu.Name = "dropDownMenu";
            this.dropDownMenu.Size = new System.Drawing.Size(89, 29);
            this.dropDownMenu.Text = "Actions";
            // 
            // btnChangeImageSaveFolder
            // 
            this.btnChangeImageSaveFolder.Name = "btnChangeImageSaveFolder";
            this.btnChangeImageSaveFolder.Size = new System.Drawing.Size(273, 34);
            this.btnChangeImageSaveFolder.Text = "Image save folder";
            this.btnChangeImageSaveFolder.Click += new System.EventHandler(this.BtnChangeImageSaveFolder_Click);
            // 
            // btnChangeSamplesSaveFolder
            // 
            this.btnChangeSamplesSaveFolder.Name = "btnChangeSamplesSaveFolder";
            this.btnChangeSamplesSaveFolder.Size = new System.Drawing.Size(273, 34);
            this.btnChangeSamplesSaveFolder.Text = "Samples save folder";
            this.btnChangeSamplesSaveFolder.Click += new System.EventHandler(this.BtnChangeSamplesSaveFolder_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(270, 6);
            // 
            // btnSave
            // 
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(273, 34);
            this.btnSave.Text = "Save ";
            this.btnSave.ToolTipText = "Ctrl + S";
            this.btnSave.Click += new System.EventHandler(this.BtnSave_Click);
            // 
            // btnLoadImage
            // 
            this.btnLoadImage.Name = "btnLoadImage";
            this.btnLoadImage.Size = new System.Drawing.Size(273, 34);
            this.btnLoadImage.Text = "Load image";
            this.btnLoadImage.ToolTipText = "Ctrl + L";
            this.btnLoadImage.Click += new System.EventHandler(this.BtnLoadImage_Click);
            // 
            // btnImportImages
            // 
            this.btnImportImages.Name = "btnImportImages";
            this.btnImportImages.Size = new System.Drawing.Size(273, 34);
            this.btnImportImages.Text = "Import Images";
            this.btnImportImages.Click += new System.EventHandler(this.BtnImportImages_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(270, 6);
            // 
            // btnReport
            // 
            this.btnReport.Name = "btnReport";
            this.btnReport.Size = new System.Drawing.Size(273, 34);
            this.btnReport.Text = "Edit Labels";
            this.btnReport.Click += new System.EventHandler(this.BtnReport_Click);
            // 
            // btnDeleteAllTags
            // 
            this.btnDeleteAllTags.Name = "btnDeleteAllTags";
            this.btnDeleteAllTags.Size = new System.Drawing.Size(273, 34);
            this.btnDeleteAllTags.Text = "Delete all tags";
            this.btnDeleteAllTags.Click += new System.EventHandler(this.BtnDeleteTags_Click);
            // 
            // lblImageName
            // 
            this.lblImageName.AutoSize = true;
            this.lblImageName.Location = new System.Drawing.Point(506, 43);
            this.lblImageName.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblImageName.Name = "lblImageName";
            this.lblImageName.Size = new System.Drawing.Size(128, 20);
            this.lblImageName.TabIndex = 7;
            this.lblImageName.Text = "No image loaded";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(501, 77);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(285, 23);
            this.progressBar.Step = 1;
            this.progressBar.TabIndex = 8;
            this.progressBar.Visible = false;
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1203, 834);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.lblImageName);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.btnLoadNext);
            this.Controls.Add(this.btnLoadPrevious);
            this.Controls.Add(this.grbLabels);
            this.Controls.Add(this.panelPictureBox);
            this.Controls.Add(this.btnDrawTag);
            this.Controls.Add(this.btnCapture);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MinimumSize = new System.Drawing.Size(1216, 864);
            this.Name = "FrmMain";
            this.Text = "SharpLabel Image";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmMain_FormClosing);
            this.grbLabels.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pcbSample)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Fields below are assigned in InitializeComponent; any code in the constructor that
        /// touches them must run after that call.
        /// </summary>
        private System.Windows.Forms.Button btnCapture;
        private System.Windows.Forms.Panel panelPictureBox;
        private System.Windows.Forms.Button btnDrawTag;
        private System.Windows.Forms.ListView listViewLabels;
        private System.Windows.Forms.GroupBox grbLabels;
        private System.Windows.Forms.PictureBox pcbSample;
        private System.Windows.Forms.Button btnLoadPrevious;
        private System.Windows.Forms.Button btnLoadNext;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripDropDownButton dropDownMenu;
        private System.Windows.Forms.ToolStripMenuItem btnChangeImageSaveFolder;
        private System.Windows.Forms.ToolStripMenuItem btnChangeSamplesSaveFolder;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem btnLoadImage;
        private System.Windows.Forms.ToolStripMenuItem btnSave;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem btnDeleteAllTags;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label lblImageName;
        private System.Windows.Forms.ToolStripMenuItem btnReport;
        private System.Windows.Forms.ToolStripMenuItem btnImportImages;
        private System.Windows.Forms.ProgressBar progressBar;
    }
}
