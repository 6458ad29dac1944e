/*
 * Wraps a discovered or explicitly described stream as a decoder stream item. The stream type
 * comes either from the caller or from the Uri of a discovery record, and all descriptive values
 * are fixed at construction. The item serves as its own IEqualityComparer through DefaultComparer,
 * matching and hashing items by Uri alone.
 */
using System;
using System.Collections;
using System.IO;

using QUALETRO.Types.Decoder;
using QUALETRO.Types.Decoder.ContextDetails;
using QUALETRO.Types.Utilities;

using KVMClient;

using AppCommon.ViewModels.Extensions;

namespace AppCommon.ViewModels
{
	public class Sv2DecStreamItemViewModel : ObservableObject,
	                                         ISv2DecStreamItemViewModel, IEqualityComparer
	{
		private readonly string                        friendlyName;
		private readonly string                        sourceFriendlyName;
		private readonly Sv2DecodingViewModel.AStreamType streamType;
		private readonly Uri                           uri;


		public Sv2DecStreamItemViewModel( Sv2DecodingViewModel.AStreamType streamType,
		                                  Uri                              uri, 
		                                  string                           friendlyName = null, 
		                                  string                           sourceFriendlyName = null )
		{
			// A null friendly name falls back to the file name without extension from
			// uri.LocalPath, so uri must be non-null in that case.
			this.friendlyName       = friendlyName ?? Path.GetFileNameWithoutExtension(uri.LocalPath);
			this.streamType         = streamType;
			this.uri                = uri;
			this.sourceFriendlyName = sourceFriendlyName;
		}

		public Sv2DecStreamItemViewModel( UnitSnapshot                    snapshot, 
		                                  DiscoveredStreamInformation streaminfo )
		{
			// The discovered friendly name is copied as-is, with no file-name fallback. A null
			// snapshot or a null name gives (unknown) as the source name.
			this.friendlyName       = streaminfo.FriendlyName;
			this.sourceFriendlyName = snapshot?.LastKnownFriendlyName ?? "(unknown)";
			this.uri                = streaminfo.Uri;
			// With a null Uri the type is not derived and keeps the enum's default value.
			if( streaminfo.Uri != null ) {
				this.streamType = streaminfo.Uri.ToSv2DecStreamType();
			}
		}

        public IEqualityComparer DefaultComparer => this;
        public object            Self            => this;

        public Sv2DecodingViewModel.AStreamType StreamType         => streamType;
        public string                           FriendlyStreamType => StreamType.ToString();
		public string                           FriendlyName       => friendlyName;
		public string                           SourceFriendlyName => sourceFriendlyName;
		public Uri                              Uri                => uri;
		public Uri                              PrettyUri          => uri;

		public bool IsManuallyDiscovered => false;

		public bool IsStreamBeingUsed    { get; set; }
        public bool HasProtectedContent  { get; set; }
        public bool AreCredentialsRequired { get; set; }
		public bool IsLocked => false;

		/// <summary>
		/// Identical references match. Otherwise both arguments must be this type with equal Uris,
		/// so stream type and names play no part.
		/// </summary>
		public bool Equals( object x, object y )
		{
			if( ReferenceEquals(x,y) )
				return true;

			var xc = x as Sv2DecStreamItemViewModel;
			if( xc != null )
			{
				var yc = y as Sv2DecStreamItemViewModel;
				if( yc != null )
				{
					return xc.Uri == yc.Uri;
				}
			}
			return false;
		}

		/// <summary>
		/// A Uri-only hash that agrees with Equals(x, y); it is 0 for a null Uri or an object of
		/// another type.
		/// </summary>
		public  int GetHashCode( object obj ) => ( obj as Sv2DecStreamItemViewModel )?.Uri?.GetHashCode() ?? 0;		
	}
}
