namespace AppCommon.ViewModels
{
    using System.Threading.Tasks;

    using QUALETRO.Types;
    using Result = Extio3.Types.Result;

        /// <summary>Delegate to call to make requests to the settings service</summary>
    /// <param name="baseRequest">Settings whose type is derived from <see cref="ISettingsRequestBase" /> that we are setting on the unit.</param>
    /// <returns>Task whose result will contain the result of the assignment.</returns>
    public delegate Task<Result> SettingsRequestDelegate(ISettingsRequestBase baseRequest);
}
