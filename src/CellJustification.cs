/*
 * Reads the cell justification chosen in user settings as three flags, each a case-insensitive
 * substring test on userJustificationCell, and defines the CellPosition values used with placed
 * elements.
 */
using System;
using System.Linq;

namespace PlaceBlockGroup
{
    public static class CellJustification
    {   
        public enum CellPosition
        {
            Upstream,
            Center,
            Downstream
        }
        public static bool IsCenter
        {
            // Case is ignored only on the setting side; the search text is already lower case.
            get { return PlaceBlockGroup.Properties.Settings.Default.userJustificationCell.ToLower().Contains("center cell"); }
        }

        public static bool IsDownStream
        {
            get { return PlaceBlockGroup.Properties.Settings.Default.userJustificationCell.ToLower().Contains("downstream cell"); }
        }

        public static bool IsUpStream
        {
            get { return PlaceBlockGroup.Properties.Settings.Default.userJustificationCell.ToLower().Contains("upstream cell"); }
        }
    }
}
