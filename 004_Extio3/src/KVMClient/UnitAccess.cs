using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using KVMClient.Internal;

namespace KVMClient
{
    /// <summary>
    /// Entry point of the client: the units monitor (discovery and the Units' latest state), the
    /// controllers that send requests to the Units, and the options that apply to all of them
    /// (credentials, certificate checks, debugging options). One instance per process.
    /// </summary>
    public sealed class UnitAccess : IDisposable
    {
        #region Private Fields

        private static readonly ILogger2 Log = LoggerManager.GetLogger2();
        private static readonly object InstanceSync = new object();
        private static UnitAccess instance;

        private readonly List<IBackgroundUnitDiscoveryProvider> addedProviders = new List<IBackgroundUnitDiscoveryProvider>();
        private DebugOptions debugOptions;
        private bool isDisposed;

        #endregion Private Fields

        #region Private Constructors

        /// <summary>
        /// Builds the KVMClient container (units monitor, controllers, contact clients and the
        /// multicast SSDP discovery provider) and resolves the monitor and controllers from it.
        /// </summary>
        private UnitAccess()
        {
            var builder = new ContainerBuilder();
            builder.Register(c => new UnitsMonitor()).AsSelf().SingleInstance();
            builder.Register(c => new SV2Controller(c.Resolve<UnitsMonitor>())).AsSelf().SingleInstance();
            builder.Register(c => new SV2DecController(c.Resolve<UnitsMonitor>())).AsSelf().SingleInstance();
            builder.Register(c => new MaevexController(c.Resolve<UnitsMonitor>())).AsSelf().SingleInstance();
            builder.Register(c => new UnicastSsdpUnitContactClient()).As<IUnitFirstContactClient>();
            builder.Register(c => new PingUnitContactClient()).As<IUnitContactClient>();
            // The URNs are read when monitoring starts, after any UnitURN.Override.
            builder.Register(c => new UnitDiscoveryProviderMmlSsdp(UnitURN.MonitoredUrns)).As<IBackgroundUnitDiscoveryProvider>().SingleInstance();
            IoCContainer.Initialize(builder.Build());

            Monitor = IoCContainer.Instance.Resolve<UnitsMonitor>();
            SV2Controller = IoCContainer.Instance.Resolve<SV2Controller>();
            SV2DecController = IoCContainer.Instance.Resolve<SV2DecController>();
            MaevexController = IoCContainer.Instance.Resolve<MaevexController>();
            Monitor.CredentialsSource = () => SV2Controller.Credentials;
            Monitor.MaevexCredentialsSource = () => MaevexController.AreCredentialsSet ? new Credentials { UserName = MaevexController.UserName, Password = MaevexController.Password } : null;
        }

        #endregion Private Constructors

        #region Public Properties

        /// <summary>
        /// Gets the instance, created on first use (and again after <see cref="Dispose"/>).
        /// </summary>
        public static UnitAccess Instance
        {
            get
            {
                lock (InstanceSync)
                {
                    return instance ?? (instance = new UnitAccess());
                }
            }
        }

        /// <summary>
        /// Gets the units monitor: the Units found and their latest state.
        /// </summary>
        public UnitsMonitor Monitor { get; }

        /// <summary>
        /// Gets the controller of the Extio3 transmitters and receivers (and of the requests
        /// common to the other Units).
        /// </summary>
        public SV2Controller SV2Controller { get; }

        /// <summary>
        /// Gets the controller of the SV2 decoders.
        /// </summary>
        public SV2DecController SV2DecController { get; }

        /// <summary>
        /// Gets the controller of the Maevex encoders and decoders.
        /// </summary>
        public MaevexController MaevexController { get; }

        /// <summary>
        /// Gets or sets the debugging options. Set before monitoring starts: recording and playback
        /// are read when it starts; <see cref="DebugOptions.IgnoreProxy"/> applies to requests
        /// made afterwards.
        /// </summary>
        public DebugOptions DebugOptions
        {
            get => debugOptions;
            set
            {
                debugOptions = value;
                // An empty WebProxy sends directly; null lets requests use the system proxy.
                RestWebServiceClientBase.DefaultProxy = value?.IgnoreProxy == true ? new WebProxy() : null;
            }
        }

        /// <summary>
        /// Gets or sets the credentials with which requests are made to the Extio3 and SV2 Units;
        /// null for none. Setting them reads the user's privileges on the monitored Units again.
        /// </summary>
        public Credentials SV2Credentials
        {
            get => SV2Controller.Credentials;
            set
            {
                SV2Controller.Credentials = value;
                SV2DecController.Credentials = value;
                Monitor.RefreshAllAsync(CancellationToken.None).ContinueWith(
                    t => Log.Warn("Refreshing the units after a credentials change failed", t.Exception),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Gets or sets the password of <see cref="SV2Credentials"/>, keeping its user name (a user
        /// name of null when no credentials are set).
        /// </summary>
        public string SV2Password
        {
            get => SV2Credentials?.Password;
            set => SV2Credentials = new Credentials { UserName = SV2Credentials?.UserName, Password = value };
        }

        /// <summary>
        /// Gets or sets the password with which requests are made to the Maevex Units. Setting it
        /// reads the user's privileges on the monitored Units again.
        /// </summary>
        public string MaevexPassword
        {
            get => MaevexController.Password;
            set
            {
                MaevexController.Password = value;
                MaevexPasswordRefresh = Monitor.RefreshAllAsync(CancellationToken.None);
                MaevexPasswordRefresh.ContinueWith(
                    t => Log.Warn("Refreshing the units after a password change failed", t.Exception),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Gets the reading of the monitored Units again that the last setting of
        /// <see cref="MaevexPassword"/> started (completed when none was started).
        /// </summary>
        public Task MaevexPasswordRefresh { get; private set; } = Task.CompletedTask;

        /// <summary>
        /// Gets the video parameters (output modes) offered for the Maevex units' outputs.
        /// </summary>
        public List<Maevex.Types.VideoParameters> MaevexVideoParameters { get; } = new List<Maevex.Types.VideoParameters>();

        /// <summary>
        /// Gets or sets a value indicating whether the Units' self-signed server certificates are
        /// refused (unless they match <see cref="AlternateCertificateValidationString"/>).
        /// </summary>
        public bool RefuseSelfSignedCertificates
        {
            get => RestWebServiceClientBase.RefuseSelfSignedCertificates;
            set => RestWebServiceClientBase.RefuseSelfSignedCertificates = value;
        }

        /// <summary>
        /// Gets or sets the thumbprint or issuer text of the self-signed certificates still accepted
        /// when <see cref="RefuseSelfSignedCertificates"/> is set; empty for none.
        /// </summary>
        public string AlternateCertificateValidationString
        {
            get => RestWebServiceClientBase.AlternateCertificateValidationString;
            set => RestWebServiceClientBase.AlternateCertificateValidationString = value ?? string.Empty;
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Adds a background discovery provider (e.g. the platform's UPnP search), activated with
        /// the others when monitoring starts. Adding it while monitoring takes effect at the next
        /// start.
        /// </summary>
        /// <exception cref="ArgumentNullException">If <paramref name="provider"/> is null.</exception>
        public void AddBackgroundDiscoveryProvider(IBackgroundUnitDiscoveryProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            lock (addedProviders)
            {
                if (!addedProviders.Contains(provider))
                {
                    addedProviders.Add(provider);
                }
            }
        }

        /// <summary>
        /// Starts monitoring: background discovery and the periodic refresh of the Units' state,
        /// or the playback of a recording when <see cref="DebugOptions"/> asks for it.
        /// </summary>
        public Task StartMonitoringAsync()
        {
            ThrowIfDisposed();
            IBackgroundUnitDiscoveryProvider[] providers;
            lock (addedProviders)
            {
                providers = IoCContainer.Instance.Resolve<IEnumerable<IBackgroundUnitDiscoveryProvider>>().Concat(addedProviders).ToArray();
            }

            return Monitor.StartAsync(providers, DebugOptions);
        }

        /// <summary>
        /// Stops monitoring; waits for it to end unless <paramref name="cancellationToken"/> fires.
        /// </summary>
        public Task StopMonitoringAsync(CancellationToken cancellationToken)
        {
            return isDisposed ? Task.CompletedTask : Monitor.StopAsync(cancellationToken);
        }

        /// <summary>
        /// Scans the addresses of <paramref name="ipRange"/> for Extio3 Units, adds the Units found
        /// to the monitor and reports them to <paramref name="unitFound"/>.
        /// </summary>
        /// <param name="ipRange">The addresses to scan.</param>
        /// <param name="cancellationToken">Stops the scan.</param>
        /// <param name="timeout">How long each address is waited for.</param>
        /// <param name="concurrentScans">How many addresses are scanned at a time.</param>
        /// <param name="unitFound">Told of each Unit found; may be null.</param>
        /// <param name="ipProgress">Told after each address scanned; may be null.</param>
        /// <returns>The number of Units found.</returns>
        public Task<int> ScanAddressRangeAsync(IPV4AddressRange ipRange, CancellationToken cancellationToken, TimeSpan timeout, int concurrentScans,
            IProgress<UnitDiscoveryEntry> unitFound, IProgress<UnitIPProgressInfo> ipProgress)
        {
            ThrowIfDisposed();
            return Monitor.ScanAddressRangeAsync(ipRange, cancellationToken, timeout, concurrentScans, unitFound, ipProgress);
        }

        /// <summary>
        /// Stops monitoring and releases the container; the next <see cref="Instance"/> is a new
        /// one.
        /// </summary>
        public void Dispose()
        {
            lock (InstanceSync)
            {
                if (isDisposed)
                {
                    return;
                }

                isDisposed = true;
                if (instance == this)
                {
                    instance = null;
                }
            }

            Monitor.Dispose();
            IoCContainer.Dispose();
        }

        #endregion Public Methods

        #region Private Methods

        private void ThrowIfDisposed()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(nameof(UnitAccess));
            }
        }

        #endregion Private Methods
    }
}
