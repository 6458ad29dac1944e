using System;
using System.Collections.Generic;
using AppAndDevice;
using Extio3.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// What one video output of a receiver shows: the transmitter input connected to it (name,
    /// address, thumbnail) and the state of that connection. Rows are numbered from one, like the
    /// outputs shown to the user.
    /// </summary>
    public class RxConnectionInfoViewModel : RxThumbnailInfoViewModel
    {
        private readonly string receiverUuid;
        private bool isActive;
        private string txIpAddress = string.Empty;
        private bool isConnected;
        private bool isActiveConnection;
        private bool isPartOfPhysicalMonitorsLayout = true;
        private bool streamDisallowed;
        private ulong thumbnailRevision;
        private string connectedReceiverUuid = string.Empty;
        private GuestConnectionConstraint guestConstraint = GuestConnectionConstraint.None;
        private bool isConnectedAsGuest;
        private bool isTxPresent;
        private bool hasAppliedConnectionMapping;
        private bool isVisibleOutput = true;

        /// <summary>
        /// Initializes the row of an output.
        /// </summary>
        /// <param name="outputIndex">One-based index of the receiver output.</param>
        /// <param name="receiverUuid">Uuid of the receiver.</param>
        public RxConnectionInfoViewModel(int outputIndex, string receiverUuid)
        {
            this.receiverUuid = receiverUuid;
            OutputIndex = outputIndex;
            SourceType = RxSourceType.NoSource;
        }

        #region Properties

        /// <summary>
        /// Gets the uuid of the receiver the output belongs to.
        /// </summary>
        public string ReceiverUuid => receiverUuid;

        /// <summary>
        /// Gets the address of the transmitter connected to the output.
        /// </summary>
        public string TxIpAddress
        {
            get => txIpAddress;
            private set { if (value != txIpAddress) { txIpAddress = value; SignalPropertyChanged(); } }
        }

        /// <summary>
        /// Gets or sets whether a source is connected to the output.
        /// </summary>
        public bool IsConnected
        {
            get => isConnected;
            set { if (value != isConnected) { isConnected = value; SignalPropertyChanged(); } }
        }

        /// <summary>
        /// Gets or sets whether the receiver has an active connection (a connection mapping).
        /// </summary>
        public bool IsActiveConnection
        {
            get => isActiveConnection;
            set { if (value != isActiveConnection) { isActiveConnection = value; SignalPropertyChanged(); } }
        }

        /// <summary>
        /// Gets or sets whether the output is part of the physical monitors layout.
        /// </summary>
        public bool IsPartOfPhysicalMonitorsLayout
        {
            get => isPartOfPhysicalMonitorsLayout;
            set { if (value != isPartOfPhysicalMonitorsLayout) { isPartOfPhysicalMonitorsLayout = value; SignalPropertyChanged(); } }
        }

        /// <summary>
        /// Gets or sets whether the stream on the output is not allowed (its transmitter is not in
        /// the allowed units of the receiver).
        /// </summary>
        public bool StreamDisallowed
        {
            get => streamDisallowed;
            set { if (value != streamDisallowed) { streamDisallowed = value; SignalPropertyChanged(); } }
        }

        /// <summary>
        /// Gets the revision of the transmitter input thumbnail last reported.
        /// </summary>
        public ulong ThumbnailRevision
        {
            get => thumbnailRevision;
            private set { if (value != thumbnailRevision) { thumbnailRevision = value; SignalPropertyChanged(); } }
        }

        /// <summary>
        /// Gets the uuid of the main receiver of the transmitter.
        /// </summary>
        public string ConnectedReceiverUuid
        {
            get => connectedReceiverUuid;
            private set { if (value != connectedReceiverUuid) { connectedReceiverUuid = value; SignalPropertyChanged(); } }
        }

        /// <summary>
        /// Gets the guest connection constraint of the transmitter.
        /// </summary>
        public GuestConnectionConstraint GuestConstraint
        {
            get => guestConstraint;
            private set { if (value != guestConstraint) { guestConstraint = value; SignalPropertyChanged(); SignalPropertyChanged(nameof(GuestNotAllowed)); } }
        }

        /// <summary>
        /// Gets whether this receiver is connected to the transmitter as a guest.
        /// </summary>
        public bool IsConnectedAsGuest
        {
            get => isConnectedAsGuest;
            private set { if (value != isConnectedAsGuest) { isConnectedAsGuest = value; SignalPropertyChanged(); SignalPropertyChanged(nameof(GuestNotAllowed)); } }
        }

        /// <summary>
        /// Gets whether the receiver is a guest of a transmitter that refuses guests.
        /// </summary>
        public bool GuestNotAllowed => isConnectedAsGuest && guestConstraint == GuestConnectionConstraint.NoGuests;

        /// <summary>
        /// Gets whether the transmitter is present and responsive.
        /// </summary>
        public bool IsTxPresent
        {
            get => isTxPresent;
            private set { if (value != isTxPresent) { isTxPresent = value; SignalPropertyChanged(); } }
        }

        /// <summary>
        /// Gets whether the receiver reports an applied connection mapping.
        /// </summary>
        public bool HasAppliedConnectionMapping
        {
            get => hasAppliedConnectionMapping;
            private set { if (value != hasAppliedConnectionMapping) { hasAppliedConnectionMapping = value; SignalPropertyChanged(); } }
        }

        /// <summary>
        /// Gets whether the output is shown (outputs outside the physical layout of an
        /// aggregation are hidden).
        /// </summary>
        public bool IsVisibleOutput
        {
            get => isVisibleOutput;
            private set { if (value != isVisibleOutput) { isVisibleOutput = value; SignalPropertyChanged(); } }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts following the thumbnails of the transmitters.
        /// </summary>
        public void ActivateViewModel()
        {
            if (isActive)
            {
                return;
            }

            isActive = true;
            ThumbnailsDistributionCenter.Instance.Updated.Register(OnThumbnailsUpdated);
        }

        /// <summary>
        /// Stops following the thumbnails of the transmitters.
        /// </summary>
        public void DeactivateViewModel()
        {
            if (!isActive)
            {
                return;
            }

            isActive = false;
            ThumbnailsDistributionCenter.Instance.Updated.Unregister(OnThumbnailsUpdated);
        }

        /// <summary>
        /// Shows the transmitter input now connected to the output.
        /// </summary>
        public void Update(string txName,
                           string txIpAddress,
                           int portIndex,
                           bool isConnected,
                           string uuid,
                           ulong thumbnailRevision,
                           string connectedReceiverUuid,
                           GuestConnectionConstraint guestConstraint,
                           bool isConnectedAsGuest,
                           bool isAllowed,
                           bool isTxPresent,
                           bool hasAppliedConnectionMapping,
                           bool isVisibleOutput)
        {
            TxName = txName;
            TxIpAddress = txIpAddress ?? string.Empty;
            PortIndex = portIndex;
            IsConnected = isConnected;
            Uuid = uuid;
            ConnectedReceiverUuid = connectedReceiverUuid ?? string.Empty;
            GuestConstraint = guestConstraint;
            IsConnectedAsGuest = isConnectedAsGuest;
            IsPreviewAllowed = isAllowed;
            StreamDisallowed = !isAllowed;
            IsTxPresent = isTxPresent;
            IsPresent = isTxPresent;
            HasAppliedConnectionMapping = hasAppliedConnectionMapping;
            IsVisibleOutput = isVisibleOutput;

            // A new revision (or another input) means the thumbnail shown is out of date.
            if (thumbnailRevision != ThumbnailRevision || Thumbnail == null)
            {
                ThumbnailRevision = thumbnailRevision;
                if (ThumbnailsDistributionCenter.Instance.TryGetThumbnail(uuid, portIndex, out byte[] thumbnail))
                {
                    Thumbnail = thumbnail;
                }
                else
                {
                    Thumbnail = ThumbnailsDistributionCenter.Instance.GenericThumbnail;
                }
            }
        }

        /// <summary>
        /// Shows no source on the output.
        /// </summary>
        public new void Reset()
        {
            base.Reset();
            TxIpAddress = string.Empty;
            IsConnected = false;
            StreamDisallowed = false;
            ThumbnailRevision = 0;
            ConnectedReceiverUuid = string.Empty;
            GuestConstraint = GuestConnectionConstraint.None;
            IsConnectedAsGuest = false;
            IsTxPresent = false;
            HasAppliedConnectionMapping = false;
            IsVisibleOutput = true;
        }

        private void OnThumbnailsUpdated(object sender, EventArgs<(string, Dictionary<int, byte[]>)> e)
        {
            var (transmitterUuid, thumbnails) = e.Value;
            if (string.IsNullOrEmpty(Uuid) || transmitterUuid != Uuid || thumbnails == null)
            {
                return;
            }

            if (thumbnails.TryGetValue(PortIndex, out byte[] thumbnail) && thumbnail != null)
            {
                Thumbnail = thumbnail;
            }
        }

        #endregion
    }
}
