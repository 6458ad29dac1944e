/*
 * Lists the affected devices and lets a handler set AcceptChanges, which stays false until a
 * handler sets it.
 */
using System.Collections.Generic;

namespace AppCommon.Util
{
    public class ImportExternalChangesEventArgs : System.EventArgs
    {
        public ImportExternalChangesEventArgs(List<string> dirtyUnits)
        {
            AffectedDevices = dirtyUnits;
        }

        public bool AcceptChanges { get; set; }

        public List<string> AffectedDevices { get; }
    }
}
