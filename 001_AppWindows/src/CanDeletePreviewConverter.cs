/*
 * Decides whether the source of a preview cell may be deleted. It takes four bound values, in this
 * order: source type, drag/drop mode, device name and monitor id.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using AppCommon;
using AppCommon.ViewModels;
using static AppWindows.DragDropThumbnailPreview;
using Extio3.Types;
using AppAndDevice;


namespace AppWindows
{
    /// <summary>
    /// Converts a preview cell's source type, drag/drop mode and stream to indicate whether its source can be deleted or not.
    /// </summary>
    public class CanDeletePreviewConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null && values.Length == 4)
            {
                // Each value must have the expected type at its index. A null device name fails
                // this check, so even a MultiViewer cell then returns false.
                if (values[0] is RxSourceType && values[1] is DragDropModeType && values[2] as string != null && values[3] is int)
                {
                    var sourceType = (RxSourceType)values[0];
                    var dragDropMode = (DragDropModeType)values[1];
                    var deviceName = values[2] as string;
                    var monitorId = (int)values[3];
                    // The device name and monitor id form the stream id that is compared with
                    // StreamId.Unused below. For example, a cell that is not MultiViewer, with
                    // mode DragDrop but an Unused id, gives false.
                    var id = new StreamId(deviceName, monitorId);

                    // MultiViewer is always deletable.
                    return sourceType == RxSourceType.MultiViewer ||
                                  (sourceType != RxSourceType.Transparent &&
                                    sourceType != RxSourceType.Unknown &&
                                    id != StreamId.Unused &&
                                  (dragDropMode == DragDropModeType.DragDrop || dragDropMode == DragDropModeType.Drop));
                }
            }

            // A wrong count or wrong types give false rather than an error.
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
