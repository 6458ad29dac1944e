/*
 * Event data wrapping a single DateTime, set once in the constructor and read-only to callers.
 */
using System;

namespace App.Common.Util
{
    public class RecorderDateTimeEventArgs : EventArgs
    {
        public RecorderDateTimeEventArgs(DateTime dateTime)
        {
            DateTime = dateTime;
        }

        public DateTime DateTime { get; private set; }
    }
}
