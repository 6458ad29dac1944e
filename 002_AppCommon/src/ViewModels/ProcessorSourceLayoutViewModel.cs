namespace AppCommon.ViewModels
{
    /// <summary>
    /// One selectable layout of a processor. It is resolved through the IoC container with the
    /// layout passed as the named parameter "layout".
    /// </summary>
    public class ProcessorSourceLayoutViewModel : ObservableObject
    {
        public ProcessorSourceLayoutViewModel(ProcessorSourceLayout layout)
        {
            Layout = layout;
        }

        public ProcessorSourceLayout Layout { get; private set; }

        public string Description
        {
            get { return Layout?.Description ?? Layout?.LayoutID; }
        }
    }
}
