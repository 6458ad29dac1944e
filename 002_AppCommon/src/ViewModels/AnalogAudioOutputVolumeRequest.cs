/*
 * Carries one analog audio output volume change: the target Uri and Uuid, a port index and the
 * volume, which the constructor fills and which stay settable afterward.
 */
using System;

namespace AppCommon.ViewModels
{
    public class AnalogAudioOutputVolumeRequest : ISettingsRequestBase
    {
        public AnalogAudioOutputVolumeRequest(Uri uri, string uuid, int portIndex, int volume)
        {
            this.PortIndex = portIndex;
            this.Volume = volume;
            this.Uri = uri;
            this.Uuid = uuid;
        }

        public string Uuid { get; set; }

        public Uri Uri { get; set; }

        public int Volume { get; set; }

        public int PortIndex { get; set; }
    }
}
