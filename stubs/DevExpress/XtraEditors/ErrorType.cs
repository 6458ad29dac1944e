// Stand-in for DevExpress.XtraEditors.DXErrorProvider.ErrorType (DevExpress): the kind of a
// validation error that a Validate handler reports.
namespace DevExpress.XtraEditors.DXErrorProvider
{
    /// <summary>The kind of a validation error.</summary>
    public enum ErrorType
    {
        /// <summary>No kind given.</summary>
        None,

        /// <summary>A value that cannot be accepted.</summary>
        Critical,
    }
}
