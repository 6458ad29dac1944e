/*
 * Describes one command button of a task window: the ID reported back when it is chosen, its text,
 * details and tooltip, and whether it is the default or the cancel button.
 */
namespace AppWindows
{
    public class TaskWindowButtonData
    {
        public TaskWindowButtonData()
        {

        }

        /// <summary>
        /// Only id, text and details are required; the flags default to false and the tooltip to an
        /// empty string.
        /// </summary>
        public TaskWindowButtonData(TaskWindowCommonButtonID id,
                                   string text,
                                   string details,
                                   bool isDefault = false,
                                   bool isCancel = false,
                                   string tooltip = "")
        {
            this.ID = id;
            this.Text = text;
            this.Details = details;
            this.IsDefault = isDefault;
            this.IsCancel = isCancel;
            this.Tooltip = tooltip;
        }

        public TaskWindowCommonButtonID ID { get; }
        public string Text { get; }
        public string Details { get; }
        public bool IsDefault { get; }
        public bool IsCancel { get; }
        public string Tooltip { get; }
    }
}
