/*
 * Defines EventArgs classes that carry a single payload to event handlers, covering device add and
 * remove, credentials requests, pre-apply requests, tile selection, unit changes, the wait
 * indicator and legend taps. Each class takes its payload in the constructor and exposes it
 * through a property with a private setter. Handlers therefore read a value that outside code
 * cannot replace after construction.
 */
namespace AppCommon.Util
{
    using System;

    using AppCommon.ViewModels;

    /// <summary>The details of an added or removed device</summary>
    public class AddRemoveDeviceEventArgs : EventArgs
    {
        /// <summary>Initializes a new instance of the <see cref="AddRemoveDeviceEventArgs" /> class.</summary>
        /// <param name="uuid">Uuid of the device that was added or removed</param>
        public AddRemoveDeviceEventArgs(string uuid)
        {
            Uuid = uuid;
        }

        /// <summary>Gets the uuid of the device that was added or removed</summary>
        public string Uuid { get; private set; }
    }

    /// <summary>
    /// Hands the credentials view model to the handler, which can fill it in for the requester.
    /// </summary>
    public class CredentialsRequestedEventArgs : EventArgs
    {
        public CredentialsRequestedEventArgs(AppCommon.ViewModels.CredentialsViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public AppCommon.ViewModels.CredentialsViewModel ViewModel { get; private set; }
    }

    /// <summary>
    /// Hands the pre-apply view model to the handler before settings are applied.
    /// </summary>
    public class PreApplyRequestedEventArgs : EventArgs
    {
        public PreApplyRequestedEventArgs(AppCommon.ViewModels.Sv2PreApplyViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public AppCommon.ViewModels.Sv2PreApplyViewModel ViewModel { get; private set; }
    }

    /// <summary>
    /// Carries the device tile that became selected.
    /// </summary>
    public class SelectedItemEventArgs : EventArgs
    {
        public SelectedItemEventArgs(AppCommon.ViewModels.DeviceTileViewModel item)
        {
            Selection = item;
        }

        public AppCommon.ViewModels.DeviceTileViewModel Selection { get; private set; }
    }

    /// <summary>
    /// Carries only the unit's uuid, so handlers must look up the changed settings themselves.
    /// </summary>
    public class UnitSettingsChangedEventArgs : EventArgs
    {
        public UnitSettingsChangedEventArgs(string uuid)
        {
            Uuid = uuid;
        }

        public string Uuid { get; private set; }
    }

    /// <summary>
    /// Carries only the uuid, so the handler has to fetch the unit's new user list.
    /// </summary>
    public class UsersOnUnitChangedEventArgs : EventArgs
    {
        public UsersOnUnitChangedEventArgs(string uuid)
        {
            Uuid = uuid;
        }

        public string Uuid { get; private set; }
    }

    /// <summary>
    /// Carries only the uuid, so the handler reads the unit's current user itself.
    /// </summary>
    public class CurrentUserOnUnitChangedEventArgs : EventArgs
    {
        public CurrentUserOnUnitChangedEventArgs(string uuid)
        {
            Uuid = uuid;
        }

        public string Uuid { get; private set; }
    }

    /// <summary>Event args on the need to show/hide a wait cursor</summary>
    public class WaitIndicatorRequestedEventArgs : EventArgs
    {
        public WaitIndicatorRequestedEventArgs(bool show)
        {
            Show = show;
        }

        /// <summary>
        /// True asks for the indicator to be shown, false for it to be hidden.
        /// </summary>
        public bool Show { get; private set; }
    }

    /// <summary>
    /// Carries the accessibility value of the tapped legend entry.
    /// </summary>
    public class LegendTappedEventArgs : EventArgs
    {
        public LegendTappedEventArgs(Accessibility accessibility)
        {
            this.AccessibilityType = accessibility;
        }

        public Accessibility AccessibilityType { get; private set; }
    }
}
