/*
 * Holds what a task window shows: the title, main instructions, content text, icon and owner
 * window, all fixed at construction.
 */
using System.Windows;
using System.Windows.Media;

namespace AppWindows
{
    public class TaskWindowOptions
    {
        public TaskWindowOptions(string title, string mainInstructions, string content, Window owner = null, ImageSource icon = null)
        {
            this.Title = title;
            this.MainInstructions = mainInstructions;
            this.Content = content;
            this.Owner = owner;
            this.MainIcon = icon;
        }

        public Window Owner { get; }

        public string Title { get; }
        public string MainInstructions { get; }
        public string Content { get; }
        public ImageSource MainIcon { get; }

        /// <summary>
        /// Unlike the other properties this one is settable, and it must be given one to four
        /// buttons before the window loads.
        /// </summary>
        public TaskWindowButtonData[] CommandButtons { get; set; }
    }
}
