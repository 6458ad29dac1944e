/*
 * Data shapes for the Wowza cloud live-stream JSON API, read and written with Json.NET. Property
 * names are lower-case and underscored because, with no attributes, Json.NET matches them to JSON
 * keys by name. A create request wraps WowzaCreateLiveData under live_stream, and the create
 * response wraps WowzaCreateLiveDataResponse under the same key plus a result. WowzaLiveStreams
 * holds WowzaLiveStreamInfo items under live_streams. Constructors fill nested objects and lists,
 * so a freshly built instance has no null collections to walk.
 */
using System.Collections.Generic;
using QUALETRO.Types;
using Result = Extio3.Types.Result;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Text;

namespace AppCommon.ExternalAPIs.Wowza
{
    /// <summary>
    /// The three lists group playback addresses by protocol. The constructor creates them empty so
    /// ToString can loop over a new instance without null checks.
    /// </summary>
    public class Playback_urls
    {
        public Playback_urls()
        {
            rtmp = new List<Playback_url>();
            rtsp = new List<Playback_url>();
            wowz = new List<Playback_url>();
        }

        public List<Playback_url> rtmp { get; set; }
        public List<Playback_url> rtsp { get; set; }
        public List<Playback_url> wowz { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Each group opens with a newline, its name and a newline, and entries inside a group
            // are separated only by a tab. With one rtmp entry and nothing else, the output is
            // newline, rtmp:, newline, tab, that entry's text, then newline, rtsp:, two newlines,
            // wowz:, newline.
            sb.Append("\nrtmp:\n");
            foreach (Playback_url url in rtmp)
            {
                sb.Append("\t");
                sb.Append(url.ToString());
            }
            sb.Append("\nrtsp:\n");
            foreach (Playback_url url in rtsp)
            {
                sb.Append("\t");
                sb.Append(url.ToString());
            }
            sb.Append("\nwowz:\n");
            foreach (Playback_url url in wowz)
            {
                sb.Append("\t");
                sb.Append(url.ToString());
            }

            return sb.ToString();
        }

        public class Playback_url
        {
            public string name { get; set; }
            public string url { get; set; }

            /// <summary>
            /// Output_id is the only capitalised member. Json.NET's case-insensitive matching on
            /// read still pairs it with an output_id key.
            /// </summary>
            public string Output_id { get; set; }

            public override string ToString()
            {
                return "name: " + name + ", unique ID: " + Output_id + ", URL: " + url;
            }
        }
    }

    public class Source_connection_information
    {
        /// <summary>
        /// Credentials start as empty strings rather than null. disable_authentication is a string
        /// here, while the create request sends it as a bool.
        /// </summary>
        public Source_connection_information()
        {
            username = string.Empty;
            password = string.Empty;
        }

        public string primary_server { get; set; }
        public string host_port { get; set; }
        public string stream_name { get; set; }

        public string disable_authentication { get; set; }
        public string username { get; set; }
        public string password { get; set; }
    }

    public class WowzaCreateLiveData
    {
        public WowzaCreateLiveData()
        {
            billing_mode = "pay_as_you_go";
            transcoder_type = "transcoded";
            // 1280 by 720 gives a 16:9 shape, since 1280 / 720 = 16 / 9.
            aspect_ratio_height = 720;
            aspect_ratio_width = 1280;
            delivery_method = "push";
            encoder = "other_rtmp";  // don't care - using 'push'
            name = string.Empty;
            broadcast_location = "us_east_virginia";
            use_stream_source = false;
            target_delivery_protocol = "hls-https"; // now using hls
            remove_hosted_page_logo_image = false;
            recording = false;
            closed_caption_type = "none";
            // Sent as a string here, while the response reads delivery_protocols as a list of
            // strings.
            delivery_protocols = string.Empty;
            hosted_page_description = string.Empty;
            hosted_page_logo_image = string.Empty;
            hosted_page_title = string.Empty;
            player_countdown_at = string.Empty;
            player_logo_image = string.Empty;
            player_logo_position = "bottom-right";
            player_type = "original_html5";
            player_video_poster_image = string.Empty;
            source_url = string.Empty;  // filled in later.
            disable_authentication = true;
            username = string.Empty;
            password = string.Empty;
            player_width = 640;
            player_responsive = true;
        }

        /// <summary>
        /// The constructor sets only some of these properties. The bools it leaves out
        /// (hosted_page_sharing_icons, player_countdown, remove_player_video_poster_image) keep the
        /// C# default of false.
        /// </summary>
        public int aspect_ratio_height { get; set; }
        public int aspect_ratio_width { get; set; }
        public string billing_mode { get; set; }
        public string broadcast_location { get; set; }
        public string encoder { get; set; }
        public string name { get; set; }
        public string transcoder_type { get; set; }


        // The clean web only uses these. We'll try them
        public string closed_caption_type { get; set; }
        public string delivery_method { get; set; }
        public string delivery_protocols { get; set; }
        public bool disable_authentication { get; set; }
        public string hosted_page_description { get; set; }
        public string hosted_page_logo_image { get; set; }
        public bool hosted_page_sharing_icons { get; set; }
        public string hosted_page_title { get; set; }
        public string password { get; set; }
        public bool player_countdown { get; set; }
        public string player_countdown_at { get; set; }
        public string player_logo_image { get; set; }
        public string player_logo_position { get; set; }
        public bool player_responsive { get; set; }
        public string player_type { get; set; }
        public string player_video_poster_image { get; set; }
        public int player_width { get; set; }
        public bool recording { get; set; }
        public bool remove_hosted_page_logo_image { get; set; }
        public bool remove_player_video_poster_image { get; set; }
        public string source_url { get; set; }
        public string target_delivery_protocol { get; set; }
        public bool use_stream_source { get; set; }
        public string username { get; set; }
    }

    /// <summary>
    /// Describes a live stream as returned in a create response, with connection details under
    /// source_connection_information and playback addresses under direct_playback_urls. Both are
    /// pre-created, so they stay non-null when the JSON omits them.
    /// </summary>
    public class WowzaCreateLiveDataResponse
    {
        public WowzaCreateLiveDataResponse()
        {
            direct_playback_urls = new Playback_urls();
            source_connection_information = new Source_connection_information();
        }

        public int aspect_ratio_height { get; set; }
        public int aspect_ratio_width { get; set; }
        public string billing_mode { get; set; }
        public string broadcast_location { get; set; }
        public string closed_caption_type { get; set; }
        public string connection_code { get; set; }
        public string connection_code_expires_at { get; set; }
        public string created_at { get; set; }
        public string delivery_method { get; set; }
        public string delivery_protocol { get; set; }
        public List<string> delivery_protocols { get; set; }
        public string delivery_type { get; set; }
        public Playback_urls direct_playback_urls { get; set; }
        public string encoder { get; set; }
        public bool hosted_page { get; set; }
        public string hosted_page_description { get; set; }
        public string hosted_page_logo_image_url { get; set; }
        public bool hosted_page_sharing_icons { get; set; }
        public string hosted_page_title { get; set; }
        public string hosted_page_url { get; set; }
        public string id { get; set; }
        public bool low_latency { get; set; }
        public string name { get; set; }
        public bool player_countdown { get; set; }
        public string player_countdown_at { get; set; }
        public string player_embed_code { get; set; }
        public string player_hds_playback_url { get; set; }
        public string player_hls_playback_url { get; set; }
        public string player_id { get; set; }
        public string player_logo_image_url { get; set; }
        public string player_logo_position { get; set; }
        public bool player_responsive { get; set; }
        public string player_type { get; set; }
        public string player_video_poster_image_url { get; set; }
        public int player_width { get; set; }
        public bool recording { get; set; }
        public Source_connection_information source_connection_information { get; set; }
        public string stream_source_id { get; set; }
        /// <summary>
        /// Kept as plain objects, so Json.NET fills its items with untyped JSON values.
        /// </summary>
        public List<object> stream_targets { get; set; }
        public string target_delivery_protocol { get; set; }
        public string transcoder_type { get; set; }
        public string updated_at { get; set; }
        public bool use_stream_source { get; set; }
        public bool video_fallback { get; set; }
    }

    public class WowzaCreateLiveStreamResponse
    {
        public WowzaCreateLiveStreamResponse()
        {
            live_stream = new WowzaCreateLiveDataResponse();
        }

        public WowzaCreateLiveDataResponse live_stream { get; set; }
        public Result result { get; set; }

        /// <summary>
        /// Dumps the whole response as indented JSON, with any enum values written by name through
        /// StringEnumConverter.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented, new StringEnumConverter());
        }
    }


    /// <summary>
    /// A lighter summary of a stream holding only identity, size, location and billing fields.
    /// ToString prints them on one line in the order name, id, width, height, url, location,
    /// billing mode.
    /// </summary>
    public class WowzaLiveStreamInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public string billing_mode { get; set; }
        public string broadcast_location { get; set; }
        public string url { get; set; }
        public int aspect_ratio_width { get; set; }
        public int aspect_ratio_height { get; set; }

        public override string ToString()
        {
            return string.Format("Live stream info: name: {0} id: {1} width: {2} height: {3} url: {4} broadcast location: {5} billing_mode: {6} ",
                name, id, aspect_ratio_width, aspect_ratio_height, url, broadcast_location, billing_mode);
        }
    }

    public class WowzaCreateLiveStreamRequest
    {
        /// <summary>
        /// A public field rather than a property. Json.NET still serializes it, producing a body
        /// whose single top-level key is live_stream.
        /// </summary>
        public WowzaCreateLiveData live_stream;

        public WowzaCreateLiveStreamRequest()
        {
            live_stream = new WowzaCreateLiveData();
        }
    }

    /// <summary>
    /// Wrapper whose live_streams list starts empty, so an omitted key leaves an empty list instead
    /// of null.
    /// </summary>
    public class WowzaLiveStreams
    {
        public WowzaLiveStreams()
        {
            live_streams = new List<WowzaLiveStreamInfo>();
        }

        public List<WowzaLiveStreamInfo> live_streams { get; set; }
    }
}
