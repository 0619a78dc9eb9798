namespace RemoteMac
{
    partial class ProgramSelectorForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.ProgramBox = new System.Windows.Forms.ComboBox();
            this.OkButton = new System.Windows.Forms.Button();
            this.KoButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.ProgramBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.ProgramBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ProgramBox.FormattingEnabled = true;
            this.ProgramBox.Location = new System.Drawing.Point(12, 31);
            this.ProgramBox.Name = "ProgramBox";
            this.ProgramBox.Size = new System.Drawing.Size(572, 33);
            this.ProgramBox.Sorted = true;
            this.ProgramBox.TabIndex = 0;
            this.ProgramBox.SelectedIndexChanged += new System.EventHandler(this.ProgramBox_SelectedIndexChanged);
            this.OkButton.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom));
            this.OkButton.Enabled = false;
            this.OkButton.Location = new System.Drawing.Point(304, 79);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(112, 34);
            this.OkButton.TabIndex = 2;
            this.OkButton.Text = "ok";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            this.KoButton.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom));
            this.KoButton.Location = new System.Drawing.Point(186, 79);
            this.KoButton.Name = "KoButton";
            this.KoButton.Size = new System.Drawing.Size(112, 34);
            this.KoButton.TabIndex = 2;
            this.KoButton.Text = "cancel";
            this.KoButton.UseVisualStyleBackColor = true;
            this.KoButton.Click += new System.EventHandler(this.KoButton_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(596, 131);
            this.Controls.Add(this.KoButton);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.ProgramBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgramSelectorForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Please, choose your program";
            this.ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.ComboBox ProgramBox;
        private System.Windows.Forms.Button OkButton;
        private System.Windows.Forms.Button KoButton;
    }
}
