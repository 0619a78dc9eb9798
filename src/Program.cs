/*
 * Runs the program by starting the message loop on MainForm.
 */
using System;
using System.Windows.Forms;

namespace RemoteMac
{
    static class Program
    {
        [STAThread]
        static void Main() => Application.Run(new MainForm());
    }
}
