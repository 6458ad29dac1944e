using System.Collections.Generic;
using System.Runtime.Serialization;
using QUALETRO.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// One way of placing several video sources in a processor frame, read from the layout XML
    /// file. The item bounds are given on WorkSurfaceSize and scaled to the real frame size.
    /// </summary>
    [DataContract]
    public class ProcessorSourceLayout
    {
        public ProcessorSourceLayout()
        {
            Items = new List<ProcessorSourceLayoutItem>();
        }

        [DataMember]
        public string LayoutID { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public Size WorkSurfaceSize { get; set; }

        /// <summary>
        /// One item per video source, in source order.
        /// </summary>
        [DataMember]
        public List<ProcessorSourceLayoutItem> Items { get; set; }
    }

    /// <summary>
    /// The region of one video source in a layout, and its stacking order.
    /// </summary>
    [DataContract]
    public class ProcessorSourceLayoutItem
    {
        [DataMember]
        public Rectangle Bounds { get; set; }

        [DataMember]
        public int ZOrder { get; set; }
    }
}
