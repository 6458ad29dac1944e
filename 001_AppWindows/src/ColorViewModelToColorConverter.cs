/*
 * Copies ARGB channels between a ColorViewModel and a WPF Color, in both directions, the same way
 * the pixel converter does.
 */
using System;
using System.Windows.Media;
using System.Windows.Data;
using AppCommon.ViewModels;

namespace AppWindows{
    public class ColorViewModelToColorConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is ColorViewModel viewModel) {
                // A wrong-typed value gives a default Color with all channels zero.
                return new System.Windows.Media.Color {
                    A = viewModel.Alpha,
                    B = viewModel.Blue,
                    G = viewModel.Green,
                    R = viewModel.Red
                };
            }
            return new System.Windows.Media.Color();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is System.Windows.Media.Color color) {
                // ConvertBack builds a new ColorViewModel each time. The bound source is replaced,
                // not updated in place.
                return new ColorViewModel {
                    Alpha = color.A,
                    Blue = color.B,
                    Green = color.G,
                    Red = color.R
                };
            }
            // Wrong input gives a new, default ColorViewModel rather than null.
            return new ColorViewModel();
        }
    }
}
