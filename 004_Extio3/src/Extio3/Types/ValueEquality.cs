using QUALETRO.Types;

namespace Extio3.Types
{
    /// <summary>
    /// A mapping is equal to another when all its data members are (outputs, streams, routing).
    /// </summary>
    public partial class ConnectionMapping
    {
        public override bool Equals(object obj) => DataContractValue.AreEqual(this, obj);

        public override int GetHashCode() => DataContractValue.GetHashCode(this);

        public static bool operator ==(ConnectionMapping left, ConnectionMapping right) => DataContractValue.AreEqual(left, right);

        public static bool operator !=(ConnectionMapping left, ConnectionMapping right) => !DataContractValue.AreEqual(left, right);
    }

    /// <summary>
    /// An aggregation is equal to another with the same name, id and mapping.
    /// </summary>
    public partial class AggregationConfigDetails
    {
        public override bool Equals(object obj) => DataContractValue.AreEqual(this, obj);

        public override int GetHashCode() => DataContractValue.GetHashCode(this);
    }

    /// <summary>
    /// Settings read twice from a unit that did not change them are equal.
    /// </summary>
    public partial class CommonSettings
    {
        public override bool Equals(object obj) => DataContractValue.AreEqual(this, obj);

        public override int GetHashCode() => DataContractValue.GetHashCode(this);

        public static bool operator ==(CommonSettings left, CommonSettings right) => DataContractValue.AreEqual(left, right);

        public static bool operator !=(CommonSettings left, CommonSettings right) => !DataContractValue.AreEqual(left, right);
    }

    /// <summary>
    /// Settings read twice from a receiver that did not change them are equal.
    /// </summary>
    public partial class RxSettings
    {
        public override bool Equals(object obj) => DataContractValue.AreEqual(this, obj);

        public override int GetHashCode() => DataContractValue.GetHashCode(this);

        public static bool operator ==(RxSettings left, RxSettings right) => DataContractValue.AreEqual(left, right);

        public static bool operator !=(RxSettings left, RxSettings right) => !DataContractValue.AreEqual(left, right);
    }
}
