namespace QUALETRO.Types
{
    /// <summary>
    /// The local preview of an encoder, shown on its own output.
    /// </summary>
    public static class EncoderLocalPreview
    {
        /// <summary>
        /// What the local preview shows.
        /// </summary>
        public enum Mode
        {
            EncoderLocalPreview,
            Cycle,
        }
    }
}
