/*
 * Lists the operational modes a value can take, with explicit numbers.
 */
namespace Extio3.Types.Shared
{
    public enum OperationalMode
    {
        /// <summary>
        /// Being zero, this is the value of an unset or default field.
        /// </summary>
        Unknown = 0,
        Network = 1,
        PointToPoint = 2,
        Vpn = 3,
        Wan = 4,
    }
}
