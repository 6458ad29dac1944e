/*
 * Declares HDCP and unsafe-monitor flags plus apply and synchronize operations for unit settings.
 */
namespace AppCommon.ViewModels
{
    public interface IUnitSettingsViewModel
    {
        bool IsHDCPDirty { get; }
        bool IsHDCPChecked { get; }

        bool HasUnsafeMonitor { get; }

        void ExecuteApplyOnUIThread();

        void Synchronize();
    }
}
