// Stands in for a network of real units: starts the given units, each on its own 127.x address
// (unicast SSDP + web service), gives tests their models, and stops everything when disposed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DeviceStandIn
{
    /// <summary>Running stand-in units. <c>using (var units = StandInUnits.Start(specs, 8080)) { ... }</c></summary>
    public sealed class StandInUnits : IDisposable
    {
        /// <summary>The port on which units answer unicast SSDP searches (as the client's SsdpUtils sends them).</summary>
        public const int DefaultSsdpPort = 11900;

        public const int DefaultHttpPort = 80;

        private readonly List<StandInUnit> units = new List<StandInUnit>();
        private readonly List<IDisposable> servers = new List<IDisposable>();

        private StandInUnits()
        {
        }

        public IReadOnlyList<StandInUnit> Units => units;

        /// <summary>The unit of this uuid.</summary>
        public StandInUnit this[string uuid] => Find(uuid) ?? throw new KeyNotFoundException($"No stand-in unit {uuid}.");

        /// <summary>The routes and handlers the units share; tests may add handlers with On(...).</summary>
        public UnitService Service { get; private set; }

        /// <summary>
        /// Starts the units: each serves its web service on http://address:httpPort/ and answers
        /// unicast SSDP on address:ssdpPort (0 leaves SSDP out). The routes are read from the
        /// request DTOs of the Extio3 assembly and of <paramref name="moreDtoAssemblies"/>.
        /// </summary>
        public static StandInUnits Start(IEnumerable<StandInUnitSpec> specs, int httpPort = DefaultHttpPort, int ssdpPort = DefaultSsdpPort, IEnumerable<Assembly> moreDtoAssemblies = null)
        {
            var list = specs?.ToList() ?? throw new ArgumentNullException(nameof(specs));
            var duplicate = list.GroupBy(s => s.Address).FirstOrDefault(g => g.Count() > 1);
            if (duplicate != null)
            {
                throw new ArgumentException($"Two units at {duplicate.Key}; each needs its own address.", nameof(specs));
            }

            var assemblies = new List<Assembly> { typeof(Extio3.Types.Context).Assembly };
            assemblies.AddRange(moreDtoAssemblies ?? Enumerable.Empty<Assembly>());
            var result = new StandInUnits();
            result.Service = new UnitService(new RouteTable(assemblies));
            try
            {
                foreach (var spec in list)
                {
                    var unit = new StandInUnit(spec, httpPort, spec.Urn ?? DefaultUrn(spec.Kind), result);
                    result.units.Add(unit);
                    result.servers.Add(new WebServiceHost(unit, result.Service));
                    if (ssdpPort > 0)
                    {
                        result.servers.Add(new SsdpResponder(unit, ssdpPort));
                    }
                }
            }
            catch
            {
                result.Dispose();
                throw;
            }

            return result;
        }

        public StandInUnit Find(string uuid) =>
            units.FirstOrDefault(u => string.Equals(u.Uuid, uuid, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The URN a kind answers SSDP as: for transmitters and receivers the client's own
        /// KVMClient.UnitURN.Extio3Tx / Extio3Rx when that type exists (read at start, so an
        /// override made before is followed), else a URN of the same form.
        /// </summary>
        public static string DefaultUrn(StandInUnitKind kind)
        {
            switch (kind)
            {
                case StandInUnitKind.Transmitter:
                    return ClientUrn("Extio3Tx") ?? "urn:schemas-upnp-org:device:Extio3Tx:1";
                case StandInUnitKind.Receiver:
                    return ClientUrn("Extio3Rx") ?? "urn:schemas-upnp-org:device:Extio3Rx:1";
                case StandInUnitKind.Sv2Encoder:
                    return ClientUrn("Sv2Encoder") ?? "urn:schemas-upnp-org:device:Sv2Encoder:1";
                case StandInUnitKind.Sv2Decoder:
                    return ClientUrn("Sv2Decoder") ?? "urn:schemas-upnp-org:device:Sv2Decoder:1";
                case StandInUnitKind.MaevexEncoder:
                    return ClientUrn("MaevexEncoder") ?? "urn:schemas-upnp-org:device:MaevexEncoder:1";
                default:
                    return ClientUrn("MaevexDecoder") ?? "urn:schemas-upnp-org:device:MaevexDecoder:1";
            }
        }

        private static string ClientUrn(string member)
        {
            var type = typeof(Extio3.Types.Context).Assembly.GetType("KVMClient.UnitURN", false);
            if (type == null)
            {
                return null;
            }
            const BindingFlags Flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.IgnoreCase;
            var value = type.GetField(member, Flags)?.GetValue(null) ?? type.GetProperty(member, Flags)?.GetValue(null, null);
            return value as string;
        }

        /// <summary>Stops every server and removes the units' files.</summary>
        public void Dispose()
        {
            foreach (var server in servers)
            {
                try
                {
                    server.Dispose();
                }
                catch (Exception)
                {
                }
            }
            servers.Clear();
            foreach (var unit in units)
            {
                unit.DeleteFiles();
            }
        }
    }
}
