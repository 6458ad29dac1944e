namespace Extio3.Types
{
    /// <summary>
    /// Parity check of an RS-232 port. Explicit values keep stored or transmitted numbers stable.
    /// </summary>
    public enum RS232ParityCheck
    {
        /// <summary>No parity bit.</summary>
        None = 0,

        /// <summary>Odd parity.</summary>
        Odd = 1,

        /// <summary>Even parity.</summary>
        Even = 2,
    }
}
