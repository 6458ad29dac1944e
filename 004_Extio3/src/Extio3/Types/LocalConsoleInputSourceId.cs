namespace Extio3.Types
{
    /// <summary>
    /// The input of a transmitter shown on its local console. Explicit values keep transmitted
    /// numbers stable.
    /// </summary>
    public enum LocalConsoleInputSourceId
    {
        /// <summary>
        /// Zero: no input is selected.
        /// </summary>
        None = 0,
        Input1 = 1,
        Input2 = 2,
        Input3 = 3,
        Input4 = 4,
    }
}
