using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Input;

namespace AppWindows
{
    public class TrackBarEditExt : TrackBarEdit
    {
        /// <summary>
        /// Przesanianie reagowania koka myszy przez od/wcznanie
        /// </summary>
        public bool AllowMouseWheel
        {
            get { return (bool)GetValue(AllowMouseWheelProperty); }
            set { SetValue(AllowMouseWheelProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so the wheel behaves as in the base editor unless a page turns it off.
        /// </summary>
        public static readonly DependencyProperty AllowMouseWheelProperty = DependencyProperty.Register("AllowMouseWheel", typeof(bool), typeof(TrackBarEditExt), new PropertyMetadata(true));

        /// <summary>
        /// Zablokowanie reagowania na koko myszy - zapobieganie niezamierzonej zmiany wartoci wywoanej skrceniem koka podczas przewijania ekranu
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // Skipping the base call keeps the wheel from changing the value. The event is not
            // marked handled, so the enclosing scroll area still scrolls.
            if (AllowMouseWheel)
                base.OnPreviewMouseWheel(e);
        }
    }
}
