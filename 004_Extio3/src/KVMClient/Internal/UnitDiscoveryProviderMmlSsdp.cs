/*
 * Runs SSDP discovery in the background and passes each discovered unit to a caller-supplied
 * delegate, with the unit reduced to HTTPS URIs on port 443 built from its recent addresses. The
 * provider's device-updated event feeds DeviceAdded, which queues entries on a BlockingCollection.
 * A dedicated background thread drains that queue and invokes the delegate, so callbacks run one
 * at a time on that thread. Deactivation unhooks and stops the provider, completes the queue and
 * joins the thread. The thread disposes and clears the queue before it exits.
 */
namespace KVMClient.Internal
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    using MML.SSDP;

    internal sealed class UnitDiscoveryProviderMmlSsdp : IDisposable, IBackgroundUnitDiscoveryProvider
    {
        private static readonly ILogger2 Log = LoggerManager.GetLogger2("C:\\Build\\workspace\\KVMClient.Shared\\UnitDiscoveryProviderMmlSsdp.cs");

        private UnitDiscoveryProvider ssdpProvider;
        private UnitDiscoveryEntryDelegate unitDiscoveryEntryDelegate;
        private BlockingCollection<UnitDiscoveryEntry> unitDiscoveryQueue;
        private Thread unitDiscoveryThread;
        /// <summary>
        /// True from a completed activation until the next deactivation; it keeps a second
        /// activation from creating another SSDP provider.
        /// </summary>
        private bool backgroundMonitoringActivated;
        private bool isDisposed;
        private string[] supportedUnitTypeUrns;
        
        public UnitDiscoveryProviderMmlSsdp(IEnumerable<string> supportedUnitTypeUrns)
        {
            this.SupportedUnitTypeUrns = supportedUnitTypeUrns;
        }

        ~UnitDiscoveryProviderMmlSsdp()
        {
            this.Dispose(false);
        }

        public bool BackgroundMonitoringActive => this.backgroundMonitoringActivated;
        public IEnumerable<string> SupportedUnitTypeUrns
        {
            get { return this.supportedUnitTypeUrns; }
            // The sequence is copied to an array, so later changes to the caller's collection have
            // no effect; the provider reads the array only when monitoring is activated.
            set
            {
                if (null == value)
                {
                    throw new System.ArgumentException("Valid unit type URN must be provided", "SupportedUnitTypeUrns");
                }

                this.supportedUnitTypeUrns = value.ToArray();

            }
        }
        public void ActivateBackgroundMonitoring(UnitDiscoveryEntryDelegate unitDiscoveryEntryDelegate)
        {
            Log.Debug("Activating background monitoring...");

            if (null == unitDiscoveryEntryDelegate)
            {
                throw new ArgumentNullException(nameof(unitDiscoveryEntryDelegate));
            }

            // The queue and the thread are each created only when absent, so a repeated call while
            // monitoring is active reuses them.
            if (null == this.unitDiscoveryQueue)
            {
                this.unitDiscoveryQueue = new BlockingCollection<UnitDiscoveryEntry>();
            }

            if (null == this.unitDiscoveryThread)
            {
                this.unitDiscoveryThread = new Thread(() =>
                {
                    // The loop blocks until entries arrive and ends only after CompleteAdding has
                    // been called and the queue is empty; the thread then disposes the queue and
                    // clears the field itself.
                    foreach (var entry in this.unitDiscoveryQueue.GetConsumingEnumerable())
                    {
                        this.unitDiscoveryEntryDelegate?.Invoke(entry);
                    }
                    this.unitDiscoveryQueue.Dispose();
                    this.unitDiscoveryQueue = null;
                })
                {
                    IsBackground = true,
                    Name = "UnitDiscovThrd"
                };
                this.unitDiscoveryThread.Start();
            }

            // When monitoring is already active, this block is skipped, so the new delegate is
            // ignored and the first one keeps receiving entries.
            if (!this.backgroundMonitoringActivated)
            {
                this.ssdpProvider = new UnitDiscoveryProvider(this.SupportedUnitTypeUrns);
                this.unitDiscoveryEntryDelegate = unitDiscoveryEntryDelegate;
                this.ssdpProvider.OnDeviceUpdatedEvent += this.DeviceAdded;
                this.ssdpProvider.Start();
                this.backgroundMonitoringActivated = true;
            }


            Log.Debug("Monitoring activated.");
        }

        public void DeactivateBackgroundMonitoring()
        {
            Log.Debug("Deactivating background monitoring...");

            if (this.backgroundMonitoringActivated)
            {
                // The event is unhooked and the provider stopped before the queue is completed, so
                // entries already queued are still drained by the thread below.
                this.ssdpProvider.OnDeviceUpdatedEvent -= this.DeviceAdded;
                this.ssdpProvider.Stop();
                this.ssdpProvider.Dispose();
                this.ssdpProvider = null;
                this.backgroundMonitoringActivated = false;
            }

            // CompleteAdding lets the consumer loop finish the remaining entries, and Join waits
            // for that; by then the thread has disposed and cleared the queue, and the null checks
            // cover deactivation without a prior activation.
            this.unitDiscoveryQueue?.CompleteAdding();
            this.unitDiscoveryThread?.Join();
            this.unitDiscoveryThread = null;

            Log.Debug("Monitoring deactivated.");
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose stops monitoring; on the finalizer path the object is just
        /// marked disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (this.isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // Free any other managed objects here.
                this.DeactivateBackgroundMonitoring();
            }

            this.isDisposed = true;
        }

        private void DeviceAdded(Device upnpDevice)
        {
            // A null device and a device without a UUID are both dropped.
            if (null == upnpDevice?.Uuid)
            {
                return;
            }

            // Only record most current 30 seconds worth of addresses.
            var currentAddresses = upnpDevice.ListOfAddressAndAge.Where(kvp => kvp.Item2 <= 30).Select(kvp => kvp.Item1);

            // Distribution order is usually IPv4 first and then IPv6.
            List<IPAddress> orderedAddresses = new List<IPAddress>();
            // Example: IPv4 addresses aged 10 and 5 seconds plus an IPv6 address aged 40 seconds
            // leave only the first IPv4 address, since the IPv6 one is older than 30 seconds; at
            // most one IPv4 address is kept, followed by every recent IPv6 address.
            orderedAddresses.AddRange(currentAddresses.Where(p => p.AddressFamily == AddressFamily.InterNetwork).Take(1));
            orderedAddresses.AddRange(currentAddresses.Where(p => p.AddressFamily == AddressFamily.InterNetworkV6));

            if (orderedAddresses.Any())
            {
                // Each URI keeps the device URI's other parts but switches to HTTPS on port 443,
                // with the address as host and an empty path; the query is lazy, so First and Skip
                // each rebuild the URIs.
                var uris = orderedAddresses.Select(p =>
                     new UriBuilder(upnpDevice.Uri) { Scheme = Uri.UriSchemeHttps, Host = p.ToString(), Path = String.Empty, Port = 443 }.Uri
                );

                // The first URI becomes the primary one, and it is IPv4 whenever a recent IPv4
                // address exists; the remaining URIs are added to it.
                UnitUri unitUri = new UnitUri(uris.First());
                foreach (var uri in uris.Skip(1))
                {
                    unitUri.AddUri(uri);
                }
                // The null check drops entries once the consumer thread has cleared the queue.
                this.unitDiscoveryQueue?.Add(new UnitDiscoveryEntry(upnpDevice.Urn, upnpDevice.Uuid, unitUri));
            }
        }
    }
}
