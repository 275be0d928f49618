/*
 * Carries a single LamaTable as event data for the table list's add and remove events.
 */
using System;

namespace LayerManager.Data
{
    public class LamaTableArgs : EventArgs
    {
        public LamaTable LmTable { get; set; }

        public LamaTableArgs(LamaTable lmTable)
        {
            LmTable = lmTable;
        }
    }
}
