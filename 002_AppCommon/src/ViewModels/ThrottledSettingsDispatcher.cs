using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Sends live settings (for example a gain slider being dragged) without flooding the unit: per
    /// key at most one request is in flight, and while it runs only the latest new request is kept.
    /// When the running request ends, that latest one is sent; the ones in between are dropped.
    /// </summary>
    public class ThrottledSettingsDispatcher
    {
        private readonly SettingsRequestDelegate requestHandler;
        private readonly object syncRoot = new object();
        private readonly Dictionary<string, ISettingsRequestBase> pendingRequests = new Dictionary<string, ISettingsRequestBase>();
        private readonly HashSet<string> busyKeys = new HashSet<string>();

        public ThrottledSettingsDispatcher(SettingsRequestDelegate requestHandler)
        {
            this.requestHandler = requestHandler ?? throw new ArgumentNullException(nameof(requestHandler));
        }

        /// <summary>
        /// Queues the request under the key (usually the unit's UUID) and starts sending if nothing
        /// is in flight for that key.
        /// </summary>
        public void Set(string key, ISettingsRequestBase request)
        {
            key = key ?? string.Empty;

            lock (syncRoot)
            {
                pendingRequests[key] = request;
                if (busyKeys.Contains(key))
                {
                    return;
                }

                busyKeys.Add(key);
            }

            Task.Run(() => DrainAsync(key));
        }

        private async Task DrainAsync(string key)
        {
            while (true)
            {
                ISettingsRequestBase request;
                lock (syncRoot)
                {
                    if (!pendingRequests.TryGetValue(key, out request))
                    {
                        busyKeys.Remove(key);
                        return;
                    }

                    pendingRequests.Remove(key);
                }

                try
                {
                    await requestHandler(request).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // A failed live setting is not retried; the next value the user sets is sent.
                }
            }
        }
    }
}
