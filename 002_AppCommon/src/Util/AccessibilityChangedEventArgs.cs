/*
 * Carries a unit's identifier together with its accessibility before and after a change, so a
 * handler can react to the transition; all three values are fixed when the object is constructed.
 */
using System;

namespace AppCommon.Util
{
    public class AccessibilityChangedEventArgs : EventArgs
    {
        #region Constructors
        public AccessibilityChangedEventArgs(string uuid, Accessibility oldAccessibility, Accessibility newAccessibility)
        {
            this.Uuid = uuid;
            this.OldAccessibility = oldAccessibility;
            this.NewAccessibility = newAccessibility;
        }
        #endregion

        #region Properties
        public string Uuid { get; }
        public Accessibility OldAccessibility { get; }
        public Accessibility NewAccessibility { get; }
        #endregion
    }
}
