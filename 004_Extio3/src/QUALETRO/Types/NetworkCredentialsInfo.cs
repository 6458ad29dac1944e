using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Credentials of a network share.
    /// </summary>
    [DataContract, Serializable]
    public class NetworkCredentialsInfo
    {
    }
}
