/*
 * Checks KnownUnit as a value type: == and the hash code compare every field, PhysicalAddresses
 * included. A list of units must also survive a DataContractSerializer round trip unchanged.
 * Create builds a separate but identical instance on each call, so equal results show value
 * comparison rather than reference comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Extio3.Types;
using KVMClient;
using Xunit;

namespace Tests
{
    public class KnownUnitTests
    {
        /// <summary>
        /// Every call yields a new object with the same fields, and only friendlyName can vary,
        /// which lets one field be changed on its own.
        /// </summary>
        private static KnownUnit Create(string friendlyName = "Desk 1") =>
            new KnownUnit("urn:test:device:transmitter:1", "uuid-1", new Uri("http://127.0.0.2/"), "00:11:22:33:44:55", DeviceType.Transmitter,
                friendlyName, default(DetailedDeviceType), "Product", new HashSet<string> { "00:11:22:33:44:55" }, new UnitUri("http://127.0.0.2"));

        [Fact]
        public void Equality_ComparesEveryField()
        {
            Assert.True(Create() == Create());
            Assert.Equal(Create().GetHashCode(), Create().GetHashCode());
            Assert.True(Create() != Create("Desk 2"));

            var withoutAddresses = Create();
            // A null address set on one side must make the units unequal rather than equal.
            withoutAddresses.PhysicalAddresses = null;
            Assert.NotEqual(Create(), withoutAddresses);
            Assert.False(Create().Equals(null));
        }

        [Fact]
        public void DataContractRoundTrip_KeepsTheUnit()
        {
            var unit = Create();
            // The serializer is typed for the list itself, the same type that is written and read
            // back.
            var serializer = new DataContractSerializer(typeof(List<KnownUnit>));
            using var stream = new MemoryStream();
            serializer.WriteObject(stream, new List<KnownUnit> { unit });
            // The stream must be rewound, or ReadObject would start at its end.
            stream.Position = 0;

            var read = (List<KnownUnit>)serializer.ReadObject(stream);

            Assert.Equal(unit, Assert.Single(read));
        }
    }
}
