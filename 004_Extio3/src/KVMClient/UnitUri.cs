using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace KVMClient
{
    /// <summary>
    /// The set of URIs a Unit is reachable through, in order of preference. The first URI is the
    /// primary one, used to talk to the Unit; the others (e.g. its IPv6 addresses) are alternates.
    /// </summary>
    [DataContract]
    public sealed class UnitUri : IEquatable<UnitUri>
    {
        #region Private Fields

        /// <summary>
        /// Never empty once constructed. Replaced as a whole on change, so readers never see a
        /// list being modified.
        /// </summary>
        [DataMember(Order = 0)]
        private List<Uri> uris;

        [DataMember(Order = 1)]
        private UriHostNameType preferredHostNameType;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Creates a URI set whose primary URI is <paramref name="primary"/>.
        /// </summary>
        /// <param name="primary">The primary URI of the Unit.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="primary"/> is null.</exception>
        public UnitUri(Uri primary)
        {
            if (primary == null)
            {
                throw new ArgumentNullException(nameof(primary));
            }

            uris = new List<Uri> { primary };
        }

        /// <summary>
        /// Creates a URI set whose primary URI is parsed from <paramref name="primary"/>.
        /// </summary>
        /// <param name="primary">The absolute primary URI of the Unit, e.g. "https://10.0.0.5/".</param>
        /// <exception cref="UriFormatException">If the text is not an absolute URI.</exception>
        public UnitUri(string primary) : this(new Uri(primary, UriKind.Absolute))
        {
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets the primary URI of the Unit: the first URI whose host is of
        /// <see cref="PreferredHostNameType"/> when there is one, else the first URI.
        /// </summary>
        public Uri Primary => (PreferredHostNameType == UriHostNameType.Unknown ? null : FirstOfHostType(PreferredHostNameType)) ?? Current.FirstOrDefault();

        /// <summary>
        /// Gets or sets the kind of host (IPv4, IPv6, DNS) to talk to the Unit through when it
        /// has several; <see cref="UriHostNameType.Unknown"/> for no preference.
        /// </summary>
        public UriHostNameType PreferredHostNameType
        {
            get => preferredHostNameType;
            set => preferredHostNameType = value;
        }

        /// <summary>
        /// Gets every URI of the Unit, the primary one first.
        /// </summary>
        public IReadOnlyList<Uri> Uris => Current.AsReadOnly();

        #endregion Public Properties

        #region Private Properties

        private List<Uri> Current => uris ?? (uris = new List<Uri>());

        #endregion Private Properties

        #region Public Operators

        public static bool operator ==(UnitUri left, UnitUri right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(UnitUri left, UnitUri right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Gives the primary URI of a Unit's URIs (null for null), where a plain URI is wanted.
        /// </summary>
        public static implicit operator Uri(UnitUri unitUri)
        {
            return unitUri?.Primary;
        }

        #endregion Public Operators

        #region Public Methods

        /// <summary>
        /// Adds an alternate URI after the ones already known; a URI already in the set is not
        /// added again.
        /// </summary>
        /// <param name="uri">The alternate URI.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="uri"/> is null.</exception>
        public void AddUri(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            var current = Current;
            if (!current.Contains(uri))
            {
                uris = new List<Uri>(current) { uri };
            }
        }

        /// <summary>
        /// Gets a copy of this set that prefers hosts of <paramref name="hostNameType"/>.
        /// </summary>
        public UnitUri WithPreferredHostNameType(UriHostNameType hostNameType)
        {
            return new UnitUri(Current.FirstOrDefault()) { uris = new List<Uri>(Current), preferredHostNameType = hostNameType };
        }

        /// <summary>
        /// Gets the first URI of the set whose host is an IPv4 address, or null if there is none.
        /// </summary>
        public Uri TryResolveIPv4() => FirstOfHostType(UriHostNameType.IPv4);

        /// <summary>
        /// Gets the first URI of the set whose host is an IPv6 address, or null if there is none.
        /// </summary>
        public Uri TryResolveIPv6() => FirstOfHostType(UriHostNameType.IPv6);

        /// <summary>
        /// Gets the first URI of the set whose host is a DNS name, or null if there is none.
        /// </summary>
        public Uri TryResolveDns() => FirstOfHostType(UriHostNameType.Dns);

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as UnitUri);
        }

        /// <summary>
        /// Two sets are equal when they hold the same URIs in the same order.
        /// </summary>
        public bool Equals(UnitUri other)
        {
            if (other is null)
            {
                return false;
            }

            return ReferenceEquals(this, other) || Current.SequenceEqual(other.Current);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int hash = 0;
            foreach (var uri in Current)
            {
                hash = (hash << 2) | (int)((uint)hash >> 30);
                hash += uri.GetHashCode();
            }

            return hash;
        }

        /// <summary>
        /// Gets the URIs of the set, the primary one first, separated by ", ".
        /// </summary>
        public override string ToString()
        {
            return string.Join(", ", Current);
        }

        #endregion Public Methods

        #region Private Methods

        private Uri FirstOfHostType(UriHostNameType hostNameType)
        {
            return Current.FirstOrDefault(u => u.IsAbsoluteUri && u.HostNameType == hostNameType);
        }

        #endregion Private Methods
    }
}
