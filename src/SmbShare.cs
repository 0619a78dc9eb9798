/*
 * Connects to a network share of rooms, where each room is a directory of per-host files marking
 * free machines, and lets callers list rooms and machines and claim one. On Windows the
 * constructor opens the share through the WNet API. Elsewhere it creates a local directory and
 * mounts the share there with smbfs. Dispose, which the finalizer also reaches, undoes that setup
 * once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace RemoteMac
{
    public class SmbShare : IDisposable
    {
        /// <summary>
        /// Returns zero on success or a Win32 error code, which the constructor raises as
        /// Win32Exception.
        /// </summary>
        [DllImport("Mpr.dll")]
        private static extern int WNetUseConnection(
            IntPtr hwndOwner,
            NETRESOURCE lpNetResource,
            string lpPassword,
            string lpUserID,
            int dwFlags,
            string? lpAccessName,
            string? lpBufferSize,
            string? lpResult
        );

        /// <summary>
        /// Passing false for fForce makes the call fail rather than drop a connection that is still
        /// in use.
        /// </summary>
        [DllImport("Mpr.dll")]
        private static extern int WNetCancelConnection2(
            string lpName,
            int dwFlags,
            bool fForce
        );

        private const int NO_ERROR = 0;
        private const int RESOURCETYPE_DISK = 0x00000001;
        private const int CONNECT_UPDATE_PROFILE = 0x00000001;

        /// <summary>
        /// Set by the assignment inside the constructor's if condition, and chooses the same branch
        /// again in Dispose.
        /// </summary>
        private readonly bool runningWindows = false;
        private readonly string pathToRoomDirectory;
        private bool disposed;

        public SmbShare()
        {
            if (runningWindows = Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                pathToRoomDirectory = Path.Combine(@"\\203.0.113.10", @"nom\available");

                var netResource = new NETRESOURCE
                {
                    dwType = RESOURCETYPE_DISK,
                    lpRemoteName = pathToRoomDirectory
                };

                int result = WNetUseConnection(
                    IntPtr.Zero,
                    netResource,
                    "<password>",
                    @"example\user",
                    0,
                    null,
                    null,
                    null
                );

                // A failed connection throws from the constructor, so there is no instance to
                // dispose, and no finalizer runs to cancel the connection that was never made.
                if (result != NO_ERROR)
                {
                    GC.SuppressFinalize(this);
                    throw new Win32Exception(result);
                }
            }
            else
            {
                // Each command is waited for, so mount finds its mount point and the share is
                // mounted before it is first read.
                using (var mkdir = Process.Start("mkdir", pathToRoomDirectory = "/tmp/NOM")) mkdir.WaitForExit();
                using (var mount = Process.Start("mount", "-t smbfs -o nobrowse smb://example\\user:<password>@nom\\available " + pathToRoomDirectory + "/")) mount.WaitForExit();
            }
        }
        /// <summary>
        /// Runs the same teardown as an explicit Dispose for an instance that was never disposed.
        /// </summary>
        ~SmbShare()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Called first, so the finalizer will not run after an explicit Dispose, even when the
            // teardown below throws.
            GC.SuppressFinalize(this);
            // A second call finds the connection already cancelled and the share already removed.
            if (disposed) return;
            // Set before the teardown, so a teardown that throws is not retried on a later call.
            disposed = true;

            if (runningWindows)
            {
                int result = WNetCancelConnection2(pathToRoomDirectory, CONNECT_UPDATE_PROFILE, false);

                if (result != NO_ERROR) throw new Win32Exception(result);
            }
            else
            {
                // rm starts only once umount has ended, so it does not reach into the mounted share.
                using (var umount = Process.Start("umount", "-f " + pathToRoomDirectory)) umount.WaitForExit();
                // rm is started but not waited for, so the directory may still exist when Dispose
                // returns.
                Process.Start("rm", "-Rf " + pathToRoomDirectory).Dispose();
            }
        }

        /// <summary>
        /// For example, room "A" and host "mac1" give root/A/mac1; Take then appends ".txt".
        /// </summary>
        private string GetPathForAvailable(RemoteMachine machine)
            => Path.Combine(pathToRoomDirectory, machine.RoomName, machine.HostName);

        /// <summary>
        /// Sends a synchronous ping on each read and returns true only for a Success reply. It is
        /// static, so it can be checked before constructing an instance.
        /// </summary>
        public static bool IsReachable
        {
            get
            {
                using (var pinger = new Ping())
                {
                    var ping = pinger.Send("203.0.113.10");

                    return ping.Status == IPStatus.Success;
                }
            }
        }

        public bool Take(RemoteMachine machine)
        {
            string pathToComputerAvailable = GetPathForAvailable(machine) + ".txt";

            if (!File.Exists(pathToComputerAvailable))
            {
                Debug.WriteLine("Already taken ?");
                return false;
            }

            // The file is renamed before it is deleted: a rename fails once another client has
            // taken the file, where a delete would not, so only one of them gets true.
            string pathToComputerTaken = pathToComputerAvailable + "." + Guid.NewGuid();
            // An IOException from the move counts as losing the claim; any other exception
            // propagates.
            try
            {
                File.Move(pathToComputerAvailable, pathToComputerTaken);
            }
            catch (IOException)
            {
                return false;
            }
            File.Delete(pathToComputerTaken);
            return true;
        }
        public void Release(RemoteMachine machine)
        {
            // nop
        }

        /// <summary>
        /// Yields each subdirectory name of the root, or nothing if the root is missing. The
        /// directory is read only once enumeration starts.
        /// </summary>
        public IEnumerable<string> EnumerateRooms()
        {
            var directory = new DirectoryInfo(pathToRoomDirectory);

            if (directory.Exists)
            {
                foreach (DirectoryInfo roomDir in directory.GetDirectories())
                {
                    yield return roomDir.Name;
                }
            }
        }
        /// <summary>
        /// Keeps only the rooms named in group.Rooms; a null group yields nothing.
        /// </summary>
        public IEnumerable<string> EnumerateRooms(ComputerGroup? group)
        {
            if (group != null)
            {
                foreach (string roomDir in EnumerateRooms())
                {
                    if (group.Rooms.Contains(roomDir))
                        yield return roomDir;
                }
            }
        }
        /// <summary>
        /// Each file becomes a machine whose host is the file name without its last extension, so
        /// "mac1.txt" gives "mac1". Its last write time becomes the ConnectionTime that machines
        /// sort by. A missing room yields nothing.
        /// </summary>
        public IEnumerable<RemoteMachine> EnumerateMachinesInRoom(string roomName)
        {
            var directory = new DirectoryInfo(Path.Combine(pathToRoomDirectory, roomName));

            if (directory.Exists)
            {
                foreach (FileInfo host in directory.GetFiles())
                    yield return new RemoteMachine(
                        roomName,
                        Path.ChangeExtension(host.Name, null!),
                        host.LastWriteTime
                    );
            }
        }

        /// <summary>
        /// Sequential layout matching the Win32 NETRESOURCE structure; only dwType and lpRemoteName
        /// are set, and the rest keep these defaults.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class NETRESOURCE
        {
            public int dwScope = 0;
            public int dwType = 0;
            public int dwDisplayType = 0;
            public int dwUsage = 0;
            public string lpLocalName = "";
            public string lpRemoteName = "";
            public string lpComment = "";
            public string lpProvider = "";
        }
    }
}
