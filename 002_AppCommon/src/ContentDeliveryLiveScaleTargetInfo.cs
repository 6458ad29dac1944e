using System.Collections.Generic;
using AppCommon.ViewModels;
using QUALETRO.Types;

namespace AppCommon
{
	/*
	 * Use this class to bridge the gap between app-specific user settings and MEAC2 API support for 
	 * CDN storage target information. This can be instantiated when you want to upload to storage or
	 * report encoding complete indicating an encoding was done delivering to a hosted CDN service provider.
	 */  

	public class ContentDeliveryLiveScaleTargetInfo : ContentDeliveryProviderTargetInfo
	{
		//Constructor
		public ContentDeliveryLiveScaleTargetInfo(IUserPersistedInfoController userPersistedInfoController)
			: base(userPersistedInfoController, CdnProviders.LiveScale, 1)
		{
			// The default is set before any lookup so that an empty or whitespace saved address
			// falls back to it.
			this.SetDefaultHostServerUrl(string.Empty);
			var maevexUserInfo = this.LoadUserPersistedInfo();

			// If no settings exist, create them
			if (maevexUserInfo.LiveScaleSettings == null)
			{
				// Created and saved right away, so the Save method further down can write ApiKey
				// and HostServerUrl without finding LiveScaleSettings null.
				maevexUserInfo.LiveScaleSettings = new ContentDeliveryProviderSettings();
				this.SaveUserPersistedInfo(maevexUserInfo);
			}

			// Make sure all needed properties are set.  Initialize if necessary
			if (string.IsNullOrWhiteSpace(maevexUserInfo.LiveScaleSettings.HostServerUrl))
			{
				this.SetHostServerUrl(this.GetDefaultHostServerUrl());
			}
			else
			{
				this.SetHostServerUrl(maevexUserInfo.LiveScaleSettings.HostServerUrl);
			}

			// The stored key is taken as is, with no check, and a null or empty key carries over.
			this.SetKey(maevexUserInfo.LiveScaleSettings.ApiKey);
		}

		public override bool Save()
		{
			var maevexUserInfo = this.LoadUserPersistedInfo();

			// Only key index 0 is written back, matching the key count of 1 passed to the base
			// constructor.
			maevexUserInfo.LiveScaleSettings.ApiKey = this.GetKey(0);
			maevexUserInfo.LiveScaleSettings.HostServerUrl = this.GetHostServerUrl();

			var savedResult = this.SaveUserPersistedInfo(maevexUserInfo);
			return savedResult;
		}

		/*
		 * MEAC2 API Encoding presets we allow for this provider are hardcoded, but can come from MEAC2 at some point,
		 * so things can differ. This is done so we do not have to change code but merely DB data.
		 */
		public override List<AVFastEncodingPresets> GetEncodingPresetsList()
		{
			return new List<AVFastEncodingPresets>
			{
				AVFastEncodingPresets.MP4_CBR_HD_720p_8Mbps, // 10
				AVFastEncodingPresets.MP4_CBR_HD_720p_16Mbps, // 11
				AVFastEncodingPresets.MP4_SD_480p_700kbps, // 5
				AVFastEncodingPresets.MP4_SD_480p_2Mbps, // 6
				AVFastEncodingPresets.MP4_CBR_360p_700kbps, // 3
				AVFastEncodingPresets.MP4_VBR_360p_1Mbps // 4
			};
		}

		public override AVFastEncodingPresets GetDefaultEncodingPreset()
		{
			// This must stay one of the presets returned by GetEncodingPresetsList.
			return AVFastEncodingPresets.MP4_CBR_HD_720p_16Mbps; // 11;
		}

		public override List<CdnServerInfo> GetRtmpServers()
		{
			// A new empty list is returned each time, never null, so callers can enumerate it with
			// no check.
			var cdnListInfo = new List<CdnServerInfo>();
			return cdnListInfo;
		}
	}
}
