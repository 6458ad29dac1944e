using AppAndDevice;
using Extio3.Types;

namespace AppCommon.ViewModels
{
  /// <summary>
  /// Observable state for one transmitter port shown as a source thumbnail; every setter raises a
  /// change notification only when the value actually differs.
  /// </summary>
  public class RxThumbnailInfoViewModel : ObservableObject
  {
    private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());


    private RxSourceType sourceType;

    /// <summary>
    /// -1 marks "no port"; PortIndex and PortIndex1Based are kept one apart by both setters.
    /// </summary>
    private int portIndex = -1;

    private int portIndex1Based = -1;

    private int outputIndex = -1;

    private bool isPresent;

    private bool isVideoSignalPresent;

    private string uuid;

    private string txName;

    private byte[] thumbnail;

    private bool isPreviewAllowed;

    private bool isDisplayAudioSource;

    private bool isRS232Destination;

    private DisplayOutputLayoutRegions tiledLayout;

    private bool isEditable;

    /// <summary>
    /// Builds a thumbnail for a known transmitter port; OutputIndex, presence and thumbnail stay at
    /// their defaults until set.
    /// </summary>
    public RxThumbnailInfoViewModel(
      string uuid,
      string txName,
      int portIndex,
      RxSourceType sourceType,
      bool isAllowed,
      bool isEditable)
    {
      this.Uuid = uuid;
      this.TxName = txName;
      this.SourceType = sourceType;
      this.PortIndex = portIndex;
      this.IsPreviewAllowed = isAllowed;
      this.IsEditable = isEditable;
    }

    /// <summary>
    /// Placeholder entry for a source type with no transmitter: empty UUID, port 0 (so
    /// PortIndex1Based becomes 1), preview allowed and editable.
    /// </summary>
    public RxThumbnailInfoViewModel(RxSourceType sourceType)
    {
      this.Uuid = string.Empty;
      this.SourceType = sourceType;
      this.PortIndex = 0;
      this.IsPreviewAllowed = true;
      this.IsEditable = true;
    }

    /// <summary>
    /// Preview is allowed by default; every other field keeps its field default, so ports stay at
    /// -1.
    /// </summary>
    public RxThumbnailInfoViewModel() => this.IsPreviewAllowed = true;

    /// <summary>
    /// A null source leaves the copy at field defaults, which differ from the parameterless
    /// constructor: preview is not allowed.
    /// </summary>
    public RxThumbnailInfoViewModel(RxThumbnailInfoViewModel viewModel)
    {
      if (viewModel == null)
        return;
      this.Update(viewModel);
    }

    /// <summary>Gets or sets the UUID.</summary>
    /// <value>The UUID.</value>
    public string Uuid
    {
      get => this.uuid;
      set
      {
        if (!(value != this.uuid))
          return;
        this.uuid = value;
        this.SignalPropertyChanged("Uuid");
      }
    }

    /// <summary>
    /// Gets or sets the name of the transmitter or receiver assicuated with the UUID.
    /// </summary>
    /// <value>The TX name or RX of the audio source.</value>
    public string TxName
    {
      get => this.txName;
      set
      {
        if (!(value != this.txName))
          return;
        this.txName = value;
        this.SignalPropertyChanged("TxName");
      }
    }

    /// <summary>Gets or sets the type of the UUID source.</summary>
    /// <value>The type of the source.</value>
    public RxSourceType SourceType
    {
      get => this.sourceType;
      set
      {
        if (value != this.sourceType)
        {
          this.sourceType = value;
          this.SignalPropertyChanged("SourceType");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether access to the transmitter port is permitted.
    /// </summary>
    public bool IsPreviewAllowed
    {
      get => this.isPreviewAllowed;
      set
      {
        bool flag = value;
        if (flag == this.isPreviewAllowed)
          return;
        this.isPreviewAllowed = flag;
        this.SignalPropertyChanged("IsPreviewAllowed");
      }
    }

    /// <summary>Gets or sets the index of the TX port.</summary>
    /// <value>The TX port.</value>
    public int PortIndex
    {
      get => this.portIndex;
      set
      {
        if (value == this.portIndex)
          return;
        this.portIndex = value;
        // Writes the field directly so only PortIndex is signalled; for example PortIndex 2 gives
        // PortIndex1Based 3 without a PortIndex1Based notification.
        this.portIndex1Based = value + 1;
        this.SignalPropertyChanged("PortIndex");
      }
    }

    /// <summary>
    /// Gets the index of the TX port.
    /// TX Port is always bigger by 1 because it is combined by SourceType + _ + Port+ (PortIndex+1)
    /// Keeping it separate from the TX port to verify internal mistakes.
    /// </summary>
    /// <value>The TX port.</value>
    public int PortIndex1Based
    {
      get => this.portIndex1Based;
      private set
      {
        if (value == this.portIndex1Based)
          return;
        this.portIndex1Based = value;
        // Mirrors the PortIndex setter: PortIndex1Based 3 stores PortIndex 2, again signalling
        // only this property.
        this.portIndex = value - 1;
        this.SignalPropertyChanged("PortIndex1Based");
      }
    }

    /// <summary>Gets or sets the thumbnail.</summary>
    /// <value>The thumbnail.</value>
    public byte[] Thumbnail
    {
      get => this.thumbnail;
      set
      {
        // Reference comparison: a new array with identical bytes still counts as a change and is
        // signalled.
        if (value == this.thumbnail)
          return;
        this.thumbnail = value;
        this.SignalPropertyChanged("Thumbnail");
      }
    }

    /// <summary>Gets or sets a value indicating whether video signal is present.</summary>
    /// <value>
    /// <c>true</c> if the video signal is present; otherwise, <c>false</c>.
    /// </value>
    public bool IsVideoSignalPresent
    {
      get => this.isVideoSignalPresent;
      set
      {
        if (value == this.isVideoSignalPresent)
          return;
        this.isVideoSignalPresent = value;
        this.SignalPropertyChanged("IsVideoSignalPresent");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is connected.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is connected; otherwise, <c>false</c>.
    /// </value>
    public bool IsPresent
    {
      get => this.isPresent;
      set
      {
        if (value == this.isPresent)
          return;
        this.isPresent = value;
        this.SignalPropertyChanged("IsPresent");
      }
    }

    /// <summary>Gets or sets the index of the output.</summary>
    /// <value>The index of the output port.</value>
    public int OutputIndex
    {
      get => this.outputIndex;
      set
      {
        if (value == this.outputIndex)
          return;
        this.outputIndex = value;
        this.SignalPropertyChanged("OutputIndex");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether TX Port is an Audio Source or not.
    /// </summary>
    public bool IsDisplayAudioSource
    {
      get => this.isDisplayAudioSource;
      set
      {
        if (value == this.isDisplayAudioSource)
          return;
        this.isDisplayAudioSource = value;
        this.SignalPropertyChanged("IsDisplayAudioSource");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the port is an RS232 destination or not.
    /// </summary>
    public bool IsRS232Destination
    {
      get => this.isRS232Destination;
      set
      {
        if (value == this.isRS232Destination)
          return;
        this.isRS232Destination = value;
        this.SignalPropertyChanged("IsRS232Destination");
      }
    }

    /// <summary>
    /// Gets or sets the tiled layout information for the transmitter.
    /// </summary>
    public DisplayOutputLayoutRegions TiledLayout
    {
      get => this.tiledLayout;
      set
      {
        if (value == this.tiledLayout)
          return;
        this.tiledLayout = value;
        this.SignalPropertyChanged("TiledLayout");
      }
    }

    public bool IsEditable
    {
      get => this.isEditable;
      set
      {
        if (value == this.isEditable)
          return;
        this.isEditable = value;
        this.SignalPropertyChanged(nameof (IsEditable));
      }
    }

    /// <summary>Reset the model so it can be reused.</summary>
    public void Reset()
    {
      this.Uuid = string.Empty;
      this.TxName = string.Empty;
      this.SourceType = RxSourceType.NoSource;
      // Set before PortIndex so both end at -1; PortIndex1Based -1 writes PortIndex -2, then
      // PortIndex -1 writes PortIndex1Based 0.
      this.PortIndex1Based = -1;
      this.PortIndex = -1;
      this.IsVideoSignalPresent = false;
      this.IsPresent = false;
      this.IsPreviewAllowed = true;
      this.Thumbnail = null;
      this.IsVideoSignalPresent = false;
      // Writes the field without a change notification, after the IsPresent setter above has
      // already signalled false.
      this.isPresent = false;
      this.TiledLayout = null;
      this.IsEditable = true;
    }

    /// <summary>Updates the specified updated view model.</summary>
    /// <param name="updatedViewModel">The updated view model.</param>
    public void Update(RxThumbnailInfoViewModel updatedViewModel)
    {
      if (updatedViewModel == null)
        return;
      this.Uuid = updatedViewModel.Uuid;
      this.TxName = updatedViewModel.TxName;
      this.SourceType = updatedViewModel.SourceType;
      // PortIndex1Based is written both before and after PortIndex because each setter rewrites
      // the other field; the last write leaves the pair equal to the source's pair.
      this.PortIndex1Based = updatedViewModel.PortIndex1Based;
      this.PortIndex = updatedViewModel.PortIndex;
      this.PortIndex1Based = updatedViewModel.PortIndex1Based;
      this.Thumbnail = updatedViewModel.Thumbnail;
      this.IsVideoSignalPresent = updatedViewModel.IsVideoSignalPresent;
      this.IsPresent = updatedViewModel.IsPresent;
      this.IsPreviewAllowed = updatedViewModel.IsPreviewAllowed;
      this.TiledLayout = updatedViewModel.TiledLayout;
    }
  }
}
