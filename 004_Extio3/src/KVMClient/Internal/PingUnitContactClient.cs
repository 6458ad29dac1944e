/*
 * Reports whether a unit answers an ICMP ping sent to the host of its primary URI, and returns the
 * answer as a UnitPresenceEntry. The ping races a completion source that the cancellation token
 * completes. Only a reply with IPStatus.Success marks the unit present. Cancellation, any
 * exception or any other reply status yields an entry marked not present.
 */
namespace KVMClient.Internal
{
    using System;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Threading;
    using System.Threading.Tasks;

    internal class PingUnitContactClient : IUnitContactClient
    {
        /// <summary>
        /// Completes the source; TrySetResult keeps the second call from the finally block from
        /// having any effect.
        /// </summary>
        private static readonly Action<object> CancellationAction = obj => (obj as TaskCompletionSource<bool>).TrySetResult(true);

        public async Task<UnitPresenceEntry> ContactUnitAsync(string unitTypeUrn, UnitUri uri, CancellationToken cancellationToken)
        {
            var cancellationTaskCompletionSource = new TaskCompletionSource<bool>();
            try
            {
                using (cancellationToken.Register(CancellationAction, cancellationTaskCompletionSource))
                {
                    using (Ping pingSender = new Ping())
                    {
                        Task<PingReply> sendAsyncTask;
                        IPAddress ipAddress;
                        // A literal IP address is pinged directly, and anything else goes to the
                        // host-name overload, which must resolve the name first.
                        if (IPAddress.TryParse(uri.Primary.Host, out ipAddress))
                        {
                            sendAsyncTask = pingSender.SendPingAsync(ipAddress);
                        }
                        else
                        {
                            sendAsyncTask = pingSender.SendPingAsync(uri.Primary.Host);
                        }

                        // If cancellation wins, the pending ping is abandoned and disposed along
                        // with the Ping object when the using block ends.
                        if (await Task.WhenAny(sendAsyncTask, cancellationTaskCompletionSource.Task).ConfigureAwait(false) == cancellationTaskCompletionSource.Task)
                        {
                            //if task executed due to cancellation result is not valid
                            return new UnitPresenceEntry(unitTypeUrn, false, uri, string.Empty);
                        }
                        var reply = await sendAsyncTask;
                        return new UnitPresenceEntry(unitTypeUrn, reply.Status == IPStatus.Success, uri, string.Empty);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, such as a host name that cannot be resolved, is reported as the
                // unit being absent instead of reaching the caller as an exception.
                return new UnitPresenceEntry(unitTypeUrn, false, uri, string.Empty);
            }
            finally
            {
                CancellationAction(cancellationTaskCompletionSource);
            }
        }
    }
}
