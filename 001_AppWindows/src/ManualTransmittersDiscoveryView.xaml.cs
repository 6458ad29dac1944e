/*
 * Code-behind for editing the manual transmitter discovery lists: single IP addresses and IPv4
 * networks. The view's DataContext is expected to be an RxSettingsViewModel, and every handler
 * works on its ManualTransmittersDiscoveryViewModel. The add handlers check the view model's
 * validity flags, append the entry only if the list doesn't already contain it, and clear the
 * input control. The delete handlers remove the entry behind the clicked row button together with
 * all selected rows, and pressing Delete in a list goes through the same handlers.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppAndDevice;
using AppCommon;
using AppCommon.ViewModels;
using Extio3.Types;
using Key = System.Windows.Input.Key;

namespace AppWindows
{
  /// <summary>
  /// Interaction logic for ManualTransmittersDiscoveryView.xaml
  /// </summary>
  public partial class ManualTransmittersDiscoveryView : Extio3BaseView
  {
    private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger(), LoggerExt.GetSourceFilePath());
    public ManualTransmittersDiscoveryView()
    {
      InitializeComponent();
    }

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
    }

    private void ListViewIPList_PreviewKeyDownHandler(object sender, KeyEventArgs e)
    {
      // The ListView, not a Button, is the sender here, so the delete handler skips its row-button
      // branch and removes only the selected rows.
      if (e.Key == Key.Delete)
      {
        this.ButtonDeleteDiscreteIP_ClickHandler(sender, e);
      }
    }

    private void ListViewIPNetworksList_PreviewKeyDownHandler(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Delete)
      {
        this.ButtonDeleteNetwork_ClickHandler(sender, e);
      }
    }

    private void ButtonAddDiscreteIP_ClickHandler(object sender, RoutedEventArgs e)
    {
      var discoveryViewModel = (this.DataContext as RxSettingsViewModel).ManualTransmittersDiscoveryViewModel;

      // The address is only added when the view model reports it as a valid IPv4 or IPv6 address;
      // otherwise the input stays in place for correction.
      if(!discoveryViewModel.IsDiscreteIPv4OrIPv6Valid)
      {
        return;
      }

      var discreteIPAddress = discoveryViewModel.DiscreteIPAddress;
      if (!discoveryViewModel.DiscreteIPAddressList.Contains(discreteIPAddress))
      {
        discoveryViewModel.DiscreteIPAddressList.Add(discreteIPAddress);
      }

      // The input is cleared even when the address was already listed, so a duplicate entry just
      // disappears from the input.
      this.discreteIPAddressControl.Clear();
    }

    private void ButtonDeleteDiscreteIP_ClickHandler(object sender, RoutedEventArgs e)
    {
      var discoveryViewModel = (this.DataContext as RxSettingsViewModel).ManualTransmittersDiscoveryViewModel;

      var button = sender as Button;
      // A row's delete button carries that row's address as its DataContext, which lets one button
      // remove one entry without selecting it first.
      if(button?.DataContext is string discreteAddress)
      {
        discoveryViewModel.DiscreteIPAddressList.Remove(discreteAddress);
      }
      if (this.listViewIPList.SelectedItems?.Count > 0)
      {
        // The selected items are copied first because removing from the bound list also changes
        // SelectedItems, which would break a loop run directly over it.
        foreach (var address in new List<string>(this.listViewIPList.SelectedItems.OfType<string>()))
        {
          discoveryViewModel.DiscreteIPAddressList.Remove(address);
        }
      }
    }

    private void ButtonAddNetwork_ClickHandler(object sender, RoutedEventArgs e)
    {
      var discoveryViewModel = (this.DataContext as RxSettingsViewModel).ManualTransmittersDiscoveryViewModel;

      if ( !discoveryViewModel.IsIPValid || !discoveryViewModel.IsSubnetMaskValid)
      {
        return;
      }

      // Duplicates are judged by the list's Contains, that is by IPV4Network's own equality, not
      // by comparing the address text.
      var network = new IPV4Network(discoveryViewModel.SubnetIPAddress, discoveryViewModel.SubnetMaskBits);
      if (!discoveryViewModel.IPNetworksList.Contains(network))
      {
        discoveryViewModel.IPNetworksList.Add(network);
      }

      this.networkIPAddressControl.Clear();
    }

    private void ButtonDeleteNetwork_ClickHandler(object sender, RoutedEventArgs e)
    {
      var discoveryViewModel = (this.DataContext as RxSettingsViewModel).ManualTransmittersDiscoveryViewModel;

      var button = sender as Button;
      if (button?.DataContext is IPV4Network network)
      {
        discoveryViewModel.IPNetworksList.Remove(network);
      }

      // Runs even after a row button removed its entry, so a click removes that row plus
      // everything currently selected.
      if (this.listViewNetworkList.SelectedItems?.Count > 0)
      {
        foreach (var address in new List<IPV4Network>(this.listViewNetworkList.SelectedItems.OfType<IPV4Network>()))
        {
          discoveryViewModel.IPNetworksList.Remove(address);
        }
      }
    }
  }
}
