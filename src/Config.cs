using System;

namespace RemoteMac
{
    public static class Config
    {
        /// <summary>
        /// The current semester's code, as directory groups start with it: FA for September to
        /// December, SP for January to April, SU for May to August, then the two-digit year (FA26).
        /// </summary>
        public static string GetCurrentSemesterCode()
        {
            var today = DateTime.Today;
            var semester = today.Month >= 9 ? "FA" : today.Month >= 5 ? "SU" : "SP";
            return semester + (today.Year % 100).ToString("00");
        }
    }
}
