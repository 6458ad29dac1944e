namespace Extio3.Types
{
    /// <summary>
    /// Which sources the on-screen display of a receiver lists. Zero lists all. Explicit values keep stored or
    /// transmitted numbers stable.
    /// </summary>
    public enum FilterSourcesList
    {
        AllSources = 0,
        FilterAllTransmitters = 1,
        FilterConnectedSources = 2,
        FilterIncompleteAggregations = 3,
    }
}
