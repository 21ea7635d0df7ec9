namespace PelroNex.Controls.WorldImageControls.StereoControls.UI
{
    internal partial class FrmCreateAttribute
    {
        private System.Windows.Forms.TextBox txbAttributeName;
        private System.Windows.Forms.Label lblAttributeName;
        private System.Windows.Forms.ComboBox cmbAttributesTypes;
        private System.Windows.Forms.Label lblAttributeTypes;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.txbAttributeName = new System.Windows.Forms.TextBox();
            this.lblAttributeName = new System.Windows.Forms.Label();
            this.cmbAttributesTypes = new System.Windows.Forms.ComboBox();
            this.lblAttributeTypes = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txbAttributeName
            // 
            this.txbAttributeName.Location = new System.Drawing.Point(134, 19);
            this.txbAttributeName.Name = "txbAttributeName";
            this.txbAttributeName.Size = new System.Drawing.Size(215, 26);
            this.txbAttributeName.TabIndex = 0;
            // 
            // lblAttributeName
            // 
            this.lblAttributeName.AutoSize = true;
            this.lblAttributeName.Location = new System.Drawing.Point(12, 22);
            this.lblAttributeName.Name = "lblAttributeName";
            this.lblAttributeName.Size = new System.Drawing.Size(116, 20);
            this.lblAttributeName.TabIndex = 1;
            this.lblAttributeName.Text = "Attribute Name";
            // 
            // cmbAttributesTypes
            // 
            this.cmbAttributesTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAttributesTypes.FormattingEnabled = true;
            this.cmbAttributesTypes.Location = new System.Drawing.Point(134, 65);
            this.cmbAttributesTypes.Name = "cmbAttributesTypes";
            this.cmbAttributesTypes.Size = new System.Drawing.Size(215, 28);
            this.cmbAttributesTypes.TabIndex = 2;
            // 
            // lblAttributeTypes
            // 
            this.lblAttributeTypes.AutoSize = true;
            this.lblAttributeTypes.Location = new System.Drawing.Point(12, 68);
            this.lblAttributeTypes.Name = "lblAttributeTypes";
            this.lblAttributeTypes.Size = new System.Drawing.Size(108, 20);
            this.lblAttributeTypes.TabIndex = 3;
            this.lblAttributeTypes.Text = "Attribute Type";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(152, 116);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(94, 39);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "Create";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.BtnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(255, 116);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(94, 39);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // FrmCreateAttribute
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(377, 174);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lblAttributeTypes);
            this.Controls.Add(this.cmbAttributesTypes);
            this.Controls.Add(this.lblAttributeName);
            this.Controls.Add(this.txbAttributeName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmCreateAttribute";
            this.Text = "Create New Attribute";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
