using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// A user registered on a unit, as returned by the RetrieveUsers request.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "A user registered on the device.")]
    public class User
    {
        /// <summary>
        /// Name of the user.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Name), Description = "Name of the user.", IsRequired = true)]
        public string Name { get; set; }

        /// <summary>
        /// Indicates whether the user has administrative rights.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsAdmin), Description = "Indicates whether the user has administrative rights.", IsRequired = true)]
        public bool IsAdmin { get; set; }

        /// <summary>
        /// Indicates whether the user is the default administrator that comes with the unit.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsDefaultAdmin), Description = "Indicates whether the user is the default administrator.", IsRequired = true)]
        public bool IsDefaultAdmin { get; set; }
    }

    /// <summary>
    /// A user in the list sent by the UpdateUsersRequest request. The list replaces the users of
    /// the unit; a user left out of it is removed.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "A user in an update of the user list.")]
    public class UserEdition
    {
        /// <summary>
        /// Name of the user.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Name), Description = "Name of the user.", IsRequired = true)]
        public string Name { get; set; }

        /// <summary>
        /// New password of the user; null keeps the current password of an existing user.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Password), Description = "New password of the user; null keeps the current one.", IsRequired = false)]
        public string Password { get; set; }

        /// <summary>
        /// Indicates whether the user has administrative rights.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsAdmin), Description = "Indicates whether the user has administrative rights.", IsRequired = true)]
        public bool IsAdmin { get; set; }
    }

    /// <summary>
    /// What the authenticated user may do on a unit, from the RetrieveUserAccessRequest request.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "What the authenticated user may do on the device.")]
    public class UserPrivileges
    {
        /// <summary>
        /// Indicates whether the credentials were accepted by the unit.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsAuthorized), Description = "Indicates whether the credentials were accepted.", IsRequired = true)]
        public bool IsAuthorized { get; set; }

        /// <summary>
        /// Indicates whether the user has administrative rights.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsAdmin), Description = "Indicates whether the user has administrative rights.", IsRequired = true)]
        public bool IsAdmin { get; set; }

        /// <summary>
        /// Indicates whether the user is the default administrator that comes with the unit.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsDefaultAdmin), Description = "Indicates whether the user is the default administrator.", IsRequired = true)]
        public bool IsDefaultAdmin { get; set; }

        /// <summary>
        /// Gets a value indicating whether the user may change the unit's settings: an accepted
        /// user with administrative rights (or the default administrator).
        /// </summary>
        public bool CanDoBasicEdit => IsAuthorized && (IsAdmin || IsDefaultAdmin);
    }
}
