namespace AppWindows
{
    /// <summary>
    /// A page of a settings view that is opened when its entry is chosen and closed when another
    /// page is.
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// Shows the page and attaches it to its view model.
        /// </summary>
        void OpenView();

        /// <summary>
        /// Hides the page and detaches it from its view model.
        /// </summary>
        void CloseView();
    }
}
