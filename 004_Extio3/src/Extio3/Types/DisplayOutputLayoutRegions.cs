using System;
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
            get { return new DisplayOutputLayoutRegions { Id = DefaultLayoutId, Name = "Default" }; }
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
        /// Returns the name of the layout.
        /// </summary>
        public override string ToString()
        {
            return Name ?? Id.ToString();
        }
    }
}
