/*
 * Window for finding units over the network, working through a UnitDiscoveryViewModel held as
 * DataContext. The user can keep a list of single IP addresses, contact them all with a 30-second
 * timeout, or scan an address range after the range, mask and order checks all pass. Each search
 * runs inside a modal progress window owned by this one. Focus is moved forward on load and after
 * a radio button is clicked so the keyboard lands on the next input.
 */
using AppCommon;
using AppCommon.ViewModels;
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppWindows
{
  /// <summary>
  /// Interaction logic for UnitDiscoveryWindow.xaml
  /// </summary>
  internal partial class UnitDiscoveryWindow : DXWindow
  {
    public UnitDiscoveryWindow(Window owner, UnitDiscoveryViewModel discoveryViewModel)
    {
      // DataContext and the Loaded handler are set before InitializeComponent, so bindings built
      // while loading the XAML already see the view model.
      this.DataContext = discoveryViewModel;
      this.Loaded += new RoutedEventHandler(WindowLoadedHandler);
      InitializeComponent();
      Owner = owner;
    }

    private void WindowLoadedHandler(object sender, EventArgs e)
    {
      // The first move goes to the first focusable element, and the second moves one step past it,
      // skipping that first element.
      this.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
      MoveFocusTo(FocusNavigationDirection.Next);
    }

    /// <summary>
    /// Also reached from the Enter key handler with a null args value, which this method never
    /// reads.
    /// </summary>
    private void ButtonAddDiscreteIP_ClickHandler(object sender, RoutedEventArgs e)
    {
      var discoveryViewModel = this.DataContext as UnitDiscoveryViewModel;
      if (!discoveryViewModel.IsDiscreteIPv4OrIPv6Valid)
      {
        return;
      }

      var discreteIPAddress = discoveryViewModel.DiscreteIPAddress;
      // Duplicate addresses are skipped, but the input is still cleared.
      if (!discoveryViewModel.DiscreteIPAddressList.Contains(discreteIPAddress))
      {
        discoveryViewModel.DiscreteIPAddressList.Add(discreteIPAddress);
      }

      this.discreteIPAddressControl.Clear();
    }

    private void ButtonDeleteDiscreteIP_ClickHandler(object sender, RoutedEventArgs e)
    {
      var discoveryViewModel = this.DataContext as UnitDiscoveryViewModel;

      var button = sender as Button;
      if (button?.DataContext is string discreteAddress)
      {
        discoveryViewModel.DiscreteIPAddressList.Remove(discreteAddress);
      }

      if (this.listViewIPList.SelectedItems?.Count > 0)
      {
        // Copied before the loop because each removal from the bound list also changes the live
        // SelectedItems collection.
        foreach (var address in new List<string>(this.listViewIPList.SelectedItems.OfType<string>()))
        {
          discoveryViewModel.DiscreteIPAddressList.Remove(address);
        }
      }
    }

    private void ButtonContact_ClickHandler(object sender, RoutedEventArgs e)
    {
      // The search uses a 30-second timeout and no cancellation token, so the progress window can
      // only wait for it to finish.
      MultipleProgressMonitorView multipleProgressMonitorView = new MultipleProgressMonitorView(new MultipleProgressMonitorViewModel((this.DataContext as UnitDiscoveryViewModel).SearchDiscreteIPAddressList(TimeSpan.FromSeconds(30), CancellationToken.None),
        StringProvider.LoadString("IPAddress"), false, false), this);
      multipleProgressMonitorView.ShowDialog();
    }

    private void ListViewIPList_PreviewKeyDownHandler(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Delete)
      {
        this.ButtonDeleteDiscreteIP_ClickHandler(sender, e);
      }
    }

    private void StartScanButton_ClickHandler(object sender, RoutedEventArgs e)
    {
      var discoveryViewModel = this.DataContext as UnitDiscoveryViewModel;
      // All four checks must pass before a scan starts; otherwise a warning built from resource
      // strings is shown and nothing runs.
      if (!discoveryViewModel.IsRangeFirstIPAddressValid || !discoveryViewModel.IsRangeLastIPAddressValid ||
          !discoveryViewModel.IsSubnetMaskValid || !discoveryViewModel.IsIPRangeOrderValid)
      {
        UIHelper.ShowMessage(StringProvider.LoadString("DialogErrorTitle"), StringProvider.LoadString("UnitDiscovery_InvalidRange"), StringProvider.LoadString("UnitDiscovery_InvalidRangeDetails"), UIHelper.ImageSourceWarning, this);
        return;
      }

      try
      {
        // The search is created before the progress window opens, so an ArgumentException raised
        // while setting it up lands in the catch below, and the error text comes from the
        // exception.
        ProgressMonitorView progressMonitorView = new ProgressMonitorView(discoveryViewModel.SearchIPAddressRange(2048, TimeSpan.FromSeconds(15), CancellationToken.None));
        progressMonitorView.Owner = this;
        progressMonitorView.ShowDialog();
      }
      catch (ArgumentException ex)
      {
        UIHelper.ShowMessage(StringProvider.LoadString("DialogErrorTitle"), ex.GetType().ToString(), ex.ToString(), UIHelper.ImageSourceWarning, this);
      }
    }

    private void DiscreteIPAddressControl_EnterKeyDownHandler(object sender, RoutedEventArgs e)
    {
      ButtonAddDiscreteIP_ClickHandler(this, null);
    }

    private void ButtonClose_ClickHandler(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void RadioButton_ClickHandler(object sender, RoutedEventArgs e)
    {
      MoveFocusTo(FocusNavigationDirection.Next);
    }

    private void MoveFocusTo(FocusNavigationDirection direction)
    {
      // When no element has keyboard focus, or the focused element is not a UIElement, the focus
      // stays where it is.
      if ((Keyboard.FocusedElement as UIElement) is UIElement focusedItem)
      {
        focusedItem.MoveFocus(new TraversalRequest(direction));
      }
    }
  }
}
