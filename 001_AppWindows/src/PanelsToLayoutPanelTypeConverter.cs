/*
 * Derives a layout panel type from a set of panel view models by pairing each panel's layout
 * rectangle with its z-order and passing the pairs to the ToLayoutPanelType extension. As a
 * multi-value converter it reports whether that derived type equals a second bound value. As a
 * markup extension it always returns the one shared Instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using AppCommon.ViewModels.Decoder;
using QUALETRO.Types;

namespace AppWindows
{
    public class PanelsToLayoutPanelTypeConverter : MarkupExtension, IValueConverter, IMultiValueConverter
    {
        public static readonly PanelsToLayoutPanelTypeConverter Instance = new PanelsToLayoutPanelTypeConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is IEnumerable<PanelViewModel> panelViewModels))
                return null;

            var panelViews =
                panelViewModels.Select(
                    p => Tuple.Create(p.VideoPanel.Settings?.LayoutRect, p.VideoPanel.Settings?.ZOrder ?? 0));

            return panelViews.ToLayoutPanelType();
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Fewer than two values, or a null derived type, yields false.
            return values.Length < 2 ? false : Convert(values[0], targetType, parameter, culture)?.Equals(values[1]) ?? false;
        }

       public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Instance;
        }
    }
}
