/*
 * Event data carrying one TimeSpan, fixed at construction and read-only to callers.
 */
using System;

namespace App.Common.Util
{
    public class TimeSpanEventArgs : EventArgs
    {
        public TimeSpanEventArgs(TimeSpan timespan)
        {
            TimeSpan = timespan;
        }

        public TimeSpan TimeSpan { get; private set; }
    }
}
