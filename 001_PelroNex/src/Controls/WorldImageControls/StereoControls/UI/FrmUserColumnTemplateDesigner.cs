using System;
using System.Windows.Forms;

using PelroNex.UserDefined;

namespace PelroNex.Controls.WorldImageControls.StereoControls.UI
{
    /// <summary>
    /// Designs the user attribute columns of the points: lists the project's attribute
    /// definitions, adds, renames and deletes them in the project and in the points table.
    /// </summary>
    internal partial class FrmUserColumnTemplateDesigner : Form
    {
        private readonly StereoDataTable _table;
        private readonly GeoRefStereoAviProject _project;

        internal FrmUserColumnTemplateDesigner(StereoDataTable table, GeoRefStereoAviProject project)
        {
            InitializeComponent();
            _table = table;
            _project = project;
            LoadAttributes();
        }

        /// <summary>
        /// Null when nothing is selected or the item is not a DesignerAttributeDefinition; every
        /// handler returns early on null.
        /// </summary>
        private DesignerAttributeDefinition Selected => lstAttributes.SelectedItem as DesignerAttributeDefinition;

        private void LoadAttributes()
        {
            lstAttributes.Items.Clear();
            lstAttributes.Items.AddRange(_project.CustomAttributes.GetAttributes().ToArray());
        }

        private void BtnAdd_Click(object sender, EventArgs e)
        {
            // Starts with an empty name and the string type for the dialog to fill in; the table
            // gets the column only when the dialog returns OK.
            var attribute = new DesignerAttributeDefinition(string.Empty, typeof(string));
            using (var frm = new FrmCreateAttribute(attribute, _project))
            {
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    _table.AddGeneratedColumn(attribute);
                    LoadAttributes();
                }
            }
        }

        /// <summary>
        /// The dialog edits a copy, so the old definition still names the column to rename.
        /// </summary>
        private void BtnEdit_Click(object sender, EventArgs e)
        {
            var selected = Selected;
            if (selected == null) return;
            // On Cancel the copy is dropped, and neither the table nor the selected definition
            // changes.
            var attribute = new DesignerAttributeDefinition(selected.AttributeName, selected.AttributeType);
            using (var frm = new FrmCreateAttribute(attribute, _project, true))
            {
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    _table.ChangeGeneratedColumnName(selected, attribute);
                    LoadAttributes();
                }
            }
        }

        private void BtnDelete_Click(object sender, EventArgs e)
        {
            var selected = Selected;
            if (selected == null || MessageBox.Show($"Delete the attribute {selected.AttributeName} and its values?", Text,
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK) return;
            // The column leaves the table first, then the definition leaves the project; the list
            // is rebuilt from the project, so the deleted entry disappears.
            _table.DeleteGeneratedColumn(selected);
            _project.CustomAttributes.ModifyRootObject_DeleteAttribute(selected);
            LoadAttributes();
        }
    }
}
