namespace Maevex.Types
{
    /// <summary>
    /// Where a result was produced.
    /// </summary>
    public enum ResultSource
    {
        Maevex,
        Configurator,
        Network,
        HTTP,
        LOW_LEVEL,
        ApplicationHost,
        MainlineClient,
        StreamServer,
        APPLY_REQUEST,
    }
}
