/*
 * Returns the current local time through DateTime.Now, with no other logic.
 */
using System;

namespace SollaLia.Foundation.Utilities
{
    public static class TimeX
    {
        /// <summary>
        /// 当前本地时间
        /// </summary>
        public static DateTime Now
        {
            get { return DateTime.Now; }
        }
    }
}
