/*
 * Lists the four outcomes a folder import can report.
 */
namespace AppCommon.ViewModels
{
    public enum ImportFolderResult
    {
		/// <summary>
		/// Value zero, so the enum's default.
		/// </summary>
		EmptyFolder,
		Successful,
        BadFolder,
        Failure
    }
}
