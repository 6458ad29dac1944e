/*
 * Checks whether a unit answers at its primary host by sending a unicast SSDP request over UDP. It
 * makes up to three send attempts, and each successful send waits at most 1050 ms for a reply. The
 * caller's cancellation token and each per-attempt timeout are turned into TaskCompletionSource
 * tasks and raced against the socket tasks with Task.WhenAny. The two helpers catch and log
 * exceptions and return a failure value in place of throwing. The outcome is a found entry built
 * from the parsed reply, or a not-found entry for the original uri.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Extio3.Types;
using Nito.AsyncEx;
using ws = Extio3.WebServiceModel;

namespace KVMClient.Internal
{
    internal class UnicastSsdpUnitContactClient : IUnitFirstContactClient
    {
        private static readonly ILogger2 Log = LoggerManager.GetLogger2();
        /// <summary>
        /// TrySetResult makes extra calls harmless, so the same source can be completed by the
        /// token registration and again in a finally block.
        /// </summary>
        private static readonly Action<object> CancellationAction = new(obj =>
        {
            (obj as TaskCompletionSource<bool>).TrySetResult(true);
        });

		/// <summary>
		/// Initializes a new instance of the <see cref="UnicastSsdpUnitContactClient"/> class.
		/// </summary>
		public UnicastSsdpUnitContactClient()
        {
        }

		public async Task<UnitPresenceEntry> ContactUnitAsync(string unitTypeUrn, UnitUri uri, CancellationToken cancellationToken)
        {
            // Lets a send or receive task race against cancellation, since the socket calls here
            // take no token; it is completed in the finally so it never stays pending.
            var cancellationTaskCompletedSource = new TaskCompletionSource<bool>();

            try
            {
                using (cancellationToken.Register(CancellationAction, cancellationTaskCompletedSource))
                {
                    var requestBuffer = SsdpUtils.CreateSsdpRequest(uri.Primary.Host, unitTypeUrn, false);
                    // A host whose text contains a bracket, as IPv6 literals do in URIs, selects
                    // an IPv6 socket; any other host gets IPv4.
                    var addressFamily = uri.Primary.Host.ToString().Contains("[") ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;

                    using (var client = new UdpClient(addressFamily))
                    {
                        // Connecting a UDP socket fixes the remote endpoint, so later sends need
                        // no address and the socket only accepts datagrams from that peer.
                        client.Connect(uri.Primary.Host, SsdpUtils.UnicastSsdpPort);

                        Task<UdpReceiveResult> receiveTask = null;
                        // Worst case with no reply is three waits of 1050 ms, about 3.15 s plus
                        // the send time.
                        for (int i = 0; i < 3; i++)
                        {
                            var sendAsyncTask = ClientSendAsync(client, requestBuffer);
                            var sendCompletedTask = await Task.WhenAny(sendAsyncTask, cancellationTaskCompletedSource.Task).ConfigureAwait(false);
                            // Cancellation during a send ends the loop at once, which leads to the
                            // not-found result.
                            if (sendCompletedTask == cancellationTaskCompletedSource.Task)
                            {
                                //Canceled, cease all cancellable activity.
                                break;
                            }

                            // A failed or short send uses up an attempt without waiting for any
                            // reply.
                            if ((await sendAsyncTask).IsSuccess)
                            {
                                // A receive still pending from an earlier attempt is kept, so that
                                // its reply is not lost.
                                if (receiveTask == null || receiveTask.IsCompleted)
                                {
                                    receiveTask = ClientReceiveAsync(client);
                                }

                                // Linking the caller's token with a 1050 ms timer ends the wait on
                                // whichever fires first.
                                using (var receiveTimeoutCancelSource = new CancellationTokenSource(TimeSpan.FromMilliseconds(1050)))
                                using (var linkedCancelSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, receiveTimeoutCancelSource.Token))
                                {
                                    var receiveCancellationTaskCompletedSource = new TaskCompletionSource<bool>();
                                    try
                                    {
                                        using (linkedCancelSource.Token.Register(CancellationAction, receiveCancellationTaskCompletedSource))
                                        {
                                            // WhenAny does not stop receiveTask on timeout; it
                                            // stays pending and the next attempt reuses it.
                                            var receiveCompletedTask = await Task.WhenAny(receiveTask, receiveCancellationTaskCompletedSource.Task).ConfigureAwait(false);
                                            if (receiveCompletedTask == receiveTask)
                                            {
                                                // ClientReceiveAsync returns a default result with a
                                                // null Buffer after an exception, which the next
                                                // check filters out.
                                                var udpResult = await receiveTask.ConfigureAwait(false);

                                                if (udpResult.Buffer != null)
                                                {
                                                    var entry = SsdpUtils.ParseSsdpResponse(unitTypeUrn, udpResult.Buffer);
                                                    // An invalid reply (null entry) counts as no reply.
                                                    if (entry != null)
                                                    {
                                                        // The reply supplies the uri and uuid, so the entry
                                                        // can differ from the uri that was queried.
                                                        return new UnitPresenceEntry(unitTypeUrn, true, entry.Uri, entry.Uuid);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        // Completes the per-attempt source so that nothing waits
                                        // on it after this attempt ends.
                                        CancellationAction.Invoke(receiveCancellationTaskCompletedSource);
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (SocketException)
            {

            }
            finally
            {
                // Runs on every exit path, whether the method returns, breaks out or catches a
                // SocketException.
                CancellationAction.Invoke(cancellationTaskCompletedSource);
            }

            // Reached on cancellation, when all three attempts time out or fail, or after a
            // SocketException; it keeps the queried uri and an empty uuid.
            return new UnitPresenceEntry(unitTypeUrn, false, uri, string.Empty);
        }

        private async Task<UdpReceiveResult> ClientReceiveAsync(UdpClient client)
        {
            try
            {
                if (client != null)
                {
                    return await client.ReceiveAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // An AggregateException is unwrapped so that each inner exception is logged on its
                // own, at its own level.
                if (ex is AggregateException)
                {
                    foreach (var innerEx in (ex as AggregateException).InnerExceptions)
                    {
                        // Known kinds include those raised by a receive that is still pending when
                        // the using block disposes the client; these are only warned about.
                        if (innerEx is ObjectDisposedException or SocketException or NullReferenceException)
                        {
                            Log.Warn("[Monitoring] known exception occurred", innerEx);
                            continue;
                        }

                        Log.Error("[Monitoring] unexpected exception occurred", innerEx);
                    }
                }
                else if (ex is ObjectDisposedException or SocketException or NullReferenceException)
                {
                    Log.Warn("[Monitoring] known exception occurred", ex);
                }
                else
                {
                    Log.Error("[Monitoring] unexpected exception occurred", ex);
                }
            }

            // The default UdpReceiveResult has a null Buffer, which the caller treats as no reply.
            return default;
        }

        private async Task<Extio3.Types.Result> ClientSendAsync(UdpClient client, byte[] requestBuffer)
        {
            try
            {
                if (client != null)
                {
                    int bytesSent = await client.SendAsync(requestBuffer, requestBuffer.Length).ConfigureAwait(false);

                    // A short send, with fewer bytes than the buffer, falls through to
                    // OperationFailed just as an exception does.
                    if (bytesSent == requestBuffer.Length)
                    {
                        return new Extio3.Types.Result(ResultValue.Success);
                    }

                }
            }
            catch (Exception ex)
            {
                if (ex is AggregateException)
                {
                    foreach (var innerEx in (ex as AggregateException).InnerExceptions)
                    {
                        //ObjectDisposedException occurs when a request is red-handed sent after the dependent service is
                        //told to dispose of when a device search is canceled.
                        if (innerEx is ObjectDisposedException)
                        {
                            // Inner ObjectDisposedExceptions are skipped without logging, and the
                            // other inner exceptions are logged as errors.
                            continue;
                        }

                        Log.Error("[Monitoring] request sent threw exceptions, including:", innerEx);
                    }
                }
                else if (ex is ObjectDisposedException)
                {
                    //ObjectDisposedException occurs when a request is red-handed sent after the dependent service is
                    //told to dispose of when a device search is canceled.
                }
                else
                {
                    Log.Error("[Monitoring] request sent threw an exception", ex);
                }
            }

            // Returned for a null client, a short send or any caught exception, so the caller only
            // checks IsSuccess.
            return new Extio3.Types.Result(ResultValue.OperationFailed);
        }
    }
}
