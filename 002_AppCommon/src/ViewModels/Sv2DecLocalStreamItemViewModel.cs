/*
 * Wraps one locally stored media file as a decoder stream item. Either constructor fixes the
 * stream type to the memory type and copies the name, source name, Uri, size and completion flag
 * into read-only fields. Only the constructor taking a storage record keeps that record as Media.
 * The item serves as its own IEqualityComparer through DefaultComparer and treats two items as
 * equal when their Uris match.
 */
using System;
using System.Collections;
using System.IO;

using QUALETRO.Types.Utilities;
using QUALETRO.Types.Decoder;
using QUALETRO.Types.Decoder.ContextDetails;

using KVMClient;

using AppCommon.ViewModels.Extensions;

namespace AppCommon.ViewModels
{
    public class Sv2DecLocalStreamItemViewModel : ObservableObject,
                                                  ISv2DecStreamItemViewModel, IEqualityComparer
	{
		private readonly string friendlyName;
		private readonly string sourceFriendlyName;
		private readonly Sv2DecodingViewModel.AStreamType streamType;
		private readonly bool isComplete;
		private readonly long fileSize;
        private readonly Uri uri;

        public Sv2DecLocalStreamItemViewModel( Uri uri, bool isComplete, long fileSize, string friendlyName = null, string sourceFriendlyName = null )
		{
			this.friendlyName       = friendlyName==null ? Path.GetFileNameWithoutExtension(uri.LocalPath) : friendlyName;
			this.streamType         = Sv2DecodingViewModel.AStreamType.AStreamTypeMemory;
            this.uri = uri;
			this.sourceFriendlyName = sourceFriendlyName;
		    this.isComplete = isComplete;
		    this.fileSize = fileSize;
        }

        public Sv2DecLocalStreamItemViewModel( UnitSnapshot                   snapshot, 
                                               MediaInformationLocalStorage streamInfo )
        {
            // Only records whose Uri maps to the memory stream type are accepted; anything else
            // throws before any field is set.
            if( streamInfo.Uri.ToSv2DecStreamType() != Sv2DecodingViewModel.AStreamType.AStreamTypeMemory)
            {
                throw new Exception("Invalid stream");
            }

			if( streamInfo?.Uri != null ) 
	        { 
				this.friendlyName       = Path.GetFileNameWithoutExtension(streamInfo.Uri.LocalPath);
				this.streamType         = Sv2DecodingViewModel.AStreamType.AStreamTypeMemory;
				// Falls back to (unknown) when the snapshot or its last known name is null.
				this.sourceFriendlyName = snapshot?.LastKnownFriendlyName ?? "(unknown)";
				this.uri                = streamInfo.Uri;
		        this.fileSize           = streamInfo.FileSize;
		        this.isComplete         = streamInfo.IsComplete;
				Media = streamInfo;
			}
	        else
	        {
                throw new Exception("Invalid stream");
			}
		}

        public MediaInformationLocalStorage Media { get; private set; }

		public bool IsManuallyDiscovered { get; private set; }

        public IEqualityComparer DefaultComparer => this;
        public object            Self            => this;

		public Sv2DecodingViewModel.AStreamType StreamType         => streamType;
        public bool                             IsComplete         => isComplete;
        public long                             FileSize           => fileSize;
        public string                           FriendlyStreamType => StreamType.ToString();
		public string                           FriendlyName       => friendlyName;
		public string                           SourceFriendlyName => sourceFriendlyName;
        public Uri                              Uri                => uri;
        public Uri                              PrettyUri          => uri;

        public bool IsStreamBeingUsed    { get; set; }
        public bool HasProtectedContent  { get; set; }
        public bool AreCredentialsRequired { get; set; }
        public bool IsLocked => false;

        /// <summary>
        /// Identical references match. Otherwise both arguments must be this type and their Uris
        /// must be equal, so size and completion are ignored. A null or foreign object matches only
        /// itself.
        /// </summary>
        public bool Equals( object x, object y )
        {
            if( ReferenceEquals(x,y) )
                return true;

            var xc = x as Sv2DecLocalStreamItemViewModel;
            if( xc != null )
            {
                var yc = y as Sv2DecLocalStreamItemViewModel;
                if( yc != null )
                {
                    return xc.Uri == yc.Uri;
                }
            }
            return false;
		}

        /// <summary>
        /// Hashes by Uri only, to agree with Equals(x, y); a null Uri or an object of another type
        /// yields 0.
        /// </summary>
        public int GetHashCode( object obj ) => ( obj as Sv2DecLocalStreamItemViewModel )?.Uri?.GetHashCode() ?? 0;
        /// <summary>
        /// Unlike the comparer hash, this one folds Uri, FileSize and IsComplete into a
        /// HashCodeBuilder seeded with 0. Two items the comparer calls equal can therefore get
        /// different values here.
        /// </summary>
        public override int GetHashCode()
        {
            var builder = new HashCodeBuilder(0);
            builder.Add( Uri );
            builder.Add( FileSize );
            builder.Add( IsComplete );
            return (int)builder;
        }
	}
}
