namespace AppCommon.ViewModels
{
    /// <summary>Results to an import operation</summary>
    public enum ImportFilesResult : int
    {
        /// <summary>
        /// Zero means success, so an uninitialized value reads as Successful.
        /// </summary>
        Successful = 0,
        Failure
    }
}
