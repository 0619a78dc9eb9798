/*
 * Holds a signed-in user's name, staff flag and group names, and maps those group names to a
 * ComputerGroup for a semester code. Subclasses fill the protected groups list and set
 * IsStaffUser; GetComputerGroup scans the list in order and returns the first match.
 */
using System.Collections.Generic;
using System;

namespace RemoteMac
{
    public abstract class AuthenticatedUserBase
    {
        protected readonly List<string> groups = new List<string>();

        protected AuthenticatedUserBase(string userName, string password)
        {
            // The password is only checked for blankness here; it is not stored.
            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password))
                throw new ArgumentException("userName and password cannot be empty.");
            Name = userName;
        }
        public string Name { get; }

        public bool IsStaffUser { get; protected set; }

        public IReadOnlyList<string> Groups => groups;

        public ComputerGroup GetComputerGroup(string semesterCode)
        {
            foreach(var group in groups) {
                if(group.StartsWith(semesterCode+"_P")) {
                    var tokens = group.Split('_');
                        var programTokens = new List<string>();
                    // Token 0 is the semester code. For example, "S1_Pabc_x_2_student" gives
                    // program "Pabc_x".
                    for(var i=1; i<tokens.Length; i++) {
                        // encounters '1' or '2' or 'student', it means we are past the program portion already
                        if(int.TryParse(tokens[i],out _) || tokens[i] == "student") break;
                        programTokens.Add(tokens[i]);
                    }
                    var program = string.Join("_",programTokens);
                    var computerGroup = ComputerGroup.GetByProgram(program);
                    // A program unknown to ComputerGroup is skipped, so later groups still get a
                    // chance; null means none matched.
                    if(computerGroup != null)
                        return computerGroup;
                }
            }
            return null;
        }

        public override string ToString() => Name;
    }
}
