/*
 * Resets the shared unit access and distribution hub, then starts the given units on one fixed
 * HTTP port. The helpers build a unit's URI and admin credentials, poll a condition, and find a
 * monitored unit by uuid.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DeviceStandIn;
using KVMClient;

namespace Tests
{
    /// <summary>Starts stand-in units on 127.0.0.x and gives a fresh UnitAccess and unit distribution hub for each test.</summary>
    internal static class StandIn
    {
        public const int HttpPort = 18080;

        public static StandInUnits Start(params StandInUnitSpec[] specs)
        {
            UnitAccess.Instance.Dispose();
            // Clearing this private static field leads the next use of the hub to build a fresh
            // one.
            typeof(AppCommon.ViewModels.UnitDistributionCenter).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return StandInUnits.Start(specs, HttpPort);
        }

        public static UnitUri UriOf(string address) => new UnitUri($"http://{address}:{HttpPort}");

        public static Credentials DefaultAdmin => new Credentials { UserName = StandInUnit.DefaultAdminUserName, Password = StandInUnit.DefaultAdminPassword };

        public static async Task<bool> WaitUntil(Func<bool> condition, int seconds = 20)
        {
            // Polls every 100 ms, 200 times for the default 20 seconds, then checks once more.
            for (var i = 0; i < seconds * 10 && !condition(); i++)
            {
                await Task.Delay(100);
            }
            return condition();
        }

        public static UnitSnapshot Unit(string uuid) => UnitAccess.Instance.Monitor.Units.FirstOrDefault(u => u.Uuid == uuid);
    }
}
