/*
 * Extends the accessibility-change event data with the Guid of one stream, so a handler can tell
 * which decoding source of the unit changed.
 */
using System;

namespace AppCommon.Util
{
    public class DecodingSourceAccessibilityChangedEventArgs : AccessibilityChangedEventArgs
    {
        #region Constructors
        public DecodingSourceAccessibilityChangedEventArgs(string uuid, Guid streamID, Accessibility oldAccessibility, Accessibility newAccessibility) : base(uuid, oldAccessibility, newAccessibility)
        {
            this.StreamID = streamID;
        }
        #endregion

        #region Properties
        public Guid StreamID { get; }
        #endregion
    }
}
