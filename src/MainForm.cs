using System.Windows.Forms;
using System;
using Renci.SshNet;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Drawing;

namespace RemoteMac
{
    /// <summary>
    /// All of this runs on the UI thread. After a room is picked, the form blocks through connect,
    /// session, reboot and release, so status text set along the way may not be painted until it is
    /// free again.
    /// </summary>
    public class MainForm : Form
    {
        private SmbShare share;
        private Process vncProcess;
        private RemoteMachine takenMachine;
         
        private AuthenticatedUserBase user;
        private ComputerGroup group;
        private ToolStrip toolStrip1;
        private ToolStripLabel toolStripLabel1;
        private ToolStripComboBox RoomBox;
        private StatusStrip StatusBar;
        private ToolStripStatusLabel StatusLabel;
        private IContainer components = null;

        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Tries machines in list order and stops at the first one Take succeeds on.
        /// </summary>
        private void ConnectTo(List<RemoteMachine> machines)
        {
            
            foreach (var machine in machines) {

                if (share.Take(machine)) {
                    // launch NoMachine
                    OnComputerTaken(machine);
                    return;
                }
              
            }
            StatusLabel.Text = "Sorry, seems this room ran out of available machines.";

        }

        /// <summary>
        /// Does not return until the session ends and the machine is released, because it calls
        /// OnVncExited at the end.
        /// </summary>
        private void OnComputerTaken(RemoteMachine machine)
        {
            takenMachine = machine;
            // Disabled so a second room selection cannot start another session.
            RoomBox.Enabled = false;

            
            StatusLabel.Text = $"Connecting to {takenMachine}";
           

            using (SshClient sshclient = new SshClient(machine.HostName+".lab.example", "remote", "<ssh-password>")) {

                sshclient.Connect();

                // Uses a shell stream to send multiple commands to the remote mac and wait for their output
                var shellStream = sshclient.CreateShellStream("input", 0, 0, 0, 0, 1000000);

                // Waits for the shell prompt before sending commands. A timeout here does not stop
                // the sequence.
                shellStream.Expect("remote$", TimeSpan.FromSeconds(15));


                // Restarts the NoMachine service, waits for the terminal response and sends the password.
                shellStream.WriteLine("sudo -S /etc/NX/nxserver --restart");

                // sudo -S reads the password from standard input, so it is written only after the
                // prompt appears.
                shellStream.Expect("Password:", TimeSpan.FromSeconds(15));

                shellStream.WriteLine("<ssh-password>");

                shellStream.Expect("NX> 111 New connections to NoMachine server are enabled.", TimeSpan.FromSeconds(10));

                // Drains remaining output. The loop ends after 2 seconds without a line, and the
                // ready message only updates the status text.
                string line = string.Empty;
                // Reads the output until no line arrives for 2 seconds
                while ((line = shellStream.ReadLine(TimeSpan.FromSeconds(2))) != null) {

                    
                    // if it finds the string it reports the service as ready.
                    if (line.Contains("NX> 161 Enabled service: nxd.")) StatusLabel.Text = "NoMachine service ready";
                        

                }

                // Ends the ssh connection

                sshclient.Disconnect();
 

            }

            

            //Creates .nxs file ============================================================
            //load the NoMachine template
            var configFileContent = Properties.Resources.nomachine_template;
            //set parametrs in the template
            configFileContent=configFileContent.Replace("!###SERVER_HOST###!", machine.HostName+".lab.example");
            // sets the file path in the temp folder
            string filepath = Path.Combine(Path.GetTempPath(), "nomachine-config.nxs");

            // The file name is fixed, so each session overwrites the previous config.
            File.WriteAllText(filepath, configFileContent, System.Text.Encoding.UTF8);
            StatusLabel.Text = filepath;
          
            //launch NoMachine player, pass the config file
            //Creates a process for the .nxs file
            vncProcess = new Process {

                StartInfo = new ProcessStartInfo(@"c:\Program Files (x86)\NoMachine\bin\nxplayer.exe", filepath)
            };

            
            vncProcess.EnableRaisingEvents = true;



            // If no-machine is not installed or file is missing it will show a message. A missing
            // player makes Start throw, not return false; the process is dropped, as none runs.
            bool started;
            try { started = vncProcess.Start(); } catch (Win32Exception) { started = false; }
            if (!started) {
                vncProcess = null;
                MessageBox.Show(StatusLabel.Text="Unable to start the Remote Control application, Is No-Machine Installed?");
                this.Close();
            }
            // If no-machine is installed it will open the nxs file and try to open Noamachine.
            else  StatusLabel.Text = $"Connected to {takenMachine}";

            // Waits for NoMachine to close, then releases the machine
            OnVncExited();

        }
        private void VncProcess_Exited(object sender, EventArgs e){
        }

      
        // Waits for NoMachine to quit, then reboots and releases the remote computer
        void OnVncExited()
        {

            // Waits a fixed 9 seconds first so the player process has time to appear.
            Thread.Sleep(9000);

            // Looks up nxplayer.bin by name instead of using vncProcess. If several are running,
            // only the last one in the array is waited on.
            Process[] allProcess = Process.GetProcessesByName("nxplayer.bin");
            // If its empty then it means its not running
            if (allProcess.Length == 0) {

                StatusLabel.Text = "NoMachine is not running";
                // If no player is found, it waits again and then goes straight on to reboot and
                // release.
                Thread.Sleep(9000);

            } else {
                StatusLabel.Text = "NoMachine is running";
                //Gets the last proccess ID of no machine
                //to make sure its the same program
                Process player = allProcess[allProcess.Length - 1];
                //.WaitForExit blocks until the program has quit.
                player.WaitForExit();
                StatusLabel.Text = "NoMachine has quit";

            }
            //When the computer is closed it will release the remote computer
            if (takenMachine != null)
            {


                //Reboots the remote computer so it is released for the next user.
                using (SshClient sshclient = new SshClient(takenMachine.HostName + ".lab.example", "remote", "<ssh-password>"))
                {

                    sshclient.Connect();

                    // Uses a shell stream to send multiple commands to the remote mac and wait for their output
                    var shellStream = sshclient.CreateShellStream("input", 0, 0, 0, 0, 1000000);

                    shellStream.Expect("remote$", TimeSpan.FromSeconds(5));
                    StatusLabel.Text = "Logged in";

                    // Reboot command for the remote system.
                    shellStream.WriteLine("sudo -S shutdown -r now RemoteMac Windows client requested");
                    StatusLabel.Text = "Reboot request sent";

                    shellStream.Expect("Password:", TimeSpan.FromSeconds(5));

                    shellStream.WriteLine("<ssh-password>");
                    StatusLabel.Text = "Sudo Password sent";

                    string line = string.Empty;

                    // Stops early on the shutdown message. Otherwise it ends after 2 seconds of
                    // silence, and the release happens either way.
                    while ((line = shellStream.ReadLine(TimeSpan.FromSeconds(2))) != null)
                    {
                      
                        if (line.Contains("System shutdown time has arrived"))
                        {
                           
                          StatusLabel.Text = "Remote system reboot confirmed";
                            break;
                        }

                    }

                    StatusLabel.Text = "Machine released";
                    // Ends the ssh connection

                    sshclient.Disconnect();



                }

                //Finally releases the computer.
                share?.Release(takenMachine);
                // Cleared before Close, so when OnFormClosing calls this method again the reboot
                // and release are skipped.
                takenMachine = null;
                this.Close();
          
            }



        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            using (var loginForm=new LoginForm()) {
                if (loginForm.ShowDialog(this) != DialogResult.OK) Close();
                else user = loginForm.User;
            }
            // user is only set when login returned OK, so a cancelled login skips the rest.
            if(user != null) {

                // Staff choose a program. Everyone else gets the group derived from their
                // directory groups for the current semester.
                if(user.IsStaffUser) {
                    using (var programSelector = new ProgramSelectorForm()) {
                        if (programSelector.ShowDialog(this) != DialogResult.OK) { Close(); return; }
                        else group = programSelector.SelectedProgram;
                    }
                }else group = user.GetComputerGroup(Config.GetCurrentSemesterCode());

                if(group == null) {
                    MessageBox.Show("You are not part of a group that has remote access to Lab machines. If you think this is in error, please reach out to support@campus.example");
                    Close();
                }
                else {
                    // share exists only once a group is known. On every other path it stays null,
                    // hence the null checks later.
                    share = new SmbShare();
                    foreach (var room in share.EnumerateRooms(group)) RoomBox.Items.Add(room);
                }
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            
            
            // If the window closes while the player is still running, OnVncExited first blocks
            // until nxplayer.bin exits, then reboots and releases, and only then is the process
            // killed.
            if (vncProcess != null)
            {
                
                if (vncProcess.HasExited == false)
                {
                    OnVncExited();
                    vncProcess.Kill();

                }
               
            }

            // Resource cleanup issue when going back to the Form//
            share?.Dispose();
        }

        private void RoomBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared, so there is no room to use.
            if (RoomBox.SelectedIndex == -1) return;
            var room = (string)RoomBox.SelectedItem;
             var machines = new List<RemoteMachine>(share.EnumerateMachinesInRoom(room));
            if(machines.Count == 0) {
                StatusLabel.Text = "No machines available in room " + room;
            }
            else {
                // Sorting uses RemoteMachine's default ordering, which sets the order in which
                // ConnectTo tries to take machines.
                machines.Sort();
                ConnectTo(machines);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) {
                components.Dispose();
            }
            if (disposing) vncProcess?.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            toolStrip1 = new ToolStrip();
            toolStripLabel1 = new ToolStripLabel();
            RoomBox = new ToolStripComboBox();
            StatusBar = new StatusStrip();
            StatusLabel = new ToolStripStatusLabel();
            toolStrip1.SuspendLayout();
            StatusBar.SuspendLayout();
            SuspendLayout();
            // 
            // toolStrip1
            // 
            toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip1.ImageScalingSize = new Size(24, 24);
            toolStrip1.Items.AddRange(new ToolStripItem[] { toolStripLabel1, RoomBox });
            toolStrip1.Location = new Point(0, 0);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Size = new Size(497, 33);
            toolStrip1.TabIndex = 0;
            toolStrip1.Text = "toolStrip1";
            // 
            // toolStripLabel1
            // 
            toolStripLabel1.Name = "toolStripLabel1";
            toolStripLabel1.Size = new Size(64, 28);
            toolStripLabel1.Text = "rooms";
            // 
            // RoomBox
            // 
            RoomBox.DropDownStyle = ComboBoxStyle.DropDownList;
            RoomBox.Name = "RoomBox";
            RoomBox.Size = new Size(121, 33);
            RoomBox.SelectedIndexChanged += new EventHandler(RoomBox_SelectedIndexChanged);
            // 
            // StatusBar
            // 
            StatusBar.ImageScalingSize = new Size(24, 24);
            StatusBar.Items.AddRange(new ToolStripItem[] { StatusLabel });
            StatusBar.Location = new Point(0, 35);
            StatusBar.Name = "StatusBar";
            StatusBar.Size = new Size(497, 32);
            StatusBar.TabIndex = 1;
            StatusBar.Text = "statusStrip1";
            // 
            // StatusLabel
            // 
            StatusLabel.Name = "StatusLabel";
            StatusLabel.Size = new Size(213, 25);
            StatusLabel.Text = "pick a room to connect ...";
            // 
            // MainForm
            // 
            AutoScaleDimensions = new SizeF(10F, 25F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(497, 67);
            Controls.Add(StatusBar);
            Controls.Add(toolStrip1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Computer Room Access";
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            StatusBar.ResumeLayout(false);
            StatusBar.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
