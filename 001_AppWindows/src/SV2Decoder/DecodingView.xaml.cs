/*
 * Drives a tabbed decoder screen: up to four layout tabs, filled from the view model's layouts
 * that have a VideoLayout, plus a fifth decoder tab at index 4 that is always shown. OpenView
 * activates the Sv2DecodingViewModel, subscribes to changes in its Layouts collection and
 * synchronizes the tabs. CloseView deactivates it and unsubscribes. Every layout change or header
 * click reruns Synchronize, which passes each tab index, with its data context or none, to
 * SynchronizeTab to set header visibility and style and show only the selected content.
 */
using AppCommon;
using AppCommon.ViewModels;
using AppCommon.ViewModels.Decoder;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppWindows.SV2Decoder
{
    public partial class DecodingView : UserControl, IView
    {
        /// <summary>
        /// Index of the selected tab. Valid values are 0 to (filtered layout count - 1), or 4 for
        /// the decoder tab.
        /// </summary>
        private int selectedLayoutIndex;

        public DecodingView()
        {
            InitializeComponent();
            this.selectedLayoutIndex = 0;
        }

        public void OpenView()
        {
            Visibility = System.Windows.Visibility.Visible;

            // When DataContext is not an Sv2DecodingViewModel, only visibility changes.
            Sv2DecodingViewModel viewModel = DataContext as Sv2DecodingViewModel;
            if (viewModel != null)
            {
                //Event
                viewModel.ActivateViewModel();

                //Based on the number of Layouts stream, show/hide the different tab contents
                viewModel.Layouts.CollectionChanged += OnLayoutsChangedEvent;

                //Update
                Synchronize();
            }
        }

        public void CloseView()
        {
            Visibility = System.Windows.Visibility.Collapsed;

            Sv2DecodingViewModel viewModel = DataContext as Sv2DecodingViewModel;
            if (viewModel != null)
            {
                //Event
                viewModel.DeactivateViewModel();

                //Clear
                viewModel.Layouts.CollectionChanged -= OnLayoutsChangedEvent;
            }
        }

        //Private Methods
        private void OnLayoutsChangedEvent(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Synchronize();
        }

        private void Synchronize()
        {
            Sv2DecodingViewModel viewModel = DataContext as Sv2DecodingViewModel;
            if (viewModel != null)
            {
                //Get the layouts
                IEnumerable<LayoutViewModel> layoutViewModels = viewModel.Layouts.Where(p => p.VideoLayout != null);

                //Make sure the selected index is valid
                if ((selectedLayoutIndex < 0 || selectedLayoutIndex >= layoutViewModels.Count()) && selectedLayoutIndex != 4)
                    selectedLayoutIndex = 0;

                //Update from first index
                for (int i = 0; i < 4; i++)
                {
                    // Layouts beyond the fourth are not shown. Missing slots get no data context,
                    // which hides their header and content.
                    LayoutViewModel layout = i < layoutViewModels.Count() ? layoutViewModels.ElementAt(i) : null;
                    if (layout != null)
                    {
                        SynchronizeTab(i, layout);
                    }
                    else
                    {
                        SynchronizeTab(i);
                    }
                }

                //Always show the tab of decoder
                SynchronizeTab(4, viewModel);
            }
        }

        /// <summary>
        /// A null tabDataContext collapses both the header and the content at this index. Children
        /// past the end of either panel are skipped.
        /// </summary>
        private void SynchronizeTab(int index, object tabDataContext = null)
        {
            //Header
            if (index < LayoutHeaders.Children.Count)
            {
                LayoutTabHeader header = LayoutHeaders.Children[index] as LayoutTabHeader;
                if (header != null)
                {
                    if (tabDataContext != null)
                    {
                        header.DataContext = tabDataContext;
                        header.Visibility = System.Windows.Visibility.Visible;
                        if (index == selectedLayoutIndex)
                            header.Style = FindResource("SelectedTabHeaderStyle") as Style;
                        else
                            header.Style = FindResource("UnselectedTabHeaderStyle") as Style;
                    }
                    else
                    {
                        header.DataContext = null;
                        header.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }   
            }
        
            //Content
            if (index < LayoutContents.Children.Count)
            {
                LayoutTabContent content = LayoutContents.Children[index] as LayoutTabContent;
                if (content != null)
                {
                    // Content gets its DataContext only while selected and visible. Hidden
                    // contents keep whatever context they last had.
                    if (index == selectedLayoutIndex && tabDataContext != null)
                    {
                        content.Visibility = System.Windows.Visibility.Visible;
                        content.DataContext = tabDataContext;
                    }
                    else
                    {
                        content.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
        }

        //Events
        private void LayoutTabHeader_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LayoutTabHeader header = sender as LayoutTabHeader;
            if (header != null)
            {
                // The header's grid column is taken as its tab index, so selection relies on each
                // header's column equalling its position in LayoutHeaders and LayoutContents.
                int newSelectedIndex = Grid.GetColumn(header);
                if (this.selectedLayoutIndex != newSelectedIndex)
                {
                    this.selectedLayoutIndex = newSelectedIndex;
                    Synchronize();
                }
            }
        }
    }
}
