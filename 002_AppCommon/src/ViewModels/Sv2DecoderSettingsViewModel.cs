/*
 * Holds the editable settings of one decoder unit and the child view models for decoding, network,
 * RS-232, date/time, other settings, emergency notifications and local storage. ActivateViewModel
 * seeds the children from an initial snapshot and registers for snapshot updates. Each update
 * replaces the stored snapshot, refreshes status flags and, when nothing is edited or the update
 * follows an apply, resynchronizes the children from the unit. Child changes funnel into
 * UpdateIsDirty and UpdateIsInvalid, whose results enable the window's Apply button. ApplyAsync
 * and the export methods overlay the children's values onto the unit's current settings.
 */
using App.Common;
using AppCommon.Util;
using AppCommon.ViewModels.Utils;
using log4net;
using QUALETRO;
using QUALETRO.Types;
using ArgbPixel = Extio3.Types.ArgbPixel;
using QUALETRO.Types.Decoder;
using QUALETRO.Types.Decoder.ContextDetails;
using QUALETRO.Types.Decoder.Extensions;
using QUALETRO.Types.Decoder.SettingsDetails;
using QUALETRO.Types.Extensions;
using KVMClient;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Result = Extio3.Types.Result;
using ResultValue = Extio3.Types.ResultValue;

namespace AppCommon.ViewModels
{
    public class Sv2DecoderSettingsViewModel : UnitSettingsViewModelBase, IUnitInfo, ISv2DecoderSettingsViewModel, IUnitSettingsViewModel
    {
        /// <summary>
        /// Passed only to the decoding child in Initialize; null when the parameterless constructor
        /// is used.
        /// </summary>
        private readonly ClientSettings clientSettings;
        /// <summary>
        /// Created with the instance and never replaced, so the handlers attached to it in
        /// Initialize and Synchronize always target the same object.
        /// </summary>
        private readonly Sv2DecRs232SettingsViewModel rs232ViewModel = new Sv2DecRs232SettingsViewModel();
        /// <summary>
        /// Exposed for binding; Reset clears it along with the other children.
        /// </summary>
        private readonly DecoderNetworkCredentialsListEditorViewModel networkCredentialsListEditorViewModel = new DecoderNetworkCredentialsListEditorViewModel();
        /// <summary>
        /// Assigned in Initialize rather than here because its constructor needs this view model.
        /// </summary>
        private Sv2DecDateTimeViewModel dateTimeViewModel;

        /// <summary>
        /// The last snapshot received from the unit. Dirty checks, export and apply compare against
        /// or start from its settings. ActivateViewModel sets it first, and each snapshot update
        /// replaces it.
        /// </summary>
        private UnitSnapshot latestSnapshot;
        private string uuid;
        private UnitUri uri;
        private string friendlyName = string.Empty;
        private string productName;
        private UnitComponents unitComponents;
        /// <summary>
        /// Mirrors the unit-side flag from the latest snapshot; the edited value lives in the
        /// other-settings child and drives validation.
        /// </summary>
        private bool requestFriendlyNameAsHostname;

        private bool isAppliance;
        /// <summary>
        /// Stays Unknown until UpdateAccessibility first runs, either in Synchronize or in the
        /// snapshot handler.
        /// </summary>
        private Accessibility accessibility = Accessibility.Unknown;

        /// <summary>
        /// Non-null only while an apply that moves the unit to another IP address is in flight. The
        /// snapshot handler reads it to detect when the unit has reached its new address.
        /// </summary>
        private ApplyTracking applyTracking;
        /// <summary>
        /// Created and disposed inside ApplyAsync for address-changing applies only; the snapshot
        /// handler cancels it once the address change is seen.
        /// </summary>
        private CancellationTokenSource applyCancelSource;

        /// <summary>
        /// Set by the first Synchronize call that sees a decoder context, after it attaches
        /// SettingsChangedHandler to the children; Reset detaches those handlers and clears it.
        /// </summary>
        private bool initializationDone;
        /// <summary>
        /// Guards ActivateViewModel and DeactivateViewModel so that handlers and the update
        /// registration are attached and removed only once per cycle.
        /// </summary>
        private bool isActivated;

        /// <summary>
        /// Aggregate flags: IsDirty is the OR of the per-area dirty flags plus a friendly-name
        /// change; HasInvalidSettings is the OR of the per-area invalid flags plus the
        /// friendly-name error.
        /// </summary>
        private bool isDirty;
        private bool hasInvalidSettings;

        private bool hasCredentials;
        private bool hasDoBasicEditPrivilege;
        private bool isAdmin;

        /// <summary>
        /// Per-area flags recomputed by UpdateIsDirty and UpdateIsInvalid so that each settings
        /// area can be shown as modified or invalid on its own.
        /// </summary>
        private bool isDecodingSettingsDirty;
        private bool isDecodingSettingsInvalid;
        private bool isLayoutSettingsDirty;
        private bool isLayoutSettingsInvalid;
        private bool isNetworkSettingsDirty;
        private bool isNetworkSettingsInvalid;
        private bool isRs232SettingsDirty;
        private bool isRs232SettingsInvalid;
        private bool isDateTimeSettingsDirty;
        private bool isDateTimeSettingsInvalid;
        private bool isOtherSettingsDirty;
        private bool isEnsSettingsDirty;
        private bool isOtherSettingsInvalid;
        private bool isENSSettingsInvalid;

        /// <summary>
        /// Set when a snapshot update brings different settings while local edits are pending;
        /// Synchronize and Reset clear it.
        /// </summary>
        private bool hasExternalModifications;

        /// <summary>
        /// Copied from the snapshot statistics on every update; false when the context or its
        /// statistics are missing.
        /// </summary>
        private bool isVideoDecodingOverloaded;
        private bool isVideoProcessingOverloaded;

        /// <summary>
        /// Per-output fixed-latency status from the unit's statistics; null when there are no
        /// statistics, which FixedLatencyWarning treats as no warning.
        /// </summary>
        private Dictionary<uint, FixedLatencyStatus> outputsFixedLatencyStatus;

        private bool hasRefusedKSVLink;

        private bool isSourceSlowerThanRealtime;

        /// <summary>
        /// Friendly-name edit state: an error blocks apply through HasInvalidSettings, while an
        /// alert only warns and is never shown together with an error.
        /// </summary>
        private bool friendlyNameEditHasError;
        private string friendlyNameEditErrorMessage;
        private bool friendlyNameEditHasAlert;

        private bool isENSCropped;
        private bool isFailsafeMissing;

        /// <summary>
        /// The decoding child receives null client settings in this case.
        /// </summary>
        public Sv2DecoderSettingsViewModel()
        {
            clientSettings = null;

            Initialize();
        }

        public Sv2DecoderSettingsViewModel(ClientSettings clientSettings)
        {
            this.clientSettings = clientSettings;

            Initialize();
        }

        /// <summary>
        /// Detaches the handlers this view model attached in Initialize from its children when the
        /// instance is collected.
        /// </summary>
        ~Sv2DecoderSettingsViewModel()
        {
            Sv2DecodingViewModel.PropertyChanged -= OnSv2DecodingViewModelChanged;
            Sv2DecNetworkSettingsViewModel.PropertyChanged -= OnNetworkProperyChanged;
            Rs232SettingsViewModel.PropertyChanged -= SettingsChangedHandler;
            Sv2DecOtherSettingsViewModel.PropertyChanged -= OnOtherProperyChanged;
            Sv2DecEmergencyNotificationsViewModel.PropertyChanged -= OnEmergencyNotificationsProperyChanged;
        }

        /// <summary>
        /// A single-unit settings view: the setters ignore their value, so these flags always read
        /// as shown.
        /// </summary>
        public bool IsMultiUnit { get { return false; } set { } }
        public bool IsNetworkSettingsModifiable { get { return true; }  set { } }
        public bool IsRs232SettingsModifiable { get { return true; } set { } }
        public bool IsDateTimeModifiable { get { return true; } set { } }
        public bool IsOtherSettingsModifiable { get { return true; }  set { } }
        public bool IsENSSettingsModifiable { get { return true; }  set { } }

        /// <summary>
        /// Optional: every call on it in this class is null-conditional, so a missing window
        /// control only skips the button and cancel updates.
        /// </summary>
        public IMainWindowControl MainWindowControl { get; set; }

        [ObservableProperty]
        public string Uuid
        {
            get { return uuid; }
            set { SetField(ref uuid, value, myPublicPropertyName: nameof(Uuid)); }
        }

        [ObservableProperty]
        public UnitUri Uri
        {
            get { return uri; }
            set { SetField(ref uri, value, myPublicPropertyName: nameof(Uri)); }
        }

        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public string ProductName
        {
            get { return productName; }
            // Set only from the unit's static information in the first Synchronize that has a
            // context.
            private set { SetField(ref productName, value, myPublicPropertyName: nameof(ProductName)); }
        }

        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public QUALETRO.Types.UnitComponents UnitComponents
        {
            get { return unitComponents; }
            // Bit flags tested with & and HasFlag. A value of 0, used when the static information
            // is missing, makes every component check fail, so IR, Ethernet and HDCP settings are
            // treated as unsupported.
            private set { SetField(ref unitComponents, value, myPublicPropertyName: nameof(UnitComponents)); }
        }
        
        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool RequestFriendlyNameAsHostname
        {
            get { return requestFriendlyNameAsHostname; }
            private set { SetField(ref requestFriendlyNameAsHostname, value, myPublicPropertyName: nameof(RequestFriendlyNameAsHostname)); }
        }

        /// <summary>
        /// Gets/sets the friendly name property
        /// </summary>
        [ObservableProperty]
        public string FriendlyName
        {
            get { return friendlyName; }
            set
            {
                // The order matters: validation runs first so the alert check sees the current
                // error state, and UpdateIsDirty runs last because it also recomputes
                // HasInvalidSettings from FriendlyNameEditHasError.
                SetField(ref friendlyName, value, onChanged: () =>
                {
                    ValidateFriendlyName();
                    UpdateFriendlyNameEditHasAlert();
                    UpdateIsDirty();
                });
            }
        }

        /// <summary>
        /// Collects every error for the current name, then sets the error flag and, when there are
        /// errors, the joined message. When there are none, only the flag is cleared and the
        /// previous message text stays in place.
        /// </summary>
        private void ValidateFriendlyName()
        {
            var errorMessages = new List<string>();

            // An empty or whitespace name yields this single error; the character and duplicate
            // checks below are skipped.
            if (string.IsNullOrWhiteSpace(FriendlyName))
            {
                errorMessages.Add(Resource.InvalidProperty_FriendlyName_Empty);
            }
            else
            {
                // Uses the edited flag in the other-settings child rather than the unit's value,
                // so toggling it there changes which rule applies; OnOtherProperyChanged
                // revalidates when it does.
                if (Sv2DecOtherSettingsViewModel.RequestFriendlyNameAsHostname)
                {
                    UriHostNameType hostNameType = System.Uri.CheckHostName(FriendlyName);
                    if (hostNameType != UriHostNameType.Dns && hostNameType != UriHostNameType.IPv4)
                    {
                        errorMessages.Add(Resource.InvalidProperty_FriendlyName_InvalidChar);
                    }
                }
                // Not possible to use System.IO.Path.GetInvalidPathChars() since it includes permitted path separators such as the slash.
                else if (FriendlyName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1)
                {
                    errorMessages.Add(Resource.InvalidProperty_FriendlyName_InvalidChar);
                }

                // The name is compared with every known unit's last known friendly name, skipping
                // this unit's own Uuid. The == comparison is ordinal and case-sensitive, so
                // "Lobby" and "lobby" are not duplicates. The break adds the message at most once.
                foreach (UnitSnapshot snapShot in UnitDistributionCenter.Instance.Units)
                {
                    if (FriendlyName == snapShot.LastKnownFriendlyName && Uuid != snapShot.Uuid)
                    {
                        errorMessages.Add(Resource.InvalidProperty_FriendlyName_AlreadyExists);
                        break;
                    }
                }                
            }

            // Several failures combine; for example, an invalid character plus a duplicate
            // produces a two-line message.
            FriendlyNameEditHasError = errorMessages.Count > 0;

            if (FriendlyNameEditHasError)
            {
                FriendlyNameEditErrorMessage = string.Join(Environment.NewLine, errorMessages);
            }
        }

        /// <summary>
        ///  Gets/sets the accessibility property
        /// </summary>
        [ObservableProperty(null, Accessibility.PresentInError)]
        public Accessibility Accessibility
        {
            get { return accessibility; }
            set { SetField(ref accessibility, value, myPublicPropertyName: nameof(Accessibility)); }
        }

        [ObservableProperty]
        public bool IsAppliance
        {
            get { return isAppliance; }
            set { SetField(ref isAppliance, value, myPublicPropertyName: nameof(IsAppliance)); }
        }

        /// <summary>
        /// Gets/sets the isDirty property
        /// </summary>
        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool IsDirty
        {
            get { return this.isDirty; }
            private set { SetField(ref isDirty, value, myPublicPropertyName: nameof(IsDirty)); }
        }

        /// <summary>
        /// Gets/sets the hasInvalidSettings property
        /// </summary>
        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool HasInvalidSettings
        {
            get { return this.hasInvalidSettings; }
            private set { SetField(ref hasInvalidSettings, value, myPublicPropertyName: nameof(HasInvalidSettings)); }
        }

        /// <summary>
        /// Gets the DateTime ViewModel
        /// </summary>
        public Sv2DecDateTimeViewModel DateTimeViewModel
        {
            get { return dateTimeViewModel; }
        }

        /// <summary>
        ///  Gets the Rs232SettingsViewModel property
        /// </summary>
        public Sv2DecRs232SettingsViewModel Rs232SettingsViewModel
        {
            get { return rs232ViewModel; }
        }

        /// <summary>
        ///  Gets the NetworkCredentialsListEditorViewModel property
        /// </summary>
        public DecoderNetworkCredentialsListEditorViewModel NetworkCredentialsListEditorViewModel
        {
            get { return networkCredentialsListEditorViewModel; }
        }

        /// <summary>
        /// True only when the edited HDCP flag differs from the unit's; false while there is no
        /// decoder context.
        /// </summary>
        public bool IsHDCPDirty
        {
            get
            {
                if (latestSnapshot?.Context is Context context)
                {
                    return Sv2DecOtherSettingsViewModel.EnableHDCP != context.Settings.EnableHDCP;
                }

                return false;
            }
        }

        /// <summary>
        /// Raised again by OnOtherProperyChanged whenever the child's EnableHDCP changes, because
        /// this getter just reads it.
        /// </summary>
        public bool IsHDCPChecked
        {
            get { return Sv2DecOtherSettingsViewModel.EnableHDCP; }
        }

        /// <summary>
        /// Depends on the decoding child's snapshot, so OnSv2DecodingViewModelChanged signals it
        /// when that child's LatestSnapshot changes.
        /// </summary>
        public bool HasUnsafeMonitor
        {
            get { return ContextUtils.HasUnsafeMonitor(Sv2DecodingViewModel.LatestSnapshot); }
        }
        
        /// <summary>
        /// Gets/sets the hasCredentials property
        /// </summary>
        [ObservableProperty]
        public bool HasCredentials
        {
            get { return this.hasCredentials; }
            set { SetField(ref hasCredentials, value, myPublicPropertyName: nameof(HasCredentials)); }
        }

        /// <summary>
        /// Gets/sets the hasDoBasicEditPrivilege property
        /// </summary>
        [ObservableProperty]
        public bool HasDoBasicEditPrivilege
        {
            get { return this.hasDoBasicEditPrivilege; }
            set { SetField(ref hasDoBasicEditPrivilege, value, myPublicPropertyName: nameof(HasDoBasicEditPrivilege)); }
        }

        /// <summary>
        /// Gets/sets the isAdmin property
        /// </summary>
        [ObservableProperty]
        public bool IsAdmin
        {
            get { return this.isAdmin; }
            set { SetField(ref isAdmin, value, myPublicPropertyName: nameof(IsAdmin)); }
        }

        /// <summary>
        /// Gets/sets the IsDecodingSettingsDirty property
        /// </summary>
        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool IsDecodingSettingsDirty
        {
            get { return this.isDecodingSettingsDirty; }
            private set { SetField(ref isDecodingSettingsDirty, value, myPublicPropertyName: nameof(IsDecodingSettingsDirty)); }
        }

        /// <summary>
        /// Gets/sets the IsDecodingSettingsInvalid property
        /// </summary>
        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool IsDecodingSettingsInvalid
        {
            get { return this.isDecodingSettingsInvalid; }
            private set { SetField(ref isDecodingSettingsInvalid, value, myPublicPropertyName: nameof(IsDecodingSettingsInvalid)); }
        }

        /// <summary>
        /// Gets/sets the IsLayoutSettingsDirty property
        /// </summary>
        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool IsLayoutSettingsDirty
        {
            get { return isLayoutSettingsDirty; }
            private set { SetField(ref isLayoutSettingsDirty, value, myPublicPropertyName: nameof(IsLayoutSettingsDirty)); }
        }

        /// <summary>
        /// Gets/sets the IsLayoutSettingsInvalid property
        /// </summary>
        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool IsLayoutSettingsInvalid
        {
            get { return this.isLayoutSettingsInvalid; }
            private set { SetField(ref isLayoutSettingsInvalid, value, myPublicPropertyName: nameof(IsLayoutSettingsInvalid)); }
        }

        /// <summary>
        /// Gets/sets the IsNetworkSettingsDirty property
        /// </summary>
        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool IsNetworkSettingsDirty
        {
            get { return this.isNetworkSettingsDirty; }
            private set { SetField(ref isNetworkSettingsDirty, value, myPublicPropertyName: nameof(IsNetworkSettingsDirty)); }
        }

        /// <summary>
        /// Gets/sets the IsNetworkSettingsInvalid property
        /// </summary>
        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool IsNetworkSettingsInvalid
        {
            get { return this.isNetworkSettingsInvalid; }
            private set { SetField(ref isNetworkSettingsInvalid, value, myPublicPropertyName: nameof(IsNetworkSettingsInvalid)); }
        }

        /// <summary>
        /// Gets/sets the IsRs232SettingsDirty property
        /// </summary>
        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool IsRs232SettingsDirty
        {
            get { return isRs232SettingsDirty; }
            private set { SetField(ref isRs232SettingsDirty, value, myPublicPropertyName: nameof(IsRs232SettingsDirty)); }
        }

        /// <summary>
        /// Gets/sets the IsRs232SettingsInvalid property
        /// </summary>
        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool IsRs232SettingsInvalid
        {
            get { return isRs232SettingsInvalid; }
            private set { SetField(ref isRs232SettingsInvalid, value, myPublicPropertyName: nameof(IsRs232SettingsInvalid)); }
        }

        /// <summary>
        /// Gets/sets the IsDateTimeSettingsDirty property
        /// </summary>
        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool IsDateTimeSettingsDirty
        {
            get { return isDateTimeSettingsDirty; }
            private set { SetField(ref isDateTimeSettingsDirty, value, myPublicPropertyName: nameof(IsDateTimeSettingsDirty)); }
        }

        /// <summary>
        /// Gets/sets the IsDateTimeSettingsInvalid property
        /// </summary>
        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool IsDateTimeSettingsInvalid
        {
            get { return this.isDateTimeSettingsInvalid; }
            private set { SetField(ref isDateTimeSettingsInvalid, value, myPublicPropertyName: nameof(IsDateTimeSettingsInvalid)); }
        }

        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool IsOtherSettingsDirty
        {
            get { return this.isOtherSettingsDirty; }
            private set { SetField(ref this.isOtherSettingsDirty, value, myPublicPropertyName: nameof(IsOtherSettingsDirty)); }
        }

        /// <summary>
        /// Gets/sets the IsEnsSettingsDirty property
        /// </summary>
        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool IsENSSettingsDirty
        {
            get { return isEnsSettingsDirty; }
            private set { SetField(ref isEnsSettingsDirty, value, myPublicPropertyName: nameof(IsENSSettingsDirty)); }
        }

        /// <summary>
        /// Gets/sets the IsOtherSettingsInvalid property
        /// </summary>
        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool IsOtherSettingsInvalid
        {
            get { return this.isOtherSettingsInvalid; }
            private set { SetField(ref this.isOtherSettingsInvalid, value, myPublicPropertyName: nameof(IsOtherSettingsInvalid)); }
        }

        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool IsENSSettingsInvalid
        {
            get { return this.isENSSettingsInvalid; }
            private set { SetField(ref this.isENSSettingsInvalid, value, myPublicPropertyName: nameof(IsENSSettingsInvalid)); }
        }

        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool HasExternalModifications
        {
            get { return this.hasExternalModifications; }
            private set { SetField(ref this.hasExternalModifications, value, myPublicPropertyName: nameof(HasExternalModifications)); }
        }

        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool IsVideoDecodingOverloaded
        {
            get { return this.isVideoDecodingOverloaded; }
            private set { SetField(ref this.isVideoDecodingOverloaded, value, myPublicPropertyName: nameof(IsVideoDecodingOverloaded)); }
        }

        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool IsVideoProcessingOverloaded
        {
            get { return this.isVideoProcessingOverloaded; }
            private set { SetField(ref this.isVideoProcessingOverloaded, value, myPublicPropertyName: nameof(IsVideoProcessingOverloaded)); }
        }

        /// <summary>
        /// The setter also signals FixedLatencyWarning because that property is computed from this
        /// dictionary.
        /// </summary>
        public Dictionary<uint, FixedLatencyStatus> OutputsFixedLatencyStatus
        {
            get { return this.outputsFixedLatencyStatus; }
            private set
            {
                SetField(ref this.outputsFixedLatencyStatus, value, myPublicPropertyName: nameof(OutputsFixedLatencyStatus));
                SignalPropertyChanged(nameof(FixedLatencyWarning));
            }
        }

        /// <summary>
        /// Returns the warning text when any output's status is not Ok. For example, {1: Ok, 2:
        /// another status} gives the warning, while all Ok, an empty dictionary or null give null.
        /// </summary>
        public string FixedLatencyWarning
        {
            get
            {
                if (OutputsFixedLatencyStatus != null &&
                    OutputsFixedLatencyStatus
                        .Where(p => p.Value.StatusType != FixedLatencyStatus.Type.Ok)
                        .Count() > 0)
                {
                    return Resource.FailingFixedLatencyWarning;
                }

                return null;
            }
        }

        [ObservableProperty]
        public bool HasRefusedKSVLink
        {
            get { return this.hasRefusedKSVLink; }
            private set { SetField(ref this.hasRefusedKSVLink, value, myPublicPropertyName: nameof(HasRefusedKSVLink)); }
        }

        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool IsSourceSlowerThanRealtime
        {
            get { return this.isSourceSlowerThanRealtime; }
            private set { SetField(ref this.isSourceSlowerThanRealtime, value, myPublicPropertyName: nameof(IsSourceSlowerThanRealtime)); }
        }

        [ObservableProperty, System.ComponentModel.ReadOnly(true)]
        public bool FriendlyNameEditHasAlert
        {
            get { return this.friendlyNameEditHasAlert; }
            // FriendlyNameEditHasIcon is computed from this flag, so it is listed in alsoUpdate.
            set { SetField(ref friendlyNameEditHasAlert, value, myPublicPropertyName: nameof(FriendlyNameEditHasAlert), alsoUpdate: new string[] { nameof(FriendlyNameEditHasIcon) }); }
        }

        /// <summary>
        /// If true, the friendly name edit is shown with a red background and icon.
        /// </summary>
        [ObservableProperty]
        public bool FriendlyNameEditHasError
        {
            get { return this.friendlyNameEditHasError; }
            set
            {
                // A change in the error state recomputes the alert, because
                // UpdateFriendlyNameEditHasAlert forces the alert off while an error is present.
                SetField(ref this.friendlyNameEditHasError, value, alsoUpdate: new string[] { nameof(FriendlyNameEditHasIcon) },
                    onChanged: () => { UpdateFriendlyNameEditHasAlert(); }, myPublicPropertyName: nameof(FriendlyNameEditHasError));
            }
        }

        /// <summary>
        /// If <see cref="FriendlyNameEditHasError"/> is true, then contains the error message explaining what is wrong.
        /// </summary>
        [ObservableProperty]
        public string FriendlyNameEditErrorMessage
        {
            get { return this.friendlyNameEditErrorMessage; }
            set { SetField(ref this.friendlyNameEditErrorMessage, value, myPublicPropertyName: nameof(FriendlyNameEditErrorMessage)); }
        }

        /// <summary>
        /// If <see cref="FriendlyNameEditHasError"/> or <see cref="FriendlyNameEditHasAlert"/> is true, then the friendly name edit is shown with an icon.
        /// This will either show a red background and icon, or a yellow background and icon.
        /// </summary>
        [ObservableProperty]
        public bool FriendlyNameEditHasIcon
        {
            // Has no setter; the two flags it reads list it in alsoUpdate so that bindings
            // refresh.
            get { return FriendlyNameEditHasError || FriendlyNameEditHasAlert; }
        }

        [ObservableProperty]
        public bool IsENSCropped
        {
            get { return isENSCropped; }
            private set { SetField(ref isENSCropped, value, myPublicPropertyName: nameof(IsENSCropped)); }
        }

        /// <summary>
        /// Gets if failsafe is missing
        /// </summary>
        [ObservableProperty]
        public bool IsFailsafeMissing
        {
            get { return isFailsafeMissing; }
            private set { SetField(ref isFailsafeMissing, value, myPublicPropertyName: nameof(IsFailsafeMissing)); }
        }

        /// <summary>
        /// Gets the <see cref="Sv2DecodingViewModel"/> instance associated with this settings view model.
        /// </summary>
        public Sv2DecodingViewModel Sv2DecodingViewModel { get; private set; }

        /// <summary>
        /// Gets the <see cref="Sv2DecNetworkSettingsViewModel"/> instance associated with this settings view model.
        /// </summary>
        public Sv2DecNetworkSettingsViewModel Sv2DecNetworkSettingsViewModel { get; private set; }

        /// <summary>
        /// Gets the <see cref="Sv2DecOtherSettingsViewModel"/> instance associated with this settings view model.
        /// </summary>
        public Sv2DecOtherSettingsViewModel Sv2DecOtherSettingsViewModel { get; private set; }

        /// <summary>
        /// Gets the <see cref="Sv2DecENSViewModel"/> instance associated with this settings view model.
        /// </summary>
        public Sv2DecENSViewModel Sv2DecEmergencyNotificationsViewModel { get; private set; }

        /// <summary>
        /// Gets the <see cref="Sv2DecLocalStorageViewModel"/> instance associated with this settings view model.
        /// </summary>
        public Sv2DecLocalStorageViewModel Sv2DecLocalStorageViewModel { get; private set; }

        /// <summary>
        /// Activation from the main window: keeps the window control, then activates with the
        /// unit's snapshot.
        /// </summary>
        public override void ActivateViewModel(UnitSnapshot initialSnapshot, IMainWindowControl windowControl, bool updateActionStates = true)
        {
            // The window control is stored before delegating, so the EnableCancel and EnableApply
            // calls made during activation reach it.
            MainWindowControl = windowControl;
            ActivateViewModel(initialSnapshot);
        }

        /// <summary>
        /// Decoders have no operational mode to change.
        /// </summary>
        public override void ExecuteChangeOperationalModeOnUIThread()
        {
        }

        /// <summary>
        /// Runs a change (a Func&lt;Task&gt;) on the UI thread; anything else is ignored.
        /// </summary>
        protected override async void ExecuteChangeOnUIThread(object asyncFunc)
        {
            // Because this method is async void, callers cannot await the change; the await only
            // orders the change's completion within this method.
            if (asyncFunc is Func<Task> change)
            {
                await change();
            }
        }

        /// <summary>
        /// Runs once until DeactivateViewModel. initialSnapshot must be non-null, because
        /// RegisterUpdate reads its Uuid even though the lines before it use null-conditional
        /// reads.
        /// </summary>
        public void ActivateViewModel(UnitSnapshot initialSnapshot)
        {
            if (!isActivated)
            {
                // Stored first because the children's Synchronize calls and UpdatePermissions
                // below read the stored snapshot.
                latestSnapshot = initialSnapshot;

                MainWindowControl?.EnableCancel(true);

                // Components fall back to 0 when the static information is missing, which disables
                // every component-dependent setting.
                UnitComponents = (latestSnapshot?.Context as Context)?.Info?.StaticInformation?.Components ?? 0;
                RequestFriendlyNameAsHostname = (latestSnapshot?.Context as Context)?.Settings?.RequestFriendlyNameAsHostname ?? false;

                // From here on, changes to IsDirty or HasInvalidSettings toggle the Apply button
                // through SelfPropertyChanged.
                PropertyChanged += SelfPropertyChanged;
                UnitDistributionCenter.Instance.RegisterUpdate(latestSnapshot.Uuid, UnitSnapshotUpdateHandler);

                Sv2DecNetworkSettingsViewModel.Synchronize(initialSnapshot);
                Rs232SettingsViewModel.Synchronize(initialSnapshot);
                DateTimeViewModel.Synchronize(initialSnapshot);
                Sv2DecOtherSettingsViewModel.Synchronize(initialSnapshot);
                Sv2DecEmergencyNotificationsViewModel.Synchronize(initialSnapshot);
                Sv2DecLocalStorageViewModel.UpdateUnitSnapshot(initialSnapshot);
                // The decoding child is given the snapshot first, then synchronizes from it with
                // no arguments.
                Sv2DecodingViewModel.UpdateUnitSnapshot(initialSnapshot);
                Sv2DecodingViewModel.Synchronize();
                UpdatePermissions();

                // Sets the Apply button's initial state, because SelfPropertyChanged only reacts
                // to changes made after it was attached.
                MainWindowControl?.EnableApply(IsDirty && !HasInvalidSettings);

                isActivated = true;
            }
        }

        /// <summary>
        /// Detaches the self handler and the snapshot registration using the same Uuid. The
        /// children's handlers stay attached, so reactivation only needs ActivateViewModel.
        /// </summary>
        public override void DeactivateViewModel()
        {
            if (isActivated)
            {
                PropertyChanged -= SelfPropertyChanged;
                UnitDistributionCenter.Instance.UnregisterUpdate(latestSnapshot.Uuid, UnitSnapshotUpdateHandler);

                isActivated = false;
            }
        }

        /// <summary>
        /// Used to request credentials before apply
        /// </summary>
        public event EventHandler<CredentialsRequestedEventArgs> CredentialsRequested;

        /// <summary>
        /// Used to signal ApplyCommand that apply has been started
        /// </summary>
        public event EventHandler<EventArgs> ApplyBegins;

        /// <summary>
        /// Used to signal ApplyCommand that apply has been completed
        /// </summary>
        public event EventHandler<UnitOperationResultEventArgs> ApplyEnds;

        public override async void ExecuteApplyOnUIThread()
        {
            // Neither early return raises ApplyBegins or ApplyEnds, so a cancelled credentials
            // prompt leaves no apply in progress.
            if (!await EnsureCredentialsPresentAsync())
            {
                return;
            }

            if (!UnitAccess.Instance.SV2DecController.AreCredentialsSet)
            {
                return;
            }

            // Raised only after credentials are confirmed, and always paired with exactly one
            // ApplyEnds below.
            ApplyBegins?.Invoke(this, EventArgs.Empty);

            Result result = null;

            try
            {
                // Any exception from ApplyAsync, including one raised while the new settings are
                // built, is reported through ApplyEnds instead of escaping this async void method.
                result = await ApplyAsync();
            }
            catch (Exception e)
            {
                ApplyEnds?.Invoke(this, new UnitOperationResultEventArgs(e));
                return;
            }

            // A failed apply returns from the catch, so ApplyEnds is raised only once.
            ApplyEnds?.Invoke(this, new UnitOperationResultEventArgs(result));
        }

        /// <summary>
        /// Checks a saved configuration against this unit's UnitComponents, so it is only
        /// meaningful after a Synchronize with a context. It returns Settings_Invalid alone when
        /// the decoder settings are missing. Otherwise it ORs one flag per unsupported feature; for
        /// example, a unit without IR and HDCP, given a configuration with a power recovery policy
        /// and HDCP enabled, yields PowerRecoveryPolicy_NotSupported | HDCP_NotSupported.
        /// </summary>
        public Sv2ExportedConfigurationInvalidSettings ValidateConfiguration(ExportedConfiguration configuration)
        {
            var invalidSettings = Sv2ExportedConfigurationInvalidSettings.None;

            var settings = configuration?.DecoderSavedSettings;

            if (settings == null)
            {
                return Sv2ExportedConfigurationInvalidSettings.Settings_Invalid;
            }

            if ((UnitComponents & UnitComponents.IR) == 0 && settings.PowerRecoveryPolicy != PowerRecoveryPolicy.Unspecified)
            {
                invalidSettings |= Sv2ExportedConfigurationInvalidSettings.PowerRecoveryPolicy_NotSupported;
            }

            if ((UnitComponents & UnitComponents.Ethernet) == 0 && settings.EnableWakeOnLan)
            {
                invalidSettings |= Sv2ExportedConfigurationInvalidSettings.WakeOnLan_NotSupported;
            }

            if ((UnitComponents & UnitComponents.HDCP) == 0 && settings.EnableHDCP)
            {
                invalidSettings |= Sv2ExportedConfigurationInvalidSettings.HDCP_NotSupported;
            }

            return invalidSettings;
        }

        /// <summary>
        /// Modifies the configuration in place, resetting each feature flagged in invalidSettings
        /// to its off or unspecified value. Returns false and changes nothing when the decoder
        /// settings or their pipeline modules are missing.
        /// </summary>
        public bool AdjustConfiguration(ExportedConfiguration configuration, Sv2ExportedConfigurationInvalidSettings invalidSettings)
        {
            var settings = configuration?.DecoderSavedSettings;

            if (settings == null)
            {
                return false;
            }

            if (settings?.Pipeline?.Modules == null)
            {
                return false;
            }

            if (invalidSettings.HasFlag(Sv2ExportedConfigurationInvalidSettings.RS232_NotSupported))
            {
                settings.Rs232 = null;
            }

            if (invalidSettings.HasFlag(Sv2ExportedConfigurationInvalidSettings.PowerRecoveryPolicy_NotSupported))
            {
                settings.PowerRecoveryPolicy = PowerRecoveryPolicy.Unspecified;
            }

            if (invalidSettings.HasFlag(Sv2ExportedConfigurationInvalidSettings.WakeOnLan_NotSupported))
            {
                settings.EnableWakeOnLan = false;
            }

            if (invalidSettings.HasFlag(Sv2ExportedConfigurationInvalidSettings.HDCP_NotSupported))
            {
                settings.EnableHDCP = false;
            }

            return true;
        }

        /// <summary>
        /// Loads a saved configuration into the children, one area per flag. Each area is skipped
        /// when its flag is false or its section is absent. The children are updated through their
        /// properties, so their change handlers run as they would for user edits.
        /// </summary>
        public void SelectConfiguration(ExportedConfiguration configuration, bool updatePipeline, bool updateTime, bool updateNetwork, bool updateRs232, bool updateOther)
        {
            if (configuration?.DecoderSavedSettings != null)
            {
                var settings = configuration.DecoderSavedSettings.DeepClone() as Settings;

                if (updateTime && settings.TimeSettings != null)
                {
                    DateTimeViewModel.NetworkTimeProtocolServerAddress = settings.TimeSettings.NTPServerAddress;
                    DateTimeViewModel.TimeZone = settings.TimeSettings.TimeZone;
                }

                if (updatePipeline && settings.Pipeline != null)
                {
                    // When the pipeline is loaded without the other settings, the current
                    // on-screen display, background and failsafe values from the other-settings
                    // child are written into the pipeline's global settings first, so loading a
                    // pipeline alone does not change them.
                    if (!updateOther)
                    {
                        settings.Pipeline.Settings().Settings.DisplayAudioIconOnScreen = Sv2DecOtherSettingsViewModel.EnableDisplayAudioIconOnScreen;
                        settings.Pipeline.Settings().Settings.DisplayMediaNamesOnScreen = Sv2DecOtherSettingsViewModel.EnableDisplayMediaNamesOnScreen;
                        settings.Pipeline.Settings().Settings.BackgroundColor = Sv2DecOtherSettingsViewModel.BackgroundColor;
                        settings.Pipeline.Settings().Settings.Failsafe = Sv2DecOtherSettingsViewModel.CreateFailsafeIStreamContent(Sv2DecOtherSettingsViewModel.FailsafeFile);
                    }

                    Sv2DecodingViewModel.Synchronize(settings);
                }

                if (updateNetwork && settings.EthernetInterface != null)
                {
                    // Only the addressing modes are taken from the configuration: Static maps to
                    // UseDhcp false, and any other mode maps to true. Addresses are not copied.
                    Sv2DecNetworkSettingsViewModel.EthernetInterface1.IPv4UseDhcp = settings.EthernetInterface.IPv4Mode != IPv4Mode.Static;
                    Sv2DecNetworkSettingsViewModel.EthernetInterface1.IPv6UseDhcp = settings.EthernetInterface.IPv6Mode != IPv6Mode.Static;
                }

                // RS-232 settings are loaded only when present and of type Rs232Settings;
                // AdjustConfiguration nulls them when unsupported.
                if (updateRs232 && settings.Rs232 is Rs232Settings rs232Settings)
                {
                    Rs232SettingsViewModel.Synchronize(rs232Settings);
                }

                if (updateOther)
                {
                    Sv2DecOtherSettingsViewModel.AllowForceReboot = settings.AllowForceReboot;
                    Sv2DecOtherSettingsViewModel.DisablePowerButton = settings.DisablePowerButton;
                    Sv2DecOtherSettingsViewModel.EnableWakeOnLan = settings.EnableWakeOnLan;
                    Sv2DecOtherSettingsViewModel.EnableHDCP = settings.EnableHDCP;
                    Sv2DecOtherSettingsViewModel.RequestFriendlyNameAsHostname = settings.RequestFriendlyNameAsHostname;

                    // Unspecified, which AdjustConfiguration writes for units without IR, leaves
                    // the current policy unchanged.
                    if (settings.PowerRecoveryPolicy != PowerRecoveryPolicy.Unspecified)
                    {
                        Sv2DecOtherSettingsViewModel.PowerRecoveryPolicy = settings.PowerRecoveryPolicy;
                    }

                    // The pipeline's global settings may be missing; the display flags then become
                    // false, the background becomes a default ArgbPixel, and the failsafe comes
                    // from SelectFailsafe(null).
                    var globalSettings = settings.Pipeline?.Settings()?.Settings;
                    Sv2DecOtherSettingsViewModel.EnableDisplayAudioIconOnScreen = globalSettings?.DisplayAudioIconOnScreen ?? false;
                    Sv2DecOtherSettingsViewModel.EnableDisplayMediaNamesOnScreen = globalSettings?.DisplayMediaNamesOnScreen ?? false;
                    Sv2DecOtherSettingsViewModel.BackgroundColor = globalSettings?.BackgroundColor ?? new ArgbPixel();
                    Sv2DecOtherSettingsViewModel.FailsafeFile = Sv2DecOtherSettingsViewModel.SelectFailsafe(globalSettings?.Failsafe);
                }

                // One final dirty pass covers every area loaded above, including changes that did
                // not raise a handler.
                UpdateIsDirty();
            }
        }

        /// <summary>
        /// Returns null when the snapshot has no decoder context; otherwise a new configuration
        /// filled by UpdateConfigurationToExport.
        /// </summary>
        public ExportedConfiguration CreateConfigurationToExport(bool defaultConfiguration)
        {
            if (!(latestSnapshot.Context is Context context))
            {
                return null;
            }

            var config = new ExportedConfiguration();
            UpdateConfigurationToExport(ref config, defaultConfiguration);
            return config;
        }

        /// <summary>
        /// Updates the parameter configuration.
        /// </summary>
        public void UpdateConfigurationToExport(ref ExportedConfiguration config, bool defaultConfiguration)
        {
            if (latestSnapshot.Context is Context context)
            {
                Settings settings = null;
                if (!defaultConfiguration)
                {
                    // Starts from the unit's settings and overlays the edited values, so any field
                    // without an editor here keeps the unit's value.
                    settings = context.Settings.DeepClone() as Settings;
                    settings.FriendlyName = FriendlyName;

                    Sv2DecNetworkSettingsViewModel.EthernetInterface1.SetSettingsWithViewModel(settings.EthernetInterface);
                    // Null when the decoding child is null.
                    settings.Pipeline = Sv2DecodingViewModel?.Pipeline;

                    DateTimeViewModel.CopyToTimeSettings(settings.TimeSettings);

                    settings.AllowForceReboot = Sv2DecOtherSettingsViewModel.AllowForceReboot;
                    settings.DisablePowerButton = Sv2DecOtherSettingsViewModel.DisablePowerButton;
                    settings.EnableWakeOnLan = Sv2DecOtherSettingsViewModel.EnableWakeOnLan;
                    settings.PowerRecoveryPolicy = Sv2DecOtherSettingsViewModel.PowerRecoveryPolicy;
                    settings.EnableHDCP = Sv2DecOtherSettingsViewModel.EnableHDCP;
                    settings.RequestFriendlyNameAsHostname = Sv2DecOtherSettingsViewModel.RequestFriendlyNameAsHostname;

                    Rs232SettingsViewModel.CopyToRs232Settings(settings);
                }
                else
                {
                    // The cast does not copy, so the NTP address here and the component cleanups
                    // below are written into the snapshot's DefaultSettings object itself.
                    settings = latestSnapshot.DefaultSettings as Settings;
                    settings.TimeSettings.NTPServerAddress = ExportedConfigurationControllerBase.DefaultNTPServer;
                }

                // If the appliance doesn't have rs232, don't export the rs232 config
                if (!IsAppliance)
                {
                    settings.Rs232 = null;
                }

                // Don't export settings that don't exist for this qualetro
                if (!UnitComponents.HasFlag(UnitComponents.IR))
                {
                    settings.DisablePowerButton = false;
                    settings.PowerRecoveryPolicy = PowerRecoveryPolicy.Unspecified;
                }
                if (!UnitComponents.HasFlag(UnitComponents.Ethernet))
                {
                    settings.EnableWakeOnLan = false;
                }
                if (!UnitComponents.HasFlag(UnitComponents.HDCP))
                {
                    settings.EnableHDCP = false;
                }

                config.SetDecoderSettings(settings);
            }
        }

        /// <summary>
        /// Resets this view model
        /// </summary>
        public void Reset()
        {
            if (initializationDone)
            {
                Sv2DecNetworkSettingsViewModel.EthernetInterface1.SettingsChanged -= SettingsChangedHandler;
                Sv2DecNetworkSettingsViewModel.EthernetInterface1.Reset();
                Rs232SettingsViewModel.Reset();
                DateTimeViewModel.PropertyChanged -= SettingsChangedHandler;
                DateTimeViewModel.Reset();
                Sv2DecOtherSettingsViewModel.PropertyChanged -= SettingsChangedHandler;
                Sv2DecodingViewModel.PropertyChanged -= SettingsChangedHandler;
                NetworkCredentialsListEditorViewModel.Reset();

                initializationDone = false;
            }

            HasExternalModifications = false;
        }

        /// <summary>
        /// Applies modified settings
        /// </summary>
        public async Task<Result> ApplyAsync()
        {
            var sv2DecController = UnitAccess.Instance.SV2DecController;
            var currentContext = latestSnapshot.Context as Context;

            // Without a decoder context there is nothing to overlay, so InternalError is returned
            // before anything is sent.
            if (currentContext == null)
            {
                return new Result(ResultValue.InternalError);
            }

            // Missing privileges pass this check; only an explicit lack of basic-edit rights is
            // rejected.
            if (latestSnapshot.UserPrivileges != null && !latestSnapshot.UserPrivileges.CanDoBasicEdit)
            {
                return new Result(ResultValue.Insufficient_User_Privileges, latestSnapshot.Uuid);
            }

            var newSettings = currentContext.Settings.DeepCloneInferred();

            newSettings.FriendlyName = FriendlyName;

            var ipAddress = string.Empty;
            // Reports whether the edited interface moves the unit's address and returns the new
            // address through ipAddress. An empty value makes the snapshot handler wait for the
            // old address to disappear instead of for a known new one.
            var setIpAddressInLocalHost = Sv2DecNetworkSettingsViewModel.CanIPAddressChange(Sv2DecNetworkSettingsViewModel.EthernetInterface1, newSettings.EthernetInterface, out ipAddress);

            // Read before SetSettingsWithViewModel below, so the hostname type follows the unit's
            // current addressing mode: the DHCPv4 flag selects IPv4, and anything else selects
            // IPv6.
            var uriHostNameType = newSettings.EthernetInterface.IpConfig.HasFlag(IpConfig.Dhcpv4) ? UriHostNameType.IPv4 : UriHostNameType.IPv6;
            var updatedUri = Uri.WithPreferredHostNameType(uriHostNameType);

            Sv2DecNetworkSettingsViewModel.EthernetInterface1.SetSettingsWithViewModel(newSettings.EthernetInterface);
            // The pipeline is pruned and validated on the DeepCloneInferred result rather than on
            // the decoding child's own property value.
            newSettings.Pipeline = Sv2DecodingViewModel?.Pipeline.DeepCloneInferred();
            newSettings.Pipeline.Prune();
            newSettings.Pipeline.Validate();

            Rs232SettingsViewModel.CopyToRs232Settings(newSettings);
            DateTimeViewModel.CopyToTimeSettings(newSettings.TimeSettings);

            newSettings.PowerRecoveryPolicy = Sv2DecOtherSettingsViewModel.PowerRecoveryPolicy;
            newSettings.DisablePowerButton = Sv2DecOtherSettingsViewModel.DisablePowerButton;
            newSettings.EnableWakeOnLan = Sv2DecOtherSettingsViewModel.EnableWakeOnLan;
            newSettings.AllowForceReboot = Sv2DecOtherSettingsViewModel.AllowForceReboot;
            newSettings.EnableHDCP = Sv2DecOtherSettingsViewModel.EnableHDCP;
            newSettings.RequestFriendlyNameAsHostname = Sv2DecOtherSettingsViewModel.RequestFriendlyNameAsHostname;

            Result result = null;

            // Stays None unless the address changes, so ordinary applies cannot be cancelled.
            var cancellationToken = System.Threading.CancellationToken.None;

            try
            {
                if (setIpAddressInLocalHost)
                {
                    // The snapshot handler cancels this source once the unit reports the new
                    // address, which ends the pending call below.
                    applyCancelSource = new System.Threading.CancellationTokenSource();
                    cancellationToken = applyCancelSource.Token;

                    applyTracking = new ApplyTracking { NewAddress = ipAddress, OldAddress = latestSnapshot.UnitUri.Primary.Host };
                }

                // An empty credentials list is sent as null.
                var setCredentials = Sv2DecodingViewModel.GetAuthenticatedStreamCredentials();
                if (setCredentials.Count == 0)
                {
                    setCredentials = null;
                }

                // ConfigureAwait(false) lets the rest of this method, including the finally block,
                // run off the UI thread; the snapshot handler therefore copies applyTracking
                // before using it.
                result = (await sv2DecController.SetSettingsAsync(Uuid, updatedUri, currentContext?.MarkMap, newSettings,
                    cancellationToken, setCredentials)
                    .ConfigureAwait(false)).Item1;

                if (setIpAddressInLocalHost && result.Value == ResultValue.TaskOperationCancelled)
                {
                    result = new Result(ResultValue.Success);
                }
            }
            catch (OperationCanceledException)
            {
                // The same cancellation may surface as an exception instead of a result value and
                // is mapped to success as well.
                result = new Result(ResultValue.Success);
            }
            finally
            {
                // Cleared in every outcome so that later snapshots are not compared against a
                // finished apply.
                applyTracking = null;
                if (applyCancelSource != null)
                {
                    applyCancelSource.Dispose();
                    applyCancelSource = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Updates the dirty properties
        /// </summary>
        public void UpdateIsDirty()
        {
            bool dirty = false;

            if ((latestSnapshot?.Context as Context)?.Settings is Settings settings)
            {
                IsDecodingSettingsDirty = Sv2DecodingViewModel.IsDirty(settings);
                IsLayoutSettingsDirty = Sv2DecodingViewModel.IsLayoutSettingsDirty(settings);
                IsNetworkSettingsDirty = Sv2DecNetworkSettingsViewModel.IsNetworkSettingsDirty(settings);
                IsRs232SettingsDirty = Rs232SettingsViewModel.IsDirty(settings);
                IsDateTimeSettingsDirty = DateTimeViewModel.AreSettingsDirty(settings.TimeSettings);
                IsOtherSettingsDirty = Sv2DecOtherSettingsViewModel.IsDirty(settings, true);
                IsENSSettingsDirty = Sv2DecEmergencyNotificationsViewModel.IsDirty(settings);

                dirty |= FriendlyName != settings.FriendlyName;
                dirty |= IsDecodingSettingsDirty | IsLayoutSettingsDirty | IsNetworkSettingsDirty | IsRs232SettingsDirty | IsDateTimeSettingsDirty | IsOtherSettingsDirty | IsENSSettingsDirty;

                UpdateIsInvalid();

                // Refreshed on each pass so that the Wake-on-LAN option follows the current
                // Ethernet component flag.
                Sv2DecOtherSettingsViewModel.HasWakeOnLanHardware = UnitComponents.HasFlag(UnitComponents.Ethernet);
            }

            IsDirty = dirty;
        }

        /// <summary>
        /// Updates the invalid properties
        /// </summary>
        public void UpdateIsInvalid()
        {
            if (latestSnapshot?.Context is Context context && context.Settings != null)
            {
                IsDecodingSettingsInvalid = false;

                IsNetworkSettingsInvalid = Sv2DecNetworkSettingsViewModel.UpdateHasInvalidSettings();
                IsRs232SettingsInvalid = Rs232SettingsViewModel.HasInvalidSettings;
                IsDateTimeSettingsInvalid = DateTimeViewModel.HasInvalidSettings;
                IsOtherSettingsInvalid = Sv2DecOtherSettingsViewModel.HasInvalidSettings;
                IsENSSettingsInvalid = Sv2DecEmergencyNotificationsViewModel.HasInvalidSettings;

                // The friendly-name error also blocks apply, since SelfPropertyChanged enables
                // Apply only when HasInvalidSettings is false.
                HasInvalidSettings = (IsDecodingSettingsInvalid || IsLayoutSettingsInvalid || IsNetworkSettingsInvalid ||
                    IsRs232SettingsInvalid || IsDateTimeSettingsInvalid || IsOtherSettingsInvalid || IsENSSettingsInvalid
                    || FriendlyNameEditHasError);
            }
        }

        /// <summary>
        /// Creates the children, passing this view model to each, and attaches the forwarding
        /// handlers. The RS-232 child already exists as a field, so it is only subscribed.
        /// </summary>
        private void Initialize()
        {
            Sv2DecodingViewModel = new Sv2DecodingViewModel(this, clientSettings);
            Sv2DecodingViewModel.PropertyChanged += OnSv2DecodingViewModelChanged;

            Sv2DecNetworkSettingsViewModel = new Sv2DecNetworkSettingsViewModel(this);
            Sv2DecNetworkSettingsViewModel.PropertyChanged += OnNetworkProperyChanged;

            Rs232SettingsViewModel.PropertyChanged += SettingsChangedHandler;

            dateTimeViewModel = new Sv2DecDateTimeViewModel(this);
            DateTimeViewModel.PropertyChanged += OnDateTimeProperyChanged;

            Sv2DecLocalStorageViewModel = new Sv2DecLocalStorageViewModel(this);

            Sv2DecOtherSettingsViewModel = new Sv2DecOtherSettingsViewModel(this);
            Sv2DecOtherSettingsViewModel.PropertyChanged += OnOtherProperyChanged;

            Sv2DecEmergencyNotificationsViewModel = new Sv2DecENSViewModel(this);
            Sv2DecEmergencyNotificationsViewModel.PropertyChanged += OnEmergencyNotificationsProperyChanged;
        }

        private void OnSv2DecodingViewModelChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards the change with a prefix so that bindings on nested paths refresh.
            SignalPropertyChanged("Sv2DecodingViewModel." + e.PropertyName);
            if (e.PropertyName != nameof(Sv2DecodingViewModel.ActiveStreams))
            {
                // Avoids double signaling as currently the ActiveStreams changed brings an Sv2DecodingViewModel changed introducing a double signaling of the IsDirty
                UpdateIsDirty();
            }

            if (e.PropertyName == nameof(Sv2DecodingViewModel.LatestSnapshot))
            {
                // Triggers a refresh of HasUnsafeMonitor, because its value is read from this
                // child's snapshot.
                SignalPropertyChanged("HasUnsafeMonitor");
            }
        }

        private void OnDateTimeProperyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == null) { throw new ArgumentNullException("sender"); }

            // Only forwards the change; dirty tracking for date and time runs through
            // SettingsChangedHandler once Synchronize has attached it.
            SignalPropertyChanged("DateTimeViewModel." + e.PropertyName);
        }

        private void OnNetworkProperyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == null) { throw new ArgumentNullException("sender"); }

            // Forwarded under a different prefix than the property name; dirty tracking runs
            // through SettingsChangedHandler.
            SignalPropertyChanged("NetworkSettingsView." + e.PropertyName);
        }

        /// <summary>
        /// Dirty tracking for this child runs through SettingsChangedHandler, which Synchronize
        /// also attaches to it.
        /// </summary>
        private void OnOtherProperyChanged(object sender, PropertyChangedEventArgs e)
        {
            SignalPropertyChanged("OtherSettingsView." + e.PropertyName);
            if (e.PropertyName == nameof(Sv2DecOtherSettingsViewModel.EnableHDCP))
            {
                SignalPropertyChanged(nameof(IsHDCPChecked));
            }
            else if (e.PropertyName == nameof(Sv2DecOtherSettingsViewModel.RequestFriendlyNameAsHostname))
            {
                // The hostname flag changes which validation rule applies, so the name is
                // revalidated and the alert recomputed.
                ValidateFriendlyName();
                UpdateFriendlyNameEditHasAlert();
            }
        }

        private void OnEmergencyNotificationsProperyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == null) { throw new ArgumentNullException("sender"); }

            // Changes named SignalExternalChange or IsDirty are neither forwarded nor allowed to
            // trigger another dirty pass; Synchronize raises the former on this child after its
            // own dirty pass.
            if (e.PropertyName != "SignalExternalChange" && e.PropertyName != "IsDirty")
            {
                SignalPropertyChanged("EmergencyNotificationsView." + e.PropertyName);
                UpdateIsDirty();
            }
        }

        /// <summary>
        /// Self property changed handler
        /// </summary>
        private void SelfPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            // Reacts only to this instance's own IsDirty and HasInvalidSettings changes to keep
            // the Apply button in step.
            if (s == this)
            {
                if (e.PropertyName == nameof(IsDirty) || e.PropertyName == nameof(HasInvalidSettings))
                {
                    MainWindowControl?.EnableApply(IsDirty && !HasInvalidSettings);
                }
            }
        }

        /// <summary>
        /// Unit snapshot update handler
        /// </summary>
        private void UnitSnapshotUpdateHandler(UnitSnapshot snapshot, UnitSnapshotProgressType progressType)
        {
            // Null snapshots are ignored before anything is queued.
            if (snapshot == null)
            {
                return;
            }

            // The dispatcher is the one current on the thread raising the update, so UI thread
            // affinity depends on the caller. The body reads the previous snapshot before
            // replacing it, so the statistics below use the context from before this update.
            Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {
                var currentCtx = latestSnapshot.Context as Context;

                var currentSettings = currentCtx?.Settings;

                var updatedContext = (snapshot?.Context as Context);
                var updatedSettings = updatedContext?.Settings;

                // Runs against the previous snapshot, so IsDirty tells whether local edits were
                // pending against the settings now being replaced.
                UpdateIsDirty();

                var wasDirty = IsDirty;
                // Pending edits together with a changed settings object mean the unit was modified
                // underneath them.
                if (IsDirty && currentSettings != updatedSettings)
                {
                    HasExternalModifications = true;
                }

                latestSnapshot = snapshot;
                RequestFriendlyNameAsHostname = updatedSettings?.RequestFriendlyNameAsHostname ?? false;

                Sv2DecodingViewModel?.UpdateUnitSnapshot(snapshot);
                // The media list follows every update, so a file just uploaded is offered without
                // selecting the unit again.
                Sv2DecLocalStorageViewModel.UpdateUnitSnapshot(snapshot);

                // The children are resynchronized when there were no pending edits, or when the
                // update follows an apply; otherwise the user's edits are kept. Synchronize also
                // clears HasExternalModifications.
                if (!wasDirty || progressType == UnitSnapshotProgressType.Apply)
                {
                    Synchronize();
                }

                Uri = latestSnapshot.UnitUri;
                IsVideoDecodingOverloaded = (currentCtx?.Statistics?.IsVideoDecodingOverloaded).GetValueOrDefault();
                IsVideoProcessingOverloaded = (currentCtx?.Statistics?.IsVideoProcessingOverloaded).GetValueOrDefault();
                IsSourceSlowerThanRealtime = (currentCtx?.Statistics?.IsSourceSlowerThanRealtime).GetValueOrDefault();
                OutputsFixedLatencyStatus = currentCtx?.Statistics?.FixedLatencyStatuses;
                HasRefusedKSVLink = (currentCtx?.Statistics?.RefusedKSVLinkStreamUris?.Any()).GetValueOrDefault();

                UpdatePermissions();

                bool disconnectIpAddressChanged = false;
                if (latestSnapshot.IsPresent)
                {
                    // Copied locally because ApplyAsync's finally block, which may run on another
                    // thread, can clear the field at any time.
                    var localApplyTracking = applyTracking;
                    var updatedEthNetworkSettings = updatedContext?.Settings?.EthernetInterface;

                    if (localApplyTracking != null && updatedEthNetworkSettings != null)
                    {
                        if (localApplyTracking.NewAddress != string.Empty)
                        {
                            disconnectIpAddressChanged = (localApplyTracking.NewAddress == latestSnapshot.UnitUri.Primary.Host && updatedEthNetworkSettings.Ipv4Address == localApplyTracking.NewAddress);
                        }
                        else
                        {
                            disconnectIpAddressChanged = (localApplyTracking.OldAddress != latestSnapshot.UnitUri.Primary.Host && updatedEthNetworkSettings.Ipv4Address != localApplyTracking.OldAddress);
                        }

                        if (disconnectIpAddressChanged)
                        {
                            if (applyCancelSource != null)
                            {
                                // Ends the pending SetSettingsAsync call, which ApplyAsync then
                                // reports as success.
                                applyCancelSource.Cancel();
                            }
                            // The network child takes the unit's new interface settings so that it
                            // shows the address actually in use.
                            Sv2DecNetworkSettingsViewModel.EthernetInterface1.Synchronize(updatedEthNetworkSettings);
                        }
                    }
                }
                // May close the dialog through InvokeCancel when the unit is lost or not
                // responding.
                UpdateAccessibility(latestSnapshot.IsPresent, latestSnapshot.Responsiveness);
            });
        }

        /// <summary>
        /// Keeps the decoding child's pipeline in step with the four display settings edited in the
        /// other-settings child, then recomputes dirty state for any sender. The property names are
        /// matched as literal strings, so a renamed property there would stop being forwarded.
        /// </summary>
        private void SettingsChangedHandler(object sender, EventArgs e)
        {
            if (sender is Sv2DecOtherSettingsViewModel viewModel)
            {
                if (e is PropertyChangedEventArgs args)
                {
                    if (args.PropertyName.Equals("EnableDisplayMediaNamesOnScreen"))
                    {
                        Sv2DecodingViewModel.EnableDisplayMediaNamesOnScreen = viewModel.EnableDisplayMediaNamesOnScreen;
                    }
                    if (args.PropertyName.Equals("EnableDisplayAudioIconOnScreen"))
                    {
                        Sv2DecodingViewModel.EnableDisplayAudioIconOnScreen = viewModel.EnableDisplayAudioIconOnScreen;
                    }
                    if (args.PropertyName.Equals("BackgroundColor"))
                    {
                        Sv2DecodingViewModel.BackgroundColor = viewModel.BackgroundColor;
                    }
                    if (args.PropertyName.Equals("FailsafeFile"))
                    {
                        Sv2DecodingViewModel.Failsafe = viewModel.CreateFailsafeIStreamContent(viewModel.FailsafeFile);
                    }
                }
            }

            UpdateIsDirty();
        }
        
        /// <summary>
        /// Copies the unit's current state from the latest snapshot into this view model and all
        /// children, discarding pending edits.
        /// </summary>
        public void Synchronize()
        {
            var decoderCtxt = latestSnapshot?.Context as Context;

            Uuid = latestSnapshot?.Uuid;
            Uri = latestSnapshot?.UnitUri;


            // initializationDone is set only once a context is present, so the handlers are
            // attached by the first call that has one.
            if (!initializationDone)
            {
                if (decoderCtxt != null)
                {
                    ProductName = decoderCtxt.Info?.StaticInformation?.ProductName;
                    IsAppliance = decoderCtxt.Info?.StaticInformation?.Components.HasFlag(UnitComponents.IR) ?? false;

                    Sv2DecNetworkSettingsViewModel.EthernetInterface1.SettingsChanged += SettingsChangedHandler;
                    Rs232SettingsViewModel.PropertyChanged += SettingsChangedHandler;
                    DateTimeViewModel.PropertyChanged += SettingsChangedHandler;
                    Sv2DecOtherSettingsViewModel.PropertyChanged += SettingsChangedHandler;
                    Sv2DecodingViewModel.PropertyChanged += SettingsChangedHandler;

                    UpdateAccessibility(latestSnapshot.IsPresent, latestSnapshot.Responsiveness);

                    initializationDone = true;
                }
            }

            if (decoderCtxt?.Settings is Settings updatedSettings)
            {
                // The setter revalidates the name and runs a dirty pass as well.
                FriendlyName = updatedSettings.FriendlyName;
                UnitComponents = decoderCtxt.Info?.StaticInformation?.Components ?? 0;
                Sv2DecodingViewModel.Synchronize();
                DateTimeViewModel.Synchronize(latestSnapshot);
                Rs232SettingsViewModel.Synchronize(latestSnapshot);
                Sv2DecNetworkSettingsViewModel.Synchronize(latestSnapshot);
                Sv2DecOtherSettingsViewModel.Synchronize(latestSnapshot);
                Sv2DecEmergencyNotificationsViewModel.Synchronize(latestSnapshot);

                // The external-change signals are raised after the dirty and invalid passes so
                // that listeners see the final flags.
                UpdateIsDirty();
                UpdateIsInvalid();
                Sv2DecNetworkSettingsViewModel.SignalExternalChange();
                Sv2DecOtherSettingsViewModel.SignalExternalChange();
                Sv2DecEmergencyNotificationsViewModel.SignalExternalChange();
            }

            // Statistics are optional; without them both flags keep their last values.
            if (decoderCtxt?.Statistics is Statistics stats)
            {
                IsENSCropped = stats.IsTextLineCropped;
                IsFailsafeMissing = stats.IsFailsafeMissing;
            }

            HasExternalModifications = false;
        }
        
        /// <summary>
        /// Prompts for credentials only when the controller has none. The prompt's completion task
        /// is awaited before rechecking. With no CredentialsRequested subscriber, no prompt is
        /// shown and the controller's current flag is returned.
        /// </summary>
        public async Task<bool> EnsureCredentialsPresentAsync()
        {
            var sv2DecController = UnitAccess.Instance.SV2DecController;
            if (!sv2DecController.AreCredentialsSet)
            {
                var credentialsViewModel = new CredentialsViewModel(UnitURN.QUALETRO, false, false, true) { IsFirstTime = true, ShowUsername = true };
                var credentialsRequested = CredentialsRequested;
                if (credentialsRequested != null)
                {
                    credentialsRequested(this, new CredentialsRequestedEventArgs(credentialsViewModel));
                    await credentialsViewModel.TaskCompletion.Task.ConfigureAwait(false);
                }
            }

            return sv2DecController.AreCredentialsSet;
        }

        /// <summary>
        /// Maps presence and responsiveness onto Accessibility: not present gives Lost, Responding
        /// gives Accessible, Timeout gives PresentSlowToRespond, Unreachable gives
        /// PresentUnresponsive, and Mismatch or any other value gives PresentInError.
        /// </summary>
        private void UpdateAccessibility(bool isPresent, UnitResponsiveness responsiveness)
        {
            Accessibility accessibility = this.Accessibility;

            if (isPresent)
            {
                switch (responsiveness)
                {
                    case UnitResponsiveness.Responding:
                        accessibility = Accessibility.Accessible;
                        break;

                    case UnitResponsiveness.Timeout:
                        accessibility = Accessibility.PresentSlowToRespond;
                        break;

                    case UnitResponsiveness.Unreachable:
                        accessibility = Accessibility.PresentUnresponsive;
                        break;

                    case UnitResponsiveness.Mismatch:
                    default:
                        accessibility = Accessibility.PresentInError;
                        break;
                }
            }
            else
            {
                accessibility = Accessibility.Lost;
            }

            // Any state other than Accessible or PresentSlowToRespond cancels the window; for
            // example, Unreachable becomes PresentUnresponsive and triggers InvokeCancel.
            if (accessibility != Accessibility.Accessible && accessibility != Accessibility.PresentSlowToRespond)
            {
                MainWindowControl?.InvokeCancel();
            }

            this.Accessibility = accessibility;
        }

        /// <summary>
        /// Privileges come from the latest snapshot; when they are missing, all three flags are
        /// false, so credentials are treated as absent.
        /// </summary>
        private void UpdatePermissions()
        {
            if (latestSnapshot.UserPrivileges != null)
            {
                HasCredentials = true;
                HasDoBasicEditPrivilege = latestSnapshot.UserPrivileges.CanDoBasicEdit;
                IsAdmin = latestSnapshot.UserPrivileges.IsAdmin;
            }
            else
            {
                HasCredentials = false;
                HasDoBasicEditPrivilege = false;
                IsAdmin = false;
            }
        }

        /// <summary>
        /// Alerts when the name is valid, differs from the unit's current name, and the hostname
        /// flag is on both at the unit and in the edits. For example, with the flag on, changing
        /// "room-a" to "room-b" raises the alert. An error always clears it.
        /// </summary>
        private void UpdateFriendlyNameEditHasAlert()
        {
            if (FriendlyNameEditHasError)
            {
                FriendlyNameEditHasAlert = false;
            }
            else
            {
                var settings = (latestSnapshot?.Context as Context)?.Settings;
                if (settings == null)
                {
                    FriendlyNameEditHasAlert = false;
                }
                else
                {
                    FriendlyNameEditHasAlert = FriendlyName != settings.FriendlyName
                        && settings.RequestFriendlyNameAsHostname && Sv2DecOtherSettingsViewModel.RequestFriendlyNameAsHostname;
                }
            }
        }

        /// <summary>
        /// Addresses compared by the snapshot handler during an address-changing apply; NewAddress
        /// is empty when the new address is not known in advance.
        /// </summary>
        private class ApplyTracking
        {
            public string NewAddress { get; set; }
            public string OldAddress { get; set; }
        }
    }
}
