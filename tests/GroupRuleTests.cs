/*
 * Checks which computer group a user's directory groups give for a semester code, with the test
 * user's groups added directly.
 */
using Xunit;

namespace RemoteMac.Tests
{
    public class GroupRuleTests
    {
        private class User : AuthenticatedUserBase
        {
            public User(params string[] directoryGroups) : base("someone", "secret") => groups.AddRange(directoryGroups);
        }

        [Fact]
        public void GetComputerGroup_TakesTheFirstKnownProgramOfTheSemester()
        {
            var user = new User("FA26_Staff", "SP26_PGame_Design_1_student", "FA26_PUnknown_2_student", "FA26_PGame_Art_1_student", "FA26_PGame_Design_student");

            // For FA26, PUnknown has no group, so PGame_Art, the next FA26 program, is expected.
            Assert.Same(ComputerGroup.GetByProgram("PGame_Art"), user.GetComputerGroup("FA26"));
            Assert.Same(ComputerGroup.GetByProgram("PGame_Design"), user.GetComputerGroup("SP26"));
            // No group starts with SU26.
            Assert.Null(user.GetComputerGroup("SU26"));
            Assert.Null(ComputerGroup.GetByProgram("PUnknown"));
        }
    }
}
