/*
 * Prepares the process at start-up and drives the shared UnitAccess monitor afterwards. Initialize
 * comes first: it sets logging and TLS options, builds the dependency container, and then uses
 * that container to restore saved credentials. SetOptionsFromCommandLineArgs stores the debug
 * options that StartDiscoveryAsync reads, so it has to run before discovery if known units are to
 * be added. Suspend and resume only stop and restart monitoring. StopDiscovery also disposes the
 * shared instance.
 */
using AppAndDevice;
using AppCommon;
using AppCommon.Util;
using AppCommon.ViewModels;
using Autofac;
using KVMClient;
using System;
using System.Media;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Collections.Concurrent;
using Extio3.Types;

namespace AppWindows
{
    public static class AppInit
    {
        static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        public static void Initialize()
        {
            Thread.CurrentThread.Name = "UI Thread";

            LoggerManager.Logger2Factory = new QUALETRO.Net45.LoggerFactoryNet();
            LoggerManager.LogLevel = KVMClient.LogLevel.Debug;


            // Turn off SSL3, TLS 1.0 and TLS 1.1, and turn on TLS 1.2 and TLS 1.3 for all connections.
            ServicePointManager.SecurityProtocol = (ServicePointManager.SecurityProtocol & ~(SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11)) | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

            var ua = UnitAccess.Instance;

            // This object manages distribution of units over ip groups when running apps with multiple UnitAccess's. Ie app running in many ip groups.
            _ = UnitDistributionCenter.Instance;

            // Register app-scope services/controllers
            IoCContainer.Builder.Register(c => new ExportedConfigurationController()).SingleInstance().As<ExportedConfigurationControllerBase>();
            IoCContainer.Builder.Register(c => new UserPersistedInfoController()).SingleInstance().As<IUserPersistedInfoController>();
            // Registered without SingleInstance, so each resolve of IADHelper gets a new helper
            // with its own connection.
            IoCContainer.Builder.RegisterType<ADHelper>().As<IADHelper>();
            IoCContainer.Builder.Register(c => new CustomLayoutLoader(System.IO.Path.Combine(FileLocations.LocalDataFilesFolder, "Layouts"))).SingleInstance().As<AppCommon.ViewModels.Source.CustomLayoutLoaderBase>();

            // Build must come after every registration and before the Resolve below.
            IoCContainer.Container = IoCContainer.Builder.Build();

            // Log user in automatically
            var creds = IoCContainer.Container.Resolve<IUserPersistedInfoController>().PersistedInfo.Credentials;
            if (creds != null)
            {
                ua.SV2Credentials = creds;
                Log.Info("User " + (creds.UserName ?? "(null)") + " automatically logged into ECM, with " +
                    (creds.Password == null ? "no" : "a") + " password.");
            }
            else
            {
                Log.Info("ECM starts with no user logged in.");
            }

            LoadMaevexPassword();
        }

        /// <summary>
        /// Gives the older encoders and decoders the password saved for them, when one was saved.
        /// </summary>
        public static void LoadMaevexPassword()
        {
            // When Load returns null nothing is assigned, so the current password stays as it was.
            var maevexCredentials = new UserPersistedInfo().Load(FileLocations.Garvevik1CredentialsFilePath);
            if (maevexCredentials != null)
            {
                UnitAccess.Instance.MaevexPassword = maevexCredentials.Password;
            }
        }

        public static async Task StartDiscoveryAsync(ClientSettings clientSettings)
        {
            // The exclusions are awaited first, so they are in place before known units are added
            // and monitoring begins.
            await UnitAccess.Instance.Monitor.Exclusion.ExcludeIpAddressesAsync(clientSettings.ExcludedIpAddresses);
            await UnitAccess.Instance.Monitor.Exclusion.ExcludeIpAddressRangesAsync(clientSettings.ExcludedIpAddressRanges);
            await UnitAccess.Instance.Monitor.Exclusion.ExcludeUuidsAsync(clientSettings.ExcludedUuids);
            // When DebugOptions is null the comparison is false and known units are skipped. They
            // are added only when options exist and playback is off.
            if (UnitAccess.Instance.DebugOptions?.IsPlaybackActive == false)
            {
                await UnitAccess.Instance.Monitor.AddKnownUnitsAsync(clientSettings.KnownUnits);
            }
            await UnitAccess.Instance.StartMonitoringAsync();
        }

        public static void StopDiscovery(CancellationToken cancelToken)
        {
            // Blocks until monitoring stops, then disposes the shared instance. A cancelled or
            // failed stop surfaces from Wait as an AggregateException and skips the Dispose.
            UnitAccess.Instance.StopMonitoringAsync(cancelToken).Wait();
            UnitAccess.Instance.Dispose();
        }

        public static async Task SuspendMonitoringAsync(CancellationToken cancelToken)
        {
            await UnitAccess.Instance.StopMonitoringAsync(cancelToken);
        }

        public static async Task ResumeMonitoringAsync()
        {
            await UnitAccess.Instance.StartMonitoringAsync();
        }

        /// <summary>
        /// Rejects --record combined with --playback in either order, and rejects any unknown
        /// argument; matching is case-sensitive. For '--playback --file x.rec --ff' the result is
        /// playback on, fast-forward on and location 'x.rec'.
        /// </summary>
        public static void SetOptionsFromCommandLineArgs(String[] args)
        {
            bool recordingActive = false;
            bool recordingAppendSet = false;
            bool playbackActive = false;
            bool fastForwardSet = false;
            bool ignoreProxy = false;
            String fileArg = String.Empty;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--record":
                        if (playbackActive)
                        {
                            throw new ArgumentException("Cannot set --record because --playback is already set.", "--record");
                        }
                        recordingActive = true;
                        break;
                    case "--playback":
                        if (recordingActive)
                        {
                            throw new ArgumentException("Cannot set --playback because --record is already set.", "--playback");
                        }
                        playbackActive = true;
                        break;
                    case "--append":
                        recordingAppendSet = true;
                        break;
                    case "--fastforward":
                    case "--ff":
                        fastForwardSet = true;
                        break;
                    case "--file":
                        if (i + 1 < args.Length)
                        {
                            // The next argument is taken as the path whatever it is, so '--file
                            // --ff' sets the path to '--ff'.
                            fileArg = args[i + 1];
                            i++;
                        }
                        else
                        {
                            throw new ArgumentException("Cannot set --file without a valid path.", "--file");
                        }
                        break;
                    case "--noproxy":
                        ignoreProxy = true;
                        break;
                    default:
                        throw new ArgumentException("Unknown argument " + args[i]);
                }
            }

            // The options are always replaced, so running with no arguments gives all flags off
            // and an empty location.
            UnitAccess.Instance.DebugOptions = new DebugOptions()
            {
                IsRecordingActive = recordingActive,
                IsPlaybackActive = playbackActive,
                IsRecordingAppended = recordingAppendSet,
                IsPlaybackFastForwarded = fastForwardSet,
                RecordingLocation = fileArg,
                IgnoreProxy = ignoreProxy
            };
        }
    }
}
