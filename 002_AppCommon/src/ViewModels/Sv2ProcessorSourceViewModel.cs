/*
 * Exposes one video processor source module's settings for editing, and most setters write
 * straight into that module's Settings object. A settings-backed setter compares, writes, raises a
 * change notification, then recomputes dirtiness against the reference module and re-runs
 * validation into the InvalidProperties flags. The destination rectangle and proc-amp
 * sub-view-models feed the same recompute through one shared handler. Choosing a capture rewires
 * the pipeline connection. UpdateInformation pushes the live input video mode into display-only
 * properties that never touch settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using QUALETRO.Types;

namespace AppCommon.ViewModels {
  public class Sv2ProcessorSourceViewModel : Sv2ModuleViewModelBase {
    private Sv2PipelineViewModel pipelineViewModel;
    private VideoProcessorSource sourceModule;
    /// <summary>
    /// Holds the rectangle instance that the DestinationRegion view model edits, even while
    /// Settings.DestinationRegion is null, so turning UseDestinationRegion off and on again
    /// restores the last edited region.
    /// </summary>
    private Rectangle destinationRegionCache;
    private VideoMode videoMode;
    private double frameRateNumber;
    /// <summary>
    /// Shown until the first non-null VideoMode arrives.
    /// </summary>
    private string scanTypeLetter = "p";
    private bool hasMultipleSources;
    private int cosmeticOrder;
    private string cosmeticOrderString;
    private InvalidProperty invalidProperties;
    private Sv2CaptureViewModel captureViewModel;
    /// <summary>
    /// Filled once in the constructor and then returned as the same list instance on every read.
    /// </summary>
    private List<FrameRateDividerMode> frameRateDividerModes = new List<FrameRateDividerMode>();

    /// <summary>
    /// Each value is a distinct power of two, so several failing settings combine into one value
    /// with bitwise OR.
    /// </summary>
    [Flags]
    public enum InvalidProperty {
      None,
      Capture = 0x1,
      DestinationRegion = 0x2,
      Scaling = 0x4,
      FrameRateDivider = 0x8,
      SourceOpacity = 0x10,
      Pivot = 0x20,
      Flip = 0x40,
      Brightness = 0x80,
      Contrast = 0x100,
      Saturation = 0x200,
      Hue = 0x400,
      ZOrder = 0x800,
    }

    public Sv2ProcessorSourceViewModel(VideoProcessorSource sourceModule, VideoProcessorSource referenceSourceModule, Sv2PipelineViewModel pipelineViewModel, DateTime currentDeviceTime) : base(sourceModule, referenceSourceModule, pipelineViewModel.PipelineModel, currentDeviceTime) {
      this.pipelineViewModel = pipelineViewModel;
      this.sourceModule = sourceModule;

      // With no region in the settings, an empty rectangle is cached so the sub-view-model always
      // has an object to edit, while the settings themselves stay null.
      this.destinationRegionCache = sourceModule.Settings.DestinationRegion ?? new Rectangle();
      this.DestinationRegion = new RectangleViewModel(this.destinationRegionCache);
      this.DestinationRegion.PropertyChanged += SubViewModel_PropertyChangedHandler;

      this.ProcAmps = new ProcAmpsViewModel(this.sourceModule.Settings.ProcAmps);
      this.ProcAmps.PropertyChanged += SubViewModel_PropertyChangedHandler;

      // Picks the capture whose PortIndex is one greater than this source's input port index
      // (input port 0 matches capture 1), or null when none matches.
      this.captureViewModel = this.pipelineViewModel.Captures.FirstOrDefault(vm => vm.PortIndex == this.sourceModule.In.PortIndex + 1);

      // Lists every FrameRateDividerMode value except NotApplicable.
      foreach (var d in Enum.GetValues(typeof(FrameRateDividerMode))) {
        if ((FrameRateDividerMode)d != FrameRateDividerMode.NotApplicable) {
          this.frameRateDividerModes.Add((FrameRateDividerMode)d);
        }
      }

      // Runs validation once so InvalidProperties reflects the loaded settings before any edit.
      this.UpdateHasInvalidSettings();
    }

    /// <summary>
    /// Together with MaxFrameRateDivider, this bounds the divider that validation accepts: 1
    /// through 60.
    /// </summary>
    public int MinFrameRateDivider {
      get {
        return 1;
      }
    }

    public int MaxFrameRateDivider {
      get {
        return 60;
      }
    }

    /// <summary>
    /// Opacity is shown in percent but stored in tenths of a percent, so 0 to 100 here maps to 0 to
    /// 1000 in the settings.
    /// </summary>
    public double MinOpacityPercentage {
      get {
        return 0;
      }
    }

    public double MaxOpacityPercentage {
      get {
        return 100;
      }
    }

    public Sv2PipelineViewModel PipelineViewModel {
      get {
        return this.pipelineViewModel;
      }
    }

    public ObservableCollection<Sv2CaptureViewModel> AvailableCaptures {
      get {
        return this.pipelineViewModel.Captures;
      }
    }

    public Sv2CaptureViewModel Capture {
      get {
        return this.captureViewModel;
      }
      // A null value is ignored, so this setter cannot clear the capture. The old capture is
      // disconnected before the new one is connected, so only one capture feeds the source through
      // this path. The synchronization group ID is written straight to the settings, so no
      // SynchronizationGroupID notification is raised. Connection dirtiness is recomputed here as
      // well as settings dirtiness.
      set {
        if (this.captureViewModel != value && value != null) {
          if (this.captureViewModel != null) {
            this.Pipeline.Disconnect(this.captureViewModel.Module, this.sourceModule);
          }
          this.Pipeline.Connect(value.Module, this.sourceModule);
          this.sourceModule.Settings.SynchronizationGroupID = value.Module.PortIndex;
          this.captureViewModel = value;
          this.SignalPropertyChanged(nameof(this.Capture));
          this.UpdateAreSettingsDirty();
          this.UpdateHasInvalidSettings();
          this.UpdateAreConnectionsDirty();
        }
      }
    }

    public int? SynchronizationGroupID {
      get { return this.sourceModule.Settings.SynchronizationGroupID; }
      set {
        var cur = this.sourceModule.Settings.SynchronizationGroupID;
        var v = value;
        if (cur != v) {
          this.sourceModule.Settings.SynchronizationGroupID = value;
          this.SignalPropertyChanged(nameof(this.SynchronizationGroupID));
          this.UpdateAreSettingsDirty();
          this.UpdateHasInvalidSettings();
        }
      }
    }

    public bool UseDestinationRegion {
      get {
        return this.sourceModule.Settings.DestinationRegion != null;
      }
      set {
        // Whether a region is in use is decided only by whether Settings.DestinationRegion is
        // null.
        if ((this.sourceModule.Settings.DestinationRegion != null) != value) {
          if (value) {
            // Installs the same cached instance that the sub-view-model edits, plus a deep copy as
            // the clipping region, so the two are separate objects.
            this.sourceModule.Settings.DestinationRegion = this.destinationRegionCache;
            this.sourceModule.Settings.DestinationClippingRegion = this.destinationRegionCache.DeepClone() as Rectangle;
          } else {
            this.sourceModule.Settings.DestinationRegion = null;
            this.sourceModule.Settings.DestinationClippingRegion = null;
          }
          this.SignalPropertyChanged(nameof(this.UseDestinationRegion));
          this.UpdateAreSettingsDirty();
          this.UpdateHasInvalidSettings();
        }
      }
    }

    public RectangleViewModel DestinationRegion {
      get; private set;
    }

    public ScalingType Scaling {
      get {
        return this.sourceModule.Settings.ScalingType;
      }
      set {
        if (this.sourceModule.Settings.ScalingType != value) {
          this.sourceModule.Settings.ScalingType = value;
          this.SignalPropertyChanged(nameof(this.Scaling));
          this.UpdateAreSettingsDirty();
          this.UpdateHasInvalidSettings();
        }
      }
    }

    public int FrameRateDivider {
      get {
        return this.sourceModule.Settings.FrameRateDivider;
      }
      set {
        if (this.sourceModule.Settings.FrameRateDivider != value) {
          this.sourceModule.Settings.FrameRateDivider = value;
          this.SignalPropertyChanged(nameof(this.FrameRateDivider));
          this.UpdateAreSettingsDirty();
          this.UpdateHasInvalidSettings();
        }
      }
    }

    public FrameRateDividerMode FrameRateDividerMode {
      get {
        return this.sourceModule.Settings.FrameRateDividerMode;
      }
      set {
        if (this.sourceModule.Settings.FrameRateDividerMode != value) {
          this.sourceModule.Settings.FrameRateDividerMode = value;
          this.SignalPropertyChanged(nameof(this.FrameRateDividerMode));
          this.UpdateAreSettingsDirty();
          this.UpdateHasInvalidSettings();
        }
      }
    }

    public List<FrameRateDividerMode> FrameRateDividerModes {
      get {
        return this.frameRateDividerModes;
      }
    }

    public double SourceOpacityPercentage {
      // The settings store tenths of a percent: 375 reads as 37.5.
      get { return (double)this.sourceModule.Settings.SourceOpacity / 10; }
      set {
        // The cast truncates: 37.56 becomes 375.6 and is stored as 375. Values outside 0 to 100
        // are still stored, and validation then flags them.
        int val = (int)(value * 10);
        if (this.sourceModule.Settings.SourceOpacity != val) {
          this.sourceModule.Settings.SourceOpacity = val;
          this.SignalPropertyChanged(nameof(this.SourceOpacityPercentage));
          this.UpdateAreSettingsDirty();
          this.UpdateHasInvalidSettings();
        }
      }
    }

    /// <summary>
    /// Not stored in the settings, but a change still triggers the dirty and validation recompute.
    /// </summary>
    public bool HasMultipleSources {
      get { return this.hasMultipleSources; }
      set {
        if (this.hasMultipleSources != value) {
          this.hasMultipleSources = value;
          this.SignalPropertyChanged(nameof(this.HasMultipleSources));
          this.UpdateAreSettingsDirty();
          this.UpdateHasInvalidSettings();
        }
      }
    }

    public Pivot Pivot {
      get {
        return this.sourceModule.Settings.Pivot;
      }
      set {
        if (this.sourceModule.Settings.Pivot != value) {
          this.sourceModule.Settings.Pivot = value;
          this.SignalPropertyChanged(nameof(this.Pivot));
          this.UpdateAreSettingsDirty();
          this.UpdateHasInvalidSettings();
        }
      }
    }

    public Flip Flip {
      get {
        return this.sourceModule.Settings.Flip;
      }
      set {
        if (this.sourceModule.Settings.Flip != value) {
          this.sourceModule.Settings.Flip = value;
          this.SignalPropertyChanged(nameof(this.Flip));
          this.UpdateAreSettingsDirty();
          this.UpdateHasInvalidSettings();
        }
      }
    }

    public VideoMode VideoMode {
      get {
        return this.videoMode;
      }
      set {
        if (this.videoMode != value) {
          this.videoMode = value;
          // When the mode becomes null, FrameRateNumber and ScanTypeLetter keep their previous
          // values.
          if (this.videoMode != null) {
            // The double casts make this a floating-point division. For example, a 60000/1001 rate
            // gives about 59.94.
            this.FrameRateNumber = (double)this.videoMode.FrameRate.Numerator / (double)this.videoMode.FrameRate.Denominator;
            this.ScanTypeLetter = this.videoMode.IsInterlaced ? "i" : "p";
          }
          this.SignalPropertyChanged(nameof(this.VideoMode));
        }
      }
    }

    public double FrameRateNumber {
      get {
        return this.frameRateNumber;
      }
      set {
        if (this.frameRateNumber != value) {
          this.frameRateNumber = value;
          this.SignalPropertyChanged(nameof(this.FrameRateNumber));
        }
      }
    }

    public string ScanTypeLetter {
      get {
        return this.scanTypeLetter;
      }
      set {
        if (this.scanTypeLetter != value) {
          this.scanTypeLetter = value;
          this.SignalPropertyChanged(nameof(this.ScanTypeLetter));
        }
      }
    }

    public ProcAmpsViewModel ProcAmps {
      get; private set;
    }

    public int ZOrder {
      get { return this.sourceModule.Settings.ZOrder; }
      set {
        if (this.sourceModule.Settings.ZOrder != value) {
          this.sourceModule.Settings.ZOrder = value;
          this.SignalPropertyChanged(nameof(this.ZOrder));
          this.UpdateAreSettingsDirty();
          this.UpdateHasInvalidSettings();
        }
      }
    }

    public int CosmeticOrder {
      get { return this.cosmeticOrder; }
      set {
        if (this.cosmeticOrder != value) {
          this.cosmeticOrder = value;
          this.SignalPropertyChanged(nameof(this.CosmeticOrder));
          // Maps 1 to "A", 2 to "B" and so on by offsetting from the code point of A. A value of 0
          // gives the character before A, and a value low enough to give a negative code point
          // makes ConvertFromUtf32 throw.
          this.CosmeticOrderString = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + (value - 1));
        }
      }
    }

    public string CosmeticOrderString {
      get {
        return this.cosmeticOrderString;
      }
      private set {
        if (this.cosmeticOrderString != value) {
          this.cosmeticOrderString = value;
          this.SignalPropertyChanged(nameof(this.CosmeticOrderString));
        }
      }
    }

    public InvalidProperty InvalidProperties {
      get {
        return this.invalidProperties;
      }
      set {
        if (this.invalidProperties != value) {
          this.invalidProperties = value;
          this.SignalPropertyChanged(nameof(this.InvalidProperties));
        }
      }
    }

    /// <summary>
    /// The handlers are detached first so later sub-view-model changes no longer recompute state
    /// for a module that is being removed. The source is then deselected, disconnected and removed
    /// from the pipeline before the removal is signalled.
    /// </summary>
    public override void RemoveSelf() {
      this.ProcAmps.PropertyChanged -= SubViewModel_PropertyChangedHandler;
      this.DestinationRegion.PropertyChanged -= SubViewModel_PropertyChangedHandler;
      this.IsSelected = false;
      this.Pipeline.DisconnectAndRemove(this.Module);
      this.SignalRemovedSelf();
    }

    public override void UpdateInformation(IPipelineInformation info, DateTime currentDeviceTime) {
      base.UpdateInformation(info, currentDeviceTime);

      // Missing information returns early and leaves VideoMode unchanged.
      if (info == null || info.InputsInformation == null) { return; }

      // Unlike the capture lookup, this compares port indices directly, with no offset. If no
      // input matches, or it has no video parameters, VideoMode becomes null.
      var thisInput = info.InputsInformation.FirstOrDefault(i => i.PortIndex == this.sourceModule.In.PortIndex);
      this.VideoMode = thisInput?.VideoParameters?.Mode;
    }

    protected override void UpdateHasInvalidSettings() {
      // The flag set is rebuilt from None on every call, so a setting that has been corrected
      // loses its bit.
      var invalidProps = InvalidProperty.None;

      var settings = this.sourceModule.Settings;
      // The region is checked only while it is enabled. A zero-size region (Right equal to Left)
      // passes, Left 10 with Right 5 fails, and there is no upper bound.
      if (settings.DestinationRegion != null) {
        if (settings.DestinationRegion.Right < settings.DestinationRegion.Left ||
            settings.DestinationRegion.Bottom < settings.DestinationRegion.Top ||
            settings.DestinationRegion.Left < 0 ||
            settings.DestinationRegion.Top < 0) {
          invalidProps |= InvalidProperty.DestinationRegion;
        }
      }

      // FrameRateDivider
      if (settings.FrameRateDivider < this.MinFrameRateDivider || settings.FrameRateDivider > this.MaxFrameRateDivider) {
        invalidProps |= InvalidProperty.FrameRateDivider;
      }

      // ProcAmps
      if (settings.ProcAmps.Brightness < this.ProcAmps.MinBrightness || settings.ProcAmps.Brightness > this.ProcAmps.MaxBrightness) {
        invalidProps |= InvalidProperty.Brightness;
      }
      if (settings.ProcAmps.Contrast < this.ProcAmps.MinContrast || settings.ProcAmps.Contrast > this.ProcAmps.MaxContrast) {
        invalidProps |= InvalidProperty.Contrast;
      }
      if (settings.ProcAmps.Hue < this.ProcAmps.MinHue || settings.ProcAmps.Hue > this.ProcAmps.MaxHue) {
        invalidProps |= InvalidProperty.Hue;
      }
      if (settings.ProcAmps.Saturation < this.ProcAmps.MinSaturation || settings.ProcAmps.Saturation > this.ProcAmps.MaxSaturation) {
        invalidProps |= InvalidProperty.Saturation;
      }

      // SourceOpacity
      if (settings.SourceOpacity < (int)(this.MinOpacityPercentage * 10) || settings.SourceOpacity > (int)(this.MaxOpacityPercentage * 10)) {
        invalidProps |= InvalidProperty.SourceOpacity;
      }

      // ZOrder
      if (settings.ZOrder < 0) {
        invalidProps |= InvalidProperty.ZOrder;
      }

      this.InvalidProperties = invalidProps;
      // This is true when any bit is set.
      this.HasLocalInvalidSettings = (invalidProps != InvalidProperty.None);
    }

    protected override void UpdateAreSettingsDirty() {
      // With no reference module, the settings always count as dirty.
      this.AreLocalSettingsDirty =
        this.ReferenceModule == null || this.sourceModule.Settings != (this.ReferenceModule as VideoProcessorSource).Settings;
    }

    /// <summary>
    /// Serves both the rectangle and the proc-amp sub-view-models. Only the four rectangle property
    /// names rewrite the region, and every notification, whatever its name, ends in the dirty and
    /// validation recompute.
    /// </summary>
    void SubViewModel_PropertyChangedHandler(object sender, PropertyChangedEventArgs e) {
      switch (e.PropertyName) {
        case nameof(RectangleViewModel.Left):
        case nameof(RectangleViewModel.Top):
        case nameof(RectangleViewModel.Width):
        case nameof(RectangleViewModel.Height):
          // Editing the cache back to match Rectangle.Empty disables the region. Any other edit
          // installs it, even if UseDestinationRegion was false, and refreshes the clipping region
          // as a new deep copy.
          if (this.destinationRegionCache == Rectangle.Empty) {
            this.sourceModule.Settings.DestinationRegion = null;
            this.sourceModule.Settings.DestinationClippingRegion = null;
          } else {
            this.sourceModule.Settings.DestinationRegion = this.destinationRegionCache;
            this.sourceModule.Settings.DestinationClippingRegion = this.destinationRegionCache.DeepClone() as Rectangle;
          }

          break;
      }
      this.UpdateAreSettingsDirty();
      this.UpdateHasInvalidSettings();
    }
  }
}
