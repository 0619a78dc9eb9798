/*
 * Modal login dialog. OK marks each blank box with the error provider, then tries to build an
 * AuthenticatedActiveDirectoryUser. On success it stores the user in User and closes with
 * DialogResult.OK. Cancel, also triggered by Escape, closes with DialogResult.Cancel.
 */
using System.Windows.Forms;
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;

namespace RemoteMac
{
    public class LoginForm : Form
    {
        private TextBox userNameBox;
        private Label label1;
        private Label label2;
        private TextBox passwordBox;
        private Label label3;
        private Button OkButton;
        private Button KoButton;
        private ErrorProvider errorProvider;
        private IContainer components = null;

        public LoginForm()
        {
            InitializeComponent();
        }

        public AuthenticatedUserBase User { get; private set; }

        private void OkButton_Click(object sender, EventArgs e) {
            var error = false;
            // Clears marks left from an earlier attempt before rechecking.
            errorProvider.Clear();
            if(string.IsNullOrWhiteSpace(userNameBox.Text)) {
                errorProvider.SetError(userNameBox, "The username cannot be empty.");
                error = true;
            }
            if (string.IsNullOrWhiteSpace(passwordBox.Text)) {
                errorProvider.SetError(passwordBox, "The password cannot be empty.");
                error = true;
            }
            // Both boxes are checked first, so two blank fields are flagged together.
            if(error == false) {
                try {
                    User = new AuthenticatedActiveDirectoryUser("directory.example",userNameBox.Text, passwordBox.Text);
                    DialogResult = DialogResult.OK;
                }catch(Exception ex) {
                    Debug.WriteLine(ex.Message);
                    passwordBox.Clear();
                    MessageBox.Show("Check username and password and try again.","Invalid credentials.");
                }
            }
        }

        private void KoButton_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            userNameBox = new TextBox();
            label1 = new Label();
            label2 = new Label();
            passwordBox = new TextBox();
            label3 = new Label();
            OkButton = new Button();
            KoButton = new Button();
            errorProvider = new ErrorProvider(components);
            ((ISupportInitialize)errorProvider).BeginInit();
            SuspendLayout();
            // 
            // userNameBox
            // 
            userNameBox.Location = new Point(127, 66);
            userNameBox.Name = "userNameBox";
            userNameBox.Size = new Size(258, 31);
            userNameBox.TabIndex = 0;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(32, 69);
            label1.Name = "label1";
            label1.Size = new Size(89, 25);
            label1.TabIndex = 1;
            label1.Text = "username";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(32, 118);
            label2.Name = "label2";
            label2.Size = new Size(89, 25);
            label2.TabIndex = 1;
            label2.Text = "password";
            // 
            // passwordBox
            // 
            passwordBox.Location = new Point(127, 115);
            passwordBox.Name = "passwordBox";
            passwordBox.PasswordChar = '*';
            passwordBox.Size = new Size(258, 31);
            passwordBox.TabIndex = 1;
            // 
            // label3
            // 
            label3.Location = new Point(12, 19);
            label3.Name = "label3";
            label3.Size = new Size(401, 28);
            label3.TabIndex = 2;
            label3.Text = "Enter login credentials";
            label3.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // OkButton
            // 
            OkButton.Location = new Point(214, 179);
            OkButton.Name = "OkButton";
            OkButton.Size = new Size(112, 34);
            OkButton.TabIndex = 2;
            OkButton.Text = "ok";
            OkButton.UseVisualStyleBackColor = true;
            OkButton.Click += new EventHandler(OkButton_Click);
            // 
            // KoButton
            // 
            KoButton.Location = new Point(96, 179);
            KoButton.Name = "KoButton";
            KoButton.Size = new Size(112, 34);
            KoButton.TabIndex = 2;
            KoButton.Text = "cancel";
            KoButton.UseVisualStyleBackColor = true;
            KoButton.Click += new EventHandler(KoButton_Click);
            // 
            // errorProvider
            // 
            errorProvider.ContainerControl = this;
            // 
            // LoginForm
            // 
            AcceptButton = OkButton;
            AutoScaleDimensions = new SizeF(10F, 25F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = KoButton;
            ClientSize = new Size(425, 225);
            Controls.Add(KoButton);
            Controls.Add(OkButton);
            Controls.Add(label3);
            Controls.Add(passwordBox);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(userNameBox);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LoginForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Login";
            ((ISupportInitialize)errorProvider).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
