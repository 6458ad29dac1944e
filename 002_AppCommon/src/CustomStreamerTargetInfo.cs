/*
 * Stands in as the target for an unknown provider. It keeps one key slot in the base class but
 * never reads or writes a persisted section, so Save reports success without storing anything. It
 * offers no presets, no RTMP servers, and Unknown as its default preset.
 */
using QUALETRO;
using QUALETRO.Types;
using System.Collections.Generic;

namespace AppCommon
{
    public class CustomStreamerTargetInfo : ContentDeliveryProviderTargetInfo
    {
        public CustomStreamerTargetInfo(IUserPersistedInfoController userPersistedInfoController)
           : base(userPersistedInfoController, CdnProviders.CDN_Unknown, 1)
        {
        }

        public override bool Save()
        {
            return true;
        }

        public override List<AVFastEncodingPresets> GetEncodingPresetsList()
        {
            return new List<AVFastEncodingPresets> { };
        }

        public override List<ViewModels.CdnServerInfo> GetRtmpServers()
        {
            return new List<ViewModels.CdnServerInfo>();
        }

        public override AVFastEncodingPresets GetDefaultEncodingPreset()
        {
            return AVFastEncodingPresets.Unknown;
        }
    }
}
