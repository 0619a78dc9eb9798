using System;
using System.Collections.Generic;

namespace RemoteMac
{
    public class ComputerGroup
    {
        /// <summary>
        /// Read once from the ComputerGroups resource, one group a line: program;faculty program;rooms,
        /// e.g. "PGame_Art;Game Art;A12,A14". Keyed by program.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, ComputerGroup> Groups = Load(Properties.Resources.ComputerGroups);

        private ComputerGroup(string facultyProgram, string[] rooms)
        {
            FacultyProgram = facultyProgram;
            Rooms = rooms;
        }

        /// <summary>
        /// Empty for a group that staff cannot choose.
        /// </summary>
        public string FacultyProgram { get; }

        public IReadOnlyCollection<string> Rooms { get; }

        public static ComputerGroup GetByProgram(string program)
            => Groups.TryGetValue(program, out var group) ? group : null;

        private static Dictionary<string, ComputerGroup> Load(string data)
        {
            var groups = new Dictionary<string, ComputerGroup>();
            foreach (var line in data.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var fields = line.Split(';');
                groups[fields[0]] = new ComputerGroup(fields[1], fields[2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            }
            return groups;
        }

        public override string ToString() => FacultyProgram;
    }
}
