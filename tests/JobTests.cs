using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace RemoteMac.Tests
{
    /// <summary>
    /// Each test starts the program as Program.Main does, against the stand-ins that stubs/start runs,
    /// and plays the user's part: a timer hands the newest open form to each step in turn.
    /// </summary>
    public class JobTests
    {
        private const string Share = "/tmp/NOM";
        private readonly List<string> messages = new List<string>();

        [Fact]
        public void Start_OpensLoginFirst_AndCancelClosesTheProgram()
        {
            RunProgram(On<LoginForm>(login => Click(login, "KoButton")));
        }

        [Fact]
        public void Student_LogsIn_AndGetsTheRoomsOfTheGroupOfThisSemester()
        {
            FillShare("A12/mac01.txt", "A14/", "B20/mac03.txt", "Z99/mac09.txt");
            RunProgram(
                On<LoginForm>(CheckLogin),
                Message("Check username and password and try again."),
                On<MainForm>(main => Close(main, rooms => Assert.Equal(new[] { "A12", "A14" }, rooms.OrderBy(room => room)))));
        }

        [Fact]
        public void UserWithNoGroupThisSemester_IsTold_AndTheProgramCloses()
        {
            RunProgram(
                On<LoginForm>(login => LogIn(login, "guest1", "guest-pass")),
                Message("You are not part of a group that has remote access to Lab machines. If you think this is in error, please reach out to support@campus.example"));
        }

        [Fact]
        public void Staff_PicksAProgram_AndGetsItsRooms()
        {
            FillShare("A12/mac01.txt", "B20/mac03.txt");
            RunProgram(
                On<LoginForm>(login => LogIn(login, "staff1", "staff-pass")),
                On<ProgramSelectorForm>(selector => PickProgram(selector, "Game Design")),
                On<MainForm>(main => Close(main, rooms => Assert.Equal(new[] { "B20" }, rooms))));

            // Cancel closes the program without telling staff they are in no group.
            RunProgram(
                On<LoginForm>(login => LogIn(login, "staff1", "staff-pass")),
                On<ProgramSelectorForm>(selector => Click(selector, "KoButton")));
            Assert.Empty(messages);
        }

        [Fact]
        public void Connect_TakesTheEarliestFreeMachine_RunsThePlayer_AndRebootsIt()
        {
            FillShare("A12/mac01.txt", "A12/mac02.txt");
            File.SetLastWriteTime(Share + "/A12/mac02.txt", DateTime.Now.AddHours(-1));
            var config = Path.Combine(Path.GetTempPath(), "nomachine-config.nxs");
            File.Delete(config);
            // Set when mac02 is taken while mac01 is still free.
            var takenFirst = false;
            var watcher = new Thread(() => {
                while (File.Exists(Share + "/A12/mac02.txt")) Thread.Sleep(20);
                takenFirst = File.Exists(Share + "/A12/mac01.txt");
            });
            watcher.Start();
            var statuses = new List<string>();

            RunProgram(
                On<LoginForm>(login => LogIn(login, "student1", "student-pass")),
                On<MainForm>(main => PickRoom(main, "A12", statuses)));

            Assert.True(watcher.Join(1000) && takenFirst);
            Assert.Contains("key=\"Server host\" value=\"mac02.lab.example\"", File.ReadAllText(config));
            foreach (var status in new[] { "NoMachine service ready", "NoMachine is running", "Remote system reboot confirmed" })
                Assert.Contains(status, statuses);
            Assert.Equal("Machine released", statuses.Last());

            // Without the player the user is told, and the Mac is still rebooted.
            FillShare("B20/mac03.txt");
            statuses.Clear();
            var player = "/Program Files (x86)/NoMachine/bin/nxplayer.exe";
            File.Delete(player + ".away"); // left by a run that ended here
            File.Move(player, player + ".away");
            try
            {
                RunProgram(
                    On<LoginForm>(login => LogIn(login, "staff1", "staff-pass")),
                    On<ProgramSelectorForm>(selector => PickProgram(selector, "Game Design")),
                    On<MainForm>(main => PickRoom(main, "B20", statuses)),
                    Message("Unable to start the Remote Control application, Is No-Machine Installed?"));
            }
            finally { File.Move(player + ".away", player); }
            Assert.Equal(new[] { "Remote system reboot confirmed", "Machine released" }, statuses.Skip(statuses.Count - 2));
        }

        [Fact]
        public void Connect_SaysWhenARoomIsEmpty_OrHasNoFreeMachine()
        {
            FillShare("A14/", "A16/mac06.lock");
            var statuses = new List<string>();
            RunProgram(
                On<LoginForm>(login => LogIn(login, "student1", "student-pass")),
                On<MainForm>(main => {
                    PickRoom(main, "A14", statuses);
                    PickRoom(main, "A16", statuses);
                    main.Close();
                }));
            Assert.Equal(new[] { "No machines available in room A14", "Sorry, seems this room ran out of available machines." }, statuses);
        }

        private void CheckLogin(LoginForm form)
        {
            var errors = Field<ErrorProvider>(form, "errorProvider");
            Click(form, "OkButton");
            Assert.Equal("The username cannot be empty.", errors.GetError(Field<TextBox>(form, "userNameBox")));
            Assert.Equal("The password cannot be empty.", errors.GetError(Field<TextBox>(form, "passwordBox")));

            LogIn(form, "student1", "wrong");
            Assert.Equal(new[] { "Check username and password and try again." }, messages);
            Assert.Equal("", Field<TextBox>(form, "passwordBox").Text);
            Assert.Null(form.User);

            LogIn(form, "student1", "student-pass");
            Assert.Equal(DialogResult.OK, form.DialogResult);
            Assert.False(form.User.IsStaffUser);
        }

        private static void LogIn(Form form, string userName, string password)
        {
            Field<TextBox>(form, "userNameBox").Text = userName;
            Field<TextBox>(form, "passwordBox").Text = password;
            Click(form, "OkButton");
        }

        private static void PickProgram(Form form, string program)
        {
            var programs = Field<ComboBox>(form, "ProgramBox");
            Assert.Equal(new[] { "Game Art", "Game Design" }, programs.Items.Cast<object>().Select(group => group.ToString()));
            Assert.False(Field<Button>(form, "OkButton").Enabled);
            programs.SelectedIndex = programs.FindStringExact(program);
            Assert.True(Field<Button>(form, "OkButton").Enabled);
            Click(form, "OkButton");
        }

        /// <summary>
        /// Picks the room as the user does; the status texts set from then on go to statuses.
        /// </summary>
        private static void PickRoom(Form form, string room, List<string> statuses)
        {
            var status = Field<ToolStripStatusLabel>(form, "StatusLabel");
            EventHandler record = (sender, e) => statuses.Add(status.Text);
            status.TextChanged += record;
            Field<ToolStripComboBox>(form, "RoomBox").SelectedItem = room;
            status.TextChanged -= record;
        }

        private static void Close(Form form, Action<IEnumerable<string>> checkRooms)
        {
            checkRooms(Field<ToolStripComboBox>(form, "RoomBox").Items.Cast<string>());
            form.Close();
        }

        private static (Func<Form, bool>, Action<Form>) On<T>(Action<T> act) where T : Form
            => (form => form is T, form => act((T)form));

        private (Func<Form, bool>, Action<Form>) Message(string text) => (
            form => form.GetType().Name == "MessageBoxForm",
            form => {
                messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                Assert.Equal(text, messages.Last());
                form.Close();
            });

        private static void Click(Form form, string button) => Field<Button>(form, button).PerformClick();

        private static T Field<T>(object owner, string name)
            => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>
        /// Fills the room share: "A12/mac01.txt" is a machine's file, "A14/" an empty room.
        /// </summary>
        private static void FillShare(params string[] paths)
        {
            foreach (var path in paths)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Share, path)));
                if (!path.EndsWith("/")) File.WriteAllText(Path.Combine(Share, path), "");
            }
        }

        /// <summary>
        /// Runs Program.Main on this thread. A timer hands the newest open form to the next step once
        /// the form is the one that step waits for; the step then runs from the form's message queue,
        /// so that a dialog it opens is handed on in turn. Fails when a step fails, when Main ends
        /// before every step has run, or when a minute passes; a program that then hangs is stopped.
        /// </summary>
        private static void RunProgram(params (Func<Form, bool> isReady, Action<Form> act)[] steps)
        {
            var next = 0;
            Exception failure = null;
            var clock = Stopwatch.StartNew();
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) => {
                    if (failure == null && clock.Elapsed > TimeSpan.FromMinutes(1))
                        failure = new TimeoutException($"Step {next + 1} of {steps.Length} still waits.");
                    // A program still running a minute after that hangs; throwing ends its loop.
                    if (clock.Elapsed > TimeSpan.FromMinutes(2)) throw failure;
                    var form = Application.OpenForms.Cast<Form>().LastOrDefault();
                    if (form == null) return;
                    // After a failure the forms are closed one by one, newest first.
                    if (failure != null) form.Close();
                    else if (next < steps.Length && steps[next].isReady(form))
                    {
                        var step = steps[next++];
                        form.BeginInvoke((Action)(() => {
                            try { step.act(form); }
                            catch (Exception ex) { failure = failure ?? ex; }
                        }));
                    }
                };
                timer.Start();
                typeof(MainForm).Assembly.EntryPoint.Invoke(null, null);
            }
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
            Assert.Equal(steps.Length, next);
            // SmbShare.Dispose removes the share with an rm that runs on after it returns.
            // (Mono's WaitForExit returns at once for a process it looks up.)
            foreach (var rm in Process.GetProcessesByName("rm"))
                while (!rm.HasExited) Thread.Sleep(20);
        }
    }
}
