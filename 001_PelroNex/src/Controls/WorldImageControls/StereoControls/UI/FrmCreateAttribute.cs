/*
 * A dialog that fills in a user-defined attribute's name and type, or only its name when editing.
 * Both controls are data-bound to the definition passed in, so typed values go straight into that
 * object. OK closes with DialogResult.OK only after the name passes the checks.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;

using PelroNex.UserDefined;

namespace PelroNex.Controls.WorldImageControls.StereoControls.UI
{
    internal partial class FrmCreateAttribute : Form
    {
        private DesignerAttributeDefinition _attribute;
        private readonly bool _forEdit;
        private readonly GeoRefStereoAviProject _project;

        internal FrmCreateAttribute(DesignerAttributeDefinition attribute, GeoRefStereoAviProject project, bool forEdit = false)
        {
            InitializeComponent();

            _project = project;
            _attribute = attribute;
            _forEdit = forEdit;

            // Binds the text box to the definition, so the user's typing updates AttributeName on
            // the same object the caller passed.
            txbAttributeName.DataBindings.Add("Text", _attribute, nameof(_attribute.AttributeName));

            cmbAttributesTypes.DataBindings.Add("Text", _attribute, nameof(_attribute.TypeAsString));
            // The type list offers each entry of SupportedTypes as its string form.
            cmbAttributesTypes.DataSource = DesignerAttributeDefinition.SupportedTypes.Select(x => x.ToString()).ToList();

            // For editting, restrict certain operations.
            if (_forEdit)
            {
                // The type is locked when editing, so only the name can change.
                cmbAttributesTypes.Enabled = false;
                btnOK.Text = "Update";
            }
        }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            Debug.WriteLine(_attribute.AttributeName + " " + _attribute.AttributeType?.ToString());

            // On either failure the form stays open, because DialogResult is left unset.
            if (string.IsNullOrEmpty(_attribute.AttributeName))
            {
                MessageBox.Show("Attribute name cannot be empty");
            }
            else if (_project.CustomAttributes.ColumnExistsInDefinitions(_attribute))
            {
                MessageBox.Show("Attribute already exists");
            }
            else
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
