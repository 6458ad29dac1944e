namespace EdidParser
{
    /// <summary>
    /// Checks that a buffer holds an EDID: whole 128-byte blocks, the fixed 8-byte header in the
    /// base block, each block's bytes summing to 0 modulo 256, and no more blocks than the base
    /// block announces extensions.
    /// </summary>
    public class EdidParser
    {
        private const int BlockLength = 128;
        private const int ExtensionCountOffset = 126;
        private static readonly byte[] Header = { 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00 };

        /// <summary>
        /// Checks <paramref name="edidBuffer"/>; see <see cref="InitializationFailed"/>.
        /// </summary>
        public EdidParser(byte[] edidBuffer)
        {
            InitializationFailed = !IsValid(edidBuffer);
        }

        /// <summary>
        /// Gets whether the buffer is not a valid EDID.
        /// </summary>
        public bool InitializationFailed { get; }

        private static bool IsValid(byte[] buffer)
        {
            if (buffer == null || buffer.Length < BlockLength || buffer.Length % BlockLength != 0)
            {
                return false;
            }

            for (var i = 0; i < Header.Length; i++)
            {
                if (buffer[i] != Header[i])
                {
                    return false;
                }
            }

            var blockCount = buffer.Length / BlockLength;
            if (blockCount > buffer[ExtensionCountOffset] + 1)
            {
                return false;
            }

            for (var block = 0; block < blockCount; block++)
            {
                var sum = 0;
                for (var i = 0; i < BlockLength; i++)
                {
                    sum += buffer[block * BlockLength + i];
                }

                if ((sum & 0xFF) != 0)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
