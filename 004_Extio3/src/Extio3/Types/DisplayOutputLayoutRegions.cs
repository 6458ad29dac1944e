using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// A layout of regions (tiles) that a display output of a receiver can use.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "A layout of regions of a display output.")]
    public class DisplayOutputLayoutRegions
    {
        /// <summary>
        /// Id of the default layout: one region covering the whole output.
        /// </summary>
        public const int DefaultLayoutId = 0;

        /// <summary>
        /// The default layout: one region covering the whole output. A new instance is returned
        /// each time; compare layouts by <see cref="Id"/>.
        /// </summary>
        public static DisplayOutputLayoutRegions Default
        {
            get
            {
                var layout = new DisplayOutputLayoutRegions { Id = DefaultLayoutId, Name = "Default" };
                layout.RegionsByIndex.Add(0, new RectangleFloat { Left = 0f, Top = 0f, Right = 1f, Bottom = 1f });
                return layout;
            }
        }

        /// <summary>
        /// Id of the layout.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Id), Description = "Id of the layout.", IsRequired = true)]
        public int Id { get; set; }

        /// <summary>
        /// Name of the layout.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Name), Description = "Name of the layout.", IsRequired = true)]
        public string Name { get; set; }

        /// <summary>
        /// Regions of the layout by zero-based region index, each given in fractions (0 to 1) of
        /// the output.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(RegionsByIndex), Description = "Regions of the layout by index, in fractions of the output.", IsRequired = true)]
        public Dictionary<int, RectangleFloat> RegionsByIndex { get; set; } = new Dictionary<int, RectangleFloat>();

        /// <summary>
        /// Returns the name of the layout.
        /// </summary>
        public override string ToString()
        {
            return Name ?? Id.ToString();
        }
    }
}
