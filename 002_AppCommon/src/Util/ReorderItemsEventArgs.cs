using System;

namespace AppCommon.Util
{
    /// <summary>
    /// Section and position indexes for moving an item, possibly into another whitelist group.
    /// </summary>
    public class ReorderItemsEventArgs : EventArgs
    {
        public ReorderItemsEventArgs(int sourceSection, int sourceObject, int destSection, int destObject)
        {
            this.SourceSection = sourceSection;
            this.DestinationSection = destSection;
            this.From = sourceObject;
            this.To = destObject;
        }

        public int SourceSection { get; } // used when moving within a whitelist group, if we move outside the group, see destination section

        public int DestinationSection { get; } // used when moving to a whitelist group, as the sources might come from outside the destination group

        public int From { get; }

        public int To { get; }
    }
}
