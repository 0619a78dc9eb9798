using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace RemoteMac
{
    public class AuthenticatedActiveDirectoryUser : AuthenticatedUserBase
    {
        // Under Mono, closing a directory connection races its reader thread, whether Dispose or the
        // finalizer closes it, and can end the program. So each searcher, which holds its connection,
        // stays open until the program ends. On .NET a searcher holds nothing beyond its entry.
        private static readonly List<DirectorySearcher> searchers = new List<DirectorySearcher>();

        /// <summary>
        /// Binds to the directory as the user and reads the user's groups. Throws when the bind
        /// fails or the user is not found.
        /// </summary>
        public AuthenticatedActiveDirectoryUser(string domain, string userName, string password)
            : base(userName, password)
        {
            using (var entry = new DirectoryEntry("LDAP://" + domain, userName, password))
            {
                var searcher = new DirectorySearcher(entry, "(sAMAccountName=" + userName + ")", new[] { "memberOf" });
                searchers.Add(searcher);
                var result = searcher.FindOne() ?? throw new InvalidOperationException(userName + " is not in the directory.");
                // "CN=Staff,OU=Groups,DC=directory,DC=example" gives "Staff".
                foreach (string memberOf in result.Properties["memberOf"])
                    groups.Add(memberOf.Split(',')[0].Substring("CN=".Length));
            }
            IsStaffUser = groups.Contains("Staff");
        }
    }
}
