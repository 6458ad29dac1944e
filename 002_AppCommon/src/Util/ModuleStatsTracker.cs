/*
 * Declares an empty class with no members, state or behaviour.
 */
namespace AppCommon.Util
{
    public class ModuleStatsTracker
    {
    }
}
