/*
 * Validates the addresses a user enters for finding units and starts searches for them. Setting
 * DiscreteIPAddress, RangeFirstIPAddress, RangeLastIPAddress or SubnetMask recomputes the matching
 * validity flags before the change is signalled. SearchDiscreteIPAddressList starts
 * SearchIPAddressAsync for each entry of DiscreteIPAddressList, which tries every monitored kind
 * of unit at once and keeps the first success. SearchIPAddressRange hands the range and mask to
 * UnitAccess for a concurrent scan and returns a ProgressMonitorViewModel kept updated by Progress
 * callbacks. Both searches classify what they find against a snapshot of Monitor.Units taken
 * before they start.
 */
using KVMClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace AppCommon.ViewModels
{
    public class UnitDiscoveryViewModel : ViewModelBase
    {
        /// <summary>
        /// This class only reads the entries, in SearchDiscreteIPAddressList; the collection object
        /// is never replaced, so a binding to DiscreteIPAddressList keeps seeing the same instance.
        /// </summary>
        private readonly ObservableCollection<string> discreteIPAddressList = new ObservableCollection<string>();

        private bool isDiscreteIPv4Valid;

        private bool isDiscreteIPv4OrIPv6Valid;

        /// <summary>
        /// Set only by UpdateIsRangeValid and only when first, last and mask are all valid;
        /// otherwise it keeps whatever value it last had, starting at false.
        /// </summary>
        private bool isIPRangeOrderValid;

        private string discreteIPAddress = string.Empty;

        private string rangeFirstIPAddress = string.Empty;

        private bool isRangeFirstIPAddressValid = true;

        private string rangeLastIPAddress = string.Empty;

        private bool isRangeLastIPAddressValid = true;

        private string subnetMask = string.Empty;

        private bool isSubnetMaskAddressValid = true;

        private bool isSubnetMaskValid = true;

        public UnitDiscoveryViewModel()
        {
            // Goes through the setter, not the field, so UpdateIsRangeValid runs and every range
            // and mask flag is computed at construction, replacing the true starting values.
            this.SubnetMask = "255.255.255.0";
        }

        public ObservableCollection<string> DiscreteIPAddressList
        {
            get
            {
                return this.discreteIPAddressList;
            }
        }

        public string DiscreteIPAddress
        {
            get
            {
                return this.discreteIPAddress;
            }

            set
            {
                // The raw value is compared with the stored trimmed one, so assigning the same
                // address with surrounding spaces still stores, revalidates and signals. Both
                // validity flags are updated before DiscreteIPAddress itself is signalled.
                if (value != this.discreteIPAddress)
                {
                    this.discreteIPAddress = value?.Trim();
                    this.UpdateIsDiscreteIPv4Valid();
                    this.UpdateIsDiscreteIPv4OrIPv6Valid();
                    this.SignalPropertyChanged();
                }
            }
        }

        public bool IsDiscreteIPv4Valid
        {
            get
            {
                return this.isDiscreteIPv4Valid;
            }

            set
            {
                if (this.isDiscreteIPv4Valid != value)
                {
                    this.isDiscreteIPv4Valid = value;
                    this.SignalPropertyChanged();
                }
            }
        }

        public bool IsDiscreteIPv4OrIPv6Valid
        {
            get
            {
                return this.isDiscreteIPv4OrIPv6Valid;
            }

            set
            {
                if (this.isDiscreteIPv4OrIPv6Valid != value)
                {
                    this.isDiscreteIPv4OrIPv6Valid = value;
                    this.SignalPropertyChanged();
                }
            }
        }

        public string RangeFirstIPAddress
        {
            get
            {
                return this.rangeFirstIPAddress;
            }

            set
            {
                if (value != this.rangeFirstIPAddress)
                {
                    // Stored untrimmed. A change to the first, last or mask text recomputes all
                    // range flags, because mask and order validity depend on all three.
                    this.rangeFirstIPAddress = value;
                    this.UpdateIsRangeValid();
                    this.SignalPropertyChanged();
                }
            }
        }

        public bool IsRangeFirstIPAddressValid
        {
            get
            {
                return this.isRangeFirstIPAddressValid;
            }

            set
            {
                if (this.isRangeFirstIPAddressValid != value)
                {
                    this.isRangeFirstIPAddressValid = value;
                    this.SignalPropertyChanged();
                }
            }
        }

        public string RangeLastIPAddress
        {
            get
            {
                return this.rangeLastIPAddress;
            }

            set
            {
                if (value != this.rangeLastIPAddress)
                {
                    this.rangeLastIPAddress = value;
                    this.UpdateIsRangeValid();
                    this.SignalPropertyChanged();
                }
            }
        }

        public bool IsRangeLastIPAddressValid
        {
            get
            {
                return this.isRangeLastIPAddressValid;
            }

            set
            {
                if (this.isRangeLastIPAddressValid != value)
                {
                    this.isRangeLastIPAddressValid = value;
                    this.SignalPropertyChanged();
                }
            }
        }

        public string SubnetMask
        {
            get
            {
                return this.subnetMask;
            }

            set
            {
                if (value != this.subnetMask)
                {
                    this.subnetMask = value;
                    this.UpdateIsRangeValid();
                    this.SignalPropertyChanged();
                }
            }
        }

        public bool IsSubnetMaskAddressValid
        {
            get
            {
                return this.isSubnetMaskAddressValid;
            }

            set
            {
                if (this.isSubnetMaskAddressValid != value)
                {
                    this.isSubnetMaskAddressValid = value;
                    this.SignalPropertyChanged();
                }
            }
        }

        public bool IsSubnetMaskValid
        {
            get
            {
                return this.isSubnetMaskValid;
            }

            set
            {
                if (this.isSubnetMaskValid != value)
                {
                    this.isSubnetMaskValid = value;
                    this.SignalPropertyChanged();
                }
            }
        }

        public bool IsIPRangeOrderValid
        {
            get
            {
                return this.isIPRangeOrderValid;
            }

            set
            {
                if (this.isIPRangeOrderValid != value)
                {
                    this.isIPRangeOrderValid = value;
                    this.SignalPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Each call to SearchIPAddressAsync starts its search at once, so the dictionary maps
        /// already running tasks to a TaskInfo holding the entry's original text. All searches
        /// share cancelToken; an empty list gives an empty dictionary.
        /// </summary>
        public Dictionary<Task<TaskCompletionInfo>, TaskInfo> SearchDiscreteIPAddressList(TimeSpan contactTimeout, CancellationToken cancelToken)
        {
            Dictionary<Task<TaskCompletionInfo>, TaskInfo> ipSearchTaskList = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>(this.discreteIPAddressList.Count);
            foreach (string discreteIP in this.discreteIPAddressList)
            {
                if (discreteIP.Contains(':'))
                {
                    // Remove brackets
                    var cleanedIPAddress = discreteIP.TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' });
                    var ipV6UnitUri = new UnitUri($"https://[{cleanedIPAddress}]/")
                    {
                        PreferredHostNameType = UriHostNameType.IPv6,
                    };
                    ipSearchTaskList.Add(this.SearchIPAddressAsync(ipV6UnitUri, contactTimeout, cancelToken), new TaskInfo(discreteIP));
                }
                else
                {
                    ipSearchTaskList.Add(this.SearchIPAddressAsync(new UnitUri($"https://{discreteIP}/"), contactTimeout, cancelToken), new TaskInfo(discreteIP));
                }
            }

            return ipSearchTaskList;
        }

        /// <summary>
        /// Returns at once: the scan runs as scanTask, and the returned ProgressMonitorViewModel is
        /// fed by the two Progress handlers below and given the task through StartTaskMonitoring.
        /// </summary>
        public ProgressMonitorViewModel SearchIPAddressRange(int concurrentScans, TimeSpan timeout, CancellationToken cancelToken)
        {
            ProgressMonitorViewModel progressViewModel = new ProgressMonitorViewModel(StringProvider.LoadString("IPAddress"), StringProvider.LoadString("NewDevice"), StringProvider.LoadString("NewDevices"));
            // Taken before the scan starts, so each found unit is judged against the units known
            // at that moment, not against ones the scan itself adds.
            UnitSnapshot[] lastKnownUnitList = UnitAccess.Instance.Monitor.Units;
            // Progress<T> runs its handler on the synchronization context current when it is
            // constructed, so calling this method from the UI thread makes these updates run
            // there.
            var unitFoundReporting = new Progress<UnitDiscoveryEntry>(
            (unitFound) =>
            {
                // A uuid missing from the snapshot is a new unit; a known unit reporting any URI
                // its known UnitUri lacks has changed address; a known unit that was not
                // responding has recovered. A known, responding unit with no new URI adds no
                // entry.
                UnitDiscoveryResult discoveryResult = UnitDiscoveryResult.NoUnitFound;
                UnitSnapshot lastKnownUnit = lastKnownUnitList.FirstOrDefault(unit => unit.Uuid == unitFound.Uuid);
                if (lastKnownUnit == null)
                {
                    discoveryResult = UnitDiscoveryResult.FoundUnit;
                }
                else if (unitFound.Uri.Uris.Except(lastKnownUnit.UnitUri.Uris).Any() == true)
                {
                    discoveryResult = UnitDiscoveryResult.FoundUnitIPChanged;
                }
                else if (lastKnownUnit.Responsiveness != UnitResponsiveness.Responding)
                {
                    discoveryResult = UnitDiscoveryResult.FoundUnitRecovered;
                }

                if (discoveryResult != UnitDiscoveryResult.NoUnitFound)
                {
                    progressViewModel.AddElement(unitFound.Uri.Primary.Host, string.Format(StringProvider.LoadString(discoveryResult), unitFound.Uuid));
                }
            });

            var ipProgressReporting = new Progress<UnitIPProgressInfo>(
            (ip) =>
            {
                progressViewModel.CompletedStepCount = ip.CurrentScannedCount;
                progressViewModel.TotalStepCount = ip.TotalScanCount;
            });

            IPV4Address.TryParse(this.RangeFirstIPAddress, out IPV4Address ipFrom);
            IPV4Address.TryParse(this.RangeLastIPAddress, out IPV4Address ipTo);
            IPV4Address.TryParse(this.SubnetMask, out int mask);
            IPV4AddressRange ipRange = new IPV4AddressRange(ipFrom, ipTo, ~mask);

            Task<int> scanTask = UnitAccess.Instance.ScanAddressRangeAsync(ipRange, cancelToken, timeout, concurrentScans, unitFoundReporting, ipProgressReporting);
            progressViewModel.StartTaskMonitoring(scanTask);

            return progressViewModel;
        }

        private void UpdateIsDiscreteIPv4Valid()
        {
            this.IsDiscreteIPv4Valid = IPV4Address.TryParse(this.DiscreteIPAddress, out int _);
        }

        /// <summary>
        /// Uses the same IPv4 parse as the method above, so this flag is true whenever
        /// IsDiscreteIPv4Valid is.
        /// </summary>
        private void UpdateIsDiscreteIPv4OrIPv6Valid()
        {
            this.IsDiscreteIPv4OrIPv6Valid = IPV4Address.TryParse(this.DiscreteIPAddress, out int _) || IPV6Address.TryParse(this.DiscreteIPAddress, out IPV6Address _);
        }

        /// <summary>
        /// Sets the three parse flags, then checks the mask's bit pattern, then the order. Each
        /// assignment goes through its property, so a flag is signalled only when its value
        /// changes.
        /// </summary>
        private void UpdateIsRangeValid()
        {
            this.IsRangeFirstIPAddressValid = IPV4Address.TryParse(this.RangeFirstIPAddress, out int ipFrom);
            this.IsRangeLastIPAddressValid = IPV4Address.TryParse(this.RangeLastIPAddress, out int ipTo);
            this.IsSubnetMaskAddressValid = IPV4Address.TryParse(this.SubnetMask, out int mask);
            if (this.IsSubnetMaskAddressValid == true)
            {
                // A mask passes when its int value is a run of ones above at least one zero.
                // Example: 0xFFFFFF00 has 8 trailing zeros and ones in bits 8 to 31, so it passes;
                // 0xFF00FF00 meets a zero at bit 16 and fails.
                bool valid = true;
                int maskValue = mask;
                int zeroCount = 0;
                // The bound stops the loop for a value of 0, whose shifts stay 0: zeroCount ends
                // at 33, the for loop checks no bits, and 0 passes. The shift is arithmetic, so a
                // negative value fills with ones from the top.
                while ((maskValue & 1) == 0 && zeroCount <= 32)
                {
                    zeroCount++;
                    maskValue = maskValue >> 1;
                }

                if (zeroCount > 0)
                {
                    // Verify each remaining bit is one
                    for (int bit = zeroCount; bit < 32; bit++)
                    {
                        if ((maskValue & 1) == 0)
                        {
                            valid = false;
                            break;
                        }

                        maskValue = maskValue >> 1;
                    }
                }
                else
                {
                    // No trailing zero bits
                    valid = false;
                }

                this.IsSubnetMaskValid = valid;
            }
            else
            {
                this.IsSubnetMaskValid = false;
            }

            if (this.IsRangeFirstIPAddressValid == true && this.IsRangeLastIPAddressValid == true && this.IsSubnetMaskValid == true)
            {
                // Casting to uint compares values with the top bit set as large numbers, not
                // negatives. The comparison is strict, so equal first and last addresses give
                // false.
                this.IsIPRangeOrderValid = (uint)ipFrom < (uint)ipTo;
            }
        }

        /// <summary>
        /// Tries to add the address as each monitored kind of unit at once. The first success
        /// decides the result, and the other attempts are then cancelled.
        /// </summary>
        private async Task<TaskCompletionInfo> SearchIPAddressAsync(UnitUri ipAddress, TimeSpan contactTimeout, CancellationToken cancelToken)
        {
            // Starts as a failure with the NoUnitFound text; the caller gets this when every
            // attempt returns false or ends in a caught exception.
            TaskCompletionInfo completionInfo = new TaskCompletionInfo() { Details = StringProvider.LoadString(UnitDiscoveryResult.NoUnitFound), IsSuccess = false };
            // Taken before any add attempt, so a unit added by this search is still seen as new
            // below.
            UnitSnapshot[] lastKnownUnitList = UnitAccess.Instance.Monitor.Units;
            // The timeout applies to this address alone and is linked with the caller's token. Each
            // kind of unit gets its own child token, so finishing one does not cancel the others.
            using (var ipSearchTimeoutCancelTokenSource = new CancellationTokenSource(contactTimeout))
            using (var linkedCancelTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancelToken, ipSearchTimeoutCancelTokenSource.Token))
            {
                // Create runnable tasks for every monitored kind of unit, as the range scan contacts.
                // Kept as pairs: an excluded address gives every kind the same completed task.
                var searchCancelTokenSources = new List<KeyValuePair<Task<bool>, CancellationTokenSource>>();
                // One TryAddUnitAsync per entry of UnitURN.MonitoredUrns, all started before any
                // is awaited. Each source is linked to the shared one, so cancelling that reaches
                // every attempt.
                foreach (string urn in UnitURN.MonitoredUrns)
                {
                    var urnCancelTokenSource = CancellationTokenSource.CreateLinkedTokenSource(linkedCancelTokenSource.Token);
                    searchCancelTokenSources.Add(new KeyValuePair<Task<bool>, CancellationTokenSource>(UnitAccess.Instance.Monitor.TryAddUnitAsync(urn, ipAddress, urnCancelTokenSource.Token, true), urnCancelTokenSource));
                }

                var searchTaskList = searchCancelTokenSources.ToList();
                while (searchTaskList.Count > 0)
                {
                    // As each task completes analyze the results to provide a response
                    Task<bool> completedTask = await Task.WhenAny(searchTaskList.Select(search => search.Key)).ConfigureAwait(false);
                    // Matches by task reference. When several pairs share one task, only the first
                    // is removed per pass, and the next WhenAny returns that finished task again
                    // until all are gone.
                    var completedSearch = searchTaskList.First(search => search.Key == completedTask);
                    searchTaskList.Remove(completedSearch);
                    try
                    {
                        completedSearch.Value.Cancel();

                        // Awaiting the finished task rethrows its exception. Web, cancellation and
                        // argument failures are ignored, the ServiceStack one matched by full type
                        // name; any other exception leaves the method and faults its task.
                        if (await completedTask.ConfigureAwait(false))
                        {
                            // Target found, whether one time or repeat scan let the user know which.
                            completionInfo.IsSuccess = true;
                            UnitDiscoveryResult discoveryResult = UnitDiscoveryResult.NoUnitFound;
                            // The uuid is read from the current Monitor.Units by primary host. If
                            // no unit there has this host, uuid stays empty and Details gets the
                            // NoUnitFound text although IsSuccess is true.
                            string uuid = UnitAccess.Instance.Monitor.Units.FirstOrDefault(unit => unit.UnitUri.Primary.Host == ipAddress.Primary.Host)?.Uuid ?? string.Empty;
                            if (uuid != string.Empty)
                            {
                                // A valid uuid found, now look at saved list to understand what changed
                                UnitSnapshot lastKnownUnit = lastKnownUnitList.FirstOrDefault(unit => unit.Uuid == uuid);
                                // Unlike the range scan, only primary hosts are compared, and a
                                // known, responding unit at the same host is reported as
                                // FoundUnitAlreadyAdded instead of nothing.
                                if (lastKnownUnit == null)
                                {
                                    discoveryResult = UnitDiscoveryResult.FoundUnit;
                                }
                                else if (lastKnownUnit.UnitUri.Primary.Host != ipAddress.Primary.Host)
                                {
                                    discoveryResult = UnitDiscoveryResult.FoundUnitIPChanged;
                                }
                                else if (lastKnownUnit.Responsiveness != UnitResponsiveness.Responding)
                                {
                                    discoveryResult = UnitDiscoveryResult.FoundUnitRecovered;
                                }
                                else
                                {
                                    discoveryResult = UnitDiscoveryResult.FoundUnitAlreadyAdded;
                                }
                            }

                            // Cancelling the shared source next stops the other kinds, but the
                            // loop still awaits them; one that returns true anyway runs this block
                            // again and overwrites Details.
                            completionInfo.Details = string.Format(StringProvider.LoadString(discoveryResult), uuid);

                            // Cancel the remaining search
                            linkedCancelTokenSource.Cancel();
                        }
                    }
                    catch (Exception ex) when (ex is WebException || ex is OperationCanceledException || ex is ArgumentException)
                    {
                    }
                    catch (Exception ex) when (ex.GetType().FullName == "ServiceStack.WebServiceException")
                    {
                    }
                }

                // Runs after every task has finished, so no pending attempt still uses one of
                // these tokens when its source is disposed.
                foreach (var urnCancelTokenSource in searchCancelTokenSources.Select(search => search.Value))
                {
                    urnCancelTokenSource.Dispose();
                }
            }

            // Returned once every attempt has finished, not as soon as the first succeeds.
            return completionInfo;
        }
    }
}
