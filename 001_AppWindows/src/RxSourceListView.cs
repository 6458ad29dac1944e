/*
 * List view specialised for RxSourceViewModel items, adding no members itself.
 */
using AppCommon;
using AppCommon.ViewModels;

namespace AppWindows {
    public class RxSourceListView : ExtendedListView<RxSourceViewModel> { }
}
