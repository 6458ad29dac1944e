namespace AppCommon.ViewModels
{
    /// <summary>
    /// The network shared folder credentials editor of an SV2 encoder. It edits the list exactly as
    /// the decoder's editor does (create, manage, update, revert, generate the changes to send).
    /// </summary>
    public class NetworkCredentialsListEditorViewModel : DecoderNetworkCredentialsListEditorViewModel
    {
    }
}
