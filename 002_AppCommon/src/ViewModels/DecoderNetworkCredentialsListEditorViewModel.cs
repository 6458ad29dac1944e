/*
 * Keeps a list of network shared folder credentials for an editor that runs in read-only, create
 * or manage mode, and derives validity, dirtiness and edited flags from the entries. Activate
 * picks the mode and, in create mode, seeds one blank entry whose property changes drive the
 * duplicate-path checks and the validity and dirtiness flags. Update merges created entries into
 * the main list or commits edits, and Revert undoes them. GenerateNetworkCredentialsDictionary
 * turns pending changes into a path-to-credentials map and clears them. Reset returns everything
 * to an empty read-only state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using QUALETRO.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
    public class DecoderNetworkCredentialsListEditorViewModel : ObservableObject
    {
        #region PreviewProperties

        #region EditorMode

        private NetworkCredentialsEditorMode editorMode;

        /// <summary>
        /// Only Activate and Reset change the mode. Update, Revert, UpdateValidity and
        /// UpdateDirtiness branch on it, so it decides which list they work on.
        /// </summary>
        public NetworkCredentialsEditorMode EditorMode
        {
            get { return editorMode; }

            private set
            {
                if (value != editorMode)
                {
                    editorMode = value;

                    SignalPropertyChanged(nameof(EditorMode));
                }
            }
        }

        #endregion

        #region NetworkCredentialsInfoList

        private Sv2PipelineViewModel pipelineViewModel;

        /// <summary>
        /// Holds every committed entry. In create mode, new entries join it only through Update,
        /// and GenerateNetworkCredentialsDictionary drops the entries marked for deletion.
        /// </summary>
        private readonly List<NetworkCredentialsInfo> allNetworkCredentialsInfoList =
           new List<NetworkCredentialsInfo>();

        /// <summary>
        /// Holds the entries being typed in create mode. Activate refills it with one blank entry,
        /// and Update copies its entries into the main list without emptying it.
        /// </summary>
        private readonly List<NetworkCredentialsInfo> createdNetworkCredentialsInfoList =
           new List<NetworkCredentialsInfo>();

        public List<NetworkCredentialsInfo> NetworkCredentialsInfoList => allNetworkCredentialsInfoList;

        public List<NetworkCredentialsInfo> CreatedNetworkCredentialsInfoList => createdNetworkCredentialsInfoList;

        #endregion

        #region HasInvalidSettings

        /// <summary>
        /// Starts true, so the editor counts as invalid until a property change recomputes it.
        /// Reset sets it to false.
        /// </summary>
        private bool hasInvalidSettings = true;

        public bool HasInvalidSettings
        {
            get { return hasInvalidSettings; }

            set
            {
                if (value != hasInvalidSettings)
                {
                    hasInvalidSettings = value;

                    SignalPropertyChanged(nameof(HasInvalidSettings));
                }
            }
        }

        #endregion

        #region AreSettingsDirty

        private bool areSettingsDirty;

        public bool AreSettingsDirty
        {
            get { return areSettingsDirty; }

            set
            {
                if (value != areSettingsDirty)
                {
                    areSettingsDirty = value;

                    SignalPropertyChanged(nameof(AreSettingsDirty));
                }
            }
        }

        #endregion

        #region AreCredentialsEdited

        private bool areCredentialsEdited;

        public bool AreCredentialsEdited
        {
            get { return areCredentialsEdited; }

            set
            {
                if (value != areCredentialsEdited)
                {
                    areCredentialsEdited = value;

                    SignalPropertyChanged(nameof(AreCredentialsEdited));
                }
            }
        }

        #endregion

        #endregion

        #region Methods

        public void Synchronize(Sv2PipelineViewModel pipelineViewModel)
        {
            this.pipelineViewModel = pipelineViewModel;
        }

        public void Activate(NetworkCredentialsEditorMode mode)
        {
            EditorMode = mode;

            if (mode == NetworkCredentialsEditorMode.Create)
            {
                // Clearing first makes each create session start with exactly one blank entry. The
                // entry is flagged as edited so it can count toward AreCredentialsEdited once it
                // is valid.
                CreatedNetworkCredentialsInfoList.Clear();

                var info = new NetworkCredentialsInfo(string.Empty, null) { IsCredentialsEdited = true };

                // The subscription makes every edit re-run the duplicate check and recompute
                // HasInvalidSettings and AreSettingsDirty.
                info.PropertyChanged += NetworkInfo_PropertyChanged;

                CreatedNetworkCredentialsInfoList.Add(info);
            }
        }

        /// <summary>
        /// In create mode it normalizes each created path and merges the entry into the main list.
        /// In other modes it commits each entry through UpdateReference. In both cases it then
        /// recomputes AreCredentialsEdited.
        /// </summary>
        public void Update()
        {
            if (EditorMode == NetworkCredentialsEditorMode.Create)
            {
                foreach (var createdUpdateUrlInfo in createdNetworkCredentialsInfoList)
                {
                    var networkInfo = createdUpdateUrlInfo;
                    // Backslashes become forward slashes before trimming, so "srv\share" is stored
                    // as "srv/share" and later compares equal to an entry typed with slashes.
                    networkInfo.NetworkPath = networkInfo.NetworkPath.Replace('\\', '/').TrimEnd(NetworkCredentialsInfo.TrimmableChars);

                    networkInfo.UpdateReference();

                    // First remove if needed
                    foreach (var removableInfo in new List<NetworkCredentialsInfo>(allNetworkCredentialsInfoList.Where(info => info.NetworkPath.Replace('\\', '/').TrimEnd(NetworkCredentialsInfo.TrimmableChars) == networkInfo.NetworkPath)))
                    {
                        // The matches are first copied into a new list because removing from
                        // allNetworkCredentialsInfoList while the Where query still enumerates it
                        // would throw. The result is that a committed entry with the same
                        // normalized path is replaced by the created one.
                        allNetworkCredentialsInfoList.Remove(removableInfo);
                    }

                    // The entry is appended, so a replaced path moves to the end of the list.
                    allNetworkCredentialsInfoList.Add(networkInfo);
                }
            }
            else
            {
                foreach (var networkCredentialsInfo in allNetworkCredentialsInfoList)
                {
                    networkCredentialsInfo.UpdateReference();
                }
            }

            // && binds tighter than ||. An entry therefore counts when it is edited, valid and not
            // a duplicate, or when it is marked for deletion regardless of its other flags.
            AreCredentialsEdited = NetworkCredentialsInfoList.Count > 0 && 
                NetworkCredentialsInfoList.Any(info => info.IsCredentialsEdited && !info.HasInvalidSettings && !info.IsNetworkPathAlreadyExisting || info.IsMarkedForDeletion);
        }

        /// <summary>
        /// Create mode discards the unsaved created entries and detaches their handlers, while
        /// other modes call Revert on each committed entry. The editor mode itself is left
        /// unchanged.
        /// </summary>
        public void Revert()
        {
            if (EditorMode == NetworkCredentialsEditorMode.Create)
            {
                foreach (var info in createdNetworkCredentialsInfoList)
                {
                    info.PropertyChanged -= NetworkInfo_PropertyChanged;
                }

                createdNetworkCredentialsInfoList.Clear();
            }
            else
            {
                foreach (var networkCredentialsInfo in allNetworkCredentialsInfoList)
                {
                    networkCredentialsInfo.Revert();
                }
            }
        }

        /// <summary>
        /// Only flags the entry. It leaves the list when GenerateNetworkCredentialsDictionary
        /// reports it as a deletion.
        /// </summary>
        public void Remove(NetworkCredentialsInfo networkCredentialsInfoToDelete)
        {
            networkCredentialsInfoToDelete.IsMarkedForDeletion = true;
        }

        /// <summary>
        /// Handlers are detached from both lists before they are cleared, because entries merged by
        /// Update are subscribed and also sit in the main list.
        /// </summary>
        public void Reset()
        {
            EditorMode = NetworkCredentialsEditorMode.ReadOnly;

            foreach (var networkInfo in allNetworkCredentialsInfoList)
            {
                networkInfo.PropertyChanged -= NetworkInfo_PropertyChanged;
            }

            foreach (var info in createdNetworkCredentialsInfoList)
            {
                info.PropertyChanged -= NetworkInfo_PropertyChanged;
            }

            allNetworkCredentialsInfoList.Clear();
            createdNetworkCredentialsInfoList.Clear();

            HasInvalidSettings = false;
            AreSettingsDirty = false;
            AreCredentialsEdited = false;
            pipelineViewModel = null;
        }

        /// <summary>
        /// Keys each change by its path with trailing TrimmableChars removed. The value is null for
        /// a deletion, Credentials.Empty for an edited entry that needs no credentials, and
        /// otherwise the entry's credentials. Returns null rather than an empty dictionary when
        /// nothing changed.
        /// </summary>
        public Dictionary<string, Credentials> GenerateNetworkCredentialsDictionary()
        {
            Dictionary<string, Credentials> dictionary = new Dictionary<string, Credentials>();

            List<NetworkCredentialsInfo> deleteList = new List<NetworkCredentialsInfo>();

            foreach (var info in NetworkCredentialsInfoList)
            {
                if (info.IsMarkedForDeletion)
                {
                    // Dictionary.Add throws ArgumentException on a repeated key, so no two
                    // reported entries may trim to the same path.
                    dictionary.Add(info.NetworkPath.TrimEnd(NetworkCredentialsInfo.TrimmableChars), null);
                    deleteList.Add(info);
                }
                else if (info.IsCredentialsEdited)
                {
                    if (info.IsCredentialsNeeded)
                    {
                        dictionary.Add(info.NetworkPath.TrimEnd(NetworkCredentialsInfo.TrimmableChars),
                                       info.Credentials);
                    }
                    else
                    {
                        dictionary.Add(info.NetworkPath.TrimEnd(NetworkCredentialsInfo.TrimmableChars),
                                       Credentials.Empty);
                    }
                }

                // Reset flags
                info.IsCredentialsEdited = false;
                // These flags are cleared on every entry, including unchanged ones and those about
                // to be removed.
                info.IsCredentialsNeeded = false;

                // Reset credentials in order not to maintain the password in memory
                info.Credentials = new Credentials();
            }

            // Deletions are collected during the loop and removed afterwards, because changing
            // NetworkCredentialsInfoList inside its own foreach would throw.
            foreach (var info in deleteList)
            {
                NetworkCredentialsInfoList.Remove(info);
            }

            // The marked entries are already gone at this point, so unlike in Update there is no
            // deletion term.
            AreCredentialsEdited = NetworkCredentialsInfoList.Count > 0 &&
                NetworkCredentialsInfoList.Any(info => info.IsCredentialsEdited && !info.HasInvalidSettings && !info.IsNetworkPathAlreadyExisting);

            return dictionary.Count > 0 ? dictionary : null;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Runs for any property of a subscribed entry. A path change first refreshes the duplicate
        /// flags, and then validity and dirtiness are recomputed for the current mode.
        /// </summary>
        private void NetworkInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NetworkCredentialsInfo.NetworkPath))
            {
                CheckForSameNetworkSharedFolderPath(sender as NetworkCredentialsInfo);
            }

            UpdateValidity();
            UpdateDirtiness();
        }

        /// <summary>
        /// Create mode looks only at the created entries and manage mode at the main list.
        /// Read-only mode always counts as valid.
        /// </summary>
        private void UpdateValidity()
        {
            if (EditorMode == NetworkCredentialsEditorMode.Create)
            {
                HasInvalidSettings = createdNetworkCredentialsInfoList.Count > 0 &&
                createdNetworkCredentialsInfoList.Any(info => info.HasInvalidSettings);
            }
            else if (EditorMode == NetworkCredentialsEditorMode.Manage)
            {
                HasInvalidSettings = NetworkCredentialsInfoList.Count > 0 &&
                NetworkCredentialsInfoList.Any(info => info.HasInvalidSettings);
            }
            else
            {
                HasInvalidSettings = false;
            }
        }

        /// <summary>
        /// Follows the same mode split as UpdateValidity, using each entry's AreSettingsDirty.
        /// </summary>
        private void UpdateDirtiness()
        {
            if (EditorMode == NetworkCredentialsEditorMode.Create)
            {
                AreSettingsDirty = createdNetworkCredentialsInfoList.Count > 0 &&
                createdNetworkCredentialsInfoList.Any(info => info.AreSettingsDirty);
            }
            else if (EditorMode == NetworkCredentialsEditorMode.Manage)
            {
                AreSettingsDirty = NetworkCredentialsInfoList.Count > 0 &&
                NetworkCredentialsInfoList.Any(info => info.AreSettingsDirty);
            }
            else
            {
                AreSettingsDirty = false;
            }
        }

        /// <summary>
        /// Paths are compared after backslashes are turned into slashes and TrimmableChars are
        /// trimmed, and entries marked for deletion are ignored. For example, "srv\a" and "srv/a"
        /// match.
        /// </summary>
        private void CheckForSameNetworkSharedFolderPath(NetworkCredentialsInfo currentNetworkCredentialsInfo)
        {
            if (currentNetworkCredentialsInfo == null)
            {
                return;
            }

            var otherNetworkCredentialsInfoList = new List<NetworkCredentialsInfo>(NetworkCredentialsInfoList);
            // In create mode the current entry is not in the main list, so Remove finds nothing
            // and every committed entry is compared.
            otherNetworkCredentialsInfoList.Remove(currentNetworkCredentialsInfo);

            // With no other entries, every flag keeps its previous value.
            if (otherNetworkCredentialsInfoList.Count > 0)
            {
                if (otherNetworkCredentialsInfoList.Any(info => !info.IsMarkedForDeletion && info.NetworkPath.Replace('\\', '/').TrimEnd(NetworkCredentialsInfo.TrimmableChars) == currentNetworkCredentialsInfo.NetworkPath.Replace('\\', '/').TrimEnd(NetworkCredentialsInfo.TrimmableChars)))
                {
                    currentNetworkCredentialsInfo.IsNetworkPathAlreadyExisting = true;
                }
                else
                {
                    currentNetworkCredentialsInfo.IsNetworkPathAlreadyExisting = false;
                }

                // Each other entry's flag is recomputed against the whole main list, so removing
                // one duplicate also clears the flag on its former twin.
                foreach (var otherInfo in otherNetworkCredentialsInfoList)
                {
                    otherInfo.IsNetworkPathAlreadyExisting = NetworkCredentialsInfoList.Any(info => info != otherInfo && !info.IsMarkedForDeletion && info.NetworkPath.Replace('\\', '/').TrimEnd(NetworkCredentialsInfo.TrimmableChars) == otherInfo.NetworkPath.Replace('\\', '/').TrimEnd(NetworkCredentialsInfo.TrimmableChars));
                }
            }
        }

        #endregion
    }
}
