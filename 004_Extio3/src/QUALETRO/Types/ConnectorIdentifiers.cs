using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Names the user gave to the connectors of a unit.
    /// </summary>
    [DataContract, Serializable]
    public class ConnectorIdentifiers
    {
    }
}
