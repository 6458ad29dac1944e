/*
 * Pairs a preview of type TPreview with the active information for one stream. Setting Preview
 * also signals HavePreview, which is true whenever the preview is non-null, so bindings on either
 * stay in step.
 */
namespace AppCommon.ViewModels.Decoder
{
	using QUALETRO.Types.Decoder;
	using ContextDetails = QUALETRO.Types.Decoder.ContextDetails;

public class StreamInformation<TPreview> : ObservableObject
{
	private TPreview preview;
	private ContextDetails.ActiveStreamInformation activeStreamInformation;

	public bool HavePreview
	{
		get { return (this.preview != null); }
	}

	[ObservableProperty(nameof(Preview), false, propertiesToSignal: new[] { nameof(HavePreview) })]
	public TPreview Preview
	{
		get
		{
			return preview;
		}
		set
		{
			SetField(ref preview, value, propertiesToSignal: new[] { nameof(HavePreview) });
		}
	}

	public ContextDetails.ActiveStreamInformation ActiveStreamInformation
	{
		get { return activeStreamInformation; }
		set
		{
			this.SetField(ref activeStreamInformation, value);
		}
	}
}
}
