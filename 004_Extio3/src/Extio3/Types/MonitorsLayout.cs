using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// Arrangement of the monitors of a receiver. The low four bits hold the layouts of up to two
    /// monitors, the next four bits the layouts of four monitors; <see cref="AllTwoScreenLayouts"/>
    /// and <see cref="AllScreenLayouts"/> are the groups. Explicit values keep stored or transmitted
    /// numbers stable.
    /// </summary>
    [Flags]
    public enum MonitorsLayout
    {
        /// <summary>Zero: no layout.</summary>
        None = 0,
        /// <summary>One monitor.</summary>
        Single = 0x01,
        /// <summary>Two monitors, one above the other.</summary>
        Dual = 0x02,
        /// <summary>Two monitors side by side.</summary>
        On_Screens = 0x04,
        /// <summary>Every layout of up to two monitors.</summary>
        AllTwoScreenLayouts = Single | Dual | On_Screens,
        /// <summary>Four monitors in a two by two square.</summary>
        Quad = 0x10,
        /// <summary>Four monitors in a user-defined order.</summary>
        Custom = 0x20,
        /// <summary>Every layout.</summary>
        AllScreenLayouts = AllTwoScreenLayouts | Quad | Custom,
    }

    /// <summary>
    /// Helpers for <see cref="MonitorsLayout"/>.
    /// </summary>
    public static class MonitorsLayoutExtensions
    {
        /// <summary>
        /// Number of monitors that the layout uses; 0 for <see cref="MonitorsLayout.None"/> or a group.
        /// </summary>
        public static int GetMonitorCount(this MonitorsLayout layout)
        {
            switch (layout)
            {
                case MonitorsLayout.Single:
                    return 1;
                case MonitorsLayout.Dual:
                case MonitorsLayout.On_Screens:
                    return 2;
                case MonitorsLayout.Quad:
                case MonitorsLayout.Custom:
                    return 4;
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// Layout of the monitors of a receiver and the outputs that show it, in layout order. Two
    /// instances are equal when they have the same layout and the same outputs in the same order.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Layout of the monitors of a receiver and the outputs that show it, in order.")]
    public class PhysicalMonitorsLayout : IEquatable<PhysicalMonitorsLayout>
    {
        /// <summary>
        /// Creates an empty layout, for deserialization.
        /// </summary>
        public PhysicalMonitorsLayout()
        {
            OrderedOutputs = new List<RxDisplayOutputId>();
        }

        /// <summary>
        /// Creates a layout.
        /// </summary>
        /// <param name="monitorsLayout">The arrangement.</param>
        /// <param name="orderedOutputs">The outputs, in layout order; null for none.</param>
        public PhysicalMonitorsLayout(MonitorsLayout monitorsLayout, IEnumerable<RxDisplayOutputId> orderedOutputs)
        {
            MonitorsLayout = monitorsLayout;
            OrderedOutputs = orderedOutputs != null ? new List<RxDisplayOutputId>(orderedOutputs) : new List<RxDisplayOutputId>();
        }

        /// <summary>
        /// The arrangement.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(MonitorsLayout), Description = "The arrangement of the monitors.", IsRequired = true)]
        public MonitorsLayout MonitorsLayout { get; set; }

        /// <summary>
        /// The outputs, in layout order.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(OrderedOutputs), Description = "The outputs, in layout order.", IsRequired = true, AllowMultiple = true)]
        public List<RxDisplayOutputId> OrderedOutputs { get; set; }

        /// <summary>
        /// Same layout and same outputs in the same order.
        /// </summary>
        public bool Equals(PhysicalMonitorsLayout other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            return MonitorsLayout == other.MonitorsLayout
                && (OrderedOutputs ?? new List<RxDisplayOutputId>()).SequenceEqual(other.OrderedOutputs ?? new List<RxDisplayOutputId>());
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as PhysicalMonitorsLayout);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int hash = (int)MonitorsLayout;
            foreach (var output in OrderedOutputs ?? new List<RxDisplayOutputId>())
            {
                hash = hash * 31 + (int)output;
            }
            return hash;
        }

        /// <summary>Value equality, see <see cref="Equals(PhysicalMonitorsLayout)"/>.</summary>
        public static bool operator ==(PhysicalMonitorsLayout left, PhysicalMonitorsLayout right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        /// <summary>Value inequality, see <see cref="Equals(PhysicalMonitorsLayout)"/>.</summary>
        public static bool operator !=(PhysicalMonitorsLayout left, PhysicalMonitorsLayout right)
        {
            return !(left == right);
        }
    }
}
