/*
 * Holds the current upstream, center and downstream pay items in static properties shared across
 * the program, and picks one by cell position.
 */
using System.Windows;

namespace PlaceBlockGroup
{
    public static class PayItemUtility
    {
        public static PayItem UpstreamPayItem { get; set; }
        public static PayItem CenterPayItem { get; set; }
        public static PayItem DownstreamPayItem { get; set; }

        public static PayItem GetPayItem(CellJustification.CellPosition cellPosition)
        {
            switch (cellPosition)
            {
                case CellJustification.CellPosition.Center: return PayItemUtility.CenterPayItem;
                case CellJustification.CellPosition.Downstream: return PayItemUtility.DownstreamPayItem;
                case CellJustification.CellPosition.Upstream: return PayItemUtility.UpstreamPayItem;
                // Any other position gives null, which PayItemItemTypes.Attach treats as nothing
                // to attach.
                default: return null;
            }
        }
    }
}
