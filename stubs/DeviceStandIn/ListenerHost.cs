// Part of the device stand-in: the accept loop that the units' web service (WebServiceHost) and
// the Wowza server stand-in share; one HttpListener served on a background thread until disposed.
using System;
using System.Net;
using System.Threading;

namespace DeviceStandIn
{
    /// <summary>Serves one HttpListener, each request on the thread pool, until disposed.</summary>
    public abstract class ListenerHost : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private Thread thread;
        private volatile bool stopping;

        public void Dispose()
        {
            stopping = true;
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
            thread?.Join(TimeSpan.FromSeconds(2));
        }

        /// <summary>Starts listening on <paramref name="prefix"/>; called last by the constructor, once the handler's state is set.</summary>
        protected void Start(string prefix, string threadName)
        {
            listener.Prefixes.Add(prefix);
            listener.AuthenticationSchemes = AuthenticationSchemes.Anonymous;
            listener.Start();
            thread = new Thread(Run) { IsBackground = true, Name = threadName };
            thread.Start();
        }

        /// <summary>Answers one request.</summary>
        protected abstract void Handle(HttpListenerContext context);

        private void Run()
        {
            while (!stopping)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (stopping)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }
    }
}
