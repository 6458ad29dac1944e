// Stands in for the real units, as a program: serves the units given on the command line (or in a
// file, one "kind:name:uuid:address[:urn]" a line) until Enter or Ctrl+C.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace DeviceStandIn
{
    internal static class Program
    {
        private const string Usage =
            "mono DeviceStandIn.exe [--port HTTPPORT] [--ssdp-port PORT] --unit KIND:NAME:UUID:127.0.0.X[:URN] ... [--units FILE] [--wowza PORT]\n" +
            "  KIND: tx, rx, enc (SV2 encoder), dec (SV2 decoder), maevex-enc, maevex-dec\n" +
            "  FILE: one unit a line in the same form; empty lines and lines starting with # are skipped\n" +
            "  --wowza PORT: also a Wowza server stand-in on http://127.0.0.1:PORT" + WowzaStandIn.LiveStreamsPath + "\n" +
            "  e.g. mono DeviceStandIn.exe --port 8080 --unit tx:Rack1:uuid-tx-1:127.0.0.2 --unit rx:Desk1:uuid-rx-1:127.0.0.3";

        private static int Main(string[] args)
        {
            var specs = new List<StandInUnitSpec>();
            var httpPort = StandInUnits.DefaultHttpPort;
            var ssdpPort = StandInUnits.DefaultSsdpPort;
            var wowzaPort = 0;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--unit":
                            specs.Add(StandInUnitSpec.Parse(Next(args, ref i)));
                            break;
                        case "--units":
                            specs.AddRange(File.ReadAllLines(Next(args, ref i))
                                .Select(l => l.Trim())
                                .Where(l => l.Length > 0 && !l.StartsWith("#", StringComparison.Ordinal))
                                .Select(StandInUnitSpec.Parse));
                            break;
                        case "--port":
                            httpPort = int.Parse(Next(args, ref i), CultureInfo.InvariantCulture);
                            break;
                        case "--ssdp-port":
                            ssdpPort = int.Parse(Next(args, ref i), CultureInfo.InvariantCulture);
                            break;
                        case "--wowza":
                            wowzaPort = int.Parse(Next(args, ref i), CultureInfo.InvariantCulture);
                            break;
                        case "-h":
                        case "--help":
                            Console.WriteLine(Usage);
                            return 0;
                        default:
                            throw new FormatException($"Unknown argument '{args[i]}'.");
                    }
                }
                if (specs.Count == 0 && wowzaPort == 0)
                {
                    throw new FormatException("No unit given.");
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is IOException || ex is OverflowException)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine(Usage);
                return 2;
            }

            using (var wowza = wowzaPort == 0 ? null : WowzaStandIn.Start(wowzaPort))
            using (var units = StandInUnits.Start(specs, httpPort, ssdpPort))
            {
                if (wowza != null)
                {
                    Console.WriteLine($"Wowza server  {wowza.LiveStreamsUrl}");
                }
                foreach (var unit in units.Units)
                {
                    Console.WriteLine($"{unit.Kind,-13} {unit.Spec.FriendlyName,-16} {unit.Uuid}  web {unit.BaseUri}  ssdp {unit.Address}:{ssdpPort} as {unit.Urn}");
                }
                Console.WriteLine($"Default user: {StandInUnit.DefaultAdminUserName} / {StandInUnit.DefaultAdminPassword}. Enter or Ctrl+C stops.");

                using (var stop = new ManualResetEventSlim())
                {
                    Console.CancelKeyPress += (s, e) =>
                    {
                        e.Cancel = true;
                        stop.Set();
                    };
                    var reader = new Thread(() =>
                    {
                        // Stdin closed (e.g. started in the background) does not stop the program.
                        if (Console.In.ReadLine() != null)
                        {
                            stop.Set();
                        }
                    }) { IsBackground = true };
                    reader.Start();
                    stop.Wait();
                }
            }

            return 0;
        }

        private static string Next(string[] args, ref int i)
        {
            if (i + 1 >= args.Length)
            {
                throw new FormatException($"{args[i]} needs a value.");
            }
            return args[++i];
        }
    }
}
