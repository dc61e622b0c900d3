using System;

namespace Common
{
    public class ChineseCalendarException : Exception
    {
        public ChineseCalendarException(string msg) : base(msg)
        {
        }
    }
}
