namespace AppCommon.ViewModels.Decoder
{
    /// <summary>Display outputs orientation type</summary>
    public enum MonitorLayoutType
    {
        /// <summary>Unsupported layout</summary>
        Unsupported,

        /// <summary>Horizontal layout</summary>
        Horizontal,

        /// <summary>Vertical layout</summary>
        Vertical,

        /// <summary>2x2</summary>
        Layout2x2
    }
}
