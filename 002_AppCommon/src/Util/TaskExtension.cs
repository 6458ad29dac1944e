#region Imports

using System;
using System.Threading.Tasks;
using AppAndDevice;

#endregion

namespace AppCommon.Util
{
    /// <summary>
    /// Static class that holds extensions for <see cref="Task"/>.
    /// </summary>
    public static class TaskExtension
    {
        /// <summary>
        /// Lets <paramref name="task"/> run on without waiting for it; an exception it ends with is
        /// logged through <paramref name="log"/> instead of being lost or tearing the process down.
        /// </summary>
        /// <param name="task"> Task left to run. </param>
        /// <param name="log"> Logger for the exception; may be <see langword="null"/>. </param>
        public static async void FireAndForgetSafeAsync(this Task task, LoggerExt log = null)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                log?.Error(e, nameof(FireAndForgetSafeAsync));
            }
        }
    }
}
