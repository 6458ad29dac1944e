/*
 * Event data reporting, for one unit identifier, a pre-connection count and a reserved HID count;
 * the constructor takes the counts in that order, while the properties list them the other way
 * round.
 */
using System;

namespace AppCommon.Util
{
    public class WhiteListPreConnectionChangedEventArgs : EventArgs
    {
        #region Constructors
        public WhiteListPreConnectionChangedEventArgs(string uuid, int preconnectionCount, int reservedHidCount)
        {
            this.Uuid = uuid;
            this.PreConnectionCount = preconnectionCount;
            this.ReservedHidCount = reservedHidCount;
        }
        #endregion

        #region Properties
        public int ReservedHidCount { get; }
        public int PreConnectionCount { get; }
        public string Uuid { get; }
        #endregion
    }
}
