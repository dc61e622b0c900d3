using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// Enables me to store data in a generic format so that the object structure isn't required to be known ahead of time.
    /// </summary>
    public static class Dump
    {
        public static List<object> batchList;

        public static string batchTitle;

        /// <summary>
        /// Both fields start non-null, so readers can add to the list or read the title without
        /// null checks.
        /// </summary>
        static Dump()
        {
            batchList = new List<object>();

            batchTitle = "";
        }
    }
}
