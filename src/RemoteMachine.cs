/*
 * An immutable record of one host in a room, with the time its availability file was last written.
 * Sorting orders machines by that time, oldest first.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace RemoteMac
{
    public class RemoteMachine : IComparable<RemoteMachine>
    {
        public RemoteMachine(string roomName, string hostName, DateTime connectionTime)
        {
            RoomName = roomName;
            HostName = hostName;
            ConnectionTime = connectionTime;
        }

        public string HostName { get; }
        public string RoomName { get; }
        public DateTime ConnectionTime { get; }

        public int CompareTo([AllowNull] RemoteMachine other)
        {
            // Returning -1 places this machine before a null one.
            if (other == null) return -1;

            return ConnectionTime.CompareTo(other.ConnectionTime);
        }
        public override string ToString() => HostName;
    }
}
