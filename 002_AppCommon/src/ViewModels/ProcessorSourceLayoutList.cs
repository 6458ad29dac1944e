/*
 * Serializable, named group of processor source layouts that carries a minimum and maximum aspect
 * ratio. The constructor sets Layouts to an empty list, so it is never null after construction.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AppCommon.ViewModels
{
    [DataContract]
    public class ProcessorSourceLayoutList
    {
        public ProcessorSourceLayoutList()
        {
            Layouts = new List<ProcessorSourceLayout>();
        }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public double MinimumAspectRatio { get; set; }
        [DataMember]
        public double MaximumAspectRatio { get; set; }

        [DataMember]
        public List<ProcessorSourceLayout> Layouts { get; set; }
    }
}
