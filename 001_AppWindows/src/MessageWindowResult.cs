/*
 * Outcomes a message window can report, including checkbox-confirmed variants.
 */
namespace AppWindows
{
    public enum MessageWindowResult
    {
        None,
        Cancel,
        Yes,
        No,
        Ok,
        OpenFileLocation,
        OkAndChecked,
        YesAndChecked
    }

}
