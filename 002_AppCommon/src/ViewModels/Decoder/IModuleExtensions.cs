/*
 * Builds a decoder stream-item view model from a module, choosing by its runtime type. Modules
 * that are not an IStreamIdentity yield null. A NetReceiver of one of four known settings types is
 * wrapped, via its settings, in a net-receiver item. Any other identity module with a Uri becomes
 * a discovered-stream item carrying its friendly name and Uri.
 */
using QUALETRO.Types;
using QUALETRO.Types.Decoder;
using QUALETRO.Types.Decoder.ContextDetails;
using System;
using System.Text;

namespace AppCommon.ViewModels.Decoder
{
    public static class IModuleExtensions
    {
        /// <summary>
        /// Callers must handle a null result, which comes back for non-identity modules and for
        /// identity modules whose Uri is null.
        /// </summary>
        public static ISv2DecStreamItemViewModel NewStreamItem(this IModule stream)
        {
            ISv2DecStreamItemViewModel streamItem = null;

            if (stream is IStreamIdentity)
            {
                var t = stream.GetType();
                // Matches any closed NetReceiver<T>, so an unlisted settings type reaches the
                // throw below instead of falling through to the Uri branch.
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(NetReceiver<>))
                {
                    NetReceiverSettingsBase settings = null;
                    if (stream is NetReceiver<NetReceiverSettingsMP2TS>)
                    {
                        settings = (stream as NetReceiver<NetReceiverSettingsMP2TS>).Settings;
                    }
                    else if (stream is NetReceiver<NetReceiverSettingsSRT>)
                    {
                        settings = (stream as NetReceiver<NetReceiverSettingsSRT>).Settings;
                    }
                    else if (stream is NetReceiver<NetReceiverSettingsRTSP>)
                    {
                        settings = (stream as NetReceiver<NetReceiverSettingsRTSP>).Settings;
                    }
                    else if (stream is NetReceiver<NetReceiverSettingsRTP>)
                    {
                        settings = (stream as NetReceiver<NetReceiverSettingsRTP>).Settings;
                    }
                    else
                    {
                        // Unlike the other unsupported cases, an unknown NetReceiver settings type
                        // throws rather than returning null.
                        throw new NotImplementedException();
                    }

                    streamItem = new Sv2DecNetReceiverStreamItemViewModel(settings);
                }
                else
                {
                    var s = stream as IStreamIdentity;
                    if(s.Uri != null)
                    {

                        var info = new DiscoveredStreamInformation() { FriendlyName = s.FriendlyName, Uri = s.Uri };
                        // Only the discovered name and Uri are supplied; the first argument is
                        // null.
                        streamItem = new Sv2DecStreamItemViewModel(null, info);
                    }
                }
            }
            return streamItem;
        }
    }
}
