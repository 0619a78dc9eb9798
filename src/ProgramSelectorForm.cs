/*
 * A modal dialog that lists, in sorted order, the computer groups with a non-empty faculty program
 * and returns the chosen group through SelectedProgram. The ok button stays disabled until an item
 * is selected, and either button sets DialogResult, which closes the modal form.
 */
using System;
using System.Windows.Forms;

namespace RemoteMac
{
    public partial class ProgramSelectorForm : Form
    {
        public ProgramSelectorForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read after the dialog returns OK, since ok can only be clicked once an item is selected.
        /// </summary>
        public ComputerGroup SelectedProgram => (ComputerGroup)ProgramBox.SelectedItem;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            foreach (ComputerGroup group in ComputerGroup.Groups.Values)
            {
                if (String.IsNullOrEmpty(group.FacultyProgram)) continue;

                ProgramBox.Items.Add(group);
            }
        }
        private void OkButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }
        private void KoButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void ProgramBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            OkButton.Enabled = ProgramBox.SelectedIndex != -1;
        }
    }
}
