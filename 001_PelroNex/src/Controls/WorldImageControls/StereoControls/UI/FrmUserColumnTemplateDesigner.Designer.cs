namespace PelroNex.Controls.WorldImageControls.StereoControls.UI
{
    internal partial class FrmUserColumnTemplateDesigner
    {
        private System.Windows.Forms.ListBox lstAttributes;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton btnAddColumnTemplate;
        private System.Windows.Forms.ToolStripButton btnEditColumnTemplate;
        private System.Windows.Forms.ToolStripButton btnDeleteColumnTemplate;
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
            this.lstAttributes = new System.Windows.Forms.ListBox();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.btnAddColumnTemplate = new System.Windows.Forms.ToolStripButton();
            this.btnEditColumnTemplate = new System.Windows.Forms.ToolStripButton();
            this.btnDeleteColumnTemplate = new System.Windows.Forms.ToolStripButton();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // lstAttributes
            // 
            this.lstAttributes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstAttributes.IntegralHeight = false;
            this.lstAttributes.Location = new System.Drawing.Point(0, 25);
            this.lstAttributes.Name = "lstAttributes";
            this.lstAttributes.Size = new System.Drawing.Size(300, 235);
            this.lstAttributes.TabIndex = 0;
            // 
            // toolStrip
            // 
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnAddColumnTemplate,
            this.btnEditColumnTemplate,
            this.btnDeleteColumnTemplate});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(300, 25);
            this.toolStrip.TabIndex = 1;
            // 
            // btnAddColumnTemplate
            // 
            this.btnAddColumnTemplate.Image = global::PelroNex.Properties.Resources.btnAddColumnTemplate_Image;
            this.btnAddColumnTemplate.Name = "btnAddColumnTemplate";
            this.btnAddColumnTemplate.Text = "Add";
            this.btnAddColumnTemplate.Click += new System.EventHandler(this.BtnAdd_Click);
            // 
            // btnEditColumnTemplate
            // 
            this.btnEditColumnTemplate.Image = global::PelroNex.Properties.Resources.edit_icon;
            this.btnEditColumnTemplate.Name = "btnEditColumnTemplate";
            this.btnEditColumnTemplate.Text = "Edit";
            this.btnEditColumnTemplate.Click += new System.EventHandler(this.BtnEdit_Click);
            // 
            // btnDeleteColumnTemplate
            // 
            this.btnDeleteColumnTemplate.Image = global::PelroNex.Properties.Resources.btnDeleteColumnTemplate_Image;
            this.btnDeleteColumnTemplate.Name = "btnDeleteColumnTemplate";
            this.btnDeleteColumnTemplate.Text = "Delete";
            this.btnDeleteColumnTemplate.Click += new System.EventHandler(this.BtnDelete_Click);
            // 
            // FrmUserColumnTemplateDesigner
            // 
            this.ClientSize = new System.Drawing.Size(300, 260);
            this.Controls.Add(this.lstAttributes);
            this.Controls.Add(this.toolStrip);
            this.Name = "FrmUserColumnTemplateDesigner";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "User attributes";
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
