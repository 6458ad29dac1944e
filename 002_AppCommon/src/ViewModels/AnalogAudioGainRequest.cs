/*
 * Carries one analog audio gain change: the target Uri and Uuid, a port index and the gain value,
 * all set by the constructor and left settable.
 */
using System;

namespace AppCommon.ViewModels
{
    public class AnalogAudioGainRequest : ISettingsRequestBase
    {
        public AnalogAudioGainRequest(Uri uri, string uuid, int portIndex, int gain)
        {
            this.PortIndex = portIndex;
            this.Gain = gain;
            this.Uri = uri;
            this.Uuid = uuid;
        }

        public string Uuid { get; set; }

        public Uri Uri { get; set; }

        public int Gain { get; set; }

        public int PortIndex { get; set; }
    }
}
